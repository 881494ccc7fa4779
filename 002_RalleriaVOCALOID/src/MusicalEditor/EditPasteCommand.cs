/*
 * Pastes clipboard content through the musical editor view model. It is enabled when the sequence
 * clipboard holds at least one note or copied MIDI controller data.
 */
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.MusicalEditor

{
    public class EditPasteCommand : DelegateCommand
    {
        public EditPasteCommand()
        {
            Set(CanExecuteBody, ExecuteBody);
        }

        private bool CanExecuteBody(object parameter)
        {
            var clipboard = Sequence?.Clipboard;
            if (clipboard == null)
            {
                return false;
            }
            // Controller data alone is enough, so a clipboard with zero notes can still be pasted.
            return 0 < clipboard.NumNote || clipboard.HasCopyMidiController();
        }

        private void ExecuteBody(object parameter)
        {
            MusicalEditorVM?.PasteParameter();
        }
    }
}
