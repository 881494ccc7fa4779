/*
 * One-way converter that hides an element when the bound bool is true: true gives Collapsed and
 * false gives Visible. The direct cast throws on null or non-bool input.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Ralleria.VOCALOID
{
    public class BooleanToVisibilityNegativeConverter : IValueConverter
    {
        public object? Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ((bool)value)  ? Visibility.Collapsed : Visibility.Visible;
        }

        public object? ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException("想定外の使用方法です");
        }
    }
}
