namespace Ralleria.VOCALOID
{
	using System;
	using System.Windows.Data;
	using Ralleria.VOCALOID.VMM;
	using Ralleria.VOCALOID.Media;

	/// <summary>
	/// パートのキーを文字列に変換するクラスです。
	/// </summary>
	public class PartKeyToStringConverter : IValueConverter
	{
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
			// The cast throws for a null or non-Key value.
			var key = (Key)value;
			if (!MediaBrowser.PartKeyDictionary.ContainsKey(key))
			{
				return string.Empty;
			}

			return MediaBrowser.PartKeyDictionary[key];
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
			// The cast throws for a non-string value. A null or unknown string matches no entry,
			// so Key.None is returned.
			var valueString = (string)value;
			var key = Key.None;

			foreach (var item in MediaBrowser.PartKeyDictionary)
			{
				// If two keys share the same display text, the first one in dictionary order is
				// returned.
				if (item.Value == valueString)
				{
					key = item.Key;
					break;
				}
			}

			return key;
		}
	}
}
