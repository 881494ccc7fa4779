/*
 * Two commands for the musical editor: one toggles phoneme lock on the active track's selected
 * note, the other opens a modal transpose dialog owned by the main window and passes the chosen
 * amount to the editor view model. Each command registers its CanExecute and Execute bodies with
 * Set when it is constructed.
 */
using System.Linq;
using System.Windows;
using Ralleria.VOCALOID.Analytics;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.MusicalEditor
{
    /// <summary>
    /// Change phoneme lock of selected note.
    /// </summary>
    public class TogglePhonemeLockCommand : DelegateCommand
    {
        public TogglePhonemeLockCommand()
        {
            Set(CanExecuteBody, ExecuteBody);
        }

        private bool CanExecuteBody(object parameter)
        {
            WIVSMMidiTrack? track = MusicalEditorVM?.ActiveTrack;
            return track is not null && track.HasSelectedNote;
        }

        private void ExecuteBody(object parameter)
        {
            MusicalEditorVM?.ChangePhoneticSymbolProtect();
        }
    }
    #region Edit notes

    /// <summary>
    /// Transpose notes.
    /// </summary>
    public class TransposeNoteCommand : DelegateCommand
    {
        public TransposeNoteCommand()
        {
            Set(CanExecuteBody, ExecuteBody);
        }

        private bool CanExecuteBody(object parameter)
        {
            // Transposing needs an active part with at least one note, so a null view model or
            // part disables the command.
            return MusicalEditorVM is { ActivePart: { } part }
                && part.Notes.Any();
        }

        private void ExecuteBody(object parameter)
        {
            if (MainWindow is not { } owner)
            {
                return;
            }
            if (MusicalEditorVM is not { } musicalEditorVM)
            {
                return;
            }
            TransposeNoteDlg dialog = new() { Owner = owner };
            // ShowDialog returns null or false on cancel, and both skip the transpose. The
            // analytics event below is still sent in that case, but not after the early returns
            // above.
            if (dialog.ShowDialog() ?? false)
            {
                musicalEditorVM.TransposeNote(dialog.TransposeValue);
            }
            // Log
            AnalyticsController.Instance.SendExecuteCommand(CommandLibrary.TransposeNoteCommand.Name);
        }
    }
    #endregion
}
