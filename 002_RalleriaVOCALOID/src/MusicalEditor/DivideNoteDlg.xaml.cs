/*
 * Modal dialog that picks how many equal pieces to divide the given notes into. The count must
 * stay between 2 and 50, and any count that would make a piece shorter than MinLength is refused.
 * Keystrokes are filtered as they are typed, and the plus and minus buttons step the count through
 * SetDivideNoteText. Every text change re-checks the range and the per-note length, and the result
 * drives the OK button and the alert through dependency properties. The caller reads the outcome
 * from DialogResult.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.MusicalEditor
{
    public partial class DivideNoteDlg : ModalDialogBase
    {
        #region field
        /// <summary>
        /// The caller's list reference is kept, so CheckDivide sees any later changes to that list.
        /// </summary>
        private readonly List<WIVSMNote> Notes;

        private const int DivideNoteDef = 2;
        private const int ValueMin = 2;
        private const int ValueMax = 50;
        /// <summary>
        /// Smallest allowed length of one piece, in the same units as AbsEndTick minus AbsPosTick.
        /// </summary>
        private const int MinLength = 30;
        #endregion

        #region event

        /// <summary>
        /// These properties are registered without metadata, so OkButtonEnabled starts false,
        /// AlertVisibility starts Visible and DivideNoteString starts null until code sets them.
        /// </summary>
        public static readonly DependencyProperty DivideNoteStringProperty =
            DependencyProperty.Register("DivideNoteString", typeof(string), typeof(DivideNoteDlg));
        public static readonly DependencyProperty OkButtonEnabledProperty =
            DependencyProperty.Register("OkButtonEnabled", typeof(bool), typeof(DivideNoteDlg));
        public static readonly DependencyProperty AlertVisibilityProperty =
            DependencyProperty.Register("AlertVisibility", typeof(Visibility), typeof(DivideNoteDlg));

        #endregion //event

        #region Regex
        private readonly Regex DivideNoteRegexNum = new("[0-9]");
        private readonly Regex DivideNoteRegexSign = new("[+-]");
        #endregion //Regex

        #region property

        public string DivideNoteString
        {
            get => (string)GetValue(DivideNoteStringProperty);
            set => SetValue(DivideNoteStringProperty, value);
        }

        public bool OkButtonEnabled
        {
            get => (bool)GetValue(OkButtonEnabledProperty);
            set => SetValue(OkButtonEnabledProperty, value);
        }

        public Visibility AlertVisibility
        {
            get => (Visibility)GetValue(AlertVisibilityProperty);
            set => SetValue(AlertVisibilityProperty, value);
        }

        #endregion

        #region constructor

        public DivideNoteDlg(List<WIVSMNote> notes)
        {
            InitializeComponent();

            Notes = notes;

            SetDivideNoteText(DivideNoteDef);

            // Focusing and selecting all after seeding the default lets the first keystroke
            // replace the 2.
            xTextBoxDivideNote.Focus();
            xTextBoxDivideNote.SelectAll();
        }

        #endregion

        #region publicMethod

        public void SetDivideNoteText(int value)
        {
            // The value is clamped to 2..50: 51 from the plus button becomes 50, and 1 from the
            // minus button becomes 2.
            int newValue = Math.Max(ValueMin, Math.Min(ValueMax, value));
            string newString = newValue.ToString(CultureInfo.InvariantCulture);
            if (string.IsNullOrEmpty(newString))
            {
                newString = DivideNoteDef.ToString(CultureInfo.InvariantCulture);
            }
            DivideNoteString = newString;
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
        /// + - ボタンクリック
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnPlusMinusButtonClick(object sender, RoutedEventArgs e)
        {
            // Text that is not an integer, such as an empty box or a lone sign, is reset to the
            // default 2 instead of being stepped.
            if (!int.TryParse(DivideNoteString, out int value))
            {
                string oldstring = DivideNoteDef.ToString(CultureInfo.InvariantCulture);
                DivideNoteString = oldstring;
                return;
            }
            if (sender is not Button button)
            {
                return;
            }
            // Only the two named step buttons change the value; any other sender is ignored.
            if (button.Name != xDivideNotePlusOneButton.Name && button.Name != xDivideNoteMinusOneButton.Name)
            {
                return;
            }
            if (button.Name == xDivideNotePlusOneButton.Name)
            {
                value += 1;
            }
            else
            {
                value -= 1;
            }
            SetDivideNoteText(value);
        }

        private void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            if (sender is not TextBox textbox)
            {
                return;
            }
            if (!int.TryParse(textbox.Text, out int oldvalue))
            {
                OkButtonEnabled = false;
                return;
            }
            //enable部分
            OkButtonEnabled = oldvalue >= ValueMin && oldvalue <= ValueMax;
            // The alert is shown only when the count is in range but some note would split too
            // short. Out-of-range counts just disable OK and keep the alert hidden.
            if (OkButtonEnabled)
            {
                // CheckDivide runs only for counts of at least 2, so its division never sees zero.
                if (CheckDivide())
                {
                    AlertVisibility = Visibility.Hidden;
                }
                else
                {
                    OkButtonEnabled = false;
                    AlertVisibility = Visibility.Visible;
                }
            }
            else
            {
                OkButtonEnabled = false;
                AlertVisibility = Visibility.Hidden;
            }
        }

        private void OnPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Input passes through unfiltered while the box text or the bound string is still
            // null.
            if (xTextBoxDivideNote?.Text == null || DivideNoteString is null)
            {
                return;
            }
            //数字のときは常に許可
            if (DivideNoteRegexNum.IsMatch(e.Text))
            {
                return;
            }
            //数字以外
            if (DivideNoteRegexSign.IsMatch(e.Text))
            {
                //+-（＋は之に含む）
                //[0]+-は許可する
                if (xTextBoxDivideNote.SelectionStart == 0 && !xTextBoxDivideNote.Text.Contains('+', StringComparison.InvariantCulture)
                                                           && !xTextBoxDivideNote.Text.Contains('-', StringComparison.InvariantCulture))
                {
                    // A sign is accepted at the start of the text only while the text holds no
                    // sign yet, so at most one leading sign can be typed this way.
                    return;
                }
                //[1] 全範囲選択時+-は許可する
                if (xTextBoxDivideNote.SelectionLength != 0 && DivideNoteString.Length == xTextBoxDivideNote.SelectionLength)
                {
                    // A sign also passes when the whole text is selected, because it then replaces
                    // everything.
                    return;
                }
            }
            // 入力無効
            e.Handled = true;
        }

        /// <summary>
        /// Returns true when every note, split into target pieces, yields pieces of at least
        /// MinLength. A note 120 long gives 30 per piece at target 4 and passes, while target 5
        /// gives 24 and fails. A null note fails, and an empty list passes.
        /// </summary>
        private bool CheckDivide()
        {
            // A non-integer text also turns OK off here, not just in OnTextChanged.
            if (!int.TryParse(xTextBoxDivideNote.Text, out int target))
            {
                OkButtonEnabled = false;
                return false;
            }

            foreach (WIVSMNote? i in Notes)
            {
                if (i is null)
                {
                    return false;
                }
                if ((i.AbsEndTick - i.AbsPosTick) / target < MinLength)
                {
                    return false;
                }
            }
            return true;
        }

        #endregion //eventHander
    }
}
