/*
 * Finishes a plain click on the tempo track while the shared mode is SongPositionJump. On
 * button-up the song position moves to the clicked tick and the musical editor scrolls to follow,
 * unless Ctrl was recorded or playback or recording is running. Capture is then released and the
 * mode returns to Idle. A lost capture on its own returns to Idle without jumping.
 */
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace Ralleria.VOCALOID.TrackEditor
{
    public class TempoTrackViewSongPositionJumpBehavior : TempoTrackViewBehaviorBase
    {
        protected override void OnAttached()
        {
            base.OnAttached();

            AssociatedObject.MouseLeftButtonUp += OnMouseLeftButtonUp;
            AssociatedObject.LostMouseCapture += OnLostMouseCapture;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();

            AssociatedObject.MouseLeftButtonUp -= OnMouseLeftButtonUp;
            AssociatedObject.LostMouseCapture -= OnLostMouseCapture;
        }

        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (Mode != BehaviorMode.SongPositionJump)
                return;

            var mainVM = MainVM;
            if (mainVM == null || vm == null)
                return;

            if (!IsPressedCtrlKey && !mainVM.IsPlaying && !mainVM.IsRecording)
            {
                Point ptDownOnView = e.GetPosition(AssociatedObject.xCanvasGrid);
                // The x position is converted to the nearest quantized tick and clamped at zero,
                // so a click left of the song start jumps to tick 0.
                Ralleria.VOCALOID.VSM.VSMAbsTick tick = Ralleria.VOCALOID.VSM.VSMAbsTick.Max(Ralleria.VOCALOID.VSM.VSMAbsTick.Zero, vm.CalcViewPositionToTick(ptDownOnView.X, QuantizeStrategy.Nearest));

                mainVM.SetCurrentPosition(tick);

                var musEdVM = mainVM.MusicalEditorVM;
                musEdVM?.HorizontalScrollWithSongPosition();
            }

            // Runs whether or not the jump happened, so Ctrl-clicks and clicks during playback
            // still end the gesture.
            AssociatedObject.ReleaseMouseCapture();
            Mode = BehaviorMode.Idle;
        }

        private void OnLostMouseCapture(object sender, MouseEventArgs e)
        {
            if (Mode != BehaviorMode.SongPositionJump)
                return;

            Mode = BehaviorMode.Idle;
        }
    }
}
