/*
 * Maps a bool to an inverted Visibility: true gives Hidden, which keeps the element's layout
 * space, and false or null gives Visible.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace Ralleria.VOCALOID.TrackEditor
{
	public class BoolToRevertVisibilityConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			return value != null && (bool)value ? Visibility.Hidden : Visibility.Visible;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// Returns true for any value other than Visible, including null and Collapsed.
			return !(value != null && (Visibility)value == Visibility.Visible);
		}
	}
}
