/*
 * Resizes the tempo track while the mouse drags with the left button down from the header's bottom
 * edge. Each move sets HeightTempoTrack from the press point and starting height that the idle
 * behavior stored, then notifies the views. The drag ends on button release or loss of capture,
 * and in both cases the mode returns to Idle and the cursor is cleared.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.TrackEditor
{
    // トラック高さを変更モードでの動作

    public class TempoHeaderViewTrackHeightChangeBehavior : TempoHeaderViewBehaviorBase
    {
        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.MouseMove += OnMouseMove;
            AssociatedObject.MouseLeftButtonUp += OnMouseLeftButtonUp;
            AssociatedObject.LostMouseCapture += OnLostMouseCapture;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.MouseMove -= OnMouseMove;
            AssociatedObject.MouseLeftButtonUp -= OnMouseLeftButtonUp;
            AssociatedObject.LostMouseCapture -= OnLostMouseCapture;
        }

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            if(_s_Mode != BehaviorMode.TrackHeightChange) {
                return;
            }

            var seq = _vm?.VSMSequence;
            if(seq == null) {
                return;
            }

            // トラック高さの更新
            Point pt = e.GetPosition(AssociatedObject);
            // The height is always computed from the stored start, not from the last move; e.g.
            // start height 80, pressed at Y 50, now at Y 70 gives 100, which is then clamped to
            // [MinHeightTempoTrack, MaxHeightTempoTrack].
            double trackHeight = _s_TrackHeight + (pt.Y - _s_PtButtonDown.Y);
            double maxHeight = WIVSMSequence.MaxHeightTempoTrack;
            double minHeight = WIVSMSequence.MinHeightTempoTrack;
            double newHeight = Math.Min(Math.Max(trackHeight,minHeight),maxHeight);

            seq.HeightTempoTrack = newHeight;
            // TempoHeaderView.UpdateView maps TempoTrackHeightChanged to UpdateTrackHeight, so the
            // panel follows the drag live.
            _vm.DoUpdateView(this, UpdateViewTypeFlag.TempoTrackHeightChanged);
        }

        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if(_s_Mode != BehaviorMode.TrackHeightChange) {
                return;
            }

            AssociatedObject.Cursor = null;
            // The mode returns to Idle before capture is released, so OnLostMouseCapture sees a
            // different mode and returns early.
            _s_Mode = BehaviorMode.Idle;

            AssociatedObject.ReleaseMouseCapture();
        }

        /// <summary>
        /// When capture is lost mid-drag, the height reached so far is kept.
        /// </summary>
        private void OnLostMouseCapture(object sender, MouseEventArgs e)
        {
            if(_s_Mode != BehaviorMode.TrackHeightChange) {
                return;
            }

            AssociatedObject.Cursor = null;
            _s_Mode = BehaviorMode.Idle;
        }
    }
}
