/*
 * A tab item that adds a SelectedContent dependency property of any type, with no default value
 * and no change handling, beside the usual content. It also takes the default style keyed to its
 * own type.
 */
using System.Windows;
using System.Windows.Controls;

namespace Ralleria.VOCALOID {
    /// <summary>
    /// IconTabItemクラス
    /// </summary>
    public class IconTabItem : TabItem {
        #region DependencyProperty
        /// <summary>
        /// SelectedContentプロパティ
        /// </summary>
        public static readonly DependencyProperty SelectedContentProperty = DependencyProperty.Register("SelectedContent", typeof(object), typeof(IconTabItem));
        #endregion // DependencyProperty

        #region Property
        /// <summary>
        /// SelectedContentゲッタ、セッタ
        /// </summary>
        public object SelectedContent {
            get { return GetValue(SelectedContentProperty); }
            set { SetValue(SelectedContentProperty, value); }
        }
        #endregion // Property
        /// <summary>
        /// Without this override the item would keep using TabItem's default style.
        /// </summary>
        static IconTabItem() {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(
                typeof(IconTabItem),
                new FrameworkPropertyMetadata(typeof(IconTabItem))
            );
        }
    }
}
