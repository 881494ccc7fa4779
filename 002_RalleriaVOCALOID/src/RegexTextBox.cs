/*
 * A text box that keeps its text to what Regex matches and records how editing ended. Typed input
 * is checked before it lands, and other changes are rolled back to the last matching text. Tab,
 * Enter or Escape drop keyboard focus and set flags that the focus callbacks can read; the next
 * GotFocus clears those flags. With Regex null, every text is accepted.
 */
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Ralleria.VOCALOID.Controls;

namespace Ralleria.VOCALOID
{
    public class RegexTextBox : ContextMenuTextBox
    {
        public Regex? Regex { get; set; }
        public object? Target { get; set; }
        public Action<object>? GotFocusHandler { get; set; }
        public Action<object>? LostKeyboardFocusHandler { get; set; }
        public Action<object>? LostFocusHandler { get; set; }
        public Action<object>? TextBoxDidEndEditingHandler { get; set; }
        public bool IsCancelled { get; private set; }
        public bool IsLostFocusByKeydown { get; private set; }
        protected string LastChangedText { get; set; }

        // --------------------
        // public methods
        public RegexTextBox()
        {
            LastChangedText = Text;
            PreviewTextInput += OnPreviewTextInput;
            KeyDown += OnKeyDown;
            GotFocus += OnGotFocus;
            LostKeyboardFocus += OnLostKeyboardFocus;
            LostFocus += OnLostFocus;
            TextChanged += OnTextChanged;
        }

        // --------------------
        // private methods
        private void OnPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (Regex is not null)
            {
                // Builds the text as it would be once this input replaces the selection, and
                // blocks the input if that text fails to match. E.g. with Regex ^\d*$ and Text
                // "12" with "2" selected, typing "a" tests "1a" and is blocked.
                e.Handled = !Regex.IsMatch(Text.Remove(SelectionStart, SelectionLength).Insert(SelectionStart, e.Text));
            }
        }

        private void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            // Catches changes that skip PreviewTextInput, such as assigning Text; a non-matching
            // text is replaced by LastChangedText.
            if (Regex is not null && !Regex.IsMatch(Text))
            {
                // Setting Text re-enters this handler. This guard stops a loop when
                // LastChangedText itself does not match.
                if (Text != LastChangedText)
                {
                    Text = LastChangedText;
                }
            }
            else
            {
                LastChangedText = Text;
            }
        }

        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e is null)
            {
                return;
            }
            switch (e.Key)
            {
                case Key.Tab:
                case Key.Enter:
                    // The flags are set before ClearFocus, so the lost-focus callbacks that
                    // ClearFocus triggers already see them.
                    IsLostFocusByKeydown = true;
                    Keyboard.ClearFocus();
                    return;
                case Key.Escape:
                    IsCancelled = true;
                    IsLostFocusByKeydown = true;
                    Keyboard.ClearFocus();
                    return;
            }
        }

        private void OnGotFocus(object sender, RoutedEventArgs e)
        {
            IsCancelled = false;
            IsLostFocusByKeydown = false;
            GotFocusHandler?.Invoke(sender);
        }

        private void OnLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            LostKeyboardFocusHandler?.Invoke(sender);
        }

        private void OnLostFocus(object sender, RoutedEventArgs e)
        {
            LostFocusHandler?.Invoke(sender);
        }
    }
}
