/*
 * Edits the time signature at one bar of a sequence through a text box. Typed input is checked
 * against a regex before it lands, and any other text change that fails the regex is rolled back
 * to the last accepted text. A pending flag lets an edit be written to the sequence at most once.
 * Enter, loss of keyboard focus or switching the target with SetEditableTimeSig commit it, while
 * Escape clears the flag so the following focus loss commits nothing. Nothing is applied until a
 * target is supplied and VSMSequence is set.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Ralleria.VOCALOID.Controls;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.TrackEditor
{
    public class TimeSigTextBox : ContextMenuTextBox
    {
        private EditableTimeSig editableTimeSig;
        /// <summary>
        /// Set on focus or when the context menu closes, and cleared by a commit attempt or by
        /// Escape; it stops the focus-loss handler from writing the same edit twice after Enter.
        /// </summary>
        private bool needsApplyToSequence;

        public Regex Regex { get; set; }

        public WIVSMSequence VSMSequence { get; set; }

        public Action<object> GotFocusHandler { get; set; }

        public Action<object> LostKeyboardFocusHandler { get; set; }

        public Action<object> LostFocusHandler { get; set; }

        /// <summary>
        /// True when the key handler dropped focus and reset on each GotFocus, so callers can tell
        /// a key-driven exit from any other.
        /// </summary>
        public bool IsLostFocusByKeydown { get; private set; }

        protected string LastChangedText { get; set; }

        public TimeSigTextBox()
        {
            LastChangedText = Text;
            Regex = new Regex(Design.Sequence.timeSigTextRegexPattern);
            MaxLength = Design.Sequence.maxTimeSigTextLength;

            GotFocus += OnGotFocus;
            LostKeyboardFocus += OnLostKeyboardFocus;
            LostFocus += OnLostFocus;
            KeyDown += OnKeyDown;

            ContextMenuClosing += OnTimeSigContextMenuClosing;
            PreviewTextInput += OnPreviewTextInput;
            TextChanged += OnTextChanged;
        }

        private void OnTimeSigContextMenuClosing(object sender, ContextMenuEventArgs e)
        {
            needsApplyToSequence = true;
        }

        public void SetEditableTimeSig(EditableTimeSig editableTimeSig)
        {
            // Commits any pending edit while the old target is still in place, since the commit
            // reads its bar position.
            if (this.editableTimeSig != null)
                ApplyToSequenceIfNeeded();

            this.editableTimeSig = editableTimeSig;

            if (editableTimeSig != null)
                Text = $"{editableTimeSig.Numer}/{editableTimeSig.Denom}";
            else
                Text = string.Empty;
        }

        private void OnGotFocus(object sender, RoutedEventArgs e)
        {
            needsApplyToSequence = true;
            IsLostFocusByKeydown = false;

            GotFocusHandler?.Invoke(sender);
        }

        private void OnLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            ApplyToSequenceIfNeeded();

            LostKeyboardFocusHandler?.Invoke(sender);
        }

        private void OnPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (Regex != null)
                e.Handled = !Regex.IsMatch(Text.Remove(SelectionStart, SelectionLength).Insert(SelectionStart, e.Text));
        }

        private void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            // Catches changes that bypass PreviewTextInput, such as pastes. Reverting raises
            // TextChanged again, and then Text equals LastChangedText, so the else branch runs and
            // the loop ends.
            if (Regex != null && !Regex.IsMatch(Text) && Text != LastChangedText)
                Text = LastChangedText;
            else
                LastChangedText = Text;
        }

        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            if (VSMSequence == null)
            {
                IsLostFocusByKeydown = true;
                Keyboard.ClearFocus();
                return;
            }

            if (e.Key == Key.Return || e.Key == Key.Enter)
            {
                ApplyToSequenceIfNeeded();

                IsLostFocusByKeydown = true;

                e.Handled = true;
                Keyboard.ClearFocus();
                return;
            }

            if (e.Key == Key.Escape)
            {
                needsApplyToSequence = false;

                IsLostFocusByKeydown = true;

                e.Handled = true;
                Keyboard.ClearFocus();
                return;
            }
        }

        private void OnLostFocus(object sender, RoutedEventArgs e)
        {
            LostFocusHandler?.Invoke(sender);
        }

        private void ApplyToSequenceIfNeeded()
        {
            if (!needsApplyToSequence)
                return;

            needsApplyToSequence = false;

            if (editableTimeSig == null)
                return;

            WIVSMSequence sequence = VSMSequence;
            if (sequence == null)
                return;

            char[] sep = { '/', ',', ' ', '\t' };
            // Splits at the first separator only: "3/4" gives 3 and 4, while "3 / 4" leaves "/ 4"
            // as the second part, which fails to parse, so nothing is inserted.
            string[] valueStr = Text.Split(sep, 2);

            if (valueStr.Length == 2 && int.TryParse(valueStr[0], out int parsedNumer) && int.TryParse(valueStr[1], out int parsedDenom))
            {
                using (Transaction transaction = new Transaction(VSMSequence))
                {
                    VSMTimeSigEvent timeSigEvent = new VSMTimeSigEvent(parsedNumer, parsedDenom);
                    if (sequence.InsertTimeSig(editableTimeSig.PosBar, timeSigEvent) == null)
                        transaction.Result = false;
                }
            }
        }
    }
}
