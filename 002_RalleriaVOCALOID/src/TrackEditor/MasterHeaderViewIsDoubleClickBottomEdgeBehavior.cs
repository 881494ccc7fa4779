/*
 * Finishes a double click on the master header's bottom edge by restoring the master volume track
 * to its default height. It acts only while the inherited mode is IsDoubleClickBottomEdge, which
 * the idle behavior sets on the same mouse press.
 */
using System.Windows;
using System.Windows.Input;
using Ralleria.VOCALOID;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.TrackEditor
{
    public class MasterHeaderViewIsDoubleClickBottomEdgeBehavior : MasterHeaderViewBehaviorBase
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
            if (_s_Mode != BehaviorMode.IsDoubleClickBottomEdge) { return; }

            if (_vm == null || _vm.VSMSequence == null) { return; }
            if (e.ClickCount == 2)
            {
                // The update call makes MasterHeaderView recompute TrackHeight from this new
                // value.
                _vm.VSMSequence.HeightMasterVolumeTrack = WIVSMSequence.defaultHeightMasterVolumeTrack;
                _vm.DoUpdateView(this, UpdateViewTypeFlag.MasterTrackHeightChanged);
                // Mode goes to Idle before capture is released, so the LostMouseCapture raised by
                // the release finds nothing to reset.
                _s_Mode = BehaviorMode.Idle;
                AssociatedObject.ReleaseMouseCapture();
            }
        }
        private void OnLostMouseCapture(object sender, MouseEventArgs e)
        {
            // Returns to Idle if capture ends some other way, such as Enter in the idle behavior's
            // key handler.
            if (_s_Mode != BehaviorMode.IsDoubleClickBottomEdge) { return; }
            _s_Mode = BehaviorMode.Idle;
        }
    }
}
