namespace Ralleria.VOCALOID
{
	using System;
	using System.Windows.Data;

	/// <summary>
	/// QuantizeTypeEnum を 文字列表記するためのコンバータのクラスです。
	/// </summary>
	public class QuantizeTypeEnumToStringConverter : IValueConverter
	{
		/// <summary>
		/// QuantizeTypeEnum から 文字列表現すます。
		/// </summary>
		/// <param name="value">値</param>
		/// <param name="targetType">表示型</param>
		/// <param name="parameter">原則使用しない</param>
		/// <param name="culture">ローカル言語情報</param>
		/// <returns>文字列</returns>
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			var result = string.Empty;
			try
			{
				// Only a wrong type is caught; a null value throws NullReferenceException during
				// unboxing and is not caught.
				result = ((QuantizeTypeEnum)value).GetItemName();
			}
			catch (InvalidCastException)
			{
			}

			return result;
		}

		/// <summary>
		/// 文字列を QuantizeTypeEnumに変換します
		/// </summary>
		/// <param name="value">値</param>
		/// <param name="targetType">表示型</param>
		/// <param name="parameter">原則使用しない</param>
		/// <param name="culture">ローカル言語情報</param>
		/// <returns>QuantizeTypeEnum</returns>
		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// Text that matches no item name, including null, gives Off.
			var result = QuantizeTypeEnum.Off;
			try
			{
				var valueString = value as string;
				// The first enum member whose item name matches wins, so duplicate names resolve
				// to the lower member in GetValues order.
				foreach (QuantizeTypeEnum item in Enum.GetValues(typeof(QuantizeTypeEnum)))
				{
					if (item.GetItemName() != valueString)
					{
						continue;
					}

					result = item;
					break;
				}
			}
			catch (InvalidCastException)
			{
			}

			return result;
		}
	}
}
