/*
 * A ComboBox whose static constructor points the default style key at this type, so its own theme
 * style applies.
 */
using System.Windows;
using System.Windows.Controls;

namespace Ralleria.VOCALOID
{
    public class TriangleComboBox : ComboBox
    {
        static TriangleComboBox()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TriangleComboBox), new FrameworkPropertyMetadata(typeof(TriangleComboBox)));
        }
    }
}
