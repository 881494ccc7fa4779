/*
 * Converts a MixdownBitDepth value to its display text through GetText, for one-way bindings only.
 * Any other value type makes the cast throw, and ConvertBack always throws.
 */
using System.Globalization;
using System.Windows.Data;

namespace Ralleria.VOCALOID
{
    public class BitDepthToStringConverter : IValueConverter
    {
        public object? Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ((MixdownBitDepth)value).GetText();
        }

        public object? ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
