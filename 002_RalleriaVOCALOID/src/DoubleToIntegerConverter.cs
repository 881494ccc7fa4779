namespace Ralleria.VOCALOID
{
	using System;
	using System.Globalization;
	using System.Windows.Data;

	/// <summary>
	/// 実数値を整数の表示用文字列に変換する IValueConverter の実装クラスです。
	/// </summary>
	public class DoubleToIntegerConverter : IValueConverter
	{
		/// <summary>
		/// 値を整数の文字列に変換します。
		/// </summary>
		/// <param name="value">変換する値を表す <see cref="System.Object"/></param>
		/// <param name="targetType">バインディング先のプロパティの型を示す <see cref="System.Type"/>。</param>
		/// <param name="parameter">原則使用しない</param>
		/// <param name="culture">変換時に使用するカルチャ情報 <see cref="System.Globalization.CultureInfo"/>。</param>
		/// <returns>変換後の <see cref="System.Object"/>。</returns>
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// Convert.ToInt32 rounds to the nearest integer, halves going to the even one.
			return System.Convert.ToInt32(value, culture).ToString(culture);
		}

		/// <summary>
		/// 整数の文字列を値に変換します。
		/// </summary>
		/// <param name="value">変換する値を表す <see cref="System.Object"/></param>
		/// <param name="targetType">バインディング先のプロパティの型を示す <see cref="System.Type"/>。</param>
		/// <param name="parameter">原則使用しない</param>
		/// <param name="culture">変換時に使用するカルチャ情報 <see cref="System.Globalization.CultureInfo"/>。</param>
		/// <returns>変換後の <see cref="System.Object"/>。</returns>
		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// Text that is not an integer (an empty box while typing, a lone "-") leaves the
			// source as it is.
			if (!int.TryParse(value as string, NumberStyles.Integer, culture, out int returnValue))
			{
				return Binding.DoNothing;
			}

			return (double)returnValue;
		}
	}
}
