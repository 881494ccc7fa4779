/*
 * Converts an AutoScrollMode to a toggle button's checked state and back: only On maps to true,
 * and true maps back to On.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Ralleria.VOCALOID.TrackEditor
{
	public class AutoScrollModeToToggleButtonConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// A null source returns UnsetValue, so the binding uses its fallback instead of
			// casting null.
			if (value == null) return DependencyProperty.UnsetValue;

			return (AutoScrollMode)value == AutoScrollMode.On;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// False becomes Off.
			return (AutoScrollMode)((bool)value ? AutoScrollMode.On : AutoScrollMode.Off);
		}
	}
}
