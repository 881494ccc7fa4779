/*
 * Handles the arrow tool after a press on empty track space, while it is still unclear whether the
 * user is dragging. Moving outside the slack box around the press point starts a rectangle
 * selection. A release inside the box switches to SongPositionJump. Losing capture returns to
 * Idle. Every handler first checks the shared mode, because handlers run whatever the current
 * state is.
 */
using System;
using System.Windows.Input;
using System.Windows;

namespace Ralleria.VOCALOID.TrackEditor
{
    /// <summary>
    /// 矢印タイムシグネチャトラックビューの矢印ツールのドラッグ待機状態のビヘイビア
    /// </summary>
    public class TimeSigTrackViewArrowDragWaitBehavior : TimeSigTrackViewBehaviorBase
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
            if (Mode != BehaviorMode.ArrowDragWait) return;
            var pt = e.GetPosition(AssociatedObject);
            // The slack box is in view coordinates, so the point is first taken on the view. The
            // selection start is then taken again on the canvas grid.
            if (RectAsobiOnView.Contains(pt)) return;
            pt = e.GetPosition(AssociatedObject.xCanvasGrid);
            AssociatedObject.BeginRectangleSelection(pt);
            Mode = BehaviorMode.RectangleSelect;
        }

        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (Mode != BehaviorMode.ArrowDragWait) return;
            Mode = BehaviorMode.SongPositionJump;
        }

        private void OnLostMouseCapture(object sender, MouseEventArgs e)
        {
            if (Mode != BehaviorMode.ArrowDragWait) return;
            Mode = BehaviorMode.Idle;
        }
    }
}
