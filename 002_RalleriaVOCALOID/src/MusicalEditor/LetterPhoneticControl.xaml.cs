/*
 * Opens and closes the panel on title double-clicks and toggles a note's phoneme lock. The lock
 * button acts only on exactly one selected note of the active MIDI track, and unlocking also
 * recomputes the phonemes from the lyric.
 */
using System.Windows;
using System.Windows.Input;

namespace Ralleria.VOCALOID.MusicalEditor
{
    public partial class LetterPhoneticControl : ViewBase
    {
        /// <summary>
        /// Each access walks from the application's main window to the editor view model, so the
        /// sequence is read fresh every time.
        /// </summary>
        private MainWindow? MainWindow => Application.Current?.MainWindow as MainWindow;
        private MusicalEditorViewModel? MusicalEditorVM => this.MainWindow?.xMusicalEditorDiv?.DataContext as MusicalEditorViewModel;
        private Sequence? Sequence => this.MusicalEditorVM?.Sequence;

        /// <summary>
        /// Starts true; a double-click on the top title sets it false and one on the left title
        /// sets it true.
        /// </summary>
        public static readonly DependencyProperty IsOpenedProperty = DependencyProperty.Register(nameof(IsOpened), typeof(bool), typeof(LetterPhoneticControl), new PropertyMetadata(true, null));
        public bool IsOpened
        {
            get => (bool)this.GetValue(LetterPhoneticControl.IsOpenedProperty);
            set => this.SetValue(LetterPhoneticControl.IsOpenedProperty, value);
        }

        public LetterPhoneticControl()
        {
            InitializeComponent();
        }

        private void OnTopTitleMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            this.IsOpened = false;

            return;
        }

        private void OnLeftTitleMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            this.IsOpened = true;

            return;
        }

        private void OnClickPhonemeLock(object sender, RoutedEventArgs e)
        {

            if (Sequence?.ActiveMidiTrack is not { } track)
            {
                return;
            }
            var notes = track.SelectedNotes;

            if (notes.Count != 1)
            {
                return;
            }

            var note = notes[0];

            if (note == null)
            {
                return;
            }

            // The flag flip and any phoneme reset both happen inside this transaction's scope.
            using var trans = new Transaction(note.Sequence);
            note.IsProtected = !note.IsProtected;

            if (!note.IsProtected)
            {
                string lyricsText = note.Lyric;
                // For a chain note that is not melisma, the lyric's last character is dropped
                // first, so a three-character lyric is passed as its first two.
                if (!note.IsMelismaNote && note.IsChainNote)
                {
                    lyricsText = note.Lyric[..^1];
                }

                trans.Result = note.SetLyricsAndResetPhonemes(lyricsText, note.LangID);
                _ = trans.Result;

            }
        }

    }
}
