/*
 * Resizes the master volume track while the mouse is dragged from the header's bottom edge. It
 * runs only in TrackHeightChange mode, which the idle behavior sets along with the press point and
 * starting height. The drag ends on button release or on lost capture.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Ralleria.VOCALOID;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.TrackEditor
{
    public class MasterHeaderViewTrackHeightChangeBehavior : MasterHeaderViewBehaviorBase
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
            if (_s_Mode != BehaviorMode.TrackHeightChange) { return; }

            if (_vm == null || _vm.VSMSequence == null) { return; }

            Point pt = e.GetPosition(AssociatedObject);
            // Height is the start height plus the vertical distance from the press, clamped to the
            // sequence's min and max. For example, start 80, pressed at Y 100 and now at Y 130
            // gives 110, replaced by the max if that is smaller.
            double h = Math.Min(
                Math.Max(
                    _s_TrackHeight + (pt.Y - _s_PtButtonDown.Y),
                    WIVSMSequence.MinHeightMasterVolumeTrack),
                WIVSMSequence.MaxHeightMasterVolumeTrack);
            _vm.VSMSequence.HeightMasterVolumeTrack = h;

            // Each move pushes an update so the header's TrackHeight follows the pointer.
            _vm.DoUpdateView(this, UpdateViewTypeFlag.MasterTrackHeightChanged);
        }
        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_s_Mode != BehaviorMode.TrackHeightChange) { return; }
            AssociatedObject.Cursor = null;
            // Mode is cleared before release so the LostMouseCapture that follows is ignored.
            _s_Mode = BehaviorMode.Idle;
            AssociatedObject.ReleaseMouseCapture();
        }
        private void OnLostMouseCapture(object sender, MouseEventArgs e)
        {
            // Lost capture without a button release, as from Enter, ends the drag and keeps the
            // last height applied.
            if (_s_Mode != BehaviorMode.TrackHeightChange) { return; }
            AssociatedObject.Cursor = null;
            _s_Mode = BehaviorMode.Idle;
        }
    }
}
