/*
 * Resets the tempo track height to its default on a double-click at the header's bottom edge. Both
 * handlers act only while _s_Mode is IsDoubleClickBottomEdge. This behavior's handler is attached
 * after the idle behavior's, so it receives the same second press that set the mode.
 */
using System.Windows;
using System.Windows.Input;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.TrackEditor
{
    // HeaderArea の下部のエッジ領域をダブルクリックした状態での動作

    public class TempoHeaderViewIsDoubleClickBottomEdgeBehavior : TempoHeaderViewBehaviorBase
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
            if(_s_Mode != BehaviorMode.IsDoubleClickBottomEdge) {
                return;
            }

            if(_vm == null || _vm.VSMSequence == null) {
                return;
            }

            // The height is reset and views refreshed; _s_Mode is set to Idle before releasing
            // capture, so the LostMouseCapture that follows returns early.
            if(e.ClickCount == 2) {
                // トラック高さをデフォルトに戻す
                _vm.VSMSequence.HeightTempoTrack = WIVSMSequence.defaultHeightTempoTrack;
                _vm.DoUpdateView(this, UpdateViewTypeFlag.TempoTrackHeightChanged);
                _s_Mode = BehaviorMode.Idle;

                AssociatedObject.ReleaseMouseCapture();
            }
        }

        /// <summary>
        /// Capture lost in any other way, such as by Escape, returns to Idle with the height
        /// unchanged.
        /// </summary>
        private void OnLostMouseCapture(object sender, MouseEventArgs e)
        {
            if(_s_Mode != BehaviorMode.IsDoubleClickBottomEdge) {
                return;
            }

            _s_Mode = BehaviorMode.Idle;
        }
    }
}
