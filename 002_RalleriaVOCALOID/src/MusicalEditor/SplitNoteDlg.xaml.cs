/*
 * Dialog that collects the options for splitting notes: a split length, a base position, a
 * phonetic-symbol strategy with an optional specific symbol, a symbol-protection flag and a
 * transpose amount. The constructor loads each option from UserSettings, and OnOkButtonClick
 * writes them all back after setting DialogResult. Changes to the length, the strategy, the symbol
 * and the transpose text go through property-changed callbacks into UpdateOkButtonEnabled. That
 * method enables OK only when CanSplitNotes holds for the given notes and the symbol and transpose
 * inputs are valid. Transpose input is held inside TransposableRange by clamping, by keystroke
 * filtering and by the OK check.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Ralleria.VOCALOID.Design.Job;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.MusicalEditor
{
    // Classes --------------------------------------------------------------------------------

    /// <summary>
    /// 音符分割ダイアログ
    /// </summary>
    public partial class SplitNoteDlg : ModalDialogBase
    {
        // Private Fields -------------------------------------

        private readonly List<Ralleria.VOCALOID.VSM.WIVSMNote> notes;

        // Public Properties -------------------------------------

        /// <summary>
        /// 分割リスト
        /// </summary>
        public static readonly DependencyProperty SplittingLengthsProperty = DependencyProperty.Register(
            nameof(SplittingLengths),
            typeof(List<SplitNoteInfo.NoteSplittingLength>),
            typeof(SplitNoteDlg),
            new PropertyMetadata(Enum.GetValues<SplitNoteInfo.NoteSplittingLength>().ToList()));

        /// <summary>
        /// 現在の分割リスト
        /// </summary>
        public static readonly DependencyProperty SelectedSplittingLengthProperty = DependencyProperty.Register(
            nameof(SelectedSplittingLength),
            typeof(SplitNoteInfo.NoteSplittingLength),
            typeof(SplitNoteDlg),
            new PropertyMetadata(SplitNoteInfo.NoteSplittingLength.ThirtySecond, (d, e) => {
                // WPF passes the object whose value changed; anything other than this dialog is
                // ignored.
                if (d is not SplitNoteDlg owner)
                {
                    return;
                }

                if (e.NewValue is not SplitNoteInfo.NoteSplittingLength)
                {
                    return;
                }
                // A new length changes how many ticks each note loses, so both the alert and the
                // OK state are recomputed from CanSplitNotes.
                owner.UpdateAlertTextVisibility();
                owner.UpdateOkButtonEnabled();
            }));

        /// <summary>
        /// 分割リスト
        /// </summary>
        public static readonly DependencyProperty SplittingBasePositionsProperty = DependencyProperty.Register(
            nameof(SplittingBasePositions),
            typeof(List<SplitNoteInfo.NoteSplittingBasePosition>),
            typeof(SplitNoteDlg),
            new PropertyMetadata(Enum.GetValues<SplitNoteInfo.NoteSplittingBasePosition>().ToList()));

        /// <summary>
        /// 現在の分割リスト
        /// </summary>
        public static readonly DependencyProperty SelectedSplittingBasePositionProperty = DependencyProperty.Register(
            nameof(SelectedSplittingBasePosition),
            typeof(SplitNoteInfo.NoteSplittingBasePosition),
            typeof(SplitNoteDlg),
            new PropertyMetadata(SplitNoteInfo.NoteSplittingBasePosition.NoteOn));

        /// <summary>
        /// 発音記号分割リスト
        /// </summary>
        public static readonly DependencyProperty PhoneticSymbolsSplittingStrategiesProperty = DependencyProperty.Register(
            nameof(PhoneticSymbolsSplittingStrategies),
            typeof(List<SplitNoteInfo.PhoneticSymbolsSplittingStrategy>),
            typeof(SplitNoteDlg),
            new PropertyMetadata(new List<SplitNoteInfo.PhoneticSymbolsSplittingStrategy>()
            {
                SplitNoteInfo.PhoneticSymbolsSplittingStrategy.Melisma,
                SplitNoteInfo.PhoneticSymbolsSplittingStrategy.Vowel,
                SplitNoteInfo.PhoneticSymbolsSplittingStrategy.SpecificPhoneme
            }));

        /// <summary>
        /// 現在の発音記号分割リスト
        /// </summary>
        public static readonly DependencyProperty SelectedPhoneticSymbolsSplittingStrategyProperty = DependencyProperty.Register(
            nameof(SelectedPhoneticSymbolsSplittingStrategy),
            typeof(SplitNoteInfo.PhoneticSymbolsSplittingStrategy),
            typeof(SplitNoteDlg),
            new PropertyMetadata(SplitNoteInfo.PhoneticSymbolsSplittingStrategy.Melisma, (d, e) => {
                if (d is not SplitNoteDlg owner)
                {
                    return;
                }

                if (e.NewValue is not SplitNoteInfo.PhoneticSymbolsSplittingStrategy stragety)
                {
                    return;
                }
                // The symbol text box is editable only for SpecificPhoneme. The constructor sets
                // the same flag directly, because this callback runs only when the value differs
                // from the default Melisma.
                owner.xTextBoxOptionalPhoneticSymbol.IsEnabled = stragety == SplitNoteInfo.PhoneticSymbolsSplittingStrategy.SpecificPhoneme;

                owner.UpdateOkButtonEnabled();
            }));

        /// <summary>
        /// 任意の発音記号
        /// </summary>
        public static readonly DependencyProperty SpecificPhoneticSymbolProperty = DependencyProperty.Register(
            nameof(SpecificPhoneticSymbol),
            typeof(string),
            typeof(SplitNoteDlg),
            new PropertyMetadata((d, e) =>
            {
                if (d is not SplitNoteDlg owner)
                {
                    return;
                }

                // Only string values reach UpdateOkButtonEnabled; a null new value returns without
                // calling it.
                if (e.NewValue is not string)
                {
                    return;
                }
                owner.UpdateOkButtonEnabled();
            }));


        /// <summary>
        /// 発音記号保護の有無
        /// </summary>
        public static readonly DependencyProperty ShouldProtectSymbolProperty =
            DependencyProperty.Register(nameof(ShouldProtectSymbol), typeof(bool), typeof(SplitNoteDlg));

        /// <summary>
        /// 移調量
        /// </summary>
        public static readonly DependencyProperty TransposeNoteStringProperty = DependencyProperty.Register(
            nameof(TransposeNoteString),
            typeof(string),
            typeof(SplitNoteDlg),
            new PropertyMetadata((d, e) =>
            {
                if (d is not SplitNoteDlg owner)
                {
                    return;
                }

                if (e.NewValue is not string)
                {
                    return;
                }
                // Every edit of the transpose text re-runs validation, which parses it and
                // range-checks it.
                owner.UpdateOkButtonEnabled();
            }));

        /// <summary>
        /// The lists the three combo boxes offer.
        /// </summary>
        public List<SplitNoteInfo.NoteSplittingLength> SplittingLengths => (List<SplitNoteInfo.NoteSplittingLength>)GetValue(SplittingLengthsProperty);

        /// <summary>
        /// Defaults to every value of NoteSplittingBasePosition.
        /// </summary>
        public List<SplitNoteInfo.NoteSplittingBasePosition> SplittingBasePositions => (List<SplitNoteInfo.NoteSplittingBasePosition>)GetValue(SplittingBasePositionsProperty);

        /// <summary>
        /// Defaults to a fixed list of three strategies: Melisma, Vowel and SpecificPhoneme.
        /// </summary>
        public List<SplitNoteInfo.PhoneticSymbolsSplittingStrategy> PhoneticSymbolsSplittingStrategies => (List<SplitNoteInfo.PhoneticSymbolsSplittingStrategy>)GetValue(PhoneticSymbolsSplittingStrategiesProperty);

        public SplitNoteInfo.NoteSplittingLength SelectedSplittingLength
        {
            get => (SplitNoteInfo.NoteSplittingLength)GetValue(SelectedSplittingLengthProperty);
            // The setter is private, but SetValue on SelectedSplittingLengthProperty can still
            // change the value, and that also raises the callback.
            private set => SetValue(SelectedSplittingLengthProperty, value);
        }

        public SplitNoteInfo.NoteSplittingBasePosition SelectedSplittingBasePosition
        {
            get => (SplitNoteInfo.NoteSplittingBasePosition)GetValue(SelectedSplittingBasePositionProperty);
            private set => SetValue(SelectedSplittingBasePositionProperty, value);
        }

        public SplitNoteInfo.PhoneticSymbolsSplittingStrategy SelectedPhoneticSymbolsSplittingStrategy
        {
            get => (SplitNoteInfo.PhoneticSymbolsSplittingStrategy)GetValue(SelectedPhoneticSymbolsSplittingStrategyProperty);
            private set => SetValue(SelectedPhoneticSymbolsSplittingStrategyProperty, value);
        }

        /// <summary>
        /// 選択中の発音記号
        /// </summary>
        public string SpecificPhoneticSymbol
        {
            get => (string)GetValue(SpecificPhoneticSymbolProperty);
            private set => SetValue(SpecificPhoneticSymbolProperty, value);
        }

        public bool ShouldProtectSymbol
        {
            get => (bool)GetValue(ShouldProtectSymbolProperty);
            private set => SetValue(ShouldProtectSymbolProperty, value);
        }

        /// <summary>
        /// Holding the raw text lets partial input exist; UpdateOkButtonEnabled decides whether it
        /// is a usable number.
        /// </summary>
        string TransposeNoteString
        {
            get => (string)GetValue(TransposeNoteStringProperty);
            set => SetValue(TransposeNoteStringProperty, value);
        }

        public int TransposedAmount
        {
            get
            {
                // Text that does not parse, such as an empty string or a lone sign, yields
                // SplitNote.TransposeNoteDefaultValue. Parsed text is returned without a range
                // check.
                if (!int.TryParse(TransposeNoteString, out int amount))
                {
                    return SplitNote.TransposeNoteDefaultValue;
                }

                return amount;
            }

            set
            {
                // Writing clamps into TransposableRange and formats with the invariant culture, so
                // the +1 and -1 buttons stop at the bounds: Max + 1 is written back as Max.
                TransposeNoteString = TransposableRange.Clamp(value).ToString(CultureInfo.InvariantCulture);
            }
        }


        public static readonly DependencyProperty OkButtonEnabledProperty = DependencyProperty.Register(
            nameof(OkButtonEnabled),
            typeof(bool),
            typeof(SplitNoteDlg));

        /// <summary>
        /// 「OK」ボタンが有効か
        /// </summary>
        public bool OkButtonEnabled
        {
            get => (bool)GetValue(OkButtonEnabledProperty);
            set => SetValue(OkButtonEnabledProperty, value);
        }

        public static readonly DependencyProperty AlertVisibilityProperty = DependencyProperty.Register(
            nameof(AlertVisibility),
            typeof(Visibility),
            typeof(SplitNoteDlg));

        public Visibility AlertVisibility
        {
            get => (Visibility)GetValue(AlertVisibilityProperty);
            set => SetValue(AlertVisibilityProperty, value);
        }

        bool CanSplitNotes
        {
            get
            {
                // Without a note list nothing can be split, so the alert shows and OK stays
                // disabled.
                if (notes == null)
                {
                    return false;
                }
                var splittingLength = SplitNoteInfo.SplittingLengthToTick(SelectedSplittingLength);
                // Every note must keep at least MinimumSplitNoteDuration ticks after one split
                // length is taken off, and a null entry fails. For example, with a split length of
                // 120 ticks a note of 200 ticks leaves 80, which passes only if the minimum is 80
                // or less. An empty list passes because Any finds nothing.
                return !notes.Any(x => x == null || x.DurationTick - splittingLength < SplitNote.MinimumSplitNoteDuration);
            }
        }

        // Public Methods  -------------------------------------

        public SplitNoteDlg(List<Ralleria.VOCALOID.VSM.WIVSMNote> notes)
        {
            // InitializeComponent must run first so that xTextBoxOptionalPhoneticSymbol exists
            // before the strategy callback and the line below touch it.
            InitializeComponent();
            this.notes = notes;
            SelectedSplittingLength = UserSettings.Instance.MusicalSplitNoteLength;
            SelectedSplittingBasePosition = UserSettings.Instance.MusicalSplitNoteBasePosition;
            SelectedPhoneticSymbolsSplittingStrategy = UserSettings.Instance.MusicalSplitNoteSymbolSplit;
            // Set directly because the strategy callback does not fire when the saved value equals
            // the default Melisma.
            xTextBoxOptionalPhoneticSymbol.IsEnabled = SelectedPhoneticSymbolsSplittingStrategy == SplitNoteInfo.PhoneticSymbolsSplittingStrategy.SpecificPhoneme;
            SpecificPhoneticSymbol = UserSettings.Instance.MusicalSplitNoteSpecificSymbol;
            ShouldProtectSymbol = UserSettings.Instance.MusicalSplitNoteProtection;
            // Goes through the clamping setter, so an out-of-range saved amount is pulled into
            // TransposableRange.
            TransposedAmount = UserSettings.Instance.MusicalSplitNoteTranspose;
            // Both updates run explicitly at the end. Callbacks that fired earlier ran while later
            // properties were still unset, and no callback fires for values equal to their
            // defaults.
            UpdateAlertTextVisibility();
            UpdateOkButtonEnabled();
        }

        void UpdateAlertTextVisibility()
        {
            // Hidden rather than Collapsed keeps the alert's layout space, so the dialog does not
            // resize when the alert toggles.
            AlertVisibility = CanSplitNotes ? Visibility.Hidden : Visibility.Visible;
        }

        void UpdateOkButtonEnabled()
        {
            // Starts false, and the finally block writes it on every path, so each early return
            // leaves OK disabled.
            bool enabled = false;

            try
            {
                if(!CanSplitNotes)
                {
                    return;
                }
                // The specific symbol must be non-empty and have no leading or trailing
                // whitespace, so " a" or "a " is rejected. Other strategies ignore the symbol.
                if (SelectedPhoneticSymbolsSplittingStrategy == SplitNoteInfo.PhoneticSymbolsSplittingStrategy.SpecificPhoneme
                    && (string.IsNullOrEmpty(SpecificPhoneticSymbol) || SpecificPhoneticSymbol.Trim() != SpecificPhoneticSymbol))
                {
                    return;
                }
                // The raw text is checked again here because TransposedAmount would hide an
                // unparsable entry behind its default value.
                if (!int.TryParse(TransposeNoteString, out int amount) || !TransposableRange.Contains(amount))
                {
                    return;
                }
                enabled = true;
            }
            finally
            {
                OkButtonEnabled = enabled;
            }
        }

        void OnOkButtonClick(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a WPF window shown with ShowDialog. The rest of this
            // handler still runs and saves every option, so the dialog opens with them next time.
            DialogResult = true;
            UserSettings.Instance.RegisterMusicalSplitNoteLength(SelectedSplittingLength);
            UserSettings.Instance.RegisterMusicalSplitNoteBasePosition(SelectedSplittingBasePosition);
            UserSettings.Instance.RegisterMusicalSplitNoteSymbolSplit(SelectedPhoneticSymbolsSplittingStrategy);
            UserSettings.Instance.RegisterMusicalSplitNoteSpecificSymbol(SpecificPhoneticSymbol);
            UserSettings.Instance.RegisterMusicalSplitNoteProtection(ShouldProtectSymbol);
            // Saves the parsed transpose amount, or the default if the text does not parse.
            UserSettings.Instance.RegisterMusicalSplitNoteTranspose(TransposedAmount);
        }

        void OnCancelButtonClick(object sender, RoutedEventArgs e)
        {
            // Nothing is registered on cancel, so the stored settings keep the values read at
            // open.
            DialogResult = false;
        }

        private void OnTransposeNotePlusOneButtonClick(object sender, RoutedEventArgs e)
        {
            // Reads through the fallback in TransposedAmount and writes through its clamp.
            // Unparsable text therefore becomes default + 1, and a value already at Max stays at
            // Max.
            TransposedAmount += 1;
        }

        private void OnTransposeNoteMinusOneButtonClick(object sender, RoutedEventArgs e)
        {
            TransposedAmount -= 1;
        }

        void TextBoxTransposeNote_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (sender is not TextBox textBox)
            {
                return;
            }
            if (textBox.Text is not string str)
            {
                return;
            }
            // Builds the text as it would look after this keystroke, with the selection replaced
            // by the typed text. For example, "1" with the caret at the end plus a typed "2" gives
            // "12".
            var afterTransposeNote = str.Remove(
                textBox.SelectionStart,
                textBox.SelectionLength).Insert(
                textBox.SelectionStart,
                e.Text);
            if (SplitNote.TransposedAmountRegexPattern.IsMatch(afterTransposeNote))
            {
                // 通過可能な文字列の場合は範囲を確認
                if (!int.TryParse(afterTransposeNote, out int amount))
                { return; }
                // Text that matches, parses and is in range lets the keystroke through.
                if (TransposableRange.Contains(amount)) { return; }
            }

            // 通過しない文字列の場合は入力を取り消す
            e.Handled = true;
        }

        /// <summary>
        /// Inclusive bounds taken from SplitNote. The setter's clamp, the OK check and the
        /// keystroke filter all use them, so the three agree.
        /// </summary>
        private static class TransposableRange
        {
            public static int Min => SplitNote.MinimumTransposeNote;
            public static int Max => SplitNote.MaximumTransposeNote;

            public static bool Contains(int amount)
            {
                return Min <= amount && amount <= Max;
            }

            public static int Clamp(int amount)
            {
                return Math.Clamp(amount, Min, Max);
            }
        }
    }
}
