/*
 * Handles the first mouse move while Mode is StartEndMarkerMoveWait. That move decides which loop
 * edge is being dragged, sends the new range to the host and sets Mode to StartEndMarkerMove,
 * where RulerViewStartEndMarkerMoveBehavior takes over. A button release before any move simply
 * returns to Idle.
 */
namespace Ralleria.VOCALOID.TrackEditor
{
    using VSM;

    /// <summary>
    /// リピート待機状態の動作
    /// </summary>
    public class RulerViewStartEndMarkerMoveWaitBehavior : RulerViewBehaviorBase
    {
        /// <summary>
        /// アタッチイベント
        /// </summary>
        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.MouseMove          += OnMouseMove;
            AssociatedObject.MouseLeftButtonUp  += OnMouseLeftButtonUp;
            AssociatedObject.LostMouseCapture   += OnLostMouseCapture;
        }

        /// <summary>
        /// デタッチイベント
        /// </summary>
        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.MouseMove -= OnMouseMove;
            AssociatedObject.MouseLeftButtonUp -= OnMouseLeftButtonUp;
            AssociatedObject.LostMouseCapture  -= OnLostMouseCapture;
        }

        /// <summary>
        /// マウス移動イベント
        /// </summary>
        private void OnMouseMove(System.Object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (Mode != BehaviorMode.StartEndMarkerMoveWait) return;

            var main      = MainVM;
            var trackEdit = TrackEditorVM;
            var sequence  = main?.VSMSequence;
            var player    = App.AudioPlayer;
            // The drag is refused at this point when any model or the player is missing, or when
            // the player reports that loop editing is off.
            if (null == main || null == trackEdit || null == sequence || null == player || !player.CanEditLoop)
            {
                Mode = BehaviorMode.Idle;
                AssociatedObject.Cursor = null;
                AssociatedObject.ReleaseMouseCapture();
                return;
            }

            var pt   = e.GetPosition(AssociatedObject);
            var tick = trackEdit.CalcViewPositionToTick(pt.X, QuantizeStrategy.Nearest);
            var calc = sequence.CalcLoopRange(IsStartMarker, tick.Value, true);

            // The edge that moved picks the dragged marker: a changed Begin means the start
            // marker, otherwise a changed End means the end marker. If neither changed,
            // IsStartMarker keeps its earlier value.
            if (calc.Begin != sequence.LoopRange.Begin)
                IsStartMarker = true;
            else if (calc.End != sequence.LoopRange.End)
                IsStartMarker = false;

            // The range goes to the host right away, and the hand cursor marks the drag as
            // started.
            main.SetLoopRange(calc, LoopUpdateTypeEnum.SendToHost);
            AssociatedObject.Cursor = System.Windows.Input.Cursors.Hand;

            // From here on the move behavior's handlers act, and this behavior's own Mode checks
            // make its handlers return early.
            Mode = BehaviorMode.StartEndMarkerMove;
        }

        /// <summary>
        /// ドラッグ終了イベント
        /// </summary>
        private void OnMouseLeftButtonUp(System.Object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (Mode != BehaviorMode.StartEndMarkerMoveWait) return;

            // A release with no move in between ends the wait without changing the loop range.
            Mode = BehaviorMode.Idle;
            AssociatedObject.Cursor = null;
            AssociatedObject.ReleaseMouseCapture();
        }

        /// <summary>
        /// ドラッグ終了イベント
        /// </summary>
        private void OnLostMouseCapture(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (Mode != BehaviorMode.StartEndMarkerMoveWait) return;
            // Capture lost during the wait only returns to Idle; the loop range is left as it was.
            Mode = BehaviorMode.Idle;
        }
    }
}
