/*
 * Handles the press that follows a press on a time signature, running only in IsDoubleClick mode.
 * The arrow or pencil idle behavior has already stored the hit UITimeSig and the Ctrl state. With
 * Ctrl held, the press toggles the time signature's selection. Otherwise a single click makes it
 * the only selection, and both of these go to TimeSigDragWait. A double click opens it for editing
 * and returns to Idle.
 */
using System.Windows.Input;
using System.Windows;

namespace Ralleria.VOCALOID.TrackEditor
{
    /// <summary>
    /// タイムシグネチャトラックビューのダブルクリック時のビヘイビア
    /// </summary>
    public class TimeSigTrackViewIsDoubleClickBehavior : TimeSigTrackViewIdleBehaviorBase
    {
        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.MouseLeftButtonDown += OnMouseLeftButtonDown;
        }
        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.MouseLeftButtonDown -= OnMouseLeftButtonDown;
        }

        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (Mode != BehaviorMode.IsDoubleClick) return;
            var vm = _vm;
            var seq = vm?.Sequence;
            var uiTimeSig = UITimeSig;
            // Without the view model, a sequence or a stored time signature, the press is ignored
            // and the mode stays IsDoubleClick.
            if (vm == null || seq == null || uiTimeSig == null) return;
            if (IsPressedCtrlKey)
            {
                if (uiTimeSig.TimeSig != null)
                {
                    uiTimeSig.TimeSig.IsSelected = !uiTimeSig.TimeSig.IsSelected;
                }
                // Only the time-signature selection is refreshed here, and other selections are
                // left as they are.
                vm.DoUpdateView(this, UpdateViewTypeFlag.TimeSigSelectionChanged);
                Mode = BehaviorMode.TimeSigDragWait;
                return;   // ctrlキー押下、かつ、いずれかのタイムシグネチャの範囲をクリック時処理終了
            }

            var pt = e.GetPosition(AssociatedObject);
            // Example: on the first press ClickCount is 1, so the time signature is selected if it
            // was not, and a drag may follow.
            if (e.ClickCount == 1)
            {
                var targetTimeSig = uiTimeSig.TimeSig;
                if (targetTimeSig != null && !targetTimeSig.IsSelected)
                {
                    using (var selectionNotifier = new SelectionNotifier(seq))
                    {
                        seq.SelectAllTrackEditorEvents(false);
                        targetTimeSig.IsSelected = true;
                        vm.DoUpdateView(this, UpdateViewTypeFlag.AllParameterSelectionChanged);
                        // The active part and track change only when the sequence has an active
                        // track.
                        if (seq.HasActiveTrack)
                        {
                            vm.ChangeActivePartAndTrack();
                        }
                    }
                }
                Mode = BehaviorMode.TimeSigDragWait;
                return;
            }
            // A ClickCount of 3 or more matches neither branch, and the mode stays IsDoubleClick.
            if (e.ClickCount == 2)
            {
                if (UITimeSig!.TimeSig != null)
                {
                    // The editor receives an EditableTimeSig built from the stored time signature,
                    // not the model object itself.
                    AssociatedObject.SetEditableTimeSig(new EditableTimeSig(UITimeSig.TimeSig));
                    // The mode becomes Idle before the capture is released, so the
                    // LostMouseCapture handlers of the other states, which check their own modes,
                    // do nothing.
                    Mode = BehaviorMode.Idle;
                    AssociatedObject.ReleaseMouseCapture();
                }
            }
        }
    }
}
