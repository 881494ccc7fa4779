namespace Ralleria.VOCALOID
{
	using System;
	using System.Globalization;
	using System.Windows.Data;
	using Ralleria.VOCALOID.VSM;

	/// <summary>
	/// テンポ値から文字列に変換するコンバータのクラスです。
	/// </summary>
	public class TempoToStringConverter : IValueConverter
	{
		/// <summary>
		/// テンポ値を文字列に変換します。テンポが0のときは空文字列を返します。
		/// </summary>
		/// <param name="value">テンポ値</param>
		/// <param name="targetType">表示型</param>
		/// <param name="parameter">1: 小数点2位まで固定、2: 小数点2位まで（末尾の0は省略）、それ以外: 整数部のみ</param>
		/// <param name="culture">ローカル言語情報</param>
		/// <returns>文字列</returns>
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// Tempo is stored as hundredths, so 12050 displays as 120.5 with parameter "2", 120.50
			// with "1" and 120 otherwise.
			int tempo = (int)value;
			if (tempo == 0)
			{
				return string.Empty;
			}

			// A parameter that is not a string throws here; a null parameter takes the default
			// branch.
			switch ((string)parameter)
			{
				case "2": return (tempo / 100f).ToString("0.##");
				case "1": return (tempo / 100f).ToString("0.00");
				// Integer division truncates, so 12099 shows 120; the ### format turns a result of
				// 0 into empty text.
				default: return $"{tempo / 100:###}";
			}
		}

		/// <summary>
		/// 文字列をテンポ値に変換します。
		/// </summary>
		/// <param name="value">文字列</param>
		/// <param name="targetType">表示型</param>
		/// <param name="parameter">原則使用しない</param>
		/// <param name="culture">ローカル言語情報</param>
		/// <returns>テンポ値</returns>
		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			double d;
			if (!double.TryParse(value as string, out d))
			{
				// Unparseable text gives 0, which Convert shows as empty.
				return 0;
			}

			// The text is scaled to hundredths, rounded and clamped, so "120.505" becomes 12050
			// (banker's rounding) and values outside the range snap to MinValue or MaxValue.
			return (int)Math.Min(WIVSMTempo.MaxValue, Math.Max(WIVSMTempo.MinValue, Math.Round(d * 100)));
		}
	}
}
