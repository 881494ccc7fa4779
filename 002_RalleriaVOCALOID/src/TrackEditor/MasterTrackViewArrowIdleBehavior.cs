/*
 * Handles the arrow tool's idle state on the master track view, where master volume break points
 * are picked. A left press captures the mouse, records where it landed in both view and
 * canvas-grid coordinates, and updates the selection. It then sets the inherited mode to a wait
 * state for a lasso drag, a point move or a double click. Its handlers run after the base class's,
 * because base.OnAttached registers first.
 */
using System.Windows;
using System.Windows.Input;

using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.TrackEditor
{
    public class MasterTrackViewArrowIdleBehavior : MasterTrackViewIdleBehaviorBase
    {
        protected override void OnAttached()
        {
            base.OnAttached();

            AssociatedObject.MouseMove += OnMouseMove;
            AssociatedObject.MouseLeftButtonDown += OnMouseLeftButtonDown;
            AssociatedObject.MouseRightButtonDown += OnMouseRightButtonDown;
            AssociatedObject.MouseLeave += OnMouseLeave;

            // Null makes the arrow tool show the control's normal cursor when it is not over a
            // point.
            DefaultCursor = null;

            InvokeMouseMove();
        }
        protected override void OnDetaching()
        {
            base.OnDetaching();

            AssociatedObject.MouseMove -= OnMouseMove;
            AssociatedObject.MouseLeftButtonDown -= OnMouseLeftButtonDown;
            AssociatedObject.MouseRightButtonDown -= OnMouseRightButtonDown;
            AssociatedObject.MouseLeave -= OnMouseLeave;

            DefaultCursor = null;
        }

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (Mode != BehaviorMode.Idle) { return; }
            ChangeCursorMouseOver(e);
        }
        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (Mode != BehaviorMode.Idle) { return; }
            var sequence = VM?.Sequence;
            if (sequence == null)
            {
                return;
            }
            AssociatedObject.xToolTip.Visibility = Visibility.Hidden;
            if (!AssociatedObject.CaptureMouse())
            {
                return;
            }
            using (var notifier = new SelectionNotifier(sequence))
            {
                // Ctrl is read from the keyboard state at press time.
                IsPressedCtrlKey = (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control;
                PtDownOnView = e.GetPosition(AssociatedObject);
                // A zero-size rect at the press point, grown by SizeAsobi on each side; e.g. a
                // press at (100, 50) with SizeAsobi 3 by 3 gives a 6 by 6 rect starting at (97,
                // 47).
                RectAsobiOnView = new Rect(PtDownOnView.X, PtDownOnView.Y, 0, 0);
                RectAsobiOnView = Rect.Inflate(RectAsobiOnView, SizeAsobi);

                // Break points are looked up in xCanvasGrid coordinates, so the press is stored in
                // both coordinate systems.
                PtDownOnViewCanvasGrid = e.GetPosition(AssociatedObject.xCanvasGrid);
                MasterVolumeBreakPoint point = AssociatedObject.FindBreakPoint(PtDownOnViewCanvasGrid);
                if (point == null) //点が見つからない時
                {
                    if (!IsPressedCtrlKey) //Ctrlキーが押されていなければ、選択済点を全て非選択に
                    {
                        sequence.SelectAllTrackEditorEvents(false);
                        VM.DoUpdateView(this, UpdateViewTypeFlag.AllParameterSelectionChanged);
                        if (sequence.HasActiveTrack)
                        {
                            VM.ChangeActivePartAndTrack();
                        }
                    }
                    TargetBreakPoint = null;
                    Mode = BehaviorMode.ArrowDragWait; //投げ縄選択モードウェイト
                    return;
                }
                if (point.MasterVolume == null)
                {
                    return;
                }

                OrgIsSelected = point.MasterVolume.IsSelected; //クリック前の選択状態を保持
                // Ctrl-click adds the point to the selection and leaves any other selected points
                // as they are.
                if (IsPressedCtrlKey)
                {
                    if (!point.MasterVolume.IsSelected)
                    {
                        point.MasterVolume.IsSelected = true;
                    }
                    VM.DoUpdateView(this, UpdateViewTypeFlag.MasterVolumeSelectionChanged);
                }
                else if (!point.MasterVolume.IsSelected)
                {
                    // A plain click on an unselected point makes it the only selection; a plain
                    // click on a point that is already selected leaves the whole selection
                    // untouched.
                    sequence.SelectAllTrackEditorEvents(false);
                    point.MasterVolume.IsSelected = true;
                    VM.DoUpdateView(this, UpdateViewTypeFlag.AllParameterSelectionChanged);
                    if (sequence.HasActiveTrack)
                    {
                        VM.ChangeActivePartAndTrack();
                    }
                }

                TargetBreakPoint = point;
                // The break point mirrors its volume's selection state after the changes above.
                TargetBreakPoint.IsSelected = point.MasterVolume.IsSelected;

                //Ctrlキーが押されておらず、ダブルクリックされた場合
                if (e.ClickCount == 2 && !IsPressedCtrlKey)
                {
                    Mode = BehaviorMode.IsDoubleClick;
                }
                else
                {
                    Mode = BehaviorMode.BreakPointMoveWait; //ブレークポイント移動モードウェイト
                }
            }
        }
        private void OnMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (Mode != BehaviorMode.Idle) { return; }
            // Right click only hides the tooltip here; the base class handler does the selection
            // on right click.
            AssociatedObject.xToolTip.Visibility = Visibility.Hidden;
        }
        private void OnMouseLeave(object sender, MouseEventArgs e)
        {
            // The tooltip is hidden on leave in any mode.
            AssociatedObject.xToolTip.Visibility = Visibility.Hidden;
        }
    }
}
