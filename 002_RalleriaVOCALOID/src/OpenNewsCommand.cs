/*
 * Opens the news window as a modal dialog owned by the main window, blocking until it closes.
 * Nothing happens when MainWindow is not a MainWindow instance.
 */
namespace Ralleria.VOCALOID
{
    /// <summary>
    /// OpenNews コマンドです。
    /// </summary>
    public class OpenNewsCommand : DelegateCommand
    {
        /// <summary>
        /// コンストラクタです。
        /// </summary>
        public OpenNewsCommand()
        {
            Set(ExecuteBody);
        }

        /// <summary>
        /// 実行本体です。
        /// </summary>
        private void ExecuteBody(
            object? parameter)
        {
            if (!(MainWindow is MainWindow mainWindow))
                return;

            var newsDlg = new NewsWindow()
            {
                Owner = mainWindow,
            };
            newsDlg.ShowDialog();
        }
    }
}
