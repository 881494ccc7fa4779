/*
 * Waits after a press on a part's right edge, while Mode is PartResizeRightWait. The first mouse
 * move with a part and an active track opens the resize preview from the part's current start and
 * duration, and switches to PartResizeRight. A release without movement becomes a song-position
 * jump. Losing capture returns Mode to Idle.
 */
using System.Windows.Threading;
using System.Windows.Input;
using System.Windows;

namespace Ralleria.VOCALOID.MusicalEditor
{
    public class RulerViewPartResizeRightWaitBehavior : RulerViewBehaviorBase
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
            if (Mode != BehaviorMode.PartResizeRightWait)
                return;

            var musicalEditorVM = MusicalEditorVM;
            if (musicalEditorVM == null)
                return;

            var part = TargetUIPart?.Part;
            // Without a part or an active track, the move is ignored and the mode stays waiting.
            if (part != null && musicalEditorVM.ActiveTrack != null)
            {
                AssociatedObject.BeginPartResizeRectangle(musicalEditorVM.ActiveTrack, part.AbsPosTick.Value, part.DurationTick.Value);
                AssociatedObject.Cursor = Cursors.SizeWE;
                Mode = BehaviorMode.PartResizeRight;
            }
        }

        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (Mode != BehaviorMode.PartResizeRightWait)
                return;

            // If TargetUIPart is null, Mode stays PartResizeRightWait.
            if (TargetUIPart != null)
            {
                Mode = BehaviorMode.SongPositionJump;
            }
        }

        /// <summary>
        /// This is reached when capture ends before any move, for example through Escape in the
        /// idle key handler.
        /// </summary>
        private void OnLostMouseCapture(object sender, MouseEventArgs e)
        {
            if (Mode != BehaviorMode.PartResizeRightWait)
                return;

            Mode = BehaviorMode.Idle;
        }
    }
}
