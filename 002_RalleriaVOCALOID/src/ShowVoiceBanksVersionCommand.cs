/*
 * Gathers the installed DNN voice banks, runs a menu-triggered version check on them, and shows
 * the results in a modal dialog. The check must run before the dialog is built, because the dialog
 * takes the manager's check list when it is constructed.
 */
using Ralleria.VOCALOID.VDM;
using Ralleria.VOCALOID.VSGKit;

namespace Ralleria.VOCALOID
{
    /// <summary>
    /// エンジンバージョンとボイスバンクのバージョンの状態のリストを確認する
    /// </summary>
    public class ShowVoiceBanksVersionCommand : DelegateCommand
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ShowVoiceBanksVersionCommand()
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
            if (!(databaseManager is not null &&
                MainWindow is MainWindow mainWindow &&
                MainVM is MainViewModel mainVM))
                return;

            mainVM.ClearTemporarySettings();

            var voiceBanks = new List<VoiceBank>();
            {
                // Indices run from 0 to the count minus one, and null entries are skipped. A count
                // of zero leaves the list empty.
                var num = databaseManager.GetNumVoiceBanks(VDMVoiceBankType.Dnn);
                for (ulong i = 0; i < num; i++)
                {
                    var vb = databaseManager.GetVoiceBankByIndex(i, VDMVoiceBankType.Dnn);
                    if (vb is not null)
                    {
                        voiceBanks.Add(vb);
                    }
                }
            }

            var manager = new VSGVoiceBankVersionManager(voiceBanks)
            {
                VoiceBankVersionCheckOnLaunchingFromPreference = (VoiceBankVersionCheckOnLaunchingFromPreference)VSGMain.ReadCheckForUpdatesOnLaunching,
            };
            manager.ExecuteVoiceBankVersionCheck(VSGVoiceBankVersionManager.CheckType.Menu, mainWindow);

            var versionDlg = new VoiceBanksVersionDlg(
                    manager.VoiceBankVersionCheckList)
            {
                Owner = mainWindow,
            };

            versionDlg.ShowDialog();
        }
    }
}
