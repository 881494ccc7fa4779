/*
 * Handles the tempo header while it is idle. It shows a vertical-resize cursor over the panel's
 * bottom edge and starts a height change or a double-click reset when the left button is pressed
 * there. Left and right arrow keys move the selected part. Each handler acts only while _s_Mode is
 * Idle, except OnKeyDown. A press hands control on by capturing the mouse and setting _s_Mode to
 * the mode that another header behavior handles.
 */
using System.Windows;
using System.Windows.Input;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.TrackEditor
{
    // アイドル状態の動作

    public class TempoHeaderViewIdleBehavior : TempoHeaderViewBehaviorBase
    {
        /// <summary>
        /// Returns null when there is no main window or its DataContext is not a MainViewModel.
        /// </summary>
        protected static MainViewModel MainVM
        {
            get
            {
                return (Application.Current?.MainWindow as MainWindow)?.DataContext as MainViewModel;
            }
        }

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
            // Outside Idle the cursor is left to whichever mode is running.
            if(_s_Mode != BehaviorMode.Idle) {
                return;
            }
            AssociatedObject.Cursor = null;
        }

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            if(_s_Mode != BehaviorMode.Idle) {
                return;
            }

            // The resize cursor appears only with the left button up; moving with the button down
            // anywhere resets the cursor.
            if(e.LeftButton == MouseButtonState.Released) {
                // マウスの左ボタンが離されている状態の場合
                var pt = e.GetPosition(AssociatedObject);
                if(AssociatedObject.CheckHeaderBottomEdge(pt)) {
                    // HeaderArea の下部のエッジ領域に座標がある場合
                    AssociatedObject.Cursor = Cursors.SizeNS;
                    return;
                }
            }

            AssociatedObject.Cursor = null;
        }

        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if(_s_Mode != BehaviorMode.Idle) {
                return;
            }

            var seq = _vm?.VSMSequence;
            if(seq == null) {
                return;
            }

            // マウス座標が HeaderArea 下部のエッジ領域に
            // 座標がある場合、トラック高さを変更するモードにトラックを
            // 追従させてトラック高さを変更する

            var pt = e.GetPosition(AssociatedObject);
            if(!AssociatedObject.CheckHeaderBottomEdge(pt)) {
                return;
            }

            // The mode changes only if capture succeeds, and capture keeps move and button-up
            // events coming here after the pointer leaves the panel.
            if(AssociatedObject.CaptureMouse()) {
                // The second press of a double-click switches to IsDoubleClickBottomEdge; a single
                // press records the press point and starting height, which the drag uses to
                // compute heights from a fixed origin.
                if(e.ClickCount == 2) {
                    _s_Mode = BehaviorMode.IsDoubleClickBottomEdge;
                } else {
                    _s_PtButtonDown = pt;
                    _s_TrackHeight = seq.HeightTempoTrack;

                    AssociatedObject.Cursor = Cursors.SizeNS;
                    _s_Mode = BehaviorMode.TrackHeightChange;
                }
            }
        }

        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            // While the mouse is captured, every key is swallowed; Escape releases capture, and
            // LostMouseCapture then returns the drag or double-click mode to Idle.
            if(AssociatedObject.IsMouseCaptured) {
                if(e.Key == Key.Escape) {
                    AssociatedObject.ReleaseMouseCapture();
                }
                e.Handled = true;
                return;
            }

            var vm = _vm;
            if(vm == null) {
                return;
            }
            var seq = vm.Sequence;
            if(seq == null) {
                return;
            }

            switch(e.Key) {
            case Key.Left:
                // 左矢印キー
                using(var notifier = new SelectionNotifier(seq)) {

                    vm.ChangeSelectedPartToLeft();
                    ChangeAutoScrollModeToTemporaryOff();

                    e.Handled = true;
                }
                break;

            case Key.Right:
                // 右矢印キー
                using(var notifier = new SelectionNotifier(seq)) {

                    vm.ChangeSelectedPartToRight();
                    ChangeAutoScrollModeToTemporaryOff();

                    e.Handled = true;
                }
                break;

            // Up and Down are consumed without action so that they do not reach other handlers.
            case Key.Up:
            case Key.Down:
                e.Handled = true;
                break;
            }
        }

        /// <summary>
        /// Auto-scroll changes only during playback that is not recording and while the track
        /// editor's mode is On; in any other case, including TemporaryOff, nothing changes.
        /// </summary>
        private void ChangeAutoScrollModeToTemporaryOff() {
            if (MainVM is not MainViewModel mainVM) return;
            if (_vm is not TrackEditorViewModel vm) return;

            if (App.AudioPlayer is AudioPlayer player && player.IsPlaying &&
                !mainVM.IsRecording && vm.AutoScrollMode == AutoScrollMode.On) {
                mainVM.AutoScrollMode = AutoScrollMode.TemporaryOff;
            }
        }
    }
}
