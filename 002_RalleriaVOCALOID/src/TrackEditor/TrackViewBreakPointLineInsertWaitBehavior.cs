/*
 * Handles the moment after a press on a volume or panpot lane, before the gesture is known to be a
 * drag or a click. A mouse move hands the gesture on to the line-drawing mode for the lane under
 * the press. A release without any move inserts one breakpoint at the press point, replacing a
 * breakpoint already at that tick. Every handler acts only while the shared Mode is
 * BreakPointLineInsertWait, so this behavior can sit on the view beside others and react only in
 * its own mode.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace Ralleria.VOCALOID.TrackEditor
{
    /// <summary>
    /// BreakPointLineInsertWait のときのマウスジェスチャー処理Behavior
    /// </summary>
    public class TrackViewBreakPointLineInsertWaitBehavior : TrackViewBehaviorBase
    {
        /// <summary>
        /// アタッチ
        /// </summary>
        protected override void OnAttached()
        {
            base.OnAttached();

            // Each subscription here is mirrored in OnDetaching, so a detached behavior no longer
            // reacts to the view's mouse events.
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

        /// <summary>
        /// Any MouseMove event in this mode turns the pending click into a line drag. The lane's
        /// nominee line is drawn from the press point (PtDownTrackControlCanvasGrid) to the current
        /// point, both in the lane's CanvasGrid coordinates, and Mode moves to the matching
        /// line-insert mode, which continues the drag. The volume lane is tried before the panpot
        /// lane; if the target is neither, the gesture drops to Idle.
        /// </summary>
        private void OnMouseMove(object sender, MouseEventArgs args)
        {
            // モードチェック
            if (Mode != BehaviorMode.BreakPointLineInsertWait) { return; }

            var lane = AssociatedObject;

            {
                // the track which is under the mouse
                var volumeLane = TargetTrackControl as VolumeLaneControl;
                if (volumeLane != null) {
                    var pt = args.GetPosition(volumeLane.CanvasGrid);
                    volumeLane.UpdateDragLineNominee(PtDownTrackControlCanvasGrid, pt);
                    lane.Cursor = VocCursors.Pencil;
                    Mode = BehaviorMode.TrackVolumeLineInsert;
                    return;
                }
            }

            {
                // the track which is under the mouse
                var panpotLane = TargetTrackControl as PanpotLaneControl;
                if (panpotLane != null)
                {
                    var pt = args.GetPosition(panpotLane.CanvasGrid);
                    panpotLane.UpdateDragLineNominee(PtDownTrackControlCanvasGrid, pt);
                    lane.Cursor = VocCursors.Pencil;
                    Mode = BehaviorMode.PanpotLineInsert;
                    return;
                }
            }

            Mode = BehaviorMode.Idle;
        }

        /// <summary>
        /// A release while still in wait mode means no MouseMove arrived after the press, so the
        /// press becomes a single-point insert on the lane under it. In both lane blocks, every
        /// exit clears the lane's nominees, returns Mode to Idle and releases the mouse capture, so
        /// the view is not left mid-gesture.
        /// </summary>
        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs args)
        {
            // モードチェック
            if (Mode != BehaviorMode.BreakPointLineInsertWait) { return; }

            {
                // マウスカーソル下のトラック
                var lane = TargetTrackControl as VolumeLaneControl;
                if (lane != null) {
                    var track = lane.Track;
                    if (track == null) {
                        lane.ClearNominees();
                        Mode = BehaviorMode.Idle;
                        base.AssociatedObject.ReleaseMouseCapture();
                        return;
                    }
                    {
                        var vm = VM;
                        if (vm == null) {
                            lane.ClearNominees();
                            Mode = BehaviorMode.Idle;
                            base.AssociatedObject.ReleaseMouseCapture();
                            return;
                        }
                        var vsmsq = vm.VSMSequence;
                        if (vsmsq == null) {
                            lane.ClearNominees();
                            Mode = BehaviorMode.Idle;
                            base.AssociatedObject.ReleaseMouseCapture();
                            return;
                        }
                        var sq = vm.Sequence;
                        if (sq == null) {
                            lane.ClearNominees();
                            Mode = BehaviorMode.Idle;
                            base.AssociatedObject.ReleaseMouseCapture();
                            return;
                        }
                        // The edits run inside a Transaction on the VSM sequence. trns.Result
                        // takes the outcome of a removal and is set to false when the insert
                        // fails, before the using block disposes the transaction.
                        using (var trns = new Transaction(vsmsq)) {
                            // Every track-editor selection is cleared first, so the new breakpoint
                            // is not mixed into an earlier selection. DoUpdateView then tells the
                            // views that all parameter selections changed.
                            sq.SelectAllTrackEditorEvents(false);
                            vm.DoUpdateView(this,
                                UpdateViewTypeFlag.AllParameterSelectionChanged,
                                null,
                                null);
                            // The press point, not the release point, fixes where the breakpoint
                            // goes. ConvertViewPointToBreakPointValue rewrites it in place: X
                            // becomes the relative tick compared with RelPosTick, and Y becomes
                            // the value that is clamped below.
                            var pos = PtDownTrackControlCanvasGrid;
                            lane.ConvertViewPointToBreakPointValue(ref pos);

                            // この位置にあるニードを削除する。
                            for (ulong i = track.NumVolumes; 0 < i; --i) {
                                var volume = track.GetVolume(i - 1);
                                if (volume != null && pos.X == (int)volume.RelPosTick) {
                                    trns.Result = track.RemoveVolume(volume);
                                    if (trns.Result) {
                                        break;
                                    } else {
                                        var message = Properties.Resources.MsgBox_Delete_TrackVolume_Error;
                                        MessageBoxDeliverer.GeneralError(message);
                                        lane.ClearNominees();
                                        Mode = BehaviorMode.Idle;
                                        base.AssociatedObject.ReleaseMouseCapture();
                                        return;
                                    }
                                }
                            }
                            {
                                var value = 0;
                                // With Ctrl held, the parameter's default value is inserted.
                                // Otherwise Y is truncated to int and clamped into [MinValue,
                                // MaxValue]. For example, a Y of 12.7 becomes 12 before clamping,
                                // a Y above MaxValue is stored as MaxValue, and one below MinValue
                                // as MinValue.
                                if ((Keyboard.Modifiers & ModifierKeys.Control) != 0) {
                                    value =(int)VSM.WIVSMVolume.DefaultValue;
                                } else {
                                    value = Math.Max(VSM.WIVSMVolume.MinValue, Math.Min(VSM.WIVSMVolume.MaxValue, (int)(pos.Y)));
                                }
                                var added = track.InsertVolume(new VSM.VSMRelTick((int)pos.X), value);
                                // A null result from InsertVolume is treated as failure: the error
                                // is shown and trns.Result is set to false, even if a breakpoint
                                // at the same tick was removed just above.
                                if (added == null) {
                                    var message = Properties.Resources.MsgBox_Add_TrackVolume_Error;
                                    MessageBoxDeliverer.GeneralError(message);
                                    trns.Result = false;
                                    lane.ClearNominees();
                                    Mode = BehaviorMode.Idle;
                                    base.AssociatedObject.ReleaseMouseCapture();
                                    return;
                                }
                            }
                        }

                        lane.ClearNominees();
                        Mode = BehaviorMode.Idle;
                        base.AssociatedObject.ReleaseMouseCapture();
                        return;
                    }
                }
            }

            {
                // マウスカーソル下のトラック
                var lane = TargetTrackControl as PanpotLaneControl;
                // Panpot counterpart of the volume block above. It runs the same null checks, the
                // same replace-at-tick loop and the same clamp, using the panpot accessors, the
                // WIVSMPanpot limits and the panpot error messages.
                if (lane != null) {
                    var track = lane.Track;
                    if (track == null) {
                        lane.ClearNominees();
                        Mode = BehaviorMode.Idle;
                        base.AssociatedObject.ReleaseMouseCapture();
                        return;
                    }
                    {
                        var vm = VM;
                        if (vm == null) {
                            lane.ClearNominees();
                            Mode = BehaviorMode.Idle;
                            base.AssociatedObject.ReleaseMouseCapture();
                            return;
                        }
                        var vsmsq = vm.VSMSequence;
                        if (vsmsq == null) {
                            lane.ClearNominees();
                            Mode = BehaviorMode.Idle;
                            base.AssociatedObject.ReleaseMouseCapture();
                            return;
                        }
                        var sq = vm.Sequence;
                        if (sq == null) {
                            lane.ClearNominees();
                            Mode = BehaviorMode.Idle;
                            base.AssociatedObject.ReleaseMouseCapture();
                            return;
                        }
                        using (var trns = new Transaction(vsmsq)) {
                            sq.SelectAllTrackEditorEvents(false);
                            vm.DoUpdateView(this,
                                UpdateViewTypeFlag.AllParameterSelectionChanged,
                                null,
                                null);
                            var pos = PtDownTrackControlCanvasGrid;
                            lane.ConvertViewPointToBreakPointValue(ref pos);

                            // この位置にあるニードを削除する。 
                            ulong num_panpots = track.NumPanpots;
                            // Same reverse walk as for volumes: the index is i-1 so the ulong
                            // counter never goes below zero, and the loop stops at the first
                            // breakpoint removed at the converted tick.
                            for (ulong i = num_panpots; 0 < i; --i) {
                                var bp = track.GetPanpot(i - 1);
                                if (bp != null && pos.X == (int)bp.RelPosTick) {
                                    trns.Result = track.RemovePanpot(bp);
                                    if (trns.Result) {
                                        break;
                                    } else {
                                        var message = Properties.Resources.MsgBox_Delete_Panpot_Error;
                                        MessageBoxDeliverer.GeneralError(message);
                                        lane.ClearNominees();
                                        Mode = BehaviorMode.Idle;
                                        base.AssociatedObject.ReleaseMouseCapture();
                                        return;
                                    }
                                }
                            }
                            {
                                var value = 0;
                                // Ctrl picks WIVSMPanpot.DefaultValue; otherwise the truncated Y
                                // is held between the panpot MinValue and MaxValue.
                                if ((Keyboard.Modifiers & ModifierKeys.Control) != 0) {
                                    value = (int)VSM.WIVSMPanpot.DefaultValue;
                                } else {
                                    value = Math.Max(VSM.WIVSMPanpot.MinValue, Math.Min(VSM.WIVSMPanpot.MaxValue, (int)(pos.Y)));
                                }
                                var added = track.InsertPanpot(new VSM.VSMRelTick((int)pos.X), value);
                                if (added == null) {
                                    var message = Properties.Resources.MsgBox_Add_Panpot_Error;
                                    MessageBoxDeliverer.GeneralError(message);
                                    trns.Result = false;
                                    lane.ClearNominees();
                                    Mode = BehaviorMode.Idle;
                                    base.AssociatedObject.ReleaseMouseCapture();
                                    return;
                                }
                            }
                        }
                        lane.ClearNominees();
                        Mode = BehaviorMode.Idle;
                        base.AssociatedObject.ReleaseMouseCapture();
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Losing capture while still waiting, for example when another window takes the mouse,
        /// abandons the insert without touching the sequence. Nominees are cleared on the whole
        /// view rather than on one lane, and Mode returns to Idle.
        /// </summary>
        private void OnLostMouseCapture(object sender, MouseEventArgs args)
        {
            // モードチェック
            if (Mode != BehaviorMode.BreakPointLineInsertWait) { return; }

            base.AssociatedObject.ClearNominees();
            Mode = BehaviorMode.Idle;
        }

    }
}
