/*
 * Formats a double gain as invariant-culture text followed by "dB", and parses such text back; for
 * example, -6.5 becomes "-6.5dB", and "-6.5dB" returns -6.5.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Ralleria.VOCALOID
{
    [ValueConversion(typeof(double), typeof(string))]
    public class GainSliderConverter : IValueConverter
    {
        private const string strDB = "dB";

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var doubleValue = (double)value;

            string dbString = doubleValue.ToString(CultureInfo.InvariantCulture);
            if (string.IsNullOrEmpty(dbString))
            {
                return "0" + strDB;
            }

            return dbString + strDB;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var text = (string)value;
            // Blank input and text that fails to parse both yield 0 rather than an error.
            if (string.IsNullOrWhiteSpace(text))
            {
                return 0;
            }

            // Every occurrence of "dB" is removed, so the unit may be typed or omitted;
            // AllowThousands also lets "1,000dB" parse as 1000.
            if (text.Contains(strDB, StringComparison.InvariantCulture))
            {
                text = text.Replace(strDB, string.Empty, StringComparison.InvariantCulture);
            }

            // This parse uses invariant culture, matching Convert.
            if (double.TryParse(text, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out double doubleValue))
            {
                return doubleValue;
            }

            return 0;
        }
    }
}
