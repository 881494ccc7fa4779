/*
 * Converts between a double and invariant-culture text for WPF bindings: Convert formats the
 * number, and ConvertBack parses text, accepts thousands separators and falls back to 0 on blank
 * or unparsable text.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Ralleria.VOCALOID
{
    [ValueConversion(typeof(double), typeof(string))]
    public class DriveSliderConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The cast unboxes directly, so any non-double input, such as a boxed int or null,
            // throws instead of converting.
            double dbValue = (double)value;
            string str = dbValue.ToString(CultureInfo.InvariantCulture);
            if (!string.IsNullOrEmpty(str))
                return str;

            return "0";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Returns a boxed int 0, not a double, on empty or unparsable text. Parsing uses the
            // invariant culture.
            string str = (string)value;
            if (string.IsNullOrWhiteSpace(str))
                return 0;

            // With AllowThousands, "1,234.5" parses as 1234.5.
            bool isParsed = double.TryParse(str, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out double d);
            if (!isParsed)
                return 0;

            return d;
        }
    }
}
