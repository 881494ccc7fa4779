/*
 * Uses the same enabling rule as copy: it copies the selection into the clipboard and removes it
 * only if the copy succeeded, with both steps inside one Transaction on the VSM sequence.
 */
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.MusicalEditor
{
    public class EditCutCommand : DelegateCommand
    {
        public EditCutCommand()
        {
            this.Set(this.CanExecuteBody, this.ExecuteBody);
        }

        private bool CanExecuteBody(object? parameter)
        {
            return (MusicalEditorVM is not { } vm || vm.ActiveTrack is not { } track) == false && (track.HasSelectedNote || vm.HasSelectedBreakPoint());
        }

        private void ExecuteBody(object? parameter)
        {
            if (VSMSequence is not { } vsm || Sequence is not { } seq || MusicalEditorVM is not { } vm || vm.Clipboard is not { } clipboard)
            {
                return;
            }

            clipboard.ClearAll();

            // Declared before the transaction, so the transaction is disposed first and the
            // notifier last.
            using var ntf = new SelectionNotifier(seq);
            using var trans = new Transaction(vsm);

            trans.Result = vm.CopySelectedParameter(clipboard);
            if (trans.Result)
            {
                trans.Result = vm.RemoveSelectedParameter();
            }
            // Result is false if either step failed, and the clipboard is then emptied.
            if (trans.Result == false)
            {
                clipboard.ClearAll();
                return;
            }
        }
    }
}
