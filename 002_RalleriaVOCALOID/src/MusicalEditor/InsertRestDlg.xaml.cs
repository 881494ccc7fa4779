/*
 * Modal dialog that asks for a rest length, defaulting to 480 and kept between 1 and 19200 with at
 * most five digits. Each keystroke is checked against the text it would produce. Non-matching
 * text, such as a paste, is rolled back to LastChangedText. The plus and minus buttons step by 480
 * through SetInsertRestText, which clamps the value and records it as the rollback point.
 * InsertRestValue gives the caller the parsed number, or 480 if the text does not parse.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Ralleria.VOCALOID.MusicalEditor
{
    public partial class InsertRestDlg : ModalDialogBase
    {
        #region field
        private const int InsertRestDef = 480;
        private const int InsertRestStep = 480;
        private const int valueMin = 1;
        private const int valueMax = 19200;
        #endregion

        #region event

        public static readonly DependencyProperty SongPositionTextProperty =
            DependencyProperty.Register("SongPositionText", typeof(string), typeof(InsertRestDlg));
        public static readonly DependencyProperty InsertRestStringProperty =
            DependencyProperty.Register("InsertRestString", typeof(string), typeof(InsertRestDlg));
        public static readonly DependencyProperty OkButtonEnabledProperty =
            DependencyProperty.Register("OkButtonEnabled", typeof(bool), typeof(InsertRestDlg));

        #endregion //event

        #region Regex
        /// <summary>
        /// Matches zero to five digits and nothing else. The empty string matches, so clearing the
        /// box is allowed while OK stays off.
        /// </summary>
        private readonly Regex InsertRestRegexNum = new("^[0-9]{0,5}$");
        #endregion //Regex

        #region property

        public string SongPositionText
        {
            get => (string)GetValue(SongPositionTextProperty);
            set => SetValue(SongPositionTextProperty, value);
        }

        public string InsertRestString
        {
            get => (string)GetValue(InsertRestStringProperty);
            set => SetValue(InsertRestStringProperty, value);
        }

        public bool OkButtonEnabled
        {
            get => (bool)GetValue(OkButtonEnabledProperty);
            set => SetValue(OkButtonEnabledProperty, value);
        }

        public int InsertRestValue
        {
            get
            {
                // An empty or unparsable string falls back to the default 480 rather than failing.
                if (!int.TryParse(this.InsertRestString, out int value))
                {
                    return InsertRestDef;
                }
                return value;
            }
        }

        /// <summary>
        /// Holds the last text that passed the regex or was set by SetInsertRestText; OnTextChanged
        /// restores it when a change does not match.
        /// </summary>
        protected string LastChangedText { get; set; } = string.Empty;
        #endregion

        #region constructor

        public InsertRestDlg()
        {
            InitializeComponent();

            SetInsertRestText(InsertRestDef);

            // フォーカスをTextBoxへ移動し全選択
            xTextBoxInsertRest.Focus();
            xTextBoxInsertRest.SelectAll();
        }

        #endregion

        #region publicMethod

        public void SetInsertRestText(int value)
        {
            // Stepping 480 down gives 0, which is clamped to 1, and 19200 plus 480 is held at
            // 19200.
            int newValue = Math.Clamp(value, valueMin, valueMax);
            string newString = newValue.ToString(CultureInfo.InvariantCulture);
            if (string.IsNullOrEmpty(newString))
            {
                newString = InsertRestDef.ToString(CultureInfo.InvariantCulture);
            }
            InsertRestString = newString;
            LastChangedText = newString;
        }
        #endregion

        #region eventHandler

        private void OnOkButtonClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void OnCancelButtonClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        /// <summary>
        /// +1/-1ボタンクリック
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnButtonPlusMinusClick(object sender, RoutedEventArgs e)
        {
            if (!int.TryParse(this.InsertRestString, out int value))
            {
                SetInsertRestText(InsertRestDef);
                return;
            }
            // Buttons are recognised by reference, and any other sender leaves the value
            // unchanged.
            if (sender.Equals(xInsertRestPlusButton))
            {
                value += InsertRestStep;
            }
            else if (sender.Equals(xInsertRestMinusButton))
            {
                value -= InsertRestStep;
            }
            else
            {
                return;
            }
            SetInsertRestText(value);
        }

        private void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            if (!sender.Equals(xTextBoxInsertRest))
            {
                return;
            }
            // Restoring Text raises TextChanged again. The inequality check stops that second pass
            // from reverting once more, and since the restored text normally matches, it lands in
            // the else branch.
            if (!this.InsertRestRegexNum.IsMatch(xTextBoxInsertRest.Text) && xTextBoxInsertRest.Text != LastChangedText)
            {
                xTextBoxInsertRest.Text = LastChangedText;
            }
            else
            {
                LastChangedText = xTextBoxInsertRest.Text;

                if (!int.TryParse(xTextBoxInsertRest.Text, out int value))
                {
                    OkButtonEnabled = false;
                    return;
                }
                // Five digits can still exceed the range, so 99999 matches the regex but keeps OK
                // disabled.
                OkButtonEnabled = value >= valueMin && value <= valueMax;
            }
        }

        private void OnPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (!sender.Equals(xTextBoxInsertRest))
            {
                return;
            }

            // Builds the text the keystroke would produce by replacing the selection with the
            // typed text. With 480 fully selected, typing 7 yields 7 and is allowed, while typing
            // a letter or a sixth digit is blocked.
            e.Handled = !this.InsertRestRegexNum.IsMatch(xTextBoxInsertRest.Text.Remove(xTextBoxInsertRest.SelectionStart, xTextBoxInsertRest.SelectionLength).Insert(xTextBoxInsertRest.SelectionStart, e.Text));
        }

        #endregion //eventHander
    }
}
