/*
 * Moves the song position to where the left button is released, but only while the shared Mode is
 * SongPositionJump, and then returns Mode to Idle. On release, the pointer's x position on the
 * canvas grid is turned into a tick and handed to the main view model. The jump is skipped while
 * Ctrl is held or while playback or recording runs. Losing mouse capture only resets Mode.
 */
#nullable enable

using Microsoft.Xaml.Behaviors;
using System.Buffers;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Input;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.TrackEditor
{
    public class TimeSigTrackViewSongPositionJumpBehavior : TimeSigTrackViewBehaviorBase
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
            if (_vm is not {} vm || MainVM is not {} vmMain)
                return;
            if(!IsPressedCtrlKey && !vmMain.IsPlaying && !vmMain.IsRecording)
            {
                Point ptUp = e.GetPosition(AssociatedObject.xCanvasGrid);
                // Nearest quantization snaps to the closest grid tick. The Max against Zero stops
                // a release left of the song start from giving a negative position.
                VSMAbsTick tick = VSMAbsTick.Max(VSMAbsTick.Zero, vm.CalcViewPositionToTick(ptUp.X, QuantizeStrategy.Nearest));
                vmMain.SetCurrentPosition(tick);
                vmMain.MusicalEditorVM?.HorizontalScrollWithSongPosition();
            }
            // Capture is released and Mode reset even when the jump was skipped, so releasing the
            // button always ends the gesture once both view models are present.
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
