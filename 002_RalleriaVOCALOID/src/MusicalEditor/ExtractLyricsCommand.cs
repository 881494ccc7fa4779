using System.Collections.Generic;
using System.Linq;

using Ralleria.VOCALOID.Analytics;
using Ralleria.VOCALOID.Design;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.MusicalEditor

{
    /// <summary>
    /// 歌詞の抽出を行うコマンドを実装したクラスです。
    /// </summary>
    public class ExtractLyricsCommand : DelegateCommand
    {
        public ExtractLyricsCommand()
        {
            Set(CanExecuteBody, ExecuteBody);
        }

        private bool CanExecuteBody(object parameter)
        {
            return MusicalEditorVM?.ActivePart?.Notes.Any() == true;
        }

        private void ExecuteBody(object parameter)
        {
            if (MainVM is not { } mainvm ||
                MusicalEditorVM?.ActivePart is not { } activePart) { return; }

            mainvm.ClearTemporarySettings();

            // Only selected notes are used when any are selected. Otherwise the whole part is
            // used.
            var notes = activePart.HasSelectedNote ? activePart.SelectedNotes : activePart.Notes;

            // The text is cut to the sequence's maximum insertable length.
            string textToInsert = LyricRules.ExtractLyricsText(
                notes.Select(note => new LyricRules.LyricNote(note.Lyric, note.LangID, note.IsMelismaNote, note.IsChainNote)),
                Design.Sequence.maxInsertLyricsTextLength);

            // No dialog is shown and nothing is reported when there is no text to show.
            if (textToInsert.Length == 0) { return; }
            var dlg = new ExtractLyricsDlg(textToInsert);
            dlg.Owner = MainWindow;
            dlg.ShowDialog();

            // Google Analyticsへレポート送信
            AnalyticsController.Instance.SendExecuteCommand(CommandLibrary.ExtractLyricsCommand.Name);
        }
    }
}
