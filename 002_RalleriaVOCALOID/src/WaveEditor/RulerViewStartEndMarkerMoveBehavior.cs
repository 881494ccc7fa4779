/*
 * Drags a loop-range marker along the ruler while Mode is StartEndMarkerMove. Each move recomputes
 * the range from the quantized pointer tick and applies it with LoopUpdateTypeEnum.Local. A
 * completed left-button release applies the final range with SendToHost and turns the loop on or
 * off depending on whether the range is empty. That release, or lost capture, returns Mode to Idle
 * and clears the cursor.
 */
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Reactive.Subjects;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Windows.Threading;

using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.WaveEditor
{
    /// <summary>
    /// 選択範囲開始終点移動時のマウスイベント処理
    /// </summary>
    public class RulerViewStartEndMarkerMoveBehavior : RulerViewBehaviorBase
    {
        protected override void OnAttached()
        {
            base.OnAttached();

            this.AssociatedObject.MouseMove += OnMouseMove;
            this.AssociatedObject.MouseLeftButtonUp += OnMouseLeftButtonUp;
            this.AssociatedObject.LostMouseCapture += OnLostMouseCapture;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            this.AssociatedObject.MouseMove -= OnMouseMove;
            this.AssociatedObject.MouseLeftButtonUp -= OnMouseLeftButtonUp;
            this.AssociatedObject.LostMouseCapture -= OnLostMouseCapture;
        }

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (Mode != BehaviorMode.StartEndMarkerMove)
            {
                return;
            }

            WaveEditorViewModel? param1 = AssociatedObject.DataContext as WaveEditorViewModel;
            MainViewModel? param2 = WaveEditorViewModel.MainVM;
            WIVSMSequence? vsmSequence = WaveEditorViewModel.VSMSequence;
            // A missing view model, main view model or sequence cancels the drag outright.
            if (param1 is null || param2 is null || vsmSequence is null)
            {
                Mode = BehaviorMode.Idle;
                this.AssociatedObject.Cursor = null;
                this.AssociatedObject.ReleaseMouseCapture();
                return;
            }

            var mousePoint = e.GetPosition(this.AssociatedObject);
            VSMAbsTick mouseTick = param1.CalcViewPositionToTick(mousePoint.X, QuantizeStrategy.Nearest);
            VSMTickRange newLoopRange = vsmSequence.CalcLoopRange(IsStartMarker, mouseTick.Value, false);
            // Unchanged ranges are skipped, so moves that quantize to the same tick do not
            // re-apply the same range.
            if (vsmSequence.LoopRange.Begin != newLoopRange.Begin || vsmSequence.LoopRange.End != newLoopRange.End)
            {
                // If CalcLoopRange moved the other edge, for example when the dragged marker
                // crosses the fixed one, IsStartMarker follows the edge that changed. This
                // comparison runs before SetLoopRange, while the sequence range is still the old
                // one.
                if(newLoopRange.Begin != vsmSequence.LoopRange.Begin)
                {
                    IsStartMarker = true;
                }
                else if(newLoopRange.End != vsmSequence.LoopRange.End)
                {
                    IsStartMarker = false;
                }
                // Local is used while dragging; the host receives the range once, on release.
                param2.SetLoopRange(newLoopRange, LoopUpdateTypeEnum.Local);
            }

            // The pointer X is also handed to HorizontalDragScroll on every move, as the
            // part-resize drag does.
            param1.HorizontalDragScroll = mousePoint.X;
        }

        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (Mode != BehaviorMode.StartEndMarkerMove)
            {
                return;
            }

            WaveEditorViewModel? param1 = AssociatedObject.DataContext as WaveEditorViewModel;
            MainViewModel? param2 = WaveEditorViewModel.MainVM;
            WIVSMSequence? vsmSequence = WaveEditorViewModel.VSMSequence;
            if (param1 is null || param2 is null || vsmSequence is null)
            {
                return;
            }

            var mousePoint = e.GetPosition(this.AssociatedObject);
            VSMAbsTick mouseTick = param1.CalcViewPositionToTick(mousePoint.X, QuantizeStrategy.Nearest);
            // The range is recomputed from the release point rather than reusing the last move. It
            // is sent with SendToHost every time, because the moves only applied it locally.
            VSMTickRange newLoopRange = vsmSequence.CalcLoopRange(IsStartMarker, mouseTick.Value, false);
            param2.SetLoopRange(newLoopRange, LoopUpdateTypeEnum.SendToHost);

            // The loop is turned off when the drag collapses the range to zero length (for
            // example, both edges at 3840) and on otherwise.
            bool isOn = !(vsmSequence.LoopRange.Begin == vsmSequence.LoopRange.End);
            if (vsmSequence.IsLoopOn != isOn)
            {
                param2.SetLoopOn(isOn);
            }

            Mode = BehaviorMode.Idle;
            this.AssociatedObject.Cursor = null;
            this.AssociatedObject.ReleaseMouseCapture();
        }

        private void OnLostMouseCapture(object sender, MouseEventArgs e)
        {
            if (Mode != BehaviorMode.StartEndMarkerMove)
            {
                return;
            }

            Mode = BehaviorMode.Idle;
            // Lost capture resets state but sends nothing to the host.
            this.AssociatedObject.Cursor = null;
        }

    }
}
