/*
 * Drags a loop marker once the ruler is in StartEndMarkerMove mode, the state
 * RulerViewStartEndMarkerMoveWaitBehavior switches to on its first mouse move. Each move turns the
 * pointer X into a tick, recomputes the loop range and applies it locally. Releasing the button
 * recomputes the range once more, sends it to the host and ends the drag in Idle.
 */
namespace Ralleria.VOCALOID.TrackEditor
{
    using VSM;

    /// <summary>
    /// リピートマーカー移動
    /// </summary>
    public class RulerViewStartEndMarkerMoveBehavior : RulerViewBehaviorBase
    {
        /// <summary>
        /// アタッチイベント
        /// </summary>
        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.MouseMove += OnMouseMove;
            AssociatedObject.MouseLeftButtonUp += OnMouseLeftButtonUp;
            AssociatedObject.LostMouseCapture  += OnLostMouseCapture;
        }

        /// <summary>
        /// デタッチイベント
        /// </summary>
        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.MouseMove -= OnMouseMove;
            AssociatedObject.MouseLeftButtonUp -= OnMouseLeftButtonUp;
            AssociatedObject.LostMouseCapture -= OnLostMouseCapture;
        }

        /// <summary>
        /// マウス移動イベント
        /// </summary>
        private void OnMouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Every handler checks Mode first, so each behavior attached to the ruler acts only in
            // its own state.
            if (Mode != BehaviorMode.StartEndMarkerMove) return;

            var main      = MainVM;
            var sequence  = main?.VSMSequence;
            var trackEdit = TrackEditorVM;
            if ((null == main || null == sequence || null == trackEdit))
            {
                Mode = BehaviorMode.Idle;
                AssociatedObject.Cursor = null;
                AssociatedObject.ReleaseMouseCapture();
                return;
            }

            var pt   = e.GetPosition(AssociatedObject);
            // Nearest quantization snaps the pointer to a grid tick. Here the last CalcLoopRange
            // argument is false, while the wait behavior passes true on the first move.
            var tick = trackEdit.CalcViewPositionToTick(pt.X, QuantizeStrategy.Nearest);
            var calc = sequence.CalcLoopRange(IsStartMarker, tick.Value, false);
            // SetLoopRange with Local is called only when Begin or End actually changes, so moves
            // that snap to the same ticks cause no update.
            if (sequence.LoopRange.Begin != calc.Begin || sequence.LoopRange.End != calc.End)
                main.SetLoopRange(calc, LoopUpdateTypeEnum.Local);
            // The pointer X goes to the editor's drag scroll on every move, even when the range
            // did not change.
            trackEdit.HorizontalDragScroll = pt.X;
        }

        /// <summary>
        /// ドラッグ終了イベント
        /// </summary>
        private void OnMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (Mode != BehaviorMode.StartEndMarkerMove) return;

            var main      = MainVM;
            var sequence  = main?.VSMSequence;
            var trackEdit = TrackEditorVM;
            if (null != main && null != sequence && null != trackEdit)
            {
                var pt = e.GetPosition(AssociatedObject);
                var tick = trackEdit.CalcViewPositionToTick(pt.X, QuantizeStrategy.Nearest);
                var calc = sequence.CalcLoopRange(IsStartMarker, tick.Value, false);

                // The final range goes out with SendToHost, unlike the Local updates made during
                // the drag.
                main.SetLoopRange(calc, LoopUpdateTypeEnum.SendToHost);

                // ループONの場合の時間長0だと次の入力まで停止したまま動いてくれないので、その制御を一応いれておく
                var isOn = sequence.LoopRange.Begin != sequence.LoopRange.End;
                // Dropping the end marker onto the start tick gives Begin == End, so isOn is false
                // and the loop is switched off; any non-empty range switches it on if it was off.
                if (sequence.IsLoopOn != isOn)
                    main.SetLoopOn(isOn);
            }

            Mode = BehaviorMode.Idle;
            AssociatedObject.Cursor = null;
            // Releasing capture raises LostMouseCapture, but Mode is already Idle by then, so
            // OnLostMouseCapture returns without doing anything.
            AssociatedObject.ReleaseMouseCapture();
        }

        /// <summary>
        /// ドラッグ終了イベント
        /// </summary>
        private void OnLostMouseCapture(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (Mode != BehaviorMode.StartEndMarkerMove) return;
            // Capture lost any other way ends the drag without the SendToHost call, leaving the
            // range at its last Local value.
            Mode = BehaviorMode.Idle;
            AssociatedObject.Cursor = null;
        }
    }
}
