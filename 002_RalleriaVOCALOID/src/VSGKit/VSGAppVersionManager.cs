/*
 * Checks the server for a newer version of the app named by AppName and shows the outcome to the
 * user. ExecuteAppVersionCheck stores the check type and language, which later steps read. A
 * Launch check queries the server on the calling thread and shows the result at once. A Menu check
 * opens a modal VSGWaitWindow, which calls back into WaitWindowContentRendered to run the query on
 * a worker thread. The cancelByUser flag is shared by the cancel callback, the worker and the UI
 * callback, so a cancelled query shows nothing.
 */
using System;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using Ralleria.VOCALOID.VCSLib;
using Ralleria.VOCALOID.Properties;

namespace Ralleria.VOCALOID.VSGKit
{
    public class VSGAppVersionManager : IVSGWaitWindowDelegate
    {
        private bool cancelByUser = false;
        public string AppName { get; set; } = "undefined";
        /// <summary>
        /// Wraps the executing assembly's version string; an empty string is passed when the
        /// assembly has no version.
        /// </summary>
        public static VCSAppVersion AppVersion()
        {
            var version = Assembly.GetExecutingAssembly().GetName().Version;
            return new VCSAppVersion(version?.ToString() ?? string.Empty);
        }
        public enum CheckType
        {
            Launch,
            Menu,
        }
        private CheckType checkType;
        private VCSLang lang = VCSLang.EN;

        public AppVersionCheckOnLaunchingFromPreference AppVersionCheckOnLaunchingFromPreference { get; set; }
        public WriteAppVersionCheckOnLaunchingToPreference WriteAppVersionCheckOnLaunchingToPreference { get; set; }

        public VSGAppVersionManager()
        {
        }

        /// <summary>
        /// Returns false only when a Launch check ends in Error, so a skipped Launch check still
        /// returns true. A Menu check returns true once its wait window closes, whatever the
        /// result.
        /// </summary>
        public bool ExecuteAppVersionCheck(CheckType checkType, Window owner, VCSLang lang)
        {
            this.checkType = checkType;
            this.lang = lang;
            // Resets the flag so a cancel from an earlier Menu check does not mark this query as
            // cancelled.
            this.cancelByUser = false;
            switch (this.checkType)
            {
                case CheckType.Launch:
                    {
                        VSGAppVersionStatus result = GetAppVersionFromServer();
                        ShowResult(owner, result);
                        return result.Type == VSGAppVersionStatusType.Error ? false : true;
                    }
                case CheckType.Menu:
                    {
                        VSGWaitWindow window = new VSGWaitWindow(this);
                        window.Owner = owner;
                        // Blocks until the wait window closes. The result is shown from
                        // WaitWindowContentRendered, not here.
                        window.ShowDialog();
                        return true;
                    }
            }
            return false;
        }

        /// <summary>
        /// The Uptodate and Error messages appear only for Menu checks, so a launch check stays
        /// silent unless a newer version exists. Skip and CancelByUser show nothing.
        /// </summary>
        void ShowResult(Window owner, VSGAppVersionStatus status)
        {
            switch (status.Type)
            {
                case VSGAppVersionStatusType.Uptodate:
                    if (this.checkType == CheckType.Menu)
                    {
                        MessageBoxDeliverer.GeneralInformation(owner, Resources.CheckUpdate_UpToDate);
                    }
                    break;
                case VSGAppVersionStatusType.Old:
                    bool appVersionCheckOnLaunching = this.AppVersionCheckOnLaunchingFromPreference?.Invoke() ?? false;
                    VSGAppVersionDlg vsgAppVersionDlg = new VSGAppVersionDlg(this.lang, status.AppVersion);
                    vsgAppVersionDlg.AppVersionCheckOnLaunching = appVersionCheckOnLaunching;
                    vsgAppVersionDlg.Owner = owner;
                    vsgAppVersionDlg.ShowDialog();
                    // Reads back the dialog's launch-check setting after it closes and stores it
                    // through the write delegate, so the user can change the preference from this
                    // dialog.
                    appVersionCheckOnLaunching = vsgAppVersionDlg.AppVersionCheckOnLaunching;
                    this.WriteAppVersionCheckOnLaunchingToPreference?.Invoke(appVersionCheckOnLaunching);
                    break;
                case VSGAppVersionStatusType.Error:
                    if (this.checkType == CheckType.Menu)
                    {
                        MessageBoxDeliverer.GeneralError(owner, Resources.CheckUpdate_GettingInfomation_Error);
                    }
                    break;
                case VSGAppVersionStatusType.Skip:
                    break;
                case VSGAppVersionStatusType.CancelByUser:
                    break;
            }
        }

        /// <summary>
        /// Runs the server query on the thread pool so the wait window keeps responding.
        /// Dispatcher.Invoke returns to the UI thread before the window is closed or any dialog is
        /// shown.
        /// </summary>
        public async void WaitWindowContentRendered(VSGWaitWindow window)
        {
            await Task.Run(() =>
            {
                VSGAppVersionStatus status = GetAppVersionFromServer();
                window.Dispatcher.Invoke( () =>
                {
                    // After a cancel, WaitWindowDidCancelByUser has already closed the window, and
                    // the finished result is dropped.
                    if(this.cancelByUser == false)
                    {
                        window.Close();
                        ShowResult(window.Owner, status);
                    }
                });
            }).ConfigureAwait(true);
        }
        public void WaitWindowDidCancelByUser(VSGWaitWindow window)
        {
            cancelByUser = true;
            window?.Close();
        }

        /// <summary>
        /// A Launch check is skipped when the preference delegate is unset or returns false. A
        /// cancel seen after the request wins over any response. Old needs the local version to be
        /// strictly less than the server's, so an equal version gives Uptodate.
        /// </summary>
        private VSGAppVersionStatus GetAppVersionFromServer()
        {
            if (this.checkType == CheckType.Launch)
            {
                bool appVersionCheckOnLaunching = this.AppVersionCheckOnLaunchingFromPreference?.Invoke() ?? false;
                if (appVersionCheckOnLaunching == false)
                {
                    return new VSGAppVersionStatus(VSGAppVersionStatusType.Skip);
                }
            }
            VCSAppVersion appVersion = AppVersion();
            VCSAppVersionParam param = new VCSAppVersionParam(this.AppName);
            VCSAppVersionResponse response = VCSServerAPI.Shared().SendAppVersionRequest(param);
            if (cancelByUser)
            {
                return new VSGAppVersionStatus(VSGAppVersionStatusType.CancelByUser);
            }
            else if (response.IsSuccess && response.StatusResponse != null && response.StatusResponse.IsSuccess && response.Version != null)
            {
                if (appVersion.Less(response.Version))
                {
                    return new VSGAppVersionStatus(VSGAppVersionStatusType.Old, response.Version);
                }
                else
                {
                    return new VSGAppVersionStatus(VSGAppVersionStatusType.Uptodate);
                }
            }
            else
            {
                return new VSGAppVersionStatus(VSGAppVersionStatusType.Error);
            }
        }
        
    }

    /// <summary>
    /// Pairs a status type with the server's version, which is set only for Old and is null
    /// otherwise.
    /// </summary>
    public class VSGAppVersionStatus
    {
        public VSGAppVersionStatusType Type { get; set; }
        public VCSAppVersion AppVersion { get; set; }
        public VSGAppVersionStatus(VSGAppVersionStatusType type, VCSAppVersion appVersion = null)
        {
            this.Type = type;
            this.AppVersion = appVersion;
        }
    }
}
