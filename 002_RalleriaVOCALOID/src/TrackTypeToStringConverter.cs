/*
 * Converts MidiImportTrackType values to localized track type labels and back for WPF bindings.
 * One static dictionary holds the AI and VOCALOID entries and serves both directions.
 */
namespace Ralleria.VOCALOID
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Windows.Data;

	/// <summary>
	/// トラックタイプから文字列に変換するコンバータのクラスです。
	/// </summary>
	public class TrackTypeToStringConverter : IValueConverter
	{
		/// <summary>
		/// トラックタイプと表示文字列を対応付ける辞書
		/// </summary>
		private static readonly Dictionary<MidiImportTrackType, string> trackTypeDictionary = new Dictionary<MidiImportTrackType, string>
		{
			{ MidiImportTrackType.AI, Properties.Resources.TrackType_AI },
			{ MidiImportTrackType.VOCALOID, Properties.Resources.TrackType_VOCALOID },
		};

		/// <summary>
		/// 値を文字列に変換します。
		/// </summary>
		/// <param name="value">値</param>
		/// <param name="targetType">表示型</param>
		/// <param name="parameter">原則使用しない</param>
		/// <param name="culture">ローカル言語情報</param>
		/// <returns>文字列</returns>
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// Any other type, such as None, has no entry and displays as an empty string; a bound
			// value that is not a MidiImportTrackType makes the cast throw.
			var type = (MidiImportTrackType)value;
			if (!trackTypeDictionary.ContainsKey(type))
			{
				return string.Empty;
			}

			return trackTypeDictionary[type];
		}

		/// <summary>
		/// 文字列を値に変換します。
		/// </summary>
		/// <param name="value">値</param>
		/// <param name="targetType">表示型</param>
		/// <param name="parameter">原則使用しない</param>
		/// <param name="culture">ローカル言語情報</param>
		/// <returns>文字列</returns>
		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			var stringValue = value?.ToString() ?? string.Empty;
			if (!trackTypeDictionary.ContainsValue(stringValue))
			{
				// Null or unmatched text, e.g. an empty string, maps to None, which Convert in
				// turn shows as empty text.
				return MidiImportTrackType.None;
			}

			// The ContainsValue check above guarantees a match here, so FirstOrDefault never falls
			// back to the default key.
			return trackTypeDictionary.FirstOrDefault(x => x.Value == stringValue).Key;
		}
	}
}
