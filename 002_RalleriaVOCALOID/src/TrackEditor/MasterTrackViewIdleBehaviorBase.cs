/*
 * Shared idle-state logic for master track view behaviors. It sets the cursor and tooltip for
 * whatever break point is under the mouse, according to the main window's edit tool. It also
 * pauses auto-scroll when the left button is pressed during playback, selects an unselected point
 * on right click, and marks keys handled while the mouse is captured. Derived tool behaviors call
 * base.OnAttached first, so these handlers run before theirs on the same event.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.TrackEditor
{
    public class MasterTrackViewIdleBehaviorBase : MasterTrackViewBehaviorBase
    {
        /// <summary>
        /// マウスカーソルの形状を、MouseMove で変更します。
        /// </summary>
        protected void ChangeCursorMouseOver(MouseEventArgs args)
        {
            if (args == null)
            {
                return;
            }
            // Break points are found in xCanvasGrid coordinates, the same point the tooltip update
            // receives.
            Point pt = args.GetPosition(AssociatedObject.xCanvasGrid);

            MasterVolumeBreakPoint point = AssociatedObject.FindBreakPoint(pt);
            if (point == null) //点が見つからない時
            {
                AssociatedObject.Cursor = DefaultCursor; //デフォルトに戻す
                AssociatedObject.xToolTip.Visibility = Visibility.Hidden;
                return;
            }
            // Without a main view model, the cursor set by an earlier move is left unchanged.
            if (MainVM is not { } mainVM)
            {
                return;
            }
            switch (mainVM.EditorMode.Mode)
            {
                // Arrow and Scissors show the hand cursor and a tooltip for the point. Pencil
                // changes only the cursor and leaves the tooltip as it was, and any other tool
                // falls back to a null cursor.
                case EditMode.Arrow:     // 頂点上ならば手の形に変更する
                case EditMode.Scissors:
                    AssociatedObject.Cursor = Cursors.Hand;
                    AssociatedObject.UpdateToolTip(point, pt);
                    break;
                case EditMode.Pencil:    // 頂点上ならば鉛筆形のマウスカーソルにする
                    AssociatedObject.Cursor = VocCursors.Pencil;
                    break;
                default:
                    AssociatedObject.Cursor = null;
                    break;
            }
        }

        protected override void OnAttached()
        {
            base.OnAttached();

            AssociatedObject.MouseLeftButtonDown += OnMouseLeftButtonDown;
            AssociatedObject.MouseRightButtonDown += OnMouseRightButtonDown;
            AssociatedObject.KeyDown += OnKeyDown;
        }
        protected override void OnDetaching()
        {
            base.OnDetaching();

            AssociatedObject.MouseLeftButtonDown -= OnMouseLeftButtonDown;
            AssociatedObject.MouseRightButtonDown -= OnMouseRightButtonDown;
            AssociatedObject.KeyDown -= OnKeyDown;
        }

        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // This handler never changes Mode, so a derived handler for the same press still sees
            // Idle.
            if (Mode != BehaviorMode.Idle) { return; }
            TrackEditorViewModel vm = (AssociatedObject as FrameworkElement)?.DataContext as TrackEditorViewModel;
            if (vm == null)
            {
                return;
            }
            MainViewModel mainVM = MainVM;
            if (mainVM == null)
            {
                return;
            }
            AudioPlayer player = App.AudioPlayer;
            // Paused only during playback without recording, and only from On; TemporaryOff or off
            // is kept.
            if (player?.IsPlaying == true &&
                !mainVM.IsRecording &&
                vm.AutoScrollMode == AutoScrollMode.On)
            {
                mainVM.AutoScrollMode = AutoScrollMode.TemporaryOff;
            }
        }
        private void OnMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (Mode != BehaviorMode.Idle) { return; }
            if (VM?.Sequence is not { } sequence)
            {
                return;
            }
            Point pt = e.GetPosition(AssociatedObject.xCanvasGrid);

            // This tests canvas-grid coordinates, as the left-button handlers do.
            MasterVolumeBreakPoint point = AssociatedObject.FindBreakPoint(pt);
            //選択されていない点のRightButtonDown時に、点を非選択に
            if (point?.MasterVolume != null && !point.MasterVolume.IsSelected)
            {
                using (var notifier = new SelectionNotifier(sequence))
                {
                    sequence.SelectAllTrackEditorEvents(false);
                    point.MasterVolume.IsSelected = true;
                    VM.DoUpdateView(this, UpdateViewTypeFlag.AllParameterSelectionChanged);
                }
            }
        }
        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            // While a gesture holds the capture, every key is marked handled; Enter also releases
            // the capture.
            if (AssociatedObject.IsMouseCaptured)
            {
                if (e.Key == Key.Enter)
                {
                    AssociatedObject.ReleaseMouseCapture();
                }
                e.Handled = true;
            }
        }
    }
}
