using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Ralleria.VOCALOID.PathResource;
using Ralleria.VOCALOID.Properties;
using Ralleria.VOCALOID.VCSLib;

namespace Ralleria.VOCALOID.VSGKit
{
    /// <summary>
    /// Runs the content download: fetches the list of contents behind a wait window, shows it in
    /// the contents window with what is already installed, installs the picked contents with
    /// progress and records them in the install list. Singing skills read at launch are read
    /// again once new ones are installed.
    /// </summary>
    public class VSGContentsManager : IVSGWaitWindowDelegate, IVSGContentsWindowDelegate, IVSGContentsInstallerDelegate
    {
        private bool cancelByUser = false;
        private VCSContentResponse? response;
        private VSGContentsWindow? contentsWindow;
        private VSGContentsInstaller? installer;
        private bool singingSkillInstalled = false;

        public void ExecuteContentsDownload(Window owner)
        {
            var waitWindow = new VSGWaitWindow(this) { Owner = owner };
            waitWindow.messageLabel.Content = Resources.ContentList_Waiting;
            waitWindow.ShowDialog();
            // When the user cancelled the wait window, the method returns quietly without any
            // error message.
            if (cancelByUser)
            {
                return;
            }
            // The response is also null when the wait window closed without a result.
            if (response == null || !response.IsSuccess || response.StatusResponse == null || !response.StatusResponse.IsSuccess)
            {
                MessageBoxDeliverer.GeneralError(owner, Resources.ContentList_GettingInfomation_Error);
                return;
            }

            var window = new VSGContentsWindow(this)
            {
                Owner = owner,
                Title = Resources.DownloadContent_Title,
            };
            window.labelDescription.Content = Resources.DownloadContent_Description;
            window.SetContents(VSGContentItem.FromContents(response.Contents, UserFileContents.Shared().MergedContentsList));
            contentsWindow = window;
            window.ShowDialog();
            // This is cleared once the window closes, so later progress or completion notices find
            // no window and are dropped.
            contentsWindow = null;

            // Singing skills are read again once after the window closes, not after each install.
            if (singingSkillInstalled)
            {
                App.LuaManager?.ReadSingingSkillFiles();
            }
        }

        /// <summary>
        /// The request runs off the UI thread. The result is stored on the UI thread, and only if
        /// the user has not cancelled meanwhile. A late result after a cancel is discarded.
        /// </summary>
        public async void WaitWindowContentRendered(VSGWaitWindow window)
        {
            await Task.Run(() =>
            {
                var param = new VCSContentParam { DateSort = true };
                param.Drps.Add(Identifier.Component.EditorDrp);
                VCSContentResponse result = VCSServerAPI.Shared().SendContentRequest(param);
                window.Dispatcher.Invoke(() =>
                {
                    if (cancelByUser == false)
                    {
                        response = result;
                        window.Close();
                    }
                });
            }).ConfigureAwait(true);
        }

        public void WaitWindowDidCancelByUser(VSGWaitWindow window)
        {
            cancelByUser = true;
            window?.Close();
        }

        public async Task ContentsWindowInstall(VSGContentsWindow window, List<VCSContentDetail> products)
        {
            // One installer is kept for the whole session, so an Install started while another
            // runs throws from Install.
            installer ??= new VSGContentsInstaller(this);
            await installer.Install(products).ConfigureAwait(true);
        }

        public void ContentsWindowCancelInstall(VSGContentsWindow window)
        {
            installer?.Cancel();
        }

        public void ContentsInstallProgressNotification(VSGContentsInstaller installer, float progress)
        {
            // The window is copied to a local so that clearing the field afterwards cannot make
            // the lambda act on null. Invoke blocks the installer until the UI has taken the
            // value.
            var window = contentsWindow;
            window?.Dispatcher.Invoke(() => window.Progress = progress);
        }

        /// <summary>
        /// Records the installed contents in the install list, then lets the window show the
        /// outcome.
        /// </summary>
        public void ContentsInstallDidComplete(VSGContentsInstaller installer, List<VSGInstallItem> items)
        {
            var installList = UserFileContents.Shared().MergedContentsList;
            // Only Installed items are recorded; failed and skipped ones leave the list as it was.
            // Setting the key to true makes a repeated install harmless.
            foreach (var item in items.Where(item => item.Status.Value == VSGInstallStatus.EnumVSGInstallStatus.Installed))
            {
                installList[VSGContentItem.InstallListKey(item.Detail)] = true;
                // A singing skill is recognised by its kind matching the singing skill subpath.
                if (item.Detail.Kind == ResourceType.SingingSkill.Subpath())
                {
                    singingSkillInstalled = true;
                }
            }
            // The list is saved before the window is told of the outcome.
            UserFileContents.Shared().SetContentsListAndSave(installList);

            var window = contentsWindow;
            window?.Dispatcher.Invoke(() => window.InstallDidCompleted(items));
        }

        /// <summary>
        /// The editor's content download key with this machine's address.
        /// </summary>
        public VCSContentDetailKey ContentsInstallGetDetailKey(string drp)
        {
            return new VCSContentDetailKey(Identifier.Component.ContentsDownloadSerialCode, Identifier.Component.EditorId, VCSHardware.MacAddress());
        }

        public Dictionary<string, string> ContentsInstallGetInstallPathDictionary()
        {
            // The installer gets a copy, so lookups during a run do not touch the shared path
            // table.
            return new Dictionary<string, string>(DirectoryPath.DownloadPathDictionary);
        }
    }
}
