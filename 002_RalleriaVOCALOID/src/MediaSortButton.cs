/*
 * Defines a ToggleButton for sorting a media list. It has its own default style key and three icon
 * properties: one for ordinal sorting, one for reverse sorting and one for the unselected state.
 * All three are object-typed dependency properties registered without metadata, so each reads as
 * null until it is set. Nothing in the class reads them or swaps them when IsChecked changes; it
 * only holds them.
 */
using System.Windows;
using System.Windows.Controls.Primitives;

namespace Ralleria.VOCALOID
{
    /// <summary>
    /// メディアリストのソート用カスタムコントロール
    /// </summary>
    public class MediaSortButton : ToggleButton
    {
        /// <summary>
        /// static初期化
        /// </summary>
        static MediaSortButton()
        {
            // Without this override the control would keep ToggleButton's style key and not pick
            // up a style defined for MediaSortButton.
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(MediaSortButton),
                new FrameworkPropertyMetadata(typeof(MediaSortButton)));
        }

        /// <summary>
        ///  SortOrdinalIconに関連する依存性プロパティです
        /// </summary>
        public static readonly DependencyProperty SortOrdinalIconProperty = DependencyProperty.Register(
            "SortOrdinalIcon", typeof(object), typeof(MediaSortButton));
 
        /// <summary>
        /// SortReverseIconに関連する依存性プロパティです
        /// </summary>
        public static readonly DependencyProperty SortReverseIconProperty = DependencyProperty.Register(
            "SortReverseIcon", typeof(object), typeof(MediaSortButton));
 
        /// <summary>
        /// UnselectedIconに関連する依存性プロパティです
        /// </summary>
        public static readonly DependencyProperty UnselectedIconProperty = DependencyProperty.Register(
                "UnselectedIcon", typeof(object), typeof(MediaSortButton));

        /// <summary>
        /// 正順ソート時のアイコンを表します
        /// </summary>
        public object SortOrdinalIcon
        {
            // Can hold any object, such as an element or an image source, and returns null until
            // set.
            get { return GetValue(SortOrdinalIconProperty); }
            set { SetValue(SortOrdinalIconProperty, value); }
        }
 
        /// <summary>
        /// 逆順ソート時のアイコンを表します
        /// </summary>
        public object SortReverseIcon
        {
            get { return GetValue(SortReverseIconProperty); }
            set { SetValue(SortReverseIconProperty, value); }
        }
 
        /// <summary>
        /// 未選択時のアイコンを表します
        /// </summary>
        public object UnselectedIcon
        {
            get { return GetValue(UnselectedIconProperty); }
            set { SetValue(UnselectedIconProperty, value); }
        }
    }
}
