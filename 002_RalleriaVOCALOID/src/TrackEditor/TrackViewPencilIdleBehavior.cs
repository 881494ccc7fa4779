/*
 * Runs the track view's pencil tool while no drag is in progress. On attach it hooks mouse-move,
 * left-button-down and key-down on the track view and sets the pencil as the default cursor; on
 * detach it undoes both. Mouse moves only update the cursor and guide while Mode is Idle. A left
 * press captures the mouse, records the press point, tick, tolerance rectangle and minimum part
 * length in shared base-class state, then picks the next Mode from the control under the pointer;
 * later stages of the base behavior act on that Mode. While the mouse is captured, key presses are
 * swallowed and Enter ends the capture.
 */
using System.Windows;
using System.Windows.Input;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.TrackEditor
{
#nullable enable

    /// <summary>
    /// トラックビューの、アイドル時の[鉛筆]モードの動作を行うビヘイビアです。
    /// </summary>
    public class TrackViewPencilIdleBehavior : TrackViewIdleBehaviorBase
    {
        protected override void OnAttached()
        {
            base.OnAttached();

            this.AssociatedObject.MouseMove +=
                this.OnMouseMove;
            this.AssociatedObject.MouseLeftButtonDown +=
                this.OnMouseLeftButtonDown;
            this.AssociatedObject.KeyDown +=
                OnKeyDown;

            // マウスカーソルを変更します.
            DefaultCursor = VocCursors.Pencil;

            // Called after the handlers are subscribed and DefaultCursor is set, so that state is
            // already in place when the call runs.
            this.InvokeMouseMove();
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();

            this.AssociatedObject.MouseMove -=
                this.OnMouseMove;
            this.AssociatedObject.MouseLeftButtonDown -=
                this.OnMouseLeftButtonDown;
            this.AssociatedObject.KeyDown -=
                this.OnKeyDown;

            // Resets the default cursor that OnAttached set to the pencil.
            DefaultCursor = null;
        }

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            // Hover feedback only runs while Mode is Idle, so it does nothing once a press has
            // moved Mode to another value.
            if (this.Mode != BehaviorMode.Idle) { return; }

            // マウスカーソルを変更します.
            ChangeCursorMouseOver(e);

            this.AssociatedObject.UpdateMouseCursorGuide(e);
        }

        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (this.Mode != BehaviorMode.Idle) { return; }

            var vm = VM;
            // All four view-model parts are required; if any is missing, the press is dropped
            // before the mouse is captured.
            if (vm == null || vm.MainVM == null || vm.VSMSequence == null || vm.Sequence == null) { return; }

            // 強制的にフォーカスを合わせます。SetFocusだとフォーカスが消失してしまいます.
            if (!this.AssociatedObject.CaptureMouse()) { return; }

            // ToolTip 非表示
            this.AssociatedObject.xToolTip.Visibility = Visibility.Hidden;

            var vmain = vm.MainVM;
            var vsm = vm.VSMSequence;
            var seq = vm.Sequence;

            // Disposed when the handler returns by any path, including the early returns inside
            // the branches below.
            using var selnot = new SelectionNotifier(seq);

            // マウスイベント変数
            IsPressedCtrlKey = (Keyboard.Modifiers & ModifierKeys.Control) != 0;
            // PtDownTrackView is in track-view coordinates. The tick is quantized downward, so a
            // press anywhere inside a grid cell maps to that cell's start.
            PtDownTrackView = e.GetPosition(this.AssociatedObject);
            MouseDownPositionTrackView =
                vm.CalcViewPositionToTick(PtDownTrackView.X, QuantizeStrategy.Down);
            // Starts as a zero-size rect at the press point; Rect.Inflate grows each side by
            // SizeAsobi. For example, a press at (100, 40) with SizeAsobi 3×3 gives a 6×6 rect
            // from (97, 37) to (103, 43).
            RectAsobiTrackView =
                new Rect(PtDownTrackView.X, PtDownTrackView.Y, 0d, 0d);
            RectAsobiTrackView = Rect.Inflate(RectAsobiTrackView, SizeAsobi);
            PtDownTrackViewGuideCanvas = e.GetPosition(this.AssociatedObject.xGuideCanvas);
            // When temporary quantize is off, the minimum length of a new part still uses the
            // previous quantize type rather than the view's current setting.
            var quantize =
                vmain.IsTemporaryQuantizeOff ? vmain.PrevQuantizeType : vm.Quantize;
            MinInsertPartDuration =
                vm.GetMinCreatingPartDuration(MouseDownPositionTrackView, quantize);

            // キャンバス座標をトラックコントロール座標へ変換
            var ret =
                this.AssociatedObject.FindTrackControl(PtDownTrackView);
            // FindTrackControl gives the control under the press. The branches below test its type
            // in order: MIDI track, audio track, volume lane, panpot lane, then anything else.
            var trkctrl = ret.TrackControl;

            if (trkctrl is MidiTrackControl mtrkctrl)
            {
                TargetTrackControl = trkctrl;
                // TargetTrackIndex is written only when IndexOf finds the track; otherwise it
                // keeps the value from an earlier press. The other branches follow the same rule.
                var idx = vsm.IndexOf(trkctrl.Track);
                if (idx.HasValue) { TargetTrackIndex = idx.Value; }
                TargetTrackControlCanvasGrid = mtrkctrl.xCanvasGrid;
                PtDownTrackControlCanvasGrid =
                    e.GetPosition(mtrkctrl.xCanvasGrid);

                var part = mtrkctrl.FindPart(PtDownTrackControlCanvasGrid, true);
                // A hit on empty space, or on a UI part without a model part, puts the behavior in
                // wait for drawing a new MIDI part from this point.
                if (part.UIPart == null || part.UIPart.Part == null)
                {
                    TargetUIPart = null;

                    // リサイズの判定
                    IsEdgeLeft = false;
                    IsEdgeRight = false;

                    TargetBreakPoint = null;

                    // 動作モード変更
                    Mode = BehaviorMode.MidiPartInsertWait;
                }
                else
                {
                    TargetUIPart = part.UIPart;

                    // リサイズの判定
                    IsEdgeLeft = part.IsEdgeLeft;
                    IsEdgeRight = part.IsEdgeRight;

                    // Copies the model's selection state onto the UI part. OrgIsSelected then
                    // records that state from before this press.
                    TargetUIPart.IsSelected = part.UIPart.Part.IsSelected;
                    TargetBreakPoint = null;

                    OrgIsSelected = TargetUIPart.IsSelected;

                    // Stores the track index of the last entry in SelectedParts; with nothing
                    // selected, TargetLastTrackIndex is left unchanged.
                    if (0 < vsm.SelectedParts.Count)
                    {
                        var lastpart = vsm.SelectedParts[vsm.SelectedParts.Count - 1];
                        idx = vsm.IndexOf(lastpart.Parent);
                        if (idx.HasValue) { TargetLastTrackIndex = idx.Value; }
                    }

                    // 動作モード変更
                    Mode = BehaviorMode.IsDoubleClick;
                }
            }
            else if (trkctrl is AudioTrackControl atrkctrl)
            {
                TargetTrackControl = trkctrl;
                var idx = vsm.IndexOf(trkctrl.Track);
                if (idx.HasValue) { TargetTrackIndex = idx.Value; }
                TargetTrackControlCanvasGrid = atrkctrl.xCanvasGrid;
                PtDownTrackControlCanvasGrid =
                    e.GetPosition(atrkctrl.xCanvasGrid);

                var part = atrkctrl.FindPart(PtDownTrackControlCanvasGrid, true);
                // On an audio track, pressing empty space clears every selection, refreshes the
                // view and sets SongPositionJump instead of starting a part insert.
                if (part.UIPart == null)
                {
                    seq.SelectAllTrackEditorEvents(false);
                    vm.DoUpdateView(this, UpdateViewTypeFlag.AllParameterSelectionChanged);
                    TargetUIPart = null;

                    // リサイズの判定
                    IsEdgeLeft = false;
                    IsEdgeRight = false;

                    TargetBreakPoint = null;

                    // 動作モード変更
                    Mode = BehaviorMode.SongPositionJump;
                    return;
                }
                else
                {
                    var spart = part.UIPart.Part;
                    // If the UI part has no model part, no branch sets Mode, so it stays Idle.
                    if (spart != null)
                    {
                        TargetUIPart = part.UIPart;

                        // リサイズの判定
                        IsEdgeLeft = part.IsEdgeLeft;
                        IsEdgeRight = part.IsEdgeRight;

                        TargetUIPart.IsSelected = spart.IsSelected;
                        TargetBreakPoint = null;

                        OrgIsSelected = TargetUIPart.IsSelected;

                        if (0 < vsm.SelectedParts.Count)
                        {
                            var lastpart = vsm.SelectedParts[vsm.SelectedParts.Count - 1];
                            idx = vsm.IndexOf(lastpart.Parent);
                            if (idx.HasValue) { TargetLastTrackIndex = idx.Value; }
                        }

                        // 動作モード変更
                        Mode = BehaviorMode.IsDoubleClick;
                    }
                }

            }
            else if (trkctrl is VolumeLaneControl vlc)
            {
                // CanvasGrid is reached through the LaneControlBase view of the control; a null
                // cast result ends the handler.
                var lane = trkctrl as LaneControlBase;
                if (lane == null) { return; }
                TargetTrackControl = trkctrl;
                var idx = vsm.IndexOf(trkctrl.Track);
                if (idx.HasValue) { TargetTrackIndex = idx.Value; }
                TargetTrackControlCanvasGrid = lane.CanvasGrid;
                PtDownTrackControlCanvasGrid =
                    e.GetPosition(lane.CanvasGrid);
                TargetUIPart = null;

                // リサイズの判定
                IsEdgeLeft = false;
                IsEdgeRight = false;

                TargetBreakPoint = null;

                // Refreshes the guide with the lane and both press points before Mode becomes
                // BreakPointInsertWait.
                this.AssociatedObject.UpdateMouseCursorGuide(
                    lane, PtDownTrackView, PtDownTrackControlCanvasGrid);

                // 動作モード変更
                Mode = BehaviorMode.BreakPointInsertWait;
            }
            else if (trkctrl is PanpotLaneControl plc)
            {
                // Same setup as the volume lane branch, applied to the panpot lane.
                var lane = trkctrl as LaneControlBase;
                if (lane == null) { return; }
                TargetTrackControl = trkctrl;
                var idx = vsm.IndexOf(trkctrl.Track);
                if (idx.HasValue) { TargetTrackIndex = idx.Value; }
                TargetTrackControlCanvasGrid = lane.CanvasGrid;
                PtDownTrackControlCanvasGrid =
                    e.GetPosition(lane.CanvasGrid);
                TargetUIPart = null;

                // リサイズの判定
                IsEdgeLeft = false;
                IsEdgeRight = false;

                TargetBreakPoint = null;

                this.AssociatedObject.UpdateMouseCursorGuide(
                    lane, PtDownTrackView, PtDownTrackControlCanvasGrid);

                // 動作モード変更
                Mode = BehaviorMode.BreakPointInsertWait;
            }
            else
            {
                // Anything else under the pointer, or nothing at all, clears selection, resets
                // every target to empty and the index to 0, and sets SongPositionJump.
                seq.SelectAllTrackEditorEvents(false);
                vm.DoUpdateView(this, UpdateViewTypeFlag.AllParameterSelectionChanged);
                TargetTrackControl = null;
                TargetTrackIndex = 0;
                TargetTrackControlCanvasGrid = null;
                TargetUIPart = null;

                // リサイズの判定
                IsEdgeLeft = false;
                IsEdgeRight = false;

                TargetBreakPoint = null;

                // 動作モード変更
                Mode = BehaviorMode.SongPositionJump;
            }
        }

        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            // Only while the mouse is captured: Enter releases the capture, and every key, Enter
            // included, is marked handled so no other handler receives it.
            if (this.AssociatedObject.IsMouseCaptured)
            {
                if (e.Key == Key.Enter)
                    this.AssociatedObject.ReleaseMouseCapture();
                e.Handled = true;
            }
        }

    }
}
