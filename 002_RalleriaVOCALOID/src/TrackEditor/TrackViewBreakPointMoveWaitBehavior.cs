/*
 * Handles the time between a press on an existing volume or panpot breakpoint and knowing whether
 * the user drags it or clicks it. Leaving the RectAsobiTrackView rectangle starts a move: a move
 * nominee is built from TargetBreakPoint and Mode switches to the lane's move mode. A release
 * before that only updates the selection. The handlers act only while the shared Mode is
 * BreakPointMoveWait.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace Ralleria.VOCALOID.TrackEditor
{
    /// <summary>
    /// BreakPointMoveWait のときのマウスジェスチャー処理Behavior
    /// </summary>
    public class TrackViewBreakPointMoveWaitBehavior : TrackViewBehaviorBase
    {
        /// <summary>
        /// アタッチ
        /// </summary>
        protected override void OnAttached()
        {
            base.OnAttached();

            AssociatedObject.MouseMove += OnMouseMove;
            AssociatedObject.MouseLeftButtonUp += OnMouseLeftButtonUp;
            AssociatedObject.LostMouseCapture += OnLostMouseCapture;
        }

        /// <summary>
        /// デタッチ
        /// </summary>
        protected override void OnDetaching()
        {
            base.OnDetaching();

            AssociatedObject.MouseMove -= OnMouseMove;
            AssociatedObject.MouseLeftButtonUp -= OnMouseLeftButtonUp;
            AssociatedObject.LostMouseCapture -= OnLostMouseCapture;
        }

        private void OnMouseMove(object sender, MouseEventArgs args)
        {
            // モードチェック
            if (Mode != BehaviorMode.BreakPointMoveWait) { return; }

            // The tooltip is hidden on every move in this mode, even when the pointer has not yet
            // left the rectangle.
            AssociatedObject.xToolTip.Visibility = Visibility.Collapsed;

            {
                // While the pointer stays inside the RectAsobiTrackView rectangle, the handler
                // returns early and the gesture remains a possible click. Only leaving the
                // rectangle starts a move.
                var r = RectAsobiTrackView;
                if (r.Contains(args.GetPosition(AssociatedObject))) {
                    return;
                }
            }

            {
                // the track which is under the mouse
                var volumeLane = TargetTrackControl as VolumeLaneControl;
                if (volumeLane != null) {
                    // CreateMoveNominee fills the targetNomineeBreakPoint field by reference for
                    // the move mode that follows. The cursor reflects the Alt key only at this
                    // moment: the duplicate cursor with Alt, the hand without it.
                    volumeLane.CreateMoveNominee(TargetBreakPoint, ref targetNomineeBreakPoint);
                    AssociatedObject.Cursor = ((Keyboard.Modifiers & ModifierKeys.Alt) != 0)
                        ? VocCursors.Duplicate
                        : Cursors.Hand;

                    Mode = BehaviorMode.TrackVolumeMove;
                    return;
                }
            }

            {
                // the track which is under the mouse
                var panpotLane = TargetTrackControl as PanpotLaneControl;
                if (panpotLane != null)
                {
                    panpotLane.CreateMoveNominee(TargetBreakPoint, ref targetNomineeBreakPoint);
                    AssociatedObject.Cursor = ((Keyboard.Modifiers & ModifierKeys.Alt) != 0)
                        ? VocCursors.Duplicate
                        : Cursors.Hand;

                    Mode = BehaviorMode.PanpotMove;
                }
                // This return sits outside the if. When TargetTrackControl is neither lane type,
                // Mode stays BreakPointMoveWait and the next move tries again.
                return;
            }
        }

        /// <summary>
        /// A release before the pointer leaves the rectangle counts as a click on the breakpoint.
        /// Without Ctrl, clicking an already selected breakpoint narrows the selection to it alone
        /// and refreshes the active part and track. With Ctrl, a breakpoint that was selected
        /// before the press (OrgIsSelected) is deselected. Both the volume and panpot views are
        /// notified, since the target may be either kind. A click without Ctrl on an unselected
        /// breakpoint changes no selection here.
        /// </summary>
        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs args)
        {
            // モードチェック
            if (Mode != BehaviorMode.BreakPointMoveWait) { return; }

            var vm = VM;
            if (vm == null) { return; }

            var sq = vm.Sequence;
            if (sq == null) { return; }

            var target = TargetBreakPoint;
            if (target == null)      { return; }
            var bp = target.BreakPoint;
            if (bp == null)          { return; }

            using (new SelectionNotifier(sq)) {
                if (!IsPressedCtrlKey && target.IsSelected) {
                    sq.SelectAllTrackEditorEvents(false);
                    bp.IsSelected = true;
                    vm.DoUpdateView(this,
                        UpdateViewTypeFlag.AllParameterSelectionChanged,
                        null,
                        null);

                    if (sq.HasActiveTrack) {
                        vm.ChangeActivePartAndTrack();
                    }

                } else if (IsPressedCtrlKey) {
                    if (OrgIsSelected) {
                        bp.IsSelected = false;
                    }
                    vm.DoUpdateView(this,
                                          UpdateViewTypeFlag.TrackVolumeSelectionChanged,
                                          null,
                                          null);
                    vm.DoUpdateView(this,
                                          UpdateViewTypeFlag.PanpotSelectionChanged,
                                          null,
                                          null);

                }

                // Idleモードへ
                AssociatedObject.ReleaseMouseCapture();
                Mode = BehaviorMode.Idle;
            }
        }

        /// <summary>
        /// This behavior creates no nominee before leaving wait mode, so losing capture only resets
        /// Mode.
        /// </summary>
        private void OnLostMouseCapture(object sender, MouseEventArgs args)
        {
            // モードチェック
            if (Mode != BehaviorMode.BreakPointMoveWait) { return; }

            // Idleモードへ
            Mode = BehaviorMode.Idle;
        }
    }
}
