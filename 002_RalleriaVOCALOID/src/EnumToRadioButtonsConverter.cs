namespace Ralleria.VOCALOID
{
	using System;
	using System.Windows;
	using System.Windows.Data;

	/// <summary>
	/// ラジオボタンの自動制御機能
	/// XAMLで直接定義したラジオボタンの IsChecked プロパティを対応した列挙隊に　Convert/ConvertBack　する。
	/// </summary>
	public class EnumToRadioButtonsConverter : IValueConverter
	{
		/// <summary>
		/// プロパティの値が &lt;ConverterParameter>のパラメータと一致していたらラジオボタンの IsChecked プロパティ = true を返す。
		/// </summary>
		/// <param name="value">値</param>
		/// <param name="targetType">表示型</param>
		/// <param name="parameter">ConverterParameter　列挙体のメンバー名</param>
		/// <param name="culture">ローカル言語情報　使用しない</param>
		/// <returns>パラメータの内容が列挙体プロパティの値と一致する時に、IsChecked プロパティ == true を返す。</returns>
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// UnsetValue tells WPF to use the fallback or default value instead of forcing
			// IsChecked to false.
			if (value == null || targetType == null || parameter == null)
			{
				return DependencyProperty.UnsetValue;
			}

			if (!(parameter is string paramString) || string.IsNullOrEmpty(paramString))
			{
				return DependencyProperty.UnsetValue;
			}

			if (!(value is Enum))
			{
				return DependencyProperty.UnsetValue;
			}

			// Enum.Parse throws if the parameter is not a member name of the bound enum type, so a
			// mistyped ConverterParameter fails here. Parsing is case-sensitive.
			return value.Equals(Enum.Parse(value.GetType(), paramString));
		}

		/// <summary>
		/// &lt;ConverterParameter>のパラメータに応じた戻り値を返す
		/// </summary>
		/// <param name="value">パラメータに設定した値にチェックが入っている時 true が返る</param>
		/// <param name="targetType">GroupName に指定した列挙体が設定される</param>
		/// <param name="parameter">ConverterParameter　列挙体のメンバー名</param>
		/// <param name="culture">ローカル言語情報　使用不要だったので何もしていない</param>
		/// <returns>[IsChecked=true]チェックが入っている ⇒ [返却値]列挙体を返す [IsChecked=false]無効なため気にしない</returns>
		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (value == null || targetType == null || parameter == null)
			{
				return DependencyProperty.UnsetValue;
			}

			if (!(parameter is string paramString) || string.IsNullOrEmpty(paramString))
			{
				return DependencyProperty.UnsetValue;
			}

			if (!targetType.IsEnum)
			{
				return DependencyProperty.UnsetValue;
			}

			// The cast assumes IsChecked is bool; a null IsChecked was already turned away above.
			bool flag = (bool)value;
			if (!flag)
			{
				// An unchecked button returns UnsetValue so that clearing one button in the group
				// does not overwrite the value set by the button that became checked.
				return DependencyProperty.UnsetValue;
			}

			return Enum.Parse(targetType, paramString);
		}
	}
}
