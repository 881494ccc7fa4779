/*
 * Copies the current selection into the view model's clipboard through CopySelectedParameter. The
 * command is enabled when the active track has a selected note or a break point is selected.
 */
namespace Ralleria.VOCALOID.MusicalEditor
{
    public class EditCopyCommand : DelegateCommand
    {
        public EditCopyCommand()
        {
            this.Set(this.CanExecuteBody, this.ExecuteBody);
        }

        private bool CanExecuteBody(object? parameter)
        {
            return (MusicalEditorVM is not { } vm || vm.ActiveTrack is not { } track) == false && (track.HasSelectedNote || vm.HasSelectedBreakPoint());
        }

        private void ExecuteBody(object? parameter)
        {
            if (MusicalEditorVM is not { } vm || vm.Clipboard is not { } clipboard)
            {
                return;
            }

            // Cleared first so the clipboard holds only this copy.
            clipboard.ClearAll();

            if (vm.CopySelectedParameter(clipboard) == false)
            {
                // A failed copy clears the clipboard again so no partial content remains.
                clipboard.ClearAll();
                return;
            }
        }
    }
}
