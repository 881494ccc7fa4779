/*
 * Runs the track view's scissors tool while no drag is in progress. While Mode is Idle, mouse
 * moves pick the cursor. They also set the view's DividePartLine to a tick inside the MIDI or
 * audio part under the pointer, or to (null, -1) when there is nothing to cut there. A left press
 * clears that line and records the press point and tolerance rectangle in shared base-class state.
 * It then sets Mode to a divide, break-point or song-position stage based on what lies under the
 * pointer; later stages act on that Mode. Detaching unhooks both handlers and clears the line
 * again.
 */
using System.Windows;
using System.Windows.Input;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.TrackEditor
{

#nullable enable

    /// <summary>
    /// トラックビューの、アイドル時の[はさみ]モードの動作を行うビヘイビアです。
    /// </summary>
    public class TrackViewScissorsIdleBehavior : TrackViewIdleBehaviorBase
    {
        protected override void OnAttached()
        {
            base.OnAttached();

            this.AssociatedObject.MouseMove +=
                this.OnMouseMove;
            this.AssociatedObject.MouseLeftButtonDown +=
                this.OnMouseLeftButtonDown;

            this.InvokeMouseMove();
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();

            this.AssociatedObject.MouseMove -=
                this.OnMouseMove;
            this.AssociatedObject.MouseLeftButtonDown -=
                this.OnMouseLeftButtonDown;

            // (null, -1) is the value used throughout for "no divide line", so detaching leaves
            // none on screen.
            this.AssociatedObject.DividePartLine = new DividePartLineArgs(null, -1);
        }

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            // Hover feedback only runs while Mode is Idle, so the line stops following the pointer
            // once a press has chosen a stage.
            if (this.Mode != BehaviorMode.Idle) { return; }

            var trkView = VM;
            if (trkView == null) { return; }

            var pt = e.GetPosition(this.AssociatedObject);
            // Only the track control is taken from the hit result; the pointer is then re-read in
            // that control's canvas-grid coordinates.
            var trkctrl = this.AssociatedObject.FindTrackControl(pt).TrackControl;

            if (trkctrl is MidiTrackControl)
            {
                var mtrkctrl = trkctrl as MidiTrackControl;
                // The pattern test above already guarantees a MidiTrackControl; this cast only
                // gives a typed variable.
                if (mtrkctrl == null) { return; }
                pt = e.GetPosition(mtrkctrl.xCanvasGrid);
                var part = mtrkctrl.FindPart(pt, false);
                // The scissors cursor and line need both a UI part and its model part; otherwise
                // the cursor is reset to null and no line is drawn.
                if (part.UIPart != null && part.UIPart.Part != null)
                {
                    // マウスカーソルを変更します.
                    this.AssociatedObject.Cursor = VocCursors.Scissors;

                    // 分割路線の描画
                    var trk = mtrkctrl.Track;
                    var spart = part.UIPart.Part;
                    // The ! operators assume both values are set for any part found here; if
                    // either is null, reading Value throws InvalidOperationException.
                    var partBeginTick = spart.AbsBeginTick!.Value;
                    var partEndTick = spart.AbsBeginTick.Value + spart.DurationTick!.Value;
                    // The position converted to a tick is pt.X plus WidthPerTick, snapped to the
                    // nearest grid tick.
                    var tickUnderMouseCursor = trkView!.WidthPerTick + pt.X;
                    var trkPos = trkView.CalcViewPositionToTick(tickUnderMouseCursor, QuantizeStrategy.Nearest);
                    // Cleared first, so the line only appears when the tick passes the strict
                    // check below.
                    this.AssociatedObject.DividePartLine = new DividePartLineArgs(null, -1);

                    // Both bounds are exclusive. For a part starting at tick 1920 with
                    // DurationTick 480 (end 2400), a snapped tick of 2160 draws the line, while
                    // 1920 or 2400 shows none.
                    if ((partBeginTick < trkPos) && (trkPos < partEndTick))
                    {
                        this.AssociatedObject.DividePartLine = new DividePartLineArgs(trk, trkPos);
                    }
                }
                else
                {
                    // カーソルを変更する.
                    this.AssociatedObject.Cursor = null;

                    // 分割路線の再描画
                    this.AssociatedObject.DividePartLine = new DividePartLineArgs(null, -1);
                }
            }
            else if (trkctrl is AudioTrackControl)
            {
                var atrkctrl = trkctrl as AudioTrackControl;
                if (atrkctrl == null) { return; }
                {
                    pt = e.GetPosition(atrkctrl.xCanvasGrid);
                    var part = atrkctrl.FindPart(pt, false);
                    // When the UI part exists but has no model part, the scissors cursor is set
                    // and DividePartLine keeps whatever value it already had.
                    if (part.UIPart != null)
                    {
                        // カーソルを変更する
                        this.AssociatedObject.Cursor = VocCursors.Scissors;

                        // カーソル下の位置
                        var trk = atrkctrl.Track;
                        var uipart = part.UIPart;
                        var spart = uipart?.Part;
                        if (spart != null)
                        {
                            var pstate = spart.Region;
                            var partBeginTick = spart.AbsBeginTick!.Value;
                            // Audio part length comes from its Region as TickEnd minus TickBegin,
                            // not from DurationTick. For example, a region from 0 to 960 with
                            // AbsBeginTick 3840 gives an end of 4800.
                            var partEndTick = spart.AbsBeginTick!.Value + (pstate.TickEnd - pstate.TickBegin);
                            var tickUnderMouseCursor = trkView!.WidthPerTick + pt.X;
                            var trkPos = trkView.CalcViewPositionToTick(tickUnderMouseCursor, QuantizeStrategy.Nearest);
                            this.AssociatedObject.DividePartLine = new DividePartLineArgs(null, -1);

                            if ((partBeginTick < trkPos) && (trkPos < partEndTick))
                            {
                                // 位置を描画
                                this.AssociatedObject.DividePartLine = new DividePartLineArgs(trk, trkPos);
                            }
                        }
                    }
                    else
                    {
                        // カーソルを変更する.
                        this.AssociatedObject.Cursor = null;

                        // 分割線の再描画
                        this.AssociatedObject.DividePartLine = new DividePartLineArgs(null, -1);
                    }
                }
            }
            else if (trkctrl is LaneControlBase)
            {
                // 分割路線を非表示にする.
                this.AssociatedObject.DividePartLine = new DividePartLineArgs(null, -1);

                // マウスカーソルを変更します.
                ChangeCursorMouseOver(e);
            }
            else
            {
                // カーソルを変更する.
                this.AssociatedObject.Cursor = null;

                // 分割線を描画しない
                this.AssociatedObject.DividePartLine = new DividePartLineArgs(null, -1);
            }
        }

        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Presses are only taken while Mode is Idle. Unlike the pencil tool, this handler
            // neither captures the mouse nor needs the main view model.
            if (this.Mode != BehaviorMode.Idle) { return; }

            var vm = VM;
            if (vm == null || vm.VSMSequence == null || vm.Sequence == null) { return; }

            var vsm = vm.VSMSequence;
            var seq = vm.Sequence;

            // Disposed when the handler leaves, whichever return is taken.
            using var selnot = new SelectionNotifier(seq);
            // The hover line is removed as soon as a press begins.
            this.AssociatedObject.DividePartLine = new DividePartLineArgs(null, -1);

            // マウスイベント変数
            IsPressedCtrlKey = (Keyboard.Modifiers & ModifierKeys.Control) != 0;
            PtDownTrackView = e.GetPosition(this.AssociatedObject);
            // A zero-size rect at the press point, grown on each side by SizeAsobi to give the
            // press tolerance area.
            RectAsobiTrackView =
                new Rect(PtDownTrackView.X, PtDownTrackView.Y, 0d, 0d);
            RectAsobiTrackView = Rect.Inflate(RectAsobiTrackView, SizeAsobi);
            PtDownTrackViewGuideCanvas = e.GetPosition(this.AssociatedObject.xGuideCanvas);

            // キャンバス座標をトラックコントロール座標へ変換
            var ret =
                this.AssociatedObject.FindTrackControl(PtDownTrackView);
            // Branches are tested in the order MIDI track, audio track, any LaneControlBase, then
            // everything else, so a control matching an earlier type never reaches a later branch.
            var trkctrl = ret.TrackControl;

            if (trkctrl is MidiTrackControl mtrkctrl)
            {
                TargetTrackControl = trkctrl;
                var idx = vsm.IndexOf(trkctrl.Track);
                if (idx.HasValue) { TargetTrackIndex = idx.Value; }
                TargetTrackControlCanvasGrid = mtrkctrl.xCanvasGrid;
                PtDownTrackControlCanvasGrid =
                    e.GetPosition(mtrkctrl.xCanvasGrid);

                // A miss on a MIDI track clears selection and sets SongPositionJump. A hit stores
                // the UI part for MidiPartDivide whether or not it has a model part, which hover
                // requires before drawing a line.
                var part = mtrkctrl.FindPart(PtDownTrackControlCanvasGrid, false);
                if (part.UIPart == null)
                {
                    seq.SelectAllTrackEditorEvents(false);
                    VM.DoUpdateView(this, UpdateViewTypeFlag.AllParameterSelectionChanged);
                    TargetUIPart = null;

                    // 動作モード変更
                    Mode = BehaviorMode.SongPositionJump;
                    return;
                }
                else
                {
                    TargetUIPart = part.UIPart;

                    // 動作モード変更
                    Mode = BehaviorMode.MidiPartDivide;
                }
            }
            else if (trkctrl is AudioTrackControl atrkctrl)
            {
                if (atrkctrl == null) { return; }
                TargetTrackControl = trkctrl;
                var idx = vsm.IndexOf(trkctrl.Track);
                if (idx.HasValue) { TargetTrackIndex = idx.Value; }
                TargetTrackControlCanvasGrid = atrkctrl.xCanvasGrid;
                PtDownTrackControlCanvasGrid =
                    e.GetPosition(atrkctrl.xCanvasGrid);

                // Same as the MIDI case, but a hit sets AudioPartDivide.
                var part = atrkctrl.FindPart(PtDownTrackControlCanvasGrid, false);
                if (part.UIPart == null)
                {
                    seq.SelectAllTrackEditorEvents(false);
                    vm.DoUpdateView(this, UpdateViewTypeFlag.AllParameterSelectionChanged);
                    TargetUIPart = null;

                    // 動作モード変更
                    Mode = BehaviorMode.SongPositionJump;
                    return;
                }
                else
                {
                    TargetUIPart = part.UIPart;

                    // 動作モード変更
                    Mode = BehaviorMode.AudioPartDivide;
                }
            }
            else if (trkctrl is LaneControlBase lane)
            {
                if (lane == null) { return; }
                TargetTrackControl = trkctrl;
                var idx = vsm.IndexOf(trkctrl.Track);
                // TargetTrackIndex changes only if IndexOf finds the lane's track; otherwise the
                // earlier value stays.
                if (idx.HasValue) { TargetTrackIndex = idx.Value; }
                TargetTrackControlCanvasGrid = lane.CanvasGrid;
                PtDownTrackControlCanvasGrid =
                    e.GetPosition(lane.CanvasGrid);

                // On a lane, the press targets a break point instead of a part.
                var bp = lane.FindBreakPoint(PtDownTrackControlCanvasGrid);
                if (bp == null)
                {
                    // With Ctrl held, pressing empty lane space keeps the existing selection;
                    // without Ctrl, everything is deselected first.
                    if (!IsPressedCtrlKey)
                    {
                        seq.SelectAllTrackEditorEvents(false);
                        VM.DoUpdateView(this, UpdateViewTypeFlag.AllParameterSelectionChanged);
                    }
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
                    var spoint = bp.BreakPoint;
                    if (spoint == null) { return; }
                    // Recorded before any selection change below, so it holds the point's state
                    // from before this press.
                    OrgIsSelected = spoint.IsSelected;
                    // With Ctrl the point is added to the selection and never removed. Both the
                    // volume and panpot views are refreshed even if it was already selected.
                    if (IsPressedCtrlKey)
                    {
                        if (spoint.IsSelected == false)
                        {
                            spoint.IsSelected = true;
                        }

                        VM.DoUpdateView(this, UpdateViewTypeFlag.TrackVolumeSelectionChanged);
                        VM.DoUpdateView(this, UpdateViewTypeFlag.PanpotSelectionChanged);
                    }
                    else
                    {
                        // Without Ctrl, an unselected point becomes the only selection, and the
                        // active part and track are updated when the sequence has an active track.
                        // A point that is already selected leaves the whole selection as it is.
                        if (spoint.IsSelected == false)
                        {
                            seq.SelectAllTrackEditorEvents(false);
                            spoint.IsSelected = true;
                            VM.DoUpdateView(this, UpdateViewTypeFlag.AllParameterSelectionChanged);
                            if (seq.HasActiveTrack)
                            {
                                VM.ChangeActivePartAndTrack();
                            }
                        }
                    }
                    TargetUIPart = null;

                    // リサイズの判定
                    IsEdgeLeft = false;
                    IsEdgeRight = false;

                    // The hit becomes the target for the next stage, with its UI selection flag
                    // copied from the model point when one exists.
                    TargetBreakPoint = bp;
                    var bppos = bp.BreakPoint;
                    if (bppos != null)
                    {
                        TargetBreakPoint.IsSelected = bppos.IsSelected;
                    }

                    // Only a double click without Ctrl sets BreakPointIsDoubleClick; a Ctrl double
                    // click, like any single click, sets BreakPointMoveWait.
                    if (e.ClickCount == 2 && !IsPressedCtrlKey)
                    {
                        // 動作モード変更
                        Mode = BehaviorMode.BreakPointIsDoubleClick;
                    }
                    else
                    {
                        // 動作モード変更
                        Mode = BehaviorMode.BreakPointMoveWait;
                    }
                }
            }
            else
            {
                // Anything else clears every selection, resets the targets to empty and the index
                // to 0, and sets SongPositionJump.
                seq.SelectAllTrackEditorEvents(false);
                vm.DoUpdateView(this, UpdateViewTypeFlag.AllParameterSelectionChanged);
                TargetTrackControl = null;
                TargetTrackIndex = 0;
                TargetTrackControlCanvasGrid = null;
                TargetUIPart = null;

                // 動作モード変更
                Mode = BehaviorMode.SongPositionJump;
                return;
            }
        }
    }
}
