/*
 * Writes typed phonemes into the note first selected when focus arrived, committing on Enter and
 * again on focus loss; Escape restores the selected note's phonemes. Writing first clears the
 * note's protection. Empty text then regenerates the phonemes from the lyric; other text is
 * stored, the note is protected and the next note is reset.
 */
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.MusicalEditor
{
    public partial class PhoneticSymbolTextBox : TextBox
    {
        public PhoneticSymbolTextBox()
        {
            // No spare character as in the lyric box; MaxLength alone limits the text.
            this.MaxLength = Design.Sequence.maxPhonemeTextLength;

            this.GotFocus += (object? sender, RoutedEventArgs? e) =>
            {
                this.hasFocus = true;

                this.targetNote = Sequence?.FirstSelectedNote;

                this.Dispatcher.InvokeAsync(() =>
                {
                    Task.Delay(0);
                    (sender as TextBox)?.SelectAll();
                });
            };

            this.LostFocus += (object? sender, RoutedEventArgs? e) =>
            {
                this.OnLostFocus();
            };

            this.KeyDown += this.OnKeyDown;
        }

        /// <summary>
        /// Static because they depend only on the application's main window, not on this instance.
        /// </summary>
        private static MainWindow? MainWindow => Application.Current?.MainWindow as MainWindow;

        private static MusicalEditorViewModel? MusicalEditorVM => MainWindow?.xMusicalEditorDiv?.DataContext as MusicalEditorViewModel;

        private static Sequence? Sequence => MusicalEditorVM?.Sequence;


        private WIVSMNote? targetNote;
        private bool hasFocus = false;
        private string nextText = string.Empty;
        private bool hasNextText = false;


        public void SetText(string? text)
        {
            if (this.hasFocus == true)
            {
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
            static void SetFocusTrackBody()
            {
                MainWindow?.xTrackEditorDiv?.xTrackEditorDivision?.xTrackView?.Focus();
            }

            if (e?.Key is Key.Return or Key.Enter)
            {
                // The focus move below triggers OnLostFocus, which calls SetPhonemesToSequence
                // again; a value already stored then matches and returns early.
                if (this.targetNote != null)
                {
                    SetPhonemesToSequence(this.targetNote, this.Text);
                }

                SetFocusTrackBody();
            }
            else if (e?.Key is Key.Escape)
            {
                this.Text = Sequence?.FirstSelectedNote?.Phonemes ?? string.Empty;

                SetFocusTrackBody();
            }
        }

        private void OnLostFocus()
        {
            if (this.targetNote != null)
            {
                SetPhonemesToSequence(this.targetNote, this.Text);
            }

            this.hasFocus = false;

            this.targetNote = null;

            if (this.hasNextText)
            {
                this.Text = this.nextText;
                this.nextText = string.Empty;
                this.hasNextText = false;
            }
        }

        private static void SetPhonemesToSequence(WIVSMNote note, string text)
        {
            if (Sequence is not { } seq || note is not { Parent: { } parent })
            {
                return;
            }

            // Created before the unchanged-text check, so it is disposed on every later return.
            using var ntf = new SelectionNotifier(seq);

            var eText = text ?? string.Empty;
            // A null phoneme string counts as empty; unchanged text leaves the note untouched,
            // protection included.
            if (text == (note.Phonemes ?? string.Empty))
            {
                return;
            }

            using var trans = new Transaction(seq);
            // Protection is lifted inside the transaction before any edit; the empty-text path
            // leaves it off.
            if (note.IsProtected)
            {
                note.IsProtected = false;
            }

            trans.Result = false;
            if (string.IsNullOrEmpty(eText))
            {
                trans.Result = note.SetLyricsAndResetPhonemes(note.Lyric);
                if (!trans.Result)
                {
                    return;
                }
            }
            else if (parent.Parent != null)
            {
                // Typed phonemes are stored only when the note's parent has a parent of its own;
                // otherwise the note just loses its protection.
                trans.Result = note.SetPhonemes(eText);
                if (!trans.Result)
                {
                    return;
                }

                // The note is marked protected only after SetPhonemes succeeds. ResetPhonemes is
                // then called with the following note, and its result becomes the transaction's
                // Result.
                note.IsProtected = true;
                trans.Result = note.ResetPhonemes(note.Next);
                _ = trans.Result;
            }
        }
    }
}
