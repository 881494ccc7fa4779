/*
 * Hides the main window's lower zone when it is shown. Otherwise it shows the zone again with the
 * kind the window currently reports in LowerZoneKind.
 */
namespace Ralleria.VOCALOID
{
    /// <summary>
    /// ToggleLowerZone コマンド
    /// </summary>
    public class ToggleLowerZoneCommand : DelegateCommand
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ToggleLowerZoneCommand()
        {
            Set(CanExecuteBody, ExecuteBody);
        }

        /// <summary>
        /// CanExecute 本体処理
        /// </summary>
        private bool CanExecuteBody(object? parameter)
        {
            return MainWindow is not null;
        }

        /// <summary>
        /// 本体処理
        /// </summary>
        private void ExecuteBody(
            object? parameter)
        {
            if (!(MainWindow is MainWindow mainWindow))
                return;

            if (!mainWindow.IsLowerZoneHidden)
                mainWindow.HideLowerZone(true);
            else
            {
                // The kind is read from the window rather than chosen here, so the zone reopens
                // with the kind the window still holds.
                var kind = mainWindow.LowerZoneKind;

                mainWindow.ShowLowerZone(kind, true);
            }
        }
    }
}
