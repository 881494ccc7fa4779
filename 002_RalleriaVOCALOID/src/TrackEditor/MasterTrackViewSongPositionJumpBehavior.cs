/*
 * Moves the song position to the released spot on the master track. The jump is skipped while Ctrl
 * is held or while playing or recording. Capture is released and the mode returns to Idle either
 * way.
 */
using System.Windows;
using System.Windows.Input;

using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.TrackEditor
{
    public class MasterTrackViewSongPositionJumpBehavior : MasterTrackViewBehaviorBase
    {
        protected override void OnAttached()
        {
            base.OnAttached();

            this.AssociatedObject.MouseLeftButtonUp += this.OnMouseLeftButtonUp;
            this.AssociatedObject.LostMouseCapture += this.OnLostMouseCapture;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();

            this.AssociatedObject.MouseLeftButtonUp -= this.OnMouseLeftButtonUp;
            this.AssociatedObject.LostMouseCapture -= this.OnLostMouseCapture;
        }

        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (Mode != BehaviorMode.SongPositionJump) return;

            var mainVM = MainVM;
            if (mainVM == null || VM == null) return;

            if (!IsPressedCtrlKey &&
                !mainVM.IsPlaying && !mainVM.IsRecording)
            {
                Point ptViewCanvasNow = e.GetPosition(AssociatedObject.xCanvasGrid);
                // X is quantized to the nearest tick and clamped at zero, so a release left of the
                // start lands on tick 0.
                VSMAbsTick tick = VSMAbsTick.Max(VSMAbsTick.Zero, VM.CalcViewPositionToTick(ptViewCanvasNow.X, QuantizeStrategy.Nearest));

                mainVM.SetCurrentPosition(tick);
                // The musical editor, when present, scrolls to follow the new position.
                mainVM.MusicalEditorVM?.HorizontalScrollWithSongPosition();
            }

            AssociatedObject.ReleaseMouseCapture();
            Mode = BehaviorMode.Idle;
        }

        private void OnLostMouseCapture(object sender, MouseEventArgs e)
        {
            if (Mode != BehaviorMode.SongPositionJump) return;
            Mode = BehaviorMode.Idle;
        }
    }
}
