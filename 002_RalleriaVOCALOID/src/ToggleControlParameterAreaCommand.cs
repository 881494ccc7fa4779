/*
 * Opens or closes the control parameter area of the musical editor. It is available only while the
 * lower zone is shown with the Musical kind. A null parameter toggles based on the header button's
 * checked state, a bool parameter opens or closes directly, and focus then returns to the piano
 * roll.
 */
namespace Ralleria.VOCALOID
{
    /// <summary>
    /// ToggleControlParameterArea コマンド
    /// </summary>
    public class ToggleControlParameterAreaCommand : DelegateCommand
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ToggleControlParameterAreaCommand()
        {
            Set(CanExecuteBody, ExecuteBody);
        }

        /// <summary>
        /// CanExecute 本体処理
        /// </summary>
        private bool CanExecuteBody(object? parameter)
        {
            if (!(MainWindow is MainWindow mainWindow))
                return false;
            return !mainWindow.IsLowerZoneHidden && mainWindow.LowerZoneKind == LowerZoneKindEnum.Musical;
        }

        /// <summary>
        /// 本体処理
        /// </summary>
        private void ExecuteBody(
            object? parameter)
        {
            if (!(
                MainWindow is MainWindow mainWindow &&
                MusicalEditorVM is MusicalEditor.MusicalEditorViewModel musicalEditorVM))
                return;

            // The parameter must be null or a bool; any other type throws InvalidCastException at
            // the cast below.
            if (parameter is null)
            {
                var checkbox = mainWindow.xMusicalEditorDiv?.xParameterHeaderView?.xToggleControlParameterAreaButton;
                // Without the header button there is no state to toggle, so the method returns
                // before moving focus.
                if (checkbox is null) return;

                if (checkbox.IsChecked == true)
                {
                    musicalEditorVM.CloseParameterView();
                    // In this branch the button's check state is updated to match the new state;
                    // the bool branches leave it untouched.
                    checkbox.IsChecked = false;
                }
                else
                {
                    musicalEditorVM.OpenParameterView();
                    checkbox.IsChecked = true;
                }
            }
            else if ((bool)parameter)
            {
                musicalEditorVM.OpenParameterView();
            }
            else
            {
                musicalEditorVM.CloseParameterView();
            }

            mainWindow.xMusicalEditorDiv?.xPianorollView?.Focus();
        }
    }
}
