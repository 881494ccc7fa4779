/*
 * Opens the preferences dialog modally, owned by the main window and bound to the main view model
 * as its DataContext, after clearing the view model's temporary settings. Both the window and the
 * view model must be present, and the dialog result is not used.
 */
namespace Ralleria.VOCALOID
{
    /// <summary>
    /// PreferencesCommand コマンド
    /// </summary>
    public class PreferencesCommand : DelegateCommand
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public PreferencesCommand()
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

            var prefDlg = new PreferencesDlg()
            {
                Owner = mainWindow,
                DataContext = mainVM,
            };

            prefDlg.ShowDialog();
        }
    }
}
