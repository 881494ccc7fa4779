/*
 * Splits notes using the length and options chosen in a dialog. The target notes passed to the
 * dialog are the active part's straight selection, or all its notes when that selection is empty.
 */
using System.Linq;

using Ralleria.VOCALOID.Analytics;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.MusicalEditor
{
    /// <summary>
    /// ノート分割を行うコマンドを実装したクラスです。
    /// </summary>
    public class SplitNoteCommand : DelegateCommand
    {
        public SplitNoteCommand()
        {
            Set(CanExecuteBody, ExecuteBody);
        }

        private bool CanExecuteBody(object parameter)
        {
            // Enabling checks the active track's notes, while execution works on the active part.
            return MusicalEditorVM?.ActiveTrack?.Notes.Any() == true;
        }

        private void ExecuteBody(object parameter)
        {
            if (MainWindow is not { } mainWindow ||
                MusicalEditorVM is not { } mevm ||
                mevm.ActivePart is not { } midiPart ||
                mevm.MusicalEditor is not { } musicalEditor) { return; }

            var splitTargetNotes = midiPart.StraightSelectedNote;
            if (!splitTargetNotes.Any())
            {
                splitTargetNotes = midiPart.Notes;
            }
            var dlg = new SplitNoteDlg(splitTargetNotes) { Owner = mainWindow };
            // Only an explicit false result stops here. The split is then done by the musical
            // editor, not the view model, with the chosen length converted to ticks.
            if (dlg.ShowDialog() == false) { return; }

            musicalEditor.SplitNote(SplitNoteInfo.SplittingLengthToTick(dlg.SelectedSplittingLength), dlg.SelectedSplittingBasePosition, dlg.SelectedPhoneticSymbolsSplittingStrategy, dlg.SpecificPhoneticSymbol, dlg.ShouldProtectSymbol, dlg.TransposedAmount);

            // Google Analyticsへレポート送信
            AnalyticsController.Instance.SendExecuteCommand(CommandLibrary.SplitNoteCommand.Name);
        }
    }
}
