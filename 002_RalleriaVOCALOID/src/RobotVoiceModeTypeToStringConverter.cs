namespace Ralleria.VOCALOID
{
	using System;
	using System.Windows.Data;
	using Ralleria.VOCALOID.VSM;

	/// <summary>
	/// VSMRobotVoiceMode を 文字列表記するためのコンバータのクラスです。
	/// </summary>
	public class RobotVoiceModeTypeToStringConverter : IValueConverter
	{
		/// <summary>
		/// VSMRobotVoiceMode から 文字列表現すます。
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
				// A wrong type is caught and gives empty text; a null value throws
				// NullReferenceException and is not caught.
				result = ((VSMRobotVoiceMode)value).GetItemName();
			}
			catch (InvalidCastException)
			{
			}

			return result;
		}

		/// <summary>
		/// 文字列を VSMRobotVoiceModeに変換します
		/// </summary>
		/// <param name="value">値</param>
		/// <param name="targetType">表示型</param>
		/// <param name="parameter">原則使用しない</param>
		/// <param name="culture">ローカル言語情報</param>
		/// <returns>VSMRobotVoiceMode</returns>
		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// Text that matches no item name, including null, gives Normal.
			var result = VSMRobotVoiceMode.Normal;
			try
			{
				var valueString = value as string;
				// The first matching member wins, so duplicate item names resolve to the lower
				// member in GetValues order.
				foreach (VSMRobotVoiceMode item in Enum.GetValues(typeof(VSMRobotVoiceMode)))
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
