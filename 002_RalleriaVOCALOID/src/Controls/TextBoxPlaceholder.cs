/*
 * Attached property that puts placeholder text into an empty TextBox as its real Text, in gray.
 * The placeholder is shown on load and when focus leaves an empty box, and it is removed on focus.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Ralleria.VOCALOID.Controls
{
    public static class TextBoxPlaceholder
    {
        public static readonly DependencyProperty PlaceholderProperty =
            DependencyProperty.RegisterAttached(
                "Placeholder",
                typeof(string),
                typeof(TextBoxPlaceholder),
                new PropertyMetadata(string.Empty, OnPlaceholderPropertyChanged));

        public static string GetPlaceholder(DependencyObject obj)
        {
            return (string)obj.GetValue(PlaceholderProperty);
        }

        public static void SetPlaceholder(DependencyObject obj, string value)
        {
            obj.SetValue(PlaceholderProperty, value);
        }

        /// <summary>
        /// Handlers are attached in the change callback; the new value isn't used here, because
        /// each handler reads the current property value when it runs.
        /// </summary>
        private static void OnPlaceholderPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is TextBox textBox)
            {
                textBox.Loaded += OnLoaded;
                textBox.GotFocus += OnGotFocus;
                textBox.LostFocus += OnLostFocus;
            }
        }

        private static void OnLoaded(object sender, RoutedEventArgs args)
        {
            if (sender is TextBox textBox)
            {
                ShowPlaceholder(textBox);
            }
        }

        private static void OnGotFocus(object sender, RoutedEventArgs args)
        {
            if (sender is TextBox textBox)
            {
                HidePlaceholder(textBox);
            }
        }

        private static void OnLostFocus(object sender, RoutedEventArgs args)
        {
            if (sender is TextBox textBox)
            {
                ShowPlaceholder(textBox);
            }
        }

        private static void ShowPlaceholder(TextBox textBox)
        {
            if (string.IsNullOrEmpty(textBox.Text))
            {
                // The placeholder replaces Text itself, so anything reading or bound to Text sees
                // the placeholder string while it is shown.
                textBox.Text = GetPlaceholder(textBox);
                textBox.Foreground = Brushes.Gray;
            }
        }

        private static void HidePlaceholder(TextBox textBox)
        {
            // Matching is by text, so text typed by the user that equals the placeholder is also
            // cleared on focus, and the foreground is set to black rather than restored to its
            // earlier brush.
            if (textBox.Text == GetPlaceholder(textBox))
            {
                textBox.Text = string.Empty;
                textBox.Foreground = Brushes.Black;
            }
        }
    }
}
