namespace Ralleria.VOCALOID
{
	using System;
	using System.Windows.Data;
	using Ralleria.VOCALOID.Mixer;

	/// <summary>
	/// パンポット値を表示用文字列に変換する IValueConverter の実装クラスです。
	/// </summary>
	public class PanpotValueConverter : IValueConverter
	{
		/// <summary>
		/// 値を文字列に変換します。
		/// </summary>
		/// <param name="value">変換する値を表す <see cref="System.Object"/></param>
		/// <param name="targetType">バインディング先のプロパティの型を示す <see cref="System.Type"/>。</param>
		/// <param name="parameter">原則使用しない</param>
		/// <param name="culture">変換時に使用するカルチャ情報 <see cref="System.Globalization.CultureInfo"/>。</param>
		/// <returns>変換後の <see cref="System.Object"/>。</returns>
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// Convert.ToInt32 rounds a double to the nearest integer, with halves going to the
			// even one, and throws on text it cannot parse; the culture argument is used for that
			// parsing.
			return MixerViewModel.ConvertValueToPanpotText(System.Convert.ToInt32(value, culture));
		}

		/// <summary>
		/// 文字列を値に変換します。
		/// </summary>
		/// <param name="value">変換する値を表す <see cref="System.Object"/></param>
		/// <param name="targetType">バインディング先のプロパティの型を示す <see cref="System.Type"/>。</param>
		/// <param name="parameter">原則使用しない</param>
		/// <param name="culture">変換時に使用するカルチャ情報 <see cref="System.Globalization.CultureInfo"/>。</param>
		/// <returns>変換後の <see cref="System.Object"/>。</returns>
		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			int returnValue;
			// The cast throws if the target sends something other than a string; null passes
			// through to ConvertTextToPanpotValue.
			if (!MixerViewModel.ConvertTextToPanpotValue((string)value, out returnValue))
			{
				// Text that cannot be parsed resets the pan to 0.
				return 0;
			}

			return returnValue;
		}
	}
}
