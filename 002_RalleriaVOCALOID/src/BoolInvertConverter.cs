/*
 * Negates a bool in both directions, so one converter can serve a two-way binding. Null or a
 * non-bool value counts as false and therefore yields true.
 */
using System.Globalization;
using System.Windows.Data;

namespace Ralleria.VOCALOID
{
    public class BoolInvertConverter : IValueConverter
    {
        public object? Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is bool state) || !state;
        }

        public object? ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is bool state) || !state;
        }
    }
}
