/*
 * Opens the lyrics dialog filled with the selected notes' lyrics and writes the edited text back
 * onto the selection. The selected notes of the active part are turned into text: each run of
 * notes with the same language becomes one line, and chain and melisma notes are merged as
 * described below. The text is capped in length both before and after the dialog. Line breaks are
 * then flattened into spaces, and the text is applied in one transaction starting at the first
 * selected note. While that happens, selection notifications are held back.
 */
using System;
using System.Linq;
using System.Windows;
using Ralleria.VOCALOID.Design;
using Ralleria.VOCALOID.Properties;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.MusicalEditor
{
    // --------------------
    // Insert Lyrics コマンド
    // --------------------
    public class InsertLyricsCommand : DelegateCommand
    {
        //--------------
        // コンストラクタ
        //--------------
        public InsertLyricsCommand()
        {
            Set(CanExecuteBody, ExecuteBody);
        }

        //--------------------------------
        // コマンド実行可能チェック(コマンドルーチン)
        //--------------------------------
        private bool CanExecuteBody(object parameter)
        {
            if (Sequence is not null &&
                MusicalEditorVM?.ActivePart is WIVSMMidiPart activePart)
            {
                // Selection in more than one part is refused, because the text is applied only to
                // the active part.
                if (Sequence.IsNoteSelectedInMultipleParts())
                {
                    //パートをまたがってノート選択されているときはコマンド実行不可
                    return false;
                }
                return activePart.HasStraightSelectedNote;
            }
            return false;
        }
        //------------------------------
        // コマンド実行(コマンドルーチン)
        //------------------------------
        private void ExecuteBody(object parameter)
        {
            if (Sequence is not null &&
                MainWindow is not null &&
                MainVM is not null &&
                MusicalEditorVM is not null &&
                MusicalEditorVM.ActivePart is WIVSMMidiPart activePart)
            {
                // Clears temporary settings before the dialog opens.
                MainVM.ClearTemporarySettings();

                var lines = new System.Collections.Generic.List<string>();
                var tmp_line = string.Empty;
                var concat_notes = false;
                // Starting at -1 makes the first note open a new language group.
                int lang_id = -1;

                foreach (WIVSMNote note in activePart.StraightSelectedNote)
                {
                    // A language change ends the current line, so notes in different languages
                    // never share a line.
                    if (lang_id != note.LangID)
                    {
                        if (!string.IsNullOrEmpty(tmp_line))
                        {
                            lines.Add(tmp_line);
                            tmp_line = string.Empty;
                        }
                        // A chain cannot carry over a language change, so the next lyric starts
                        // with a fresh separator rule.
                        concat_notes = false;
                        lang_id = note.LangID;
                    }

                    if (note.IsMelismaNote)
                    {
                        if (string.IsNullOrEmpty(tmp_line))
                        {
                            // A melisma at the start of a line is added straight to lines as its
                            // own "-" line, not to tmp_line.
                            lines.Add("-");
                        }
                        else if (!concat_notes)
                        {
                            // A melisma after a chain note adds nothing and keeps the chain open.
                            tmp_line += " -";
                        }
                    }
                    else if (note.IsChainNote)
                    {
                        if(!concat_notes && !string.IsNullOrEmpty(tmp_line))
                        {
                            tmp_line += " ";
                        }
                        //chainの場合、最後の文字はchain表現のためのものなので削除する
                        tmp_line += note.Lyric.Substring(0, note.Lyric.Length - 1);
                        concat_notes = true;
                    }
                    else
                    {
                        if (!concat_notes && !string.IsNullOrEmpty(tmp_line))
                        {
                            tmp_line += " ";
                        }
                        tmp_line += note.Lyric;
                        concat_notes = false;
                    }
                }
                if (!string.IsNullOrEmpty(tmp_line))
                {
                    lines.Add(tmp_line);
                }

                // Lines are separated by "\n", so the dialog shows one line per language run.
                var input = lines.Any() ? string.Join("\n", lines) : string.Empty;
                if (input.Length > Design.Sequence.maxInsertLyricsTextLength)
                {
                    // Text is cut to the same limit before and after the dialog, because the user
                    // can type past it.
                    input = input.Substring(0, Design.Sequence.maxInsertLyricsTextLength);
                }

                var dlg = new InsertLyricsDlg
                {
                    Owner = MainWindow,
                    DataContext = MusicalEditorVM,
                    Lyrics = input
                };
                // ShowDialog returns a nullable bool; cancel or close gives false or null, and
                // nothing is changed.
                if (dlg.ShowDialog() == true)
                {
                    var lyrics = dlg.Lyrics;
                    if (string.IsNullOrEmpty(lyrics))
                    {
                        return;
                    }
                    if (lyrics.Length > Design.Sequence.maxInsertLyricsTextLength)
                    {
                        lyrics = lyrics.Substring(0, Design.Sequence.maxInsertLyricsTextLength);
                    }

                    var note = activePart.FirstSelectedNote;
                    if (note is not null)
                    {
                        // Line breaks become spaces so the lines join into one space-separated
                        // string; "a\r\nb" becomes "a  b". Trim only removes spaces at the ends.
                        var result_string = lyrics.Replace("\r", " ").Replace("\n"," ").Trim();
                        if (string.IsNullOrEmpty(result_string))
                        {
                            return;
                        }

                        //選択したノートへの歌詞の反映中は処理をマスクする。
                        using (new SelectionNotifier(Sequence))
                        using (var trnsn = new Transaction(note.Sequence))
                        {
                            // The transaction's Result is taken from whether the lyrics could be
                            // set; the note selection is changed only on success.
                            trnsn.Result = note.SetLyricsAndResetPhonemes(result_string);
                            if (trnsn.Result)
                            {
                                // After a successful write, only G2paManagerTargetNote is selected
                                // and the view is told that the note selection changed.
                                WIVSMNote target = activePart.G2paManagerTargetNote;
                                if (target is not null)
                                {
                                    //歌詞を入力したノートを選択状態にする
                                    Sequence.SelectNoteAndDeselectOtherNotes(activePart, target);
                                    MusicalEditorVM.DoUpdateView(this, UpdateViewTypeFlag.NoteSelectionChanged, null);
                                }
                            }
                            else
                            {
                                MessageBoxDeliverer.GeneralError(Resources.MsgBox_Edit_Note_Error);
                            }
                        }
                    }
                }
            }
        }
    }
}
