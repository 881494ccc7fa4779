/*
 * Formats a VSMBeatTime as a one-based bar:beat:clock string for display. The bar is first shifted
 * by the user's measure offset. Converting back is not supported.
 */
using System;
using System.Windows.Data;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.TrackEditor
{
	public class BeatTimeToStringConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			var beat = (VSMBeatTime)value;
			// The bar shown adds the measure offset, as the ruler and the song position edit box do.
			beat.Bar += UserSettings.Instance.MeasureOffset;

			// A negative shown bar gets width 4 so the minus sign fits, a bar below 100 gets width
			// 2, and anything else gets width 3; e.g. Bar 4 with offset 0 gives " 5".
			var barString = beat.Bar + 1 < 0 ? $"{beat.Bar + 1,4}" : beat.Bar + 1 < 100 ? $"{beat.Bar + 1,2}" : $"{beat.Bar + 1,3}";
			var beatString = beat.Beat + 1 < 100 ? $"{beat.Beat + 1,2}" : $"{beat.Beat + 1,3}";
			// The clock counts whole steps of 120, one-based; e.g. Clock 240 gives " 3".
			var clockString = $"{beat.Clock / 120 + 1,2}";
			return $"{barString}:{beatString}:{clockString}";
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotImplementedException("想定外の使用方法です");
		}
	}
}
