/*
 * Resolves a left press in arrow mode while the shared mode is ArrowDragWait. If the pointer
 * leaves the small slack rectangle around the press point, a rectangle selection starts. If the
 * button comes up inside that rectangle, the click becomes a song position jump. If capture is
 * lost, the mode returns to Idle. Every handler here first checks the shared static mode, so it
 * does nothing in any other state.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace Ralleria.VOCALOID.TrackEditor
{
    public class TempoTrackViewArrowDragWaitBehavior : TempoTrackViewBehaviorBase
    {
        protected override void OnAttached()
        {
            base.OnAttached();

            AssociatedObject.MouseMove += OnMouseMove;
            AssociatedObject.MouseLeftButtonUp += OnMouseLeftButtonUp;
            AssociatedObject.LostMouseCapture += OnLostMouseCapture; ;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();

            AssociatedObject.MouseMove -= OnMouseMove;
            AssociatedObject.MouseLeftButtonUp -= OnMouseLeftButtonUp;
            AssociatedObject.LostMouseCapture -= OnLostMouseCapture; ;
        }

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (Mode != BehaviorMode.ArrowDragWait)
                return;

            Point ptDownOnView = e.GetPosition(AssociatedObject);
            // Movement that stays inside RectAsobiOnView keeps waiting, so small jitter during a
            // click does not start a selection.
            if (RectAsobiOnView.Contains(ptDownOnView))
                return;

            AssociatedObject.BeginRectangleSelection(ptDownOnView);
            Mode = BehaviorMode.RectangleSelect;
        }

        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (Mode != BehaviorMode.ArrowDragWait)
                return;

            // A release without leaving the slack area counts as a plain click, so the gesture
            // turns into a song position jump rather than a selection.
            Mode = BehaviorMode.SongPositionJump;
        }

        private void OnLostMouseCapture(object sender, MouseEventArgs e)
        {
            if (Mode != BehaviorMode.ArrowDragWait)
                return;

            Mode = BehaviorMode.Idle;
        }
    }
}
