/*
 * Runs the rectangle selection that the arrow drag-wait state started. Each move redraws the
 * rectangle from the stored canvas-grid start to the pointer, and passes the pointer's view X to
 * the view model's HorizontalDragScroll. On release, time signatures inside the rectangle are
 * toggled when Ctrl is held and selected otherwise. The selection view is then refreshed, the
 * rectangle is ended, the cursor is reset and the mode returns to Idle before the capture is
 * released. Losing capture ends the rectangle and returns to Idle without changing any selection.
 */
using System.Windows.Input;
using System.Windows;

namespace Ralleria.VOCALOID.TrackEditor
{
    /// <summary>
    /// タイムシグネチャトラックビューの矩形選択状態のビヘイビア
    /// </summary>
    public class TimeSigTrackViewRectangleSelectBehavior : TimeSigTrackViewBehaviorBase
    {
        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.MouseMove += OnMouseMove;
            AssociatedObject.MouseLeftButtonUp += OnMouseLeftButtonUp;
            AssociatedObject.LostMouseCapture += OnLostMouseCapture;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.MouseMove -= OnMouseMove;
            AssociatedObject.MouseLeftButtonUp -= OnMouseLeftButtonUp;
            AssociatedObject.LostMouseCapture -= OnLostMouseCapture;
        }

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (Mode != BehaviorMode.RectangleSelect) return;
            if (_vm == null) return;
            var pt = e.GetPosition(AssociatedObject.xCanvasGrid); // 終点
            // The end point and the start passed are both on the canvas grid.
            AssociatedObject.UpdateRectangleSelection(pt, PtDownOnViewCanvasGrid);
            pt = e.GetPosition(AssociatedObject);
            // HorizontalDragScroll receives the X in view coordinates, not canvas-grid
            // coordinates.
            _vm.HorizontalDragScroll = pt.X;
        }

        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (Mode != BehaviorMode.RectangleSelect) return;
            var vm = _vm;
            if (vm == null) return;
            var ptLeftUp = e.GetPosition(AssociatedObject.xCanvasGrid);  // 終点
            // Rect(Point, Point) normalises the corners, so a drag left or up works. Example:
            // start (120, 10) and end (80, 30) give x 80, y 10, width 40, height 20.
            var rect = new Rect(PtDownOnViewCanvasGrid, ptLeftUp);

            // 指定矩形内のタイムシグネチャを見つける
            var uiTimeSigs = AssociatedObject.FindUITimeSigs(rect);
            // Example with Ctrl held: a time signature in the rectangle that was already selected
            // becomes deselected, and an unselected one becomes selected.
            if (IsPressedCtrlKey)     // Ctrl+drag
            {
                foreach (var uiMarker in uiTimeSigs)
                {
                    if (uiMarker.TimeSig != null)
                    {
                        uiMarker.TimeSig.IsSelected = !uiMarker.TimeSig.IsSelected;
                    }
                }
            }
            else                        // Ctrl無しの通常のdrag
            {
                // Selections outside the rectangle are kept here. Without Ctrl they were already
                // cleared when the arrow tool's press hit empty space.
                foreach (var uiMarker in uiTimeSigs)
                {
                    if (uiMarker.TimeSig != null)
                    {
                        uiMarker.TimeSig.IsSelected = true;
                    }
                }
            }
            vm.DoUpdateView(this, UpdateViewTypeFlag.TimeSigSelectionChanged);
            AssociatedObject.EndRectangleSelection();
            AssociatedObject.Cursor = null; // 消してはならない

            // リリースして通常状態へ
            Mode = BehaviorMode.Idle;
            AssociatedObject.ReleaseMouseCapture();
        }

        private void OnLostMouseCapture(object sender, MouseEventArgs e)
        {
            if (Mode != BehaviorMode.RectangleSelect) return;
            // This path ends the rectangle without applying it, so selections keep their state
            // from before the drag.
            AssociatedObject.EndRectangleSelection();
            AssociatedObject.Cursor = null;
            // ※ここではReleaseMouseCapture()してはならない。絶対にだ！

            Mode = BehaviorMode.Idle;
        }
    }
}
