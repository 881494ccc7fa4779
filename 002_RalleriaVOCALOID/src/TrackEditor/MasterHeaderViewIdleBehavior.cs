/*
 * Handles mouse and keyboard input on the master header while the inherited mode is Idle. Hovering
 * over the header's bottom edge shows a resize cursor. Pressing there captures the mouse and
 * switches the mode: to TrackHeightChange, recording the press point and current height for the
 * drag behavior, or on a double click to IsDoubleClickBottomEdge for the reset behavior. Left and
 * Right arrow keys move the selected part and pause auto-scroll during playback. The mode guards
 * keep this behavior silent once another one has taken over.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;
using Ralleria.VOCALOID;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.TrackEditor
{
    public class MasterHeaderViewIdleBehavior : MasterHeaderViewBehaviorBase
    {
        /// <summary>
        /// Resolved on each access from the main window's DataContext; null when there is no main
        /// window or its DataContext is not a MainViewModel.
        /// </summary>
        protected static MainViewModel MainVM => (Application.Current?.MainWindow as MainWindow)?.DataContext as MainViewModel;

        protected override void OnAttached()
        {
            base.OnAttached();

            AssociatedObject.MouseLeave += OnMouseLeave;
            AssociatedObject.MouseMove += OnMouseMove;
            AssociatedObject.MouseLeftButtonDown += OnMouseLeftButtonDown;
            AssociatedObject.KeyDown += OnKeyDown;
        }
        protected override void OnDetaching()
        {
            base.OnDetaching();

            AssociatedObject.MouseLeave -= OnMouseLeave;
            AssociatedObject.MouseMove -= OnMouseMove;
            AssociatedObject.MouseLeftButtonDown -= OnMouseLeftButtonDown;
            AssociatedObject.KeyDown -= OnKeyDown;
        }

        private void OnMouseLeave(object sender, MouseEventArgs e)
        {
            if (_s_Mode != BehaviorMode.Idle) { return; }
            // Outside Idle the cursor is left alone, so a drag keeps its resize cursor when the
            // pointer leaves the header.
            AssociatedObject.Cursor = null;
        }
        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (_s_Mode != BehaviorMode.Idle) { return; }
            // The resize cursor is offered only with the left button up, so moving onto the edge
            // with the button already held shows the normal cursor.
            if (e.LeftButton == MouseButtonState.Released)
            {
                Point pt = e.GetPosition(AssociatedObject);
                if (AssociatedObject.CheckHeaderBottomEdge(pt))
                {
                    AssociatedObject.Cursor = Cursors.SizeNS;
                    return;
                }
            }
            AssociatedObject.Cursor = null;
        }
        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (_s_Mode != BehaviorMode.Idle) { return; }

            if (_vm?.VSMSequence == null)
            {
                return;
            }
            Point pt = e.GetPosition(AssociatedObject);
            //先頭から下端付近をクリックしていたら
            if (!AssociatedObject.CheckHeaderBottomEdge(pt))
            {
                return;
            }
            // Capture is required because both the drag and the double-click reset end by
            // releasing it, and they rely on LostMouseCapture to return to Idle.
            if (!AssociatedObject.CaptureMouse())
            {
                return;
            }
            // On the second click the mode switches and this handler stops. The double-click
            // behavior, registered after this one, then handles this same event and resets the
            // height.
            if (e.ClickCount == 2)
            {
                _s_Mode = BehaviorMode.IsDoubleClickBottomEdge;
                return;
            }
            // The drag behavior computes every height from this start point and start height, not
            // from the previous move.
            _s_PtButtonDown = pt;
            _s_TrackHeight = _vm.VSMSequence.HeightMasterVolumeTrack;
            AssociatedObject.Cursor = Cursors.SizeNS;
            _s_Mode = BehaviorMode.TrackHeightChange;
        }
        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            // While a drag holds the capture, every key is marked handled. Enter ends the drag by
            // releasing capture, which raises LostMouseCapture in the other behaviors.
            if (AssociatedObject.IsMouseCaptured)
            {
                if (e.Key == Key.Enter)
                {
                    AssociatedObject.ReleaseMouseCapture();
                }
                e.Handled = true;
                return;
            }

            TrackEditorViewModel vm = _vm;
            if (vm == null)
            {
                return;
            }
            Sequence sequence = vm.Sequence;
            if (sequence == null)
            {
                return;
            }
            switch (e.Key)
            {
                case Key.Left:
                    // The selection change runs inside a SelectionNotifier that is disposed when
                    // the block ends.
                    using (var notifier = new SelectionNotifier(sequence))
                    {
                        vm.ChangeSelectedPartToLeft();
                        ChangeAutoScrollModeToTemporaryOff();
                        e.Handled = true;
                    }
                    break;
                case Key.Right:
                    using (var notifier = new SelectionNotifier(sequence))
                    {
                        vm.ChangeSelectedPartToRight();
                        ChangeAutoScrollModeToTemporaryOff();
                        e.Handled = true;
                    }
                    break;
                //See "[VOCALO5-5483] VSTweak: Master Track ヘッダ表示位置で ↑ ↓ キー押下時、不要な処理が実行される不具合".
                case Key.Up:
                case Key.Down:
                    // Up and Down are marked handled and do nothing else here.
                    e.Handled = true;
                    break;
            }
        }

        private void ChangeAutoScrollModeToTemporaryOff()
        {
            MainViewModel mainVM = MainVM;
            if (mainVM == null)
            {
                return;
            }
            TrackEditorViewModel vm = _vm;
            if (vm == null)
            {
                return;
            }
            AudioPlayer player = App.AudioPlayer;
            // Auto-scroll is paused only during playback that is not recording, and only when the
            // track editor's mode is On, so a mode that is already paused or off is kept.
            if (player?.IsPlaying == true &&
                !mainVM.IsRecording &&
                vm.AutoScrollMode == AutoScrollMode.On)
            {
                mainVM.AutoScrollMode = AutoScrollMode.TemporaryOff;
            }
        }
    }
}
