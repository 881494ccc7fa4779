/*
 * Asks for a division count in a dialog and passes it to the editor's DivideNoteEqually; the
 * command is enabled while the active part holds at least one note.
 */
using System.Linq;
using System.Windows;
using Ralleria.VOCALOID.Analytics;

namespace Ralleria.VOCALOID.MusicalEditor
{
    public class DivideNoteCommand : DelegateCommand
    {
        public DivideNoteCommand()
        {
            this.Set(this.CanExecuteBody, this.ExecuteBody);
        }

        private bool CanExecuteBody(object? parameter)
        {
            var curPart = MusicalEditorVM?.ActivePart;

            if (curPart == null)
            {
                return false;
            }
            return curPart.Notes.Any();
        }

        private void ExecuteBody(object? parameter)
        {
            if (MainWindow is not { } mw || MusicalEditorVM is not { } vm || vm.MusicalEditor is not { } editor || vm.ActivePart is not { } activePart)
            {
                return;
            }

            // The dialog receives the selected notes when any exist, otherwise every note in the
            // part.
            var notes = activePart.HasSelectedNote ? activePart.SelectedNotes : activePart.Notes;
            var divideNoteWindow = new DivideNoteDlg(notes)
            {
                Owner = mw,
            };

            // Division runs only if the dialog returns true and its text parses as an int.
            if (divideNoteWindow.ShowDialog() == true && int.TryParse(divideNoteWindow.DivideNoteString, out var val))
            {
                editor.DivideNoteEqually(val);
            }

            // Sent after the dialog closes, whether it was confirmed or cancelled.
            AnalyticsController.Instance.SendExecuteCommand(CommandLibrary.DivideNoteCommand.Name);
        }
    }
}
