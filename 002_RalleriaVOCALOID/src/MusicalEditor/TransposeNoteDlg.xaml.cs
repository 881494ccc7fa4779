/*
 * Dialog for entering a transpose amount between -24 and 24. OnPreviewTextInput cancels keystrokes
 * whose result would not match TransposeNoteRegexNum. OnTextChanged reverts other failing changes
 * to LastChangedText and enables OK only for a non-zero number in range. The constructor and the
 * plus/minus buttons go through SetTransposeNoteText, which clamps the value and keeps
 * LastChangedText in step. OK saves TransposeValue to UserSettings.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Ralleria.VOCALOID.MusicalEditor
{
    // Classes --------------------------------------------------------------------------------

    /// <summary>
    /// 移調ダイアログ
    /// </summary>
    public partial class TransposeNoteDlg : ModalDialogBase
    {
        // Definition variables -------------------------------

        private const int TransposeStepDef = 2;

        private const int TransposeStep = 1;

        /// <summary>
        /// An octave button moves by 12, so 20 plus an octave gives 32, which SetTransposeNoteText
        /// clamps to 24.
        /// </summary>
        private const int TransposeOctaveStep = 12;

        private const int valueMin = -24;

        private const int valueMax = 24;

        /// <summary>
        /// Matches an optional '+' or '-' followed by at most two digits. An empty string or a lone
        /// sign also matches, while "123" or "--1" does not.
        /// </summary>
        private readonly Regex TransposeNoteRegexNum = new Regex("^[0-9]{0,2}$|^-[0-9]{0,2}$|^\\+[0-9]{0,2}$");

        /// <summary>
        /// The last text that passed OnTextChanged, restored when a later change fails the pattern.
        /// </summary>
        protected string LastChangedText { get; set; } = string.Empty;

        // Definition properties -------------------------------

        public static readonly DependencyProperty TransposeNoteStringProperty = DependencyProperty.Register(
            nameof(TransposeNoteString),
            typeof(string),
            typeof(TransposeNoteDlg));

        /// <summary>
        /// 移調量
        /// </summary>
        public string TransposeNoteString
        {
            get => (string)GetValue(TransposeNoteStringProperty);
            set => SetValue(TransposeNoteStringProperty, value);
        }

        public static readonly DependencyProperty OkButtonEnabledProperty = DependencyProperty.Register(
            nameof(OkButtonEnabled),
            typeof(bool),
            typeof(TransposeNoteDlg));

        /// <summary>
        /// 「OK」ボタンが有効か
        /// </summary>
        public bool OkButtonEnabled
        {
            get => (bool)GetValue(OkButtonEnabledProperty);
            set => SetValue(OkButtonEnabledProperty, value);
        }

        public int TransposeValue
        {
            get
            {                
                // Unparsable text, such as an empty string or a lone sign, falls back to the saved
                // setting.
                if (!int.TryParse(TransposeNoteString, out int amount))
                {
                    return UserSettings.Instance.MusicalTransposeNote;
                }

                return amount;
            }
        }

        // Public Methods  -------------------------------------

        public TransposeNoteDlg()
        {
            InitializeComponent();
            SetTransposeNoteText(UserSettings.Instance.MusicalTransposeNote);
            xTextBoxTransposeNote.Focus();
            xTextBoxTransposeNote.SelectAll();
        }

        public void SetTransposeNoteText(int value)
        {
            // Clamps to -24..24 before formatting, so values from the buttons or the saved setting
            // stay in range.
            value = Math.Clamp(value, valueMin, valueMax);
            string text = value.ToString(System.Globalization.CultureInfo.InvariantCulture);
            if (string.IsNullOrEmpty(text))
            {
                text = TransposeStepDef.ToString(System.Globalization.CultureInfo.InvariantCulture);
            }
            TransposeNoteString = text;
            // Kept equal to the shown text so that OnTextChanged treats it as the accepted state.
            LastChangedText = text;
        }

        void OnOkButtonClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            UserSettings.Instance.RegisterMusicalTransposeNote(TransposeValue);
        }

        void OnCancelButtonClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void OnButtonPlusMinusClick(object sender, RoutedEventArgs e)
        {
            // When the text cannot be parsed, the buttons reset it to the saved setting instead of
            // stepping.
            if (!int.TryParse(TransposeNoteString, out int transposeValue))
            {
                SetTransposeNoteText(UserSettings.Instance.MusicalTransposeNote);
                return;
            }

            if (sender.Equals(xTransposeNotePlusButton))
            {
                transposeValue += TransposeStep;
            }
            else if (sender.Equals(xTransposeNoteMinusButton))
            {
                transposeValue -= TransposeStep;
            }
            else if (sender.Equals(xTransposeNotePlusOctaveButton))
            {
                transposeValue += TransposeOctaveStep;
            }
            else if (sender.Equals(xTransposeNoteMinusOctaveButton))
            {
                transposeValue -= TransposeOctaveStep;
            }
            else
            {
                // Any other sender changes nothing.
                return;
            }
            SetTransposeNoteText(transposeValue);
        }

        private void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            if (!sender.Equals(xTextBoxTransposeNote))
            {
                return;
            }

            // Catches changes that do not arrive through PreviewTextInput. The inequality check
            // lets the restored text pass when the revert raises TextChanged again.
            if (!TransposeNoteRegexNum.IsMatch(xTextBoxTransposeNote.Text)
                && xTextBoxTransposeNote.Text != LastChangedText)
            {
                xTextBoxTransposeNote.Text = LastChangedText;
                return;
            }

            LastChangedText = xTextBoxTransposeNote.Text;

            if (!int.TryParse(xTextBoxTransposeNote.Text, out int value))
            {
                OkButtonEnabled = false;
                return;
            }

            // Zero is rejected along with out-of-range values, so "0", or "-30" (which matches the
            // pattern), leaves OK disabled.
            OkButtonEnabled = value >= valueMin && value <= valueMax && value != 0;
        }

        private void OnPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (!sender.Equals(xTextBoxTransposeNote))
            {
                return;
            }

            // Cancels the keystroke if the text, with the selection replaced by it, would fail the
            // pattern, e.g. typing a third digit after "12".
            e.Handled =
                !TransposeNoteRegexNum.IsMatch(
                    xTextBoxTransposeNote.Text.Remove(
                        xTextBoxTransposeNote.SelectionStart,
                        xTextBoxTransposeNote.SelectionLength).Insert(
                        xTextBoxTransposeNote.SelectionStart,
                        e.Text));
        }
    }
}
