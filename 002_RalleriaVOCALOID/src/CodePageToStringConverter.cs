/*
 * Maps CodePage values to localized display strings for WPF bindings and back. Both directions use
 * one static dictionary, so a code page missing from it shows as an empty string, and text that
 * matches no entry falls back to Utf8.
 */
namespace Ralleria.VOCALOID
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Windows.Data;

	/// <summary>
	/// 文字コードから文字列に変換するコンバータのクラスです。
	/// </summary>
	public class CodePageToStringConverter : IValueConverter
	{
		/// <summary>
		/// 文字コードと表示文字列を対応付ける辞書
		/// </summary>
		private static readonly Dictionary<CodePage, string> encodeDictionary = new Dictionary<CodePage, string>
		{
			{ CodePage.Utf8, Properties.Resources.FileDlg_Encoding_Utf8 },
			{ CodePage.ShiftJis, Properties.Resources.FileDlg_Encoding_ShiftJis },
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
			// The direct cast has no catch, so a bound value that is not a CodePage makes the
			// conversion throw.
			var code = (CodePage)value;
			if (!encodeDictionary.ContainsKey(code))
			{
				return string.Empty;
			}

			return encodeDictionary[code];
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
			if (!encodeDictionary.ContainsValue(stringValue))
			{
				// Null or unrecognized text, e.g. an empty string, yields Utf8 instead of failing
				// the binding.
				return CodePage.Utf8;
			}

			// The reverse lookup scans the values one by one; if two code pages shared the same
			// resource text, whichever pair is enumerated first wins.
			return encodeDictionary.FirstOrDefault(x => x.Value == stringValue).Key;
		}
	}
}
