/*
 * Holds the idle-state handling that the track-view tools share. It swaps the cursor to a hand
 * over a time signature and to DefaultCursor elsewhere. A left press during playback, with nothing
 * recording and auto-scroll On, sets auto-scroll to TemporaryOff. A right press on an unselected
 * time signature makes it the only selection. Keys are consumed while the mouse is captured, with
 * Escape releasing the capture, and arrow keys are always consumed. Derived tools attach their own
 * handlers after calling this OnAttached, so these handlers run first for the same event.
 */
using System.Windows.Input;

namespace Ralleria.VOCALOID.TrackEditor
{
    /// <summary>
    /// タイムシグネチャトラックビューの通常状態のビヘイビア基底クラス
    /// </summary>
    public class TimeSigTrackViewIdleBehaviorBase : TimeSigTrackViewBehaviorBase
    {
        protected void ChangeCursorMouseOver(System.Windows.Input.MouseEventArgs? args)
        {
            if (args == null) return;
            var pt = args.GetPosition(AssociatedObject.xCanvasGrid);
            var ncd = AssociatedObject.FindUITimeSig(pt);
            // The cursor falls back to DefaultCursor, which each tool sets: null for the arrow
            // tool and the pencil cursor for the pencil tool.
            AssociatedObject.Cursor = (ncd == null) ? DefaultCursor : System.Windows.Input.Cursors.Hand;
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
        private void OnMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // This handler runs before the derived tool's handler changes the mode, so for a fresh
            // press it still sees Idle.
            if (Mode != BehaviorMode.Idle) return;
            // The view model is read from the current data context here rather than from the value
            // cached at attach time.
            var vm = AssociatedObject.DataContext as TrackEditorViewModel;
            if (vm == null) return;
            var mainVM = MainVM;
            if (mainVM == null) return;
            var audioPlayer = App.AudioPlayer;
            if (audioPlayer != null && audioPlayer.IsPlaying && !mainVM.IsRecording && vm.AutoScrollMode == AutoScrollMode.On)
            {
                mainVM.AutoScrollMode = AutoScrollMode.TemporaryOff;
            }
        }
        private void OnMouseRightButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (Mode != BehaviorMode.Idle) return;
            var seq = _vm?.Sequence;
            if (_vm == null || seq == null) return;
            var pt = e.GetPosition(AssociatedObject.xCanvasGrid);
            // The point is taken relative to the canvas grid, as in the left-click
            // handlers.
            var uiTimeSig = AssociatedObject.FindUITimeSig(pt);
            if (uiTimeSig == null) return;
            using (var selectionNotifier = new SelectionNotifier(seq))
            {
                // Right-clicking a time signature that is already selected keeps the current
                // selection, so a multi-selection survives.
                if (uiTimeSig.TimeSig != null && !uiTimeSig.TimeSig.IsSelected)
                {
                    seq.SelectAllTrackEditorEvents(false);
                    uiTimeSig.TimeSig.IsSelected = true;
                    _vm.DoUpdateView(this, UpdateViewTypeFlag.AllParameterSelectionChanged);
                }
            }
        }
        private void OnKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (AssociatedObject.IsMouseCaptured)
            {
                if (e.Key == Key.Escape)
                {
                    // Releasing the capture raises LostMouseCapture, and the behaviors whose state
                    // handles that event then return to Idle.
                    AssociatedObject.ReleaseMouseCapture();
                }
                e.Handled = true;
                return;
            }
            switch (e.Key)
            {
                case Key.Left:
                case Key.Right:
                case Key.Up:
                case Key.Down:
                    e.Handled = true;
                    break;
            }
        }
    }
}
