/*
 * A combo box that only redirects its default style lookup to a style keyed by its own type
 * instead of ComboBox's.
 */
using System.Windows;
using System.Windows.Controls;

namespace Ralleria.VOCALOID {
    /// <summary>
    /// FlatComboBox
    /// </summary>
    public class FlatComboBox : ComboBox {
        static FlatComboBox() {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(
                typeof(FlatComboBox),
                new FrameworkPropertyMetadata(typeof(FlatComboBox))
            );
        }
    }
}
