using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Ralleria.VOCALOID.Media
{
    /// <summary>
    /// Represent a list view that can not be dragged the mouse cursor is down.
    /// </summary>
    public class DisableDragSelectListViewItem : ListViewItem
    {        
        protected override void OnMouseEnter(MouseEventArgs e)
        {
            var ic = ItemsControl.ItemsControlFromItemContainer(this);
            // ItemsControlFromItemContainer returns null when the item is not in a list, and this
            // line would then throw.
            if (ic.IsMouseCaptured)
            {
                ic.ReleaseMouseCapture();
            }
            base.OnMouseEnter(e);
        }
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            CaptureMouse();
            base.OnMouseLeftButtonDown(e);
        }
    }

    public class DisableDragSelectListView : ListView
    {
        #region DragWillBeginEvent class event
        /// <summary>
        /// Fix for Drag-n-drop and preventing selection changed on item.
        /// </summary>
        public static readonly RoutedEvent DragWillBeginEvent = EventManager.RegisterRoutedEvent(
            "DragWillBegin", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(DisableDragSelectListView));

        // Provide CLR accessors for the event
        public event RoutedEventHandler DragWillBegin
        {
            add => AddHandler(DragWillBeginEvent, value);
            remove => RemoveHandler(DragWillBeginEvent, value);
        }

        // This method raises the DragWillBegin event
        public void RaiseDragWillBegin(object sender)
        {
            RoutedEventArgs newEventArgs = new RoutedEventArgs(DragWillBeginEvent, sender);
            RaiseEvent(newEventArgs);
        }

        /// <summary>
        /// Set by the drag behavior when a drag starts and cleared by the list control on the next
        /// selection change or button-up.
        /// </summary>
        public bool IsDraggingItem { get; set; }

        #endregion

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new DisableDragSelectListViewItem();
        }

        /// <summary>
        /// Items that are already DisableDragSelectListViewItem instances are used as they are; any
        /// other item gets a new one of this type.
        /// </summary>
        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is DisableDragSelectListViewItem;
        }
    }
}
