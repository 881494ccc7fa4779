/*
 * Sets one edge of the loop range to the clicked point while Mode is StartEndMarkerJump, then
 * keeps the loop switch consistent with the range. IsStartMarker selects which edge CalcLoopRange
 * moves. Every press handled here ends in Idle with capture released.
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
    /// 選択範囲開始終点ジャンプ時のマウスイベント処理
    /// </summary>
    public class RulerViewStartEndMarkerJumpBehavior : RulerViewBehaviorBase
    {
        protected override void OnAttached()
        {
            base.OnAttached();

            this.AssociatedObject.MouseLeftButtonDown += OnMouseLeftButtonDown;
            this.AssociatedObject.LostMouseCapture += OnLostMouseCapture;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            this.AssociatedObject.MouseLeftButtonDown -= OnMouseLeftButtonDown;
            this.AssociatedObject.LostMouseCapture -= OnLostMouseCapture;
        }

        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (Mode != BehaviorMode.StartEndMarkerJump)
            {
                return;
            }

            WaveEditorViewModel? param1 = AssociatedObject.DataContext as WaveEditorViewModel;
            MainViewModel? param2 = WaveEditorViewModel.MainVM;
            WIVSMSequence? vsmSequence = WaveEditorViewModel.VSMSequence;
            // Any missing piece abandons the jump without touching the range.
            if (param1 is null || param2 is null || vsmSequence is null)
            {
                Mode = BehaviorMode.Idle;
                this.AssociatedObject.ReleaseMouseCapture();
                return;
            }

            var mousePoint = e.GetPosition(this.AssociatedObject);
            VSMAbsTick mouseTick = param1.CalcViewPositionToTick(mousePoint.X, QuantizeStrategy.Nearest);
            VSMTickRange newLoopRange = vsmSequence.CalcLoopRange(IsStartMarker, mouseTick.Value, true);
            // The new range is sent to the host only when an edge actually changed, so a click on
            // the current edge sends nothing.
            if (vsmSequence.LoopRange.Begin != newLoopRange.Begin || vsmSequence.LoopRange.End != newLoopRange.End)
            {
                param2.SetLoopRange(newLoopRange, LoopUpdateTypeEnum.SendToHost);
            }

            // The loop is on exactly when the range is non-empty; for example, Begin 1920 and End
            // 1920 give off. The range is read from the sequence after the update above.
            bool isOn = !(vsmSequence.LoopRange.Begin == vsmSequence.LoopRange.End);
            // SetLoopOn is called only when the flag differs, avoiding a redundant toggle.
            if (vsmSequence.IsLoopOn != isOn)
            {
                param2.SetLoopOn(isOn);
            }

            Mode = BehaviorMode.Idle;
            this.AssociatedObject.ReleaseMouseCapture();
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
