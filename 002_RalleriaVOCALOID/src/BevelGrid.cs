using System.Windows;
using System.Windows.Controls;

namespace Ralleria.VOCALOID
{
    /// <summary>
    /// コントローラーボードの左辺が空いている枠コントロール
    /// </summary>
    public class BevelGrid : HeaderedContentControl
    {
        /// <summary>
        /// static初期化
        /// </summary>
        static BevelGrid()
        {
            // スタイルの継承を行うようにしている
            DefaultStyleKeyProperty.OverrideMetadata(typeof(BevelGrid),
                new FrameworkPropertyMetadata(typeof(BevelGrid)));
        }
    }
}
