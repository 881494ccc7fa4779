/*
 * Builds a display label for a G2PALangParam in a WPF binding. The language ID picks a localized
 * language name, and when the extension dictionary flag is set, a localized suffix is appended.
 * Only the forward direction is implemented.
 */
namespace Ralleria.VOCALOID
{
	using System;
	using System.Windows.Data;

	/// <summary>
	/// G2PALangParam を 文字列表記するためのコンバータのクラスです。
	/// </summary>
	public class G2PALangParamToStringConverter : IValueConverter
	{
		/// <summary>
		/// G2PALangParam から 文字列表現すます。
		/// </summary>
		/// <param name="value">値</param>
		/// <param name="targetType">表示型</param>
		/// <param name="parameter">原則使用しない</param>
		/// <param name="culture">ローカル言語情報</param>
		/// <returns>文字列</returns>
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			var result = string.Empty;
			// A bound value of another type raises InvalidCastException, which is swallowed so the
			// label stays empty rather than breaking the binding.
			try
			{
				var param = (G2PALangParam)value;

				// LangID is cast to the manager's language enum. An ID outside these five cases
				// leaves result empty, though the extension suffix can still be appended on its
				// own.
				switch ((G2PA.G2PAManagerLangID)param.LangID)
				{
					case G2PA.G2PAManagerLangID.JPN:
						result = Properties.Resources.PreferencesDlg_Advanced_LanguagePriority_Japanese;
						break;
					case G2PA.G2PAManagerLangID.ENG:
						result = Properties.Resources.PreferencesDlg_Advanced_LanguagePriority_English;
						break;
					case G2PA.G2PAManagerLangID.KOR:
						result = Properties.Resources.PreferencesDlg_Advanced_LanguagePriority_Korean;
						break;
					case G2PA.G2PAManagerLangID.ESP:
						result = Properties.Resources.PreferencesDlg_Advanced_LanguagePriority_Spanish;
						break;
					case G2PA.G2PAManagerLangID.CHS:
						result = Properties.Resources.PreferencesDlg_Advanced_LanguagePriority_Chinese;
						break;
				}

				if (param.UseExtensionDictionary)
				{
					result += Properties.Resources.PreferencesDlg_Advanced_LanguagePriority_Extension;
				}
			}
			catch (InvalidCastException)
			{
			}

			return result;
		}

		/// <summary>
		/// 文字列から G2PALangParam への変換はサポートしていません。
		/// </summary>
		/// <param name="value">値</param>
		/// <param name="targetType">表示型</param>
		/// <param name="parameter">原則使用しない</param>
		/// <param name="culture">ローカル言語情報</param>
		/// <returns>返しません</returns>
		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
