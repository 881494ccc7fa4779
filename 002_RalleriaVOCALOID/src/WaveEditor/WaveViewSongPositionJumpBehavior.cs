/*
 * Finishes a song-position jump begun by a captured left press. On release it converts the
 * pointer's X to a tick using the nearest quantize strategy, clamps it at zero and sets it as the
 * current position. Every exit sets Mode to Idle and releases capture.
 */
using System.Windows;
using System.Windows.Input;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.WaveEditor
{
    public class WaveViewSongPositionJumpBehavior : WaveViewBehaviorBase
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
            if (Mode != BehaviorMode.SongPositionJump) return;

            if (MainVM == null
                || WaveEditorVM == null
                || App.AudioPlayer == null)
            {
                Mode = BehaviorMode.Idle;
                AssociatedObject.ReleaseMouseCapture();
                return;
            }

            // No jump happens while playing or recording, but the mode still resets so the next
            // press works.
            if (App.AudioPlayer.IsPlaying || MainVM.IsRecording)
            {
                Mode = BehaviorMode.Idle;
                AssociatedObject.ReleaseMouseCapture();
                return;
            }

            Point position = e.GetPosition(AssociatedObject);
            VSMAbsTick posTick = WaveEditorVM.CalcViewPositionToTick(position.X, QuantizeStrategy.Nearest);
            // A pointer left of tick zero, such as a negative X, lands on tick zero.
            posTick = VSMAbsTick.Max(VSMAbsTick.Zero, posTick);
            MainVM.SetCurrentPosition(posTick);

            Mode = BehaviorMode.Idle;
            AssociatedObject.ReleaseMouseCapture();
        }

        private void OnLostMouseCapture(object sender, MouseEventArgs e)
        {
            // A release by the handler above also raises this event, but Mode is already Idle by
            // then, so this only acts when capture is lost some other way.
            if (Mode != BehaviorMode.SongPositionJump) return;

            Mode = BehaviorMode.Idle;
        }
    }
}
