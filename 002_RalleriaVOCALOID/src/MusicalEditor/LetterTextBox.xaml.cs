/*
 * Writes the edited lyric into the note that was first selected when the box gained focus. Enter
 * and focus loss both commit through ConfirmLyrics, which enforces the length limit, trims the
 * text and skips unchanged lyrics; Escape restores the note's lyric. While the box has focus,
 * SetText holds outside updates back and applies them after the commit, so they don't overwrite
 * typing.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Ralleria.VOCALOID.Properties;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.MusicalEditor
{
    public partial class LetterTextBox : EnableIMETextBox
    {
        public LetterTextBox()
        {
            // One above the lyric limit, so typing can go over by one character, which
            // ConfirmLyrics then cuts back with a warning.
            this.MaxLength = Design.Sequence.maxLyricTextLength + 1;

            this.GotFocus += this.OnGotFocus;
            this.LostFocus += this.OnLostFocus;
            this.KeyDown += this.OnKeyDown;
            this.TextChanged += this.OnTextChanged;
        }

        private MainWindow? MainWindow => Application.Current?.MainWindow as MainWindow;
        private MainViewModel? MainVM => (this.MainWindow)?.DataContext as MainViewModel;

        private Sequence? Sequence => this.MainVM?.Sequence;
        private WIVSMSequence? VSMSequence => this.MainVM?.VSMSequence;

        /// <summary>
        /// Captured on focus, so a commit reaches the note being edited even if the selection
        /// changes meanwhile.
        /// </summary>
        private WIVSMNote? targetNote;
        private bool hasFocus = false;
        private string nextText = string.Empty;
        private bool hasNextText = false;


        public void SetText(string? text)
        {
            if (this.hasFocus == true)
            {
                // Applied in OnLostFocus only after ConfirmLyrics has run.
                this.nextText = text ?? string.Empty;
                this.hasNextText = true;
            }
            else
            {
                this.Text = text;
            }
        }

        private void OnKeyDown(object sender, KeyEventArgs? e)
        {
            void SetFocusTrackBody()
            {
                this.MainWindow?.xTrackEditorDiv?.xTrackEditorDivision?.xTrackView?.Focus();
            }

            if (e?.Key is Key.Return or Key.Enter)
            {
                // The focus move below raises LostFocus; if this commit stored the text, the
                // second ConfirmLyrics finds the lyric unchanged and writes nothing.
                this.ConfirmLyrics();

                SetFocusTrackBody();
            }
            else if (e?.Key is Key.Escape)
            {
                this.Text = this.Sequence?.FirstSelectedNote?.Lyric ?? string.Empty;

                SetFocusTrackBody();
            }
        }

        /// <summary>
        /// Line breaks become spaces, so a pasted "a\r\nb" turns into "a  b" with two spaces; only
        /// the outer spaces are trimmed later.
        /// </summary>
        private void OnTextChanged(object? sender, TextChangedEventArgs e)
        {
            // 改行文字がReplaceによって削除され、TextChangedがもう一度起動された時点にはe.Changeは役に立たないので、直接Replaceしたテキストを使用している
            this.Text = this.Text.Replace("\r", " ", StringComparison.InvariantCulture).Replace("\n", " ", StringComparison.InvariantCulture);
        }

        private void OnGotFocus(object? sender, RoutedEventArgs? e)
        {
            this.hasFocus = true;

            this.targetNote = this.Sequence?.FirstSelectedNote;

            // Queued on the dispatcher so the select-all runs after the focus event finishes.
            this.Dispatcher.InvokeAsync(() =>
            {
                Task.Delay(0);
                (sender as TextBox)?.SelectAll();
            });
        }

        private void OnLostFocus(object? sender, RoutedEventArgs? e)
        {
            this.ConfirmLyrics();

            this.hasFocus = false;

            this.targetNote = null;

            if (this.hasNextText)
            {
                this.Text = this.nextText;
                this.nextText = string.Empty;
                this.hasNextText = false;
            }
        }

        private void ConfirmLyrics()
        {
            // IMEで入力した場合や
            // 最大文字数を超えたテキストをペーストなどをされた場合などをハンドルするため

            if (this.Text.Length > Design.Sequence.maxLyricTextLength)
            {
                this.Text = this.Text[..Design.Sequence.maxLyricTextLength];

                MessageBoxDeliverer.GeneralWarning(string.Format(CultureInfo.InvariantCulture, Properties.Resources.MsgBox_TooManyCharacters_Warning, Design.Sequence.maxLyricTextLength));
            }

            // 歌詞テキストの前後のスペースは除去
            this.Text = this.Text.Trim();

            // ノート上での編集終了時
            if (string.IsNullOrEmpty(this.Text) == false)
            {
                if (this.targetNote != null)
                {
                    this.SetLyricsToSequence(this.targetNote, this.Text);
                }
            }
            else
            {
                // Text that is empty after trimming is never written; the box reverts to the
                // target note's lyric, or to null when no note was captured.
                this.Text = this.targetNote?.Lyric;
            }
        }

        private void SetLyricsToSequence(WIVSMNote note, string text)
        {
            // Skipped when there is no VSM sequence or when the note has no Parent.
            if (this.VSMSequence is not { } vsm || note is not { Parent: not null })
            {
                return;
            }

            // 歌詞に変化がない場合は再設定をしない。

            var eText = text ?? string.Empty;
            if (eText == (note.Lyric ?? string.Empty))
            {
                return;
            }

            // One Transaction wraps SetLyricsAndResetPhonemes, and that call's result becomes the
            // transaction's Result.
            using var trans = new Transaction(vsm);
            trans.Result = note.SetLyricsAndResetPhonemes(eText);
            _ = trans.Result;
        }
    }
}
