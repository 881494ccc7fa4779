/*
 * Finishes a song-position jump when Mode is SongPositionJump. The next left or right press turns
 * the pointer's x position on the canvas grid into a tick, clamps it at zero and makes it the
 * current song position. It then resets auto-scroll if playback is running and scrolls the musical
 * editor to the new position. Both press handlers do the same work, and losing mouse capture also
 * returns the mode to Idle.
 */
using System.Windows;
using System.Windows.Input;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.TrackEditor
{
    public class RulerViewJumpSongPositionBehavior : RulerViewBehaviorBase
    {
        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.MouseLeftButtonDown += OnMouseLeftButtonDown;
            AssociatedObject.MouseRightButtonDown += OnMouseRightButtonDown;
            AssociatedObject.LostMouseCapture += OnLostMouseCapture;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.MouseLeftButtonDown -= OnMouseLeftButtonDown;
            AssociatedObject.MouseRightButtonDown -= OnMouseRightButtonDown;
            AssociatedObject.LostMouseCapture -= OnLostMouseCapture;
        }

        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (Mode != BehaviorMode.SongPositionJump)
            {
                return;
            }

            if (MainVM is not MainViewModel mainVM ||
                TrackEditorVM is not TrackEditorViewModel editor ||
                App.AudioPlayer is not AudioPlayer player)
            {
                return;
            }

            // While recording, the song position is left alone, but the mode still returns to Idle
            // and capture is released.
            if (!mainVM.IsRecording)
            {
                Point currentPosition = e.GetPosition(AssociatedObject.xCanvasGrid);

                // Nearest quantization snaps to the closest grid tick; a point left of the grid
                // that maps below zero is clamped, so -120 becomes tick 0.
                VSMAbsTick position = VSMAbsTick.Max(VSMAbsTick.Zero, editor.CalcViewPositionToTick(currentPosition.X, QuantizeStrategy.Nearest));
                mainVM.SetCurrentPosition(position);
                if (player.IsPlaying)
                {
                    mainVM.ResetAutoScrollMode();
                }
                mainVM.MusicalEditorVM?.HorizontalScrollWithSongPosition();
            }

            // Mode is set to Idle before capture is released, so the LostMouseCapture raised by
            // the release finds Idle and does nothing.
            Mode = BehaviorMode.Idle;
            AssociatedObject.ReleaseMouseCapture();
        }

        private void OnMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (Mode != BehaviorMode.SongPositionJump)
            {
                return;
            }

            if (MainVM is not MainViewModel mainVM ||
                TrackEditorVM is not TrackEditorViewModel editor ||
                App.AudioPlayer is not AudioPlayer player)
            {
                return;
            }

            if (!mainVM.IsRecording)
            {
                Point currentPosition = e.GetPosition(AssociatedObject.xCanvasGrid);

                VSMAbsTick position = VSMAbsTick.Max(VSMAbsTick.Zero, editor.CalcViewPositionToTick(currentPosition.X, QuantizeStrategy.Nearest));
                mainVM.SetCurrentPosition(position);
                if (player.IsPlaying)
                {
                    mainVM.ResetAutoScrollMode();
                }
                mainVM.MusicalEditorVM?.HorizontalScrollWithSongPosition();
            }

            Mode = BehaviorMode.Idle;
            AssociatedObject.ReleaseMouseCapture();
        }

        /// <summary>
        /// Covers capture lost any other way, such as Escape in the idle behavior's key handler, so
        /// the shared mode does not stay stuck.
        /// </summary>
        private void OnLostMouseCapture(object sender, MouseEventArgs e)
        {
            if (Mode != BehaviorMode.SongPositionJump)
            {
                return;
            }

            Mode = BehaviorMode.Idle;
        }
    }
}
