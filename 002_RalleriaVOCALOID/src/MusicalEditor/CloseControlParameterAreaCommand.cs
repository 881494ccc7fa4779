/*
 * Enabled only while the main window's splitter exists and is visible. On execution it closes the
 * view model's parameter view and unchecks the header toggle button, so the button matches the
 * closed area.
 */
using System.Windows;
using System.Windows.Controls;

namespace Ralleria.VOCALOID.MusicalEditor
{
    public class CloseControlParameterAreaCommand : DelegateCommand
    {
        public CloseControlParameterAreaCommand()
        {
            this.Set(this.CanExecuteBody, this.ExecuteBody);
        }

        private bool CanExecuteBody(object? parameter)
        {
            return (MainWindow?.xMusicalEditorDiv?.xSplitter is not { } splitter || splitter.Visibility != Visibility.Visible) == false;
        }

        private void ExecuteBody(object? parameter)
        {
            if ((MusicalEditorVM) is not { } vm || MainWindow?.xMusicalEditorDiv?.xParameterHeaderView is not { } headerView || headerView.xToggleControlParameterAreaButton is not { } headerToggle)
            {
                return;
            }

            vm.CloseParameterView();

            headerToggle.IsChecked = false;
        }
    }
}
