/*
 * Bridges a press on a loop marker to either a drag or a song-position jump. While Mode is
 * StartEndMarkerMoveWait, the first mouse move applies a range computed for the pointer, sends it
 * with SendToHost and shows the hand cursor. It then switches to StartEndMarkerMove, whose
 * behavior continues the drag. A release without movement switches to SongPositionJump.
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
    /// 選択範囲開始終点移動開始待機場所でのマウスイベント処理
    /// </summary>
    public class RulerViewStartEndMarkerMoveWaitBehavior : RulerViewBehaviorBase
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
            if (Mode != BehaviorMode.StartEndMarkerMoveWait)
            {
                return;
            }

            WaveEditorViewModel? param1 = AssociatedObject.DataContext as WaveEditorViewModel;
            MainViewModel? param2 = WaveEditorViewModel.MainVM;
            WIVSMSequence? vsmSequence = WaveEditorViewModel.VSMSequence;
            // A missing view model, main view model or sequence cancels to Idle and releases
            // capture before any range change.
            if (param1 is null || param2 is null || vsmSequence is null)
            {
                Mode = BehaviorMode.Idle;
                this.AssociatedObject.Cursor = null;
                this.AssociatedObject.ReleaseMouseCapture();
                return;
            }

            var mousePoint = e.GetPosition(this.AssociatedObject);
            VSMAbsTick mouseTick = param1.CalcViewPositionToTick(mousePoint.X, QuantizeStrategy.Nearest);
            // Unlike the drag handler, this passes true to CalcLoopRange, and the result is
            // applied even when unchanged.
            VSMTickRange newLoopRange = vsmSequence.CalcLoopRange(IsStartMarker, mouseTick.Value, true);
            // IsStartMarker is set to whichever edge CalcLoopRange moved, compared while the
            // sequence still holds the old range. If neither edge moved, it keeps its value.
            if (newLoopRange.Begin != vsmSequence.LoopRange.Begin)
            {
                IsStartMarker = true;
            }
            else if (newLoopRange.End != vsmSequence.LoopRange.End)
            {
                IsStartMarker = false;
            }
            param2.SetLoopRange(newLoopRange, LoopUpdateTypeEnum.SendToHost);

            this.AssociatedObject.Cursor = Cursors.Hand;
            Mode = BehaviorMode.StartEndMarkerMove;
        }

        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (Mode != BehaviorMode.StartEndMarkerMoveWait)
            {
                return;
            }
            // A click without movement hands over to the song-position-jump state.
            Mode = BehaviorMode.SongPositionJump;
        }

        private void OnLostMouseCapture(object sender, MouseEventArgs e)
        {
            if (Mode != BehaviorMode.StartEndMarkerMoveWait)
            {
                return;
            }

            // Lost capture while waiting simply returns to Idle.
            Mode = BehaviorMode.Idle;
        }
    }
}
