/*
 * Moves the song position to the point clicked in the track view while Mode is SongPositionJump.
 * On release the X position maps to a tick, and the musical editor scrolls after it. Playback and
 * recording block the jump but still end the mode.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.TrackEditor
{
    public class TrackViewSongPositionJumpBehavior : TrackViewBehaviorBase
    {
        protected override void OnAttached()
        {
            base.OnAttached();

            AssociatedObject.MouseLeftButtonUp += new MouseButtonEventHandler(OnMouseLeftButtonUp);
            AssociatedObject.LostMouseCapture += new MouseEventHandler(OnLostMouseCapture);
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();

            AssociatedObject.MouseLeftButtonUp -= new MouseButtonEventHandler(OnMouseLeftButtonUp);
            AssociatedObject.LostMouseCapture -= new MouseEventHandler(OnLostMouseCapture);
        }

        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs args)
        {
            // シーク中
            if (Mode != BehaviorMode.SongPositionJump)
            {
                return;
            }

            MainViewModel? mainVM = MainVM;
            TrackEditorViewModel? tvm = VM;
            if (mainVM == null || tvm == null)
            {
                return;
            }

            // 演奏中もしくはレコーディング中の場合は何もしない
            if (!mainVM.IsPlaying && !mainVM.IsRecording)
            {
                // X in xGuideCanvas coordinates snaps to the nearest quantized tick. A click left
                // of the start maps below zero and is clamped to tick 0.
                Point ptUp = args.GetPosition(AssociatedObject.xGuideCanvas);
                VSMAbsTick newPos = tvm.CalcViewPositionToTick(ptUp.X, QuantizeStrategy.Nearest);
                newPos = VSMAbsTick.Max(VSMAbsTick.Zero, newPos);
                mainVM.SetCurrentPosition(newPos);
                // The musical editor, when present, scrolls so the new song position stays in
                // view.
                mainVM.MusicalEditorVM?.HorizontalScrollWithSongPosition();
            }

            // Capture is released and Idle set even during playback or recording, so the click
            // ends without seeking.
            AssociatedObject.ReleaseMouseCapture();
            Mode = BehaviorMode.Idle;
        }

        private void OnLostMouseCapture(object sender, MouseEventArgs args)
        {
            // シーク中
            if (Mode != BehaviorMode.SongPositionJump)
            {
                return;
            }

            // Capture lost before release ends the jump with no position change.
            Mode = BehaviorMode.Idle;
        }
    }
}
