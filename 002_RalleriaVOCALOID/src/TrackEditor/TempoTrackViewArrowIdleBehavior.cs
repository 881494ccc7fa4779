/*
 * Handles left presses on the tempo track view in the arrow tool's idle state. A press hit-tests
 * for a tempo break point, updates the selection and switches Mode to the next state. That state
 * is ArrowDragWait on empty space, IsDoubleClick for a plain double-click on a point, or
 * TempoMoveWait otherwise. Press data is stored in members inherited from
 * TempoTrackViewIdleBehaviorBase for the later modes. A left release while idle switches to
 * SongPositionJump when tempo cannot be edited.
 */
using System.Windows;
using System.Windows.Input;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.TrackEditor
{
    public class TempoTrackViewArrowIdleBehavior : TempoTrackViewIdleBehaviorBase
    {
        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.MouseMove += OnMouseMove;
            AssociatedObject.MouseLeftButtonDown += OnMouseLeftButtonDown;
            AssociatedObject.MouseLeftButtonUp += OnMouseLeftButtonUp;
            AssociatedObject.MouseRightButtonDown += OnMouseRightButtonDown;
            AssociatedObject.MouseLeave += OnMouseLeave;

            // The default cursor is cleared, and InvokeMouseMove is called so the cursor is
            // recomputed at once rather than on the next move.
            DefaultCursor = null;
            InvokeMouseMove();
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.MouseMove -= OnMouseMove;
            AssociatedObject.MouseLeftButtonDown -= OnMouseLeftButtonDown;
            AssociatedObject.MouseLeftButtonUp -= OnMouseLeftButtonUp;
            AssociatedObject.MouseRightButtonDown -= OnMouseRightButtonDown;
            AssociatedObject.MouseLeave -= OnMouseLeave;

            DefaultCursor = null;
        }

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            if(Mode != BehaviorMode.Idle) {
                return;
            }
            ChangeCursorMouseOver(e);
        }

        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if(Mode != BehaviorMode.Idle) {
                return;
            }

            var seq = vm?.Sequence;
            if(seq == null) {
                return;
            }

            // The tooltip is hidden on every idle left press, even when capture then fails.
            AssociatedObject.xToolTip.Visibility = Visibility.Hidden;

            // Without capture the press is ignored and the selection stays as it was.
            if(!AssociatedObject.CaptureMouse()) {
                return;
            }

            using(var notifier = new SelectionNotifier(seq)) {
                // The Ctrl state is read once at press time and kept for the rest of the gesture.
                IsPressedCtrlKey = (Keyboard.Modifiers & ModifierKeys.Control) != 0;

                PtDownOnView = e.GetPosition(AssociatedObject);
                // A zero-size rect at the press point is grown by SizeAsobi on every side; e.g. a
                // press at (100, 20) with SizeAsobi 4×4 gives a rect at (96, 16) of size 8×8.
                RectAsobiOnView = new Rect(PtDownOnView.X, PtDownOnView.Y, 0, 0);
                RectAsobiOnView = Rect.Inflate(RectAsobiOnView, SizeAsobi);

                // Hit-testing uses coordinates relative to xCanvasGrid, which can differ from the
                // view coordinates stored above.
                PtDownOnViewCanvasGrid = e.GetPosition(AssociatedObject.xCanvasGrid);

                var breakPoint = AssociatedObject.FindTempoBreakPoint(PtDownOnViewCanvasGrid);
                if (breakPoint == null || breakPoint.Tempo == null)
                {
                    // A miss without Ctrl clears all track-editor selections and updates the
                    // active part and track; with Ctrl the existing selection stays.
                    if(!IsPressedCtrlKey) {
                        seq.SelectAllTrackEditorEvents(false);
                        vm.DoUpdateView(this, UpdateViewTypeFlag.AllParameterSelectionChanged);
                        if(seq.HasActiveTrack)
                        {
                            vm.ChangeActivePartAndTrack();
                        }
                    }

                    // 何も無いところを選択している
                    TargetTempo = null;
                    Mode = BehaviorMode.ArrowDragWait;
                    return;
                }

                // The point's selection state from before this click is kept for the later modes.
                OrgIsSelected = breakPoint.Tempo.IsSelected;

                // With Ctrl the point is added to the selection but never deselected here. Without
                // Ctrl, an already selected point leaves the whole selection unchanged and sends
                // no update.
                if(IsPressedCtrlKey) {
                    // Ctrl が押されていたらアクティブトラックとパートは無視する
                    if(!breakPoint.Tempo.IsSelected) {
                        breakPoint.Tempo.IsSelected = true;
                    }
                    vm.DoUpdateView(this, UpdateViewTypeFlag.TempoSelectionChanged);
                } else {
                    // Ctrl が押されていなかったら、クリックしたテンポが含まれる
                    // パートとアクティブトラックも更新する
                    if(!breakPoint.Tempo.IsSelected) {
                        seq.SelectAllTrackEditorEvents(false);
                        breakPoint.Tempo.IsSelected = true;
                        vm.DoUpdateView(this, UpdateViewTypeFlag.AllParameterSelectionChanged);
                        if(seq.HasActiveTrack)
                        {
                            vm.ChangeActivePartAndTrack();
                        }
                    }
                }

                TargetTempo = breakPoint;
                // The target's IsSelected mirrors the tempo's state after the changes above.
                TargetTempo.IsSelected = breakPoint.Tempo.IsSelected;

                // ダブルクリック時の処理
                if(e.ClickCount == 2 && !IsPressedCtrlKey) {
                    Mode = BehaviorMode.IsDoubleClick;
                } else {
                    Mode = BehaviorMode.TempoMoveWait;
                }
            }
        }

        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if(Mode != BehaviorMode.Idle) {
                return;
            }

            // When vm is null the comparison is null == false, which is false, so the mode stays
            // Idle.
            if(vm?.CanEditTempo == false) {
               Mode = BehaviorMode.SongPositionJump;
            }
        }

        private void OnMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            if(Mode != BehaviorMode.Idle) {
                return;
            }
            AssociatedObject.xToolTip.Visibility = Visibility.Hidden;
        }

        private void OnMouseLeave(object sender, MouseEventArgs e)
        {
            AssociatedObject.xToolTip.Visibility = Visibility.Hidden;
        }
    }
}
