namespace Ralleria.VOCALOID {
    /// <summary>
    /// 「ファイル」 → 「終了」 メニューコマンド。メインウィンドウを閉じます (保存の確認はウィンドウが行います)。
    /// </summary>
    public class AppExitCommand : DelegateCommand {

        public AppExitCommand() {
            Set(ExecuteBody);
        }

        private void ExecuteBody(object? parameter) {
            // Does nothing when there is no view model or main window.
            MainVM?.MainWindow?.Close();
        }
    }
}
