namespace Ralleria.VOCALOID
{
	using System;
	using System.Windows.Data;

	/// <summary>
	/// 音量レベル値からデシベル値の文字列に変換するコンバータのクラスです。
	/// </summary>
	public class DecibelToStringConverter : IValueConverter
	{
		/// <summary>
		/// 音量レベル値をデシベル値の文字列に変換します。
		/// </summary>
		/// <param name="value">値</param>
		/// <param name="targetType">表示型</param>
		/// <param name="parameter">原則使用しない</param>
		/// <param name="culture">ローカル言語情報</param>
		/// <returns>文字列</returns>
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// The stored level is inverted before CalcDB, so 1.0 - value is what gets converted,
			// not value itself. Rounding uses AwayFromZero so -0.05 becomes -0.1, not -0.0.
			double db = Math.Round(Common.CalcDB(1.0 - (double)value), 1, MidpointRounding.AwayFromZero);
			// Rounding can leave negative zero, which F1 would print as "-0.0"; comparing with 0.0
			// swaps it for positive zero.
			return $"{(db == 0.0 ? 0.0 : db):F1}";
		}

		/// <summary>
		/// デシベル値の文字列を音量レベル値に変換します。
		/// </summary>
		/// <param name="value">値</param>
		/// <param name="targetType">表示型</param>
		/// <param name="parameter">使用しない</param>
		/// <param name="culture">使用しない</param>
		/// <returns>音量レベル値、数値に変換できない時は 0.0 dB に対応する音量レベル値</returns>
		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// Unparseable or null text becomes 0.0 dB; parsing uses the current thread culture,
			// not the culture argument.
			double db = double.TryParse(value?.ToString(), out double d) ? d : 0.0;
			return Common.CalcVolume(db);
		}
	}
}
