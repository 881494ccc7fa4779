/*
 * Attaches to a DisableDragSelectListView and turns a left press followed by a move past the
 * system drag distance into a copy drag of the pressed item. The press handler records the start
 * point, the list and the item under the cursor. The move handler measures the distance, raises
 * DragWillBegin on the list, sets IsDraggingItem and starts DoDragDrop. The release handler drops
 * the pending item. The three handlers share dragSource, dragData and dragStart, so a move does
 * nothing unless a press on an item came first.
 */
using System;
using Microsoft.Xaml.Behaviors;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Ralleria.VOCALOID.Media
{
    /// <summary>
    /// Starts a drag-and-drop of the media item under the mouse cursor.
    /// </summary>
    public class MediaDragBehavior : Behavior<Ralleria.VOCALOID.Media.DisableDragSelectListView>
    {
        /// <summary>
        /// The list that got the last press; it is set even when the press hit no item.
        /// </summary>
        private DisableDragSelectListView dragSource;

        // this is the item that is being dragged.
        private object dragData;
        /// <summary>
        /// Set with GetPosition(null), so it is relative to the root of the visual tree, which is
        /// the same frame the move handler measures in.
        /// </summary>
        private Point dragStart;

        /// <summary>
        /// Preview events tunnel, so these handlers run before the list and its items handle the
        /// same mouse input.
        /// </summary>
        protected override void OnAttached()
        {
            AssociatedObject.PreviewMouseLeftButtonDown += ListBoxOnPreviewMouseLeftButtonDown;
            AssociatedObject.PreviewMouseMove += ListBoxOnPreviewMouseMove;
            AssociatedObject.PreviewMouseLeftButtonUp += ListBoxOnPreviewMouseLeftButtonUp;
        }

        private void ListBoxOnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Recorded before the sender check, so every press resets the origin that later moves
            // are measured from.
            dragStart = e.GetPosition(null);
            dragSource = sender as DisableDragSelectListView;

            if (null == dragSource )
            {
                return;
            }

            // A value of -1 means no generated container is under the cursor, for example a press
            // on empty space below the last row. dragData then stays null and later moves are
            // ignored.
            int index = IndexUnderDragCursor;

            if (-1 == index) dragData = null;
            else
            {
                // remember the thing that is being dragged.
                dragData = dragSource.Items.GetItemAt(index);
            }

        }

        private void ListBoxOnPreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (null == dragData)
            {
                return;
            }

            Point currentPosition = e.GetPosition(null);
            // Either axis can pass its threshold on its own. The test is strictly greater, so a
            // move of exactly the minimum distance does not start a drag.
            Vector dragDiff = dragStart - currentPosition;
            
            if (MouseButtonState.Pressed == e.LeftButton)
            {
                if ((Math.Abs(dragDiff.X) > SystemParameters.MinimumHorizontalDragDistance) || (Math.Abs(dragDiff.Y) > SystemParameters.MinimumVerticalDragDistance))
                {
                    var dragSender = sender as DisableDragSelectListView;
                    if (null == dragSender) return;
                    // Raised before the payload checks below, so listeners are told even when the
                    // item turns out not to be draggable.
                    dragSender.RaiseDragWillBegin(dragSender);

                    if (dragSource != null)
                    {
                        dragSource.IsDraggingItem = true;
                    }

                    // The drag carries the pressed item's Type as its data format, and the
                    // payload is the item pressed; nothing starts unless the pressed item is a
                    // MediaInfo with a clip and a type.
                    if (dragData is MediaInfo mInfo)
                    {
                        // This returns without clearing dragData, so each further move past the
                        // threshold raises DragWillBegin again.
                        if (mInfo.Clip == null || string.IsNullOrEmpty(mInfo.Type))
                        {
                            return;
                        }

                        var dataFormat = mInfo.Type;
                        // When neither part is loaded yet, ReadPart is called so the dropped
                        // MediaInfo carries its part data.
                        if (mInfo.Clip.MidiPart == null && mInfo.Clip.AudioPart == null)
                        {
                            mInfo.Clip.ReadPart();
                        }

                        DataObject dragDataObj = new DataObject(dataFormat, dragData);

                        // DoDragDrop blocks until the drop or the cancel. Clearing dragData
                        // afterwards stops the next move from starting a second drag.
                        DragDrop.DoDragDrop(dragSource, dragDataObj, DragDropEffects.Copy);

                        dragData = null;
                    }
                }
            }
        }

        private void ListBoxOnPreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            dragData = null;
        }

        /// <summary>
        /// Returns the first index, in item order, whose container reports IsMouseOver. Rows whose
        /// containers are not generated give null and are skipped. The cast works because
        /// ListViewItem derives from ListBoxItem.
        /// </summary>
        private int IndexUnderDragCursor
        {
            get
            {
                int index = -1;

                for (int i = 0; i < AssociatedObject.Items.Count; ++i)
                {
                    var listboxItem = AssociatedObject.ItemContainerGenerator.ContainerFromIndex(i) as ListBoxItem;

                    if (null != listboxItem && listboxItem.IsMouseOver)
                    {
                        index = i;
                        break;
                    }
                }
                return index;
            }
        }
    }
}
