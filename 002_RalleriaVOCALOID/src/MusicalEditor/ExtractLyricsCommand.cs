/*
 * Builds a plain-text lyric listing from the active part's notes, or from only its selected notes
 * when some are selected, and shows it in a dialog owned by the main window. Lyrics are joined
 * with spaces into lines, and a new line starts whenever the language ID changes. The text is
 * capped at the sequence's maximum insert length. Temporary settings are cleared first, and the
 * analytics report is sent only when a dialog was shown.
 */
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

            List<string> lyricsLines = new();
            string lyricsLine = string.Empty;

            var notes = activePart.HasSelectedNote ? activePart.SelectedNotes : activePart.Notes;

            // Set after a chain note, so the next note's lyric is appended with no space in
            // between.
            bool isChain先行 = false;
            // Starts at -1, so the first note's language ID, unless it is also -1, begins the
            // first run.
            int langId = -1;
            foreach (var note in notes)
            {
                if (langId != note.LangID)
                {
                    if (!string.IsNullOrEmpty(lyricsLine))
                    {
                        lyricsLines.Add(lyricsLine);
                        lyricsLine = string.Empty;
                    }
                    isChain先行 = false;
                    langId = note.LangID;
                }

                if (note.IsMelismaNote)
                {
                    if (string.IsNullOrEmpty(lyricsLine))
                    {
                        // A melisma note met while the current line is empty is stored as its own
                        // "-" line rather than added to the line being built.
                        lyricsLines.Add("-");
                    }
                    else if (!isChain先行)
                    {
                        // Right after a chain note, a melisma adds nothing.
                        lyricsLine += " -";
                    }
                }
                else if (note.IsChainNote)
                {
                    if (!isChain先行 && !string.IsNullOrEmpty(lyricsLine))
                    {
                        lyricsLine += " ";
                    }
                    // The chain lyric loses its last character. For example, a chain lyric "ab"
                    // followed by a plain note "c" gives "ac".
                    lyricsLine += note.Lyric.Substring(0, note.Lyric.Length - 1);
                    isChain先行 = true;
                }
                else
                {
                    if (!isChain先行 && !string.IsNullOrEmpty(lyricsLine))
                    {
                        lyricsLine += " ";
                    }
                    lyricsLine += note.Lyric;
                    isChain先行 = false;
                }
            }
            if (!string.IsNullOrEmpty(lyricsLine))
            {
                lyricsLines.Add(lyricsLine);
            }


            // Lines are joined with a line feed. An empty list gives an empty string, which ends
            // the command at the length check below.
            string textToInsert = lyricsLines.Any() ? string.Join("\n", lyricsLines) : string.Empty;
            if (Design.Sequence.maxInsertLyricsTextLength < textToInsert.Length)
            {
                textToInsert = textToInsert.Substring(0, Design.Sequence.maxInsertLyricsTextLength);
            }

            if (textToInsert.Length == 0) { return; }
            var dlg = new ExtractLyricsDlg(textToInsert);
            dlg.Owner = MainWindow;
            dlg.ShowDialog();

            // Google Analyticsへレポート送信
            AnalyticsController.Instance.SendExecuteCommand(CommandLibrary.ExtractLyricsCommand.Name);
        }
    }
}
