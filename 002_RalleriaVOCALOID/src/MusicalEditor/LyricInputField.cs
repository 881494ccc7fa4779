using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Ralleria.VOCALOID.G2PA;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.MusicalEditor
{
    /// <summary>
    /// ピアノロールのノート上に開く歌詞の入力欄です。
    /// AI トラックでは歌詞の言語をリストから選べます。Enter・Tab かフォーカスが外れると確定し、Escape で取り消します。
    /// </summary>
    public class LyricInputField : UserControl
    {
        /// <summary>
        /// 歌詞を入力するテキストボックス
        /// </summary>
        public FloatingTextBox xTextBox { get; } = new FloatingTextBox();

        /// <summary>
        /// 歌詞の言語の一覧（AI トラックのみ表示）
        /// </summary>
        public ListBox xListBox { get; } = new ListBox();

        /// <summary>
        /// 歌詞を入れるノート
        /// </summary>
        public WIVSMNote Note { get; set; }

        /// <summary>
        /// 表示領域の高さ（最大サイズ保持用）
        /// </summary>
        public double ViewActualHeight { get; set; }

        private G2PAManagerLangID langID = (G2PAManagerLangID)(-1);

        /// <summary>
        /// MIDI トラックの歌詞の言語。設定すると言語の一覧は隠れる。
        /// </summary>
        public G2PAManagerLangID LangID
        {
            get => this.langID;
            set
            {
                this.langID = value;
                this.xListBox.ItemsSource = null;
                this.xListBox.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// AI トラックで選べる歌詞の言語。ノートの言語があればそれを、無ければ先頭を選んだ状態で表示する。
        /// </summary>
        public List<G2PAManagerLangID> LangIDs
        {
            get => this.xListBox.ItemsSource as List<G2PAManagerLangID> ?? new List<G2PAManagerLangID>();
            set
            {
                this.xListBox.ItemsSource = value;
                this.xListBox.Visibility = (value is { Count: > 1 }) ? Visibility.Visible : Visibility.Collapsed;
                if (value is { Count: > 0 })
                {
                    var noteLang = (G2PAManagerLangID)(this.Note?.LangID ?? -1);
                    this.xListBox.SelectedItem = value.Contains(noteLang) ? noteLang : value[0];
                    this.langID = (G2PAManagerLangID)this.xListBox.SelectedItem;
                }
            }
        }

        /// <summary>
        /// LostFocus 時の確定を止める（リストを操作している間）
        /// </summary>
        private bool isClosing;

        public LyricInputField()
        {
            this.Visibility = Visibility.Hidden;
            this.xListBox.Visibility = Visibility.Collapsed;
            this.xListBox.SelectionChanged += (sender, e) =>
            {
                if (this.xListBox.SelectedItem is G2PAManagerLangID selected)
                {
                    this.langID = selected;
                }
                // The text box keeps the focus, so typing continues after a language is chosen.
                if (this.Visibility == Visibility.Visible)
                {
                    Keyboard.Focus(this.xTextBox);
                }
            };

            // The view sizes the field to the text box alone, so the list hangs below it on a
            // canvas, which a StackPanel would have clipped away.
            var panel = new Canvas();
            panel.Children.Add(this.xTextBox);
            panel.Children.Add(this.xListBox);
            this.xTextBox.SizeChanged += (sender, e) => Canvas.SetTop(this.xListBox, e.NewSize.Height);
            this.Content = panel;

            this.xTextBox.MaxLength = Design.Sequence.maxLyricTextLength;
            this.xTextBox.KeyDown += this.OnKeyDown;
            this.xTextBox.AddHandler(LostKeyboardFocusEvent, new KeyboardFocusChangedEventHandler(this.OnLostKeyboardFocus), true);
        }

        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Enter:
                case Key.Tab:
                    this.SetLyrics();
                    this.Hide();
                    e.Handled = true;
                    break;
                case Key.Escape:
                    // Escape closes the field without changing the note.
                    this.Hide();
                    e.Handled = true;
                    break;
            }
        }

        private void OnLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Moving to the language list is part of the input, so it does not close the field.
            if (this.isClosing || e.NewFocus is DependencyObject d && (d == this.xListBox || d is ListBoxItem))
            {
                return;
            }
            this.SetLyrics();
            this.Hide();
        }

        /// <summary>
        /// 歌詞をノートに入れ、発音記号を作り直す。空白や変化のない入力ではノートを変えない。
        /// </summary>
        private void SetLyrics()
        {
            WIVSMNote note = this.Note;
            if (note?.Sequence is not WIVSMSequence sequence)
            {
                return;
            }
            string text = (this.xTextBox.Text ?? string.Empty).Trim();
            if (string.IsNullOrEmpty(text))
            {
                return;
            }
            int lang = (int)this.langID;
            if (text == (note.Lyric ?? string.Empty) && (lang < 0 || lang == note.LangID))
            {
                return;
            }
            using (var trans = new Transaction(sequence))
            {
                trans.Result = lang < 0 ? note.SetLyricsAndResetPhonemes(text) : note.SetLyricsAndResetPhonemes(text, lang);
            }
        }

        public void Hide()
        {
            this.isClosing = true;
            this.Note = null;
            this.xTextBox.Text = string.Empty;
            this.Visibility = Visibility.Hidden;
            this.isClosing = false;
        }
    }

    /// <summary>
    /// ピアノロールのノート上に開く発音記号の入力欄です。Enter・Tab かフォーカスが外れると確定し、Escape で取り消します。
    /// </summary>
    public class PhonemeInputTextBox : TextBox
    {
        /// <summary>
        /// 発音記号を入れるノート
        /// </summary>
        public WIVSMNote Note { get; set; }

        /// <summary>
        /// 表示領域の高さ（最大サイズ保持用）
        /// </summary>
        public double ViewActualHeight { get; set; }

        private bool isClosing;

        public PhonemeInputTextBox()
        {
            this.Visibility = Visibility.Hidden;
            this.MaxLength = Design.Sequence.maxPhonemeTextLength;
            this.GotFocus += (sender, e) =>
            {
                // Selection runs after the focus change so the click that gave focus does not
                // undo it.
                this.Dispatcher.InvokeAsync(() => this.SelectAll());
            };
            this.AddHandler(LostKeyboardFocusEvent, new KeyboardFocusChangedEventHandler(this.OnLostKeyboardFocus), true);
            this.KeyDown += this.OnKeyDown;
        }

        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Enter:
                case Key.Tab:
                    this.SetPhonemes();
                    this.Hide();
                    e.Handled = true;
                    break;
                case Key.Escape:
                    this.Hide();
                    e.Handled = true;
                    break;
            }
        }

        private void OnLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (this.isClosing)
            {
                return;
            }
            this.SetPhonemes();
            this.Hide();
        }

        /// <summary>
        /// 発音記号をノートに入れてロックする。空の入力ではロックを外して歌詞から作り直し、変化のない入力ではノートを変えない。
        /// </summary>
        private void SetPhonemes()
        {
            WIVSMNote note = this.Note;
            if (note?.Sequence is not WIVSMSequence sequence || note.Parent is null)
            {
                return;
            }
            string text = (this.Text ?? string.Empty).Trim();
            if (text == (note.Phonemes ?? string.Empty))
            {
                return;
            }
            using (var trans = new Transaction(sequence))
            {
                // Editing unlocks the note first, so that the set or the rebuild below takes effect.
                note.IsProtected = false;
                if (string.IsNullOrEmpty(text))
                {
                    trans.Result = note.SetLyricsAndResetPhonemes(note.Lyric);
                }
                else
                {
                    trans.Result = note.SetPhonemes(text);
                    if (trans.Result)
                    {
                        // Typed phonemes lock the note so they are not rebuilt, and the following
                        // note's phonemes are reset to fit the new ones.
                        note.IsProtected = true;
                        trans.Result = note.ResetPhonemes(note.Next);
                    }
                }
            }
        }

        public void Hide()
        {
            this.isClosing = true;
            this.Note = null;
            this.Text = string.Empty;
            this.Visibility = Visibility.Hidden;
            this.isClosing = false;
        }
    }
}
