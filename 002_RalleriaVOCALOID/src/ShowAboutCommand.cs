/*
 * Clears the main view model's temporary settings and shows the About dialog modally over the main
 * window. It does nothing unless both the main window and the main view model are available.
 */
namespace Ralleria.VOCALOID
{
    /// <summary>
    /// ShowAbout Command
    /// </summary>
    public class ShowAboutCommand : DelegateCommand
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ShowAboutCommand()
        {
            Set(ExecuteBody);
        }

        /// <summary>
        /// 本体処理
        /// </summary>
        private void ExecuteBody(
            object? parameter)
        {
            if (!(MainWindow is MainWindow mainWindow &&
                MainVM is MainViewModel mainVM))
                return;

            mainVM.ClearTemporarySettings();

            var aboutDlg = new AboutDlg()
            {
                Owner = mainWindow,
            };

            aboutDlg.ShowDialog();
        }
    }
}
