/*
 * Maps true to Visible and anything else, including null, to Hidden, which unlike Collapsed keeps
 * the element's layout space. ConvertBack returns true only for Visible.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Ralleria.VOCALOID
{
    public class BooleanToTreeItemVisibilityConverter : IValueConverter
    {
        public object? Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is bool visibility && visibility)
            {
                return Visibility.Visible;
            }
            return Visibility.Hidden;
        }

        public object? ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is Visibility visibility && visibility == Visibility.Visible;
        }
    }
}
