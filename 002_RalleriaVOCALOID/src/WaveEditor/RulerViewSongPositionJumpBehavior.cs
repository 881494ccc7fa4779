/*
 * Moves the song position to the clicked point on the ruler while Mode is SongPositionJump, a
 * state other ruler behaviors set when a press is released without a drag. Left- and right-button
 * presses both convert the pointer X to a tick with QuantizeStrategy.Nearest and pass it to the
 * main view model. A left-button release only resets. Each handler that acts finishes by setting
 * Mode to Idle and releasing capture.
 */
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Reactive.Subjects;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Windows.Threading;

using Ralleria.VOCALOID.VSM;
using Ralleria.VOCALOID.Design;

namespace Ralleria.VOCALOID.WaveEditor
{
    /// <summary>
    /// ソング位置ジャンプ時のマウスイベント処理
    /// </summary>
    public class RulerViewSongPositionJumpBehavior : RulerViewBehaviorBase
    {
        protected override void OnAttached()
        {
            base.OnAttached();

            this.AssociatedObject.MouseLeftButtonDown += OnMouseLeftButtonDown;
            this.AssociatedObject.MouseRightButtonDown += OnMouseRightButtonDown;
            this.AssociatedObject.MouseLeftButtonUp += OnMouseLeftButtonUp;
            this.AssociatedObject.LostMouseCapture += OnLostMouseCapture;
        }
        protected override void OnDetaching()
        {
            base.OnDetaching();
            this.AssociatedObject.MouseLeftButtonDown -= OnMouseLeftButtonDown;
            this.AssociatedObject.MouseRightButtonDown -= OnMouseRightButtonDown;
            this.AssociatedObject.MouseLeftButtonUp -= OnMouseLeftButtonUp;
            this.AssociatedObject.LostMouseCapture -= OnLostMouseCapture;
        }

        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (Mode != BehaviorMode.SongPositionJump)
            {
                return;
            }

            WaveEditorViewModel? parameter = AssociatedObject.DataContext as WaveEditorViewModel;
            WIVSMSequence? vsmSequence;
            // Without a view model or sequence the press is abandoned and the state reset, so a
            // later press starts from Idle.
            if (parameter is null || (vsmSequence = WaveEditorViewModel.VSMSequence) is null)
            {
                this.AssociatedObject.Cursor = null;
                Mode = BehaviorMode.Idle;
                this.AssociatedObject.ReleaseMouseCapture();
                return;
            }

            //録音中はソング位置シークを行わない
            if (WaveEditorViewModel.IsRecording)
            {
                this.AssociatedObject.Cursor = null;
                Mode = BehaviorMode.Idle;
                this.AssociatedObject.ReleaseMouseCapture();
                return;
            }

            var mousePoint = e.GetPosition(this.AssociatedObject);
            VSMAbsTick mouseTick = parameter.CalcViewPositionToTick(mousePoint.X, QuantizeStrategy.Nearest);
            WaveEditorViewModel.MainVM?.SetCurrentPosition(mouseTick);
            // IsPlaying is reached through App.AudioPlayer?, so comparing with true treats a
            // missing player as not playing. Auto-scroll is reset after the jump only during
            // playback.
            if ((App.AudioPlayer?.IsPlaying) == true)
            {
                MainVM?.ResetAutoScrollMode();
            }

            // The reset runs after the position change, ending the jump state on the same press.
            this.AssociatedObject.Cursor = null;
            Mode = BehaviorMode.Idle;
            this.AssociatedObject.ReleaseMouseCapture();
        }

        /// <summary>
        /// A right-button press performs the same jump as the left one, with the same recording
        /// guard.
        /// </summary>
        private void OnMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (Mode != BehaviorMode.SongPositionJump)
            {
                return;
            }

            WaveEditorViewModel? parameter = AssociatedObject.DataContext as WaveEditorViewModel;
            if (parameter is null || WaveEditorViewModel.VSMSequence is null)
            {
                Mode = BehaviorMode.Idle;
                this.AssociatedObject.ReleaseMouseCapture();
                return;
            }

            //録音中はソング位置シークを行わない
            if (WaveEditorViewModel.IsRecording)
            {
                Mode = BehaviorMode.Idle;
                this.AssociatedObject.ReleaseMouseCapture();
                return;
            }

            var mousePoint = e.GetPosition(this.AssociatedObject);
            VSMAbsTick mouseTick = parameter.CalcViewPositionToTick(mousePoint.X, QuantizeStrategy.Nearest);
            WaveEditorViewModel.MainVM?.SetCurrentPosition(mouseTick);
            if ((App.AudioPlayer?.IsPlaying) == true)
            {
                MainVM?.ResetAutoScrollMode();
            }

            this.AssociatedObject.Cursor = null;
            Mode = BehaviorMode.Idle;
            this.AssociatedObject.ReleaseMouseCapture();
        }

        /// <summary>
        /// A release that arrives while still in this state, so no press has jumped, just returns
        /// to Idle and clears the cursor.
        /// </summary>
        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (Mode != BehaviorMode.SongPositionJump)
            {
                return;
            }

            this.AssociatedObject.Cursor = null;
            Mode = BehaviorMode.Idle;
            this.AssociatedObject.ReleaseMouseCapture();
        }

        private void OnLostMouseCapture(object sender, MouseEventArgs e)
        {
            if (Mode != BehaviorMode.SongPositionJump)
            {
                return;
            }

            // Capture is already lost, so only Mode is reset and the cursor is left as is.
            Mode = BehaviorMode.Idle;
        }

    }
}
