/*
 * A menu item with a nullable bool CheckBoxState dependency property that defaults to false, so
 * bindings can carry a third, null state besides checked and unchecked.
 */
using System.Windows;
using System.Windows.Controls;

namespace Ralleria.VOCALOID
{
    public class ThreeStateMenuItem : MenuItem
    {
        public static readonly DependencyProperty CheckBoxStateProperty =
            DependencyProperty.Register(
                nameof(CheckBoxState),
                typeof(bool?), typeof(ThreeStateMenuItem),
                new PropertyMetadata(false));

        public bool? CheckBoxState
        {
            get => (bool?)GetValue(CheckBoxStateProperty);
            set => SetValue(CheckBoxStateProperty, value);
        }
    }
}
