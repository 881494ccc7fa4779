/*
 * Turns a boxed double into display text truncated to one decimal place, and parses edited text
 * back into a double unless IsHyphon blocks the write-back.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Ralleria.VOCALOID.MusicalEditor
{

    public class AttackReleaseEffectHyphonConverter : IValueConverter
    {

        public bool IsHyphon { get; set; } = false;

        public object Convert(object value, Type? targetType, object? parameter, CultureInfo culture)
        {
            string displayString = string.Empty;

            try
            {

                // A value that is not a boxed double throws here and yields an empty string.
                double val = (double)value;


                var k = Math.Pow(10, 1);

                // Truncates toward zero: 0.47 gives 0.4 and -0.47 gives -0.4.
                val = (0 < val) ? Math.Floor(val * k) / k : Math.Ceiling(val * k) / k;

                displayString = val.ToString(CultureInfo.InvariantCulture);

                // Only 0, 1 and 2 gain ".0", so 1 shows as "1.0".
                if (val == 0 || val == 1 || val == 2)
                {
                    displayString += ".0";
                }

            }
            catch (InvalidCastException)
            {
            }


            return displayString;
        }

        public object? ConvertBack(object value, Type? targetType, object? parameter, CultureInfo? culture)
        {
            double result = 0;

            try
            {
                // UnsetValue leaves the bound source unchanged, both here and for unparsable or
                // non-string input.
                if (this.IsHyphon == true)
                {
                    return DependencyProperty.UnsetValue;
                }

                if (double.TryParse(value as string, NumberStyles.Float, CultureInfo.InvariantCulture, out result) == false)
                {
                    return DependencyProperty.UnsetValue;
                }
            }
            catch (InvalidCastException)
            {
            }


            return result;
        }
    }
}
