/*
 * Waits after a press on a part's left edge, while Mode is PartResizeLeftWait. The first mouse
 * move with an active track opens the resize preview and switches to PartResizeLeft. A release
 * without movement turns the press into a song-position jump. Losing capture returns Mode to Idle.
 */
using System.Windows.Input;

namespace Ralleria.VOCALOID.MusicalEditor
{
    public class RulerViewPartResizeLeftWaitBehavior : RulerViewBehaviorBase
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
            if (Mode != BehaviorMode.PartResizeLeftWait)
                return;

            var musicalEditorVM = MusicalEditorVM;
            // Without an active track, the move is ignored and the mode stays waiting.
            if (musicalEditorVM == null || musicalEditorVM.ActiveTrack == null)
                return;

            var part = TargetUIPart?.Part;
            if (part != null)
            {
                // The preview starts from the part's current start and duration.
                AssociatedObject.BeginPartResizeRectangle(musicalEditorVM.ActiveTrack, part.AbsPosTick.Value, part.DurationTick.Value);
                AssociatedObject.Cursor = Cursors.SizeWE;
                Mode = BehaviorMode.PartResizeLeft;
            }
        }

        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (Mode != BehaviorMode.PartResizeLeftWait)
                return;

            // If TargetUIPart is null, Mode stays PartResizeLeftWait.
            if (TargetUIPart != null)
            {
                Mode = BehaviorMode.SongPositionJump;
            }
        }

        private void OnLostMouseCapture(object sender, MouseEventArgs e)
        {
            if (Mode != BehaviorMode.PartResizeLeftWait)
                return;

            Mode = BehaviorMode.Idle;
        }
    }
}
