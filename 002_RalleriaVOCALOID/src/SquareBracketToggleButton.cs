/*
 * A ToggleButton that adds a width and two icon properties for its template to bind to.
 */
using System.Windows;
using System.Windows.Controls.Primitives;

namespace Ralleria.VOCALOID
{
    public class SquareBracketToggleButton : ToggleButton
    {
        static SquareBracketToggleButton()
        {
            // Overriding the default style key makes WPF look up a theme style keyed by this type
            // instead of reusing ToggleButton's.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SquareBracketToggleButton), new FrameworkPropertyMetadata(typeof(SquareBracketToggleButton)));
        }

        #region Dependency Properties

        /// <summary>
        /// The name strings passed to Register must match the CLR wrapper names, because XAML and
        /// bindings find the property by that name. With no metadata, ButtonWidth defaults to 0.0
        /// and both icons to null.
        /// </summary>
        public static readonly DependencyProperty ButtonWidthProperty =
            DependencyProperty.Register("ButtonWidth", typeof(double), typeof(SquareBracketToggleButton));

        public static readonly DependencyProperty AscendingIconProperty =
            DependencyProperty.Register("AscendingIcon", typeof(object), typeof(SquareBracketToggleButton));

        public static readonly DependencyProperty DescendingIconProperty =
            DependencyProperty.Register("DescendingIcon", typeof(object), typeof(SquareBracketToggleButton));

        #endregion

        public double ButtonWidth
        {
            get => (double)GetValue(ButtonWidthProperty);
            set => SetValue(ButtonWidthProperty, value);
        }

        public object AscendingIcon
        {
            get => GetValue(AscendingIconProperty);
            set => SetValue(AscendingIconProperty, value);
        }

        public object DescendingIcon
        {
            get => GetValue(DescendingIconProperty);
            set => SetValue(DescendingIconProperty, value);
        }
    }
}
