/*
 * Moves a loop marker straight to the pointer when Mode is StartEndMarkerJump, a mode that Ctrl or
 * Shift plus a left click enters. On the next left press it asks the sequence for a loop range
 * with the start or end set to the quantized tick. The range is sent to the host only if it
 * changed. Loop is then switched on or off to match whether the range has any length, and the mode
 * returns to Idle.
 */
using System.Windows;
using System.Windows.Input;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.TrackEditor
{
    public class RulerViewStartEndMarkerJumpBehavior : RulerViewBehaviorBase
    {
        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.MouseLeftButtonDown += OnMouseLeftButtonDown;
            AssociatedObject.LostMouseCapture += OnLostMouseCapture;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.MouseLeftButtonDown -= OnMouseLeftButtonDown;
            AssociatedObject.LostMouseCapture -= OnLostMouseCapture;
        }

        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (Mode != BehaviorMode.StartEndMarkerJump)
            {
                return;
            }

            // When a view model or sequence is missing, the jump is abandoned, and mode and
            // capture are reset so the ruler does not stay captured.
            if (MainVM is not MainViewModel mainVM ||
                mainVM.VSMSequence is not WIVSMSequence sequence ||
                TrackEditorVM is not TrackEditorViewModel editor)
            {
                Mode = BehaviorMode.Idle;
                AssociatedObject.ReleaseMouseCapture();
                return;
            }

            // Measured against the ruler itself, whereas the song-position jump measures against
            // the canvas grid.
            Point currentPosition = e.GetPosition(AssociatedObject);
            VSMAbsTick currentTick = editor.CalcViewPositionToTick(currentPosition.X, QuantizeStrategy.Nearest);
            // IsStartMarker, set by the idle behavior, chooses which end of the loop moves.
            VSMTickRange range = sequence.CalcLoopRange(IsStartMarker, currentTick.Value, true);

            if (sequence.LoopRange.Begin != range.Begin || sequence.LoopRange.End != range.End)
            {
                mainVM.SetLoopRange(range, LoopUpdateTypeEnum.SendToHost);
            }

            // Loop is on exactly when the stored range has length; Begin 480 with End 480 switches
            // it off.
            bool isLoop = !(sequence.LoopRange.Begin == sequence.LoopRange.End);
            if (sequence.IsLoopOn != isLoop)
            {
                mainVM.SetLoopOn(isLoop);
            }
            
            // Idle is set before the release, so the LostMouseCapture handler below does not act
            // on this release.
            Mode = BehaviorMode.Idle;
            AssociatedObject.ReleaseMouseCapture();
        }

        private void OnLostMouseCapture(object sender, MouseEventArgs e)
        {
            if (Mode != BehaviorMode.StartEndMarkerJump)
            {
                return;
            }

            Mode = BehaviorMode.Idle;
        }
    }
}
