using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace Ralleria.VOCALOID
{
    /// <summary>
    /// メインウィンドウのタイトルバーの内容を生成するコンバータ
    /// </summary>
    public class MainWindowTitleConverter : IMultiValueConverter
    {
        #region IMultiValueConverter メソッド

        /// <summary>
        /// 値の変換処理
        /// </summary>
        /// <param name="values">入力バインディングの値リスト</param>
        /// <param name="targetType">変換先の型</param>
        /// <param name="parameter">パラメータ</param>
        /// <param name="culture">カルチャー</param>
        /// <returns>変換後の値</returns>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Each binding value is formatted as a string, with null turned into an empty string,
            // and the values are joined in order with " - " between them. Aggregate throws on an
            // empty array.
            return values.Select(value => string.Format(CultureInfo.InvariantCulture, "{0}", value ?? string.Empty))
                .Aggregate((first, second) =>
            {
                return string.Format(CultureInfo.InvariantCulture, "{0} - {1}", first, second);
            });
        }

        /// <summary>
        /// 値の逆変換処理
        /// </summary>
        /// <param name="value">出力バインディングの値</param>
        /// <param name="targetTypes">出力先の型配列</param>
        /// <param name="parameter">パラメータ</param>
        /// <param name="culture">カルチャー</param>
        /// <returns>逆変換後の値</returns>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // Always returns two empty strings whatever the input, so the two-way path never
            // pushes the title back to its sources.
            return new object[] { string.Empty, string.Empty };
        }

        #endregion
    }
}
