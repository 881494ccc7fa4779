using Ralleria.VOCALOID.VSGKit;

namespace Ralleria.VOCALOID
{
    /// <summary>
    /// CheckUpdate コマンドです。アプリのバージョンをサーバーに問い合わせ、結果を示します。
    /// </summary>
    public class CheckUpdateCommand : DelegateCommand
    {
        /// <summary>
        /// コンストラクタです。
        /// </summary>
        public CheckUpdateCommand()
        {
            Set(ExecuteBody);
        }

        /// <summary>
        /// 実行本体です。
        /// </summary>
        private void ExecuteBody(
            object? parameter)
        {
            if (!(MainWindow is MainWindow mainWindow &&
                MainVM is MainViewModel mainVM))
                return;

            mainVM.ClearTemporarySettings();

            // A menu check shows a wait window, then the result (up to date, the update dialog,
            // or the error); the update dialog can change the launch-check preference.
            var manager = new VSGAppVersionManager
            {
                AppName = WebConfig.AppVersion.AppName,
                AppVersionCheckOnLaunchingFromPreference = VSGMain.ReadCheckForUpdatesOnLaunching,
                WriteAppVersionCheckOnLaunchingToPreference = VSGMain.WriteCheckForUpdatesOnLaunching,
            };
            manager.ExecuteAppVersionCheck(VSGAppVersionManager.CheckType.Menu, mainWindow, VSGMain.CurrentLang());
        }
    }
}
