using System.IO;
using Ralleria.VOCALOID.PathResource;
using Ralleria.VOCALOID.VDM;
using Ralleria.VOCALOID.VSGKit;

namespace Ralleria.VOCALOID
{
    /// <summary>
    /// インストール状況を確認する: エディタ製品に含まれるリソースと、エンジンが読み込んだアタック・リリースエフェクトのデータベース
    /// </summary>
    public class ShowCheckInstallStatusCommand : DelegateCommand
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ShowCheckInstallStatusCommand()
        {
            Set(ExecuteBody);
        }

        /// <summary>
        /// 本体処理
        /// </summary>
        private void ExecuteBody(
            object? parameter)
        {
            var databaseManager = App.DatabaseManager;
            // The dialog needs both the database manager and the main window as its owner.
            if (!(databaseManager is not null &&
                MainWindow is MainWindow mainWindow))
                return;

            // The resources installed under the editor product's subpath ship with the editor, so
            // they carry its version.
            string editorVersion = VSGAppVersionManager.AppVersion().DisplayDescription();
            // Each editor resource counts as installed when its system primary folder exists. All
            // of them show the editor version.
            var editor = new[] { ResourceType.Media, ResourceType.StylePreset, ResourceType.ShortcutKeys, ResourceType.SingingSkill, ResourceType.RobotVoice }
                .Select(resource => new CheckInstallStatus
                {
                    NameText = resource.Subpath(),
                    VersionText = editorVersion,
                    StatusText = StatusText(Directory.Exists(resource.SystemPrimaryPath())),
                }).ToArray();

            var arEffect = new List<CheckInstallStatus>();
            // Databases are read by index, and a null entry is skipped.
            for (ulong i = 0; i < databaseManager.NumDvqmDBs; i++)
            {
                DvqmDB? dvqmDB = databaseManager.GetDvqmDBByIndex(i);
                if (dvqmDB is null)
                {
                    continue;
                }
                arEffect.Add(new CheckInstallStatus
                {
                    NameText = dvqmDB.CompID,
                    VersionText = dvqmDB.GetVersion(out int major, out int minor, out int revision) ? $"{major}.{minor}.{revision}" : string.Empty,
                    StatusText = StatusText(File.Exists(dvqmDB.Path) || Directory.Exists(dvqmDB.Path)),
                });
            }

            var statusDlg = new CheckInstallStatusDlg
            {
                Owner = mainWindow,
                Title = Properties.Resources.CheckInstallStatus_Title,
                CheckInstallStatusEditor = editor,
                CheckInstallStatusAREffect = arEffect.ToArray(),
            };
            statusDlg.ShowDialog();
        }

        private static string StatusText(bool installed)
        {
            return new VSGInstallStatus(installed ? VSGInstallStatus.EnumVSGInstallStatus.Installed : VSGInstallStatus.EnumVSGInstallStatus.NotInstalled).Description;
        }
    }
}
