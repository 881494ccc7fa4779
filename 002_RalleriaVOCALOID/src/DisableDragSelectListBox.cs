/*
 * A list box whose item containers drop the list's mouse capture whenever the pointer enters them.
 * As a result, pressing on one item and dragging across others does not keep extending the
 * selection.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Ralleria.VOCALOID {
    /// <summary>
    /// マウスドラッグによる範囲選択を無効化したリストボックスアイテム
    /// </summary>
    public class DisableDragSelectListBoxItem : ListBoxItem {
        /// <summary>
        /// オーバーライドされたOnMouseEnter。
        /// </summary>
        protected override void OnMouseEnter(MouseEventArgs e) {
            // If the owning list holds the mouse capture, as it does while a drag is in progress,
            // releasing it here ends the drag before the base entry handling runs.
            ItemsControl ic = ItemsControl.ItemsControlFromItemContainer(this);
            if (ic.IsMouseCaptured) {
                ic.ReleaseMouseCapture();
            }
            base.OnMouseEnter(e);
        }
    }

    /// <summary>
    /// マウスドラッグによる範囲選択を無効化したリストボックス
    /// </summary>
    public class DisableDragSelectListBox : ListBox {
        /// <summary>
        /// アイテムコンテナとして DisableDragSelectListBoxItemを返す
        /// </summary>
        protected override System.Windows.DependencyObject GetContainerForItemOverride() {
            return new DisableDragSelectListBoxItem();
        }

        /// <summary>
        /// itemがDisableDragSelectListBoxItem かどうかを返す
        /// </summary>
        protected override bool IsItemItsOwnContainerOverride(object item) {
            // Items that already are this container type serve as their own container, so no extra
            // wrapper is made around them.
            return item is DisableDragSelectListBoxItem;
        }
    }
}
