/*
 * Pastes note properties onto the selected notes of the active part through a dialog. It is
 * enabled only when the clipboard holds notes, each matching the part's IsAi flag, and some note
 * in the part is selected.
 */
using System.Linq;

using Ralleria.VOCALOID.Analytics;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.MusicalEditor

{
    /// <summary>
    /// ノートプロパティの貼り付けを行うコマンドを実装したクラスです。
    /// </summary>
    public class PasteNotePropertyCommand : DelegateCommand
    {
        public PasteNotePropertyCommand()
        {
            Set(CanExecuteBody, ExecuteBody);
        }

        private bool CanExecuteBody(object parameter)
        {
            if (MusicalEditorVM is not { } mevm ||
                mevm.ActivePart is not { } activePart ||
                mevm.Clipboard is not { } clipboard)
            {
                return false;
            }
            var srcNotes = clipboard.GetNotes;
            // One clipboard note whose IsAi differs from the active part disables the command,
            // even if the other notes match.
            return srcNotes.Any() &&
                srcNotes.All(x => x.IsAi == activePart.IsAi) &&
                activePart.SelectedNotes.Any();
        }

        private void ExecuteBody(object parameter)
        {
            if (MusicalEditorVM is not { } mevm ||
                mevm.ActivePart is not { } activePart)
            {
                return;
            }

            // The dialog is built from the selected notes. The chosen properties are applied only
            // on confirmation, but the report is sent either way.
            NotePropertyDlg dlg = new(activePart.SelectedNotes)
            {
                Owner = MainWindow,
            };
            if (dlg.ShowDialog().GetValueOrDefault())
            {
                mevm.PasteNoteProperty(dlg.NoteProperty);
            }

            // Google Analyticsへレポート送信
            AnalyticsController.Instance.SendExecuteCommand(CommandLibrary.PasteNotePropertyCommand.Name);
        }
    }
}
