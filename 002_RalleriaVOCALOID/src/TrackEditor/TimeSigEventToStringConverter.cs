/*
 * Formats a time signature event as numerator/denominator, e.g. 3/4. Converting back is not
 * supported and throws.
 */
using System;
using System.Windows.Data;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.TrackEditor
{
	public class TimeSigEventToStringConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// A value of any other type fails this cast.
			var timeSig = (VSMTimeSigEvent)value;
			return $"{timeSig.Numer}/{timeSig.Denom}";
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotImplementedException("想定外の使用方法です");
		}
	}
}
