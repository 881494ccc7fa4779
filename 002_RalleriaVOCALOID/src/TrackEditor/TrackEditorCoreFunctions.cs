/*
 * Mouse behaviours for the track view's part editing: dividing MIDI parts, drag-inserting a new
 * MIDI part, and dragging the left edge of parts, plus static helpers that clamp part resizes.
 * Each behaviour hooks mouse events on its AssociatedObject in OnAttached and unhooks them in
 * OnDetaching. Every handler returns unless the shared Mode holds its own BehaviorMode value, so
 * one gesture passes between behaviours by changing Mode, for example MidiPartInsertWait to
 * MidiPartInsert to Idle. Edits to the sequence run inside a Transaction whose Result records
 * success. After an edit the view model is asked to redraw with AllParameterSelectionChanged.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;

using Ralleria.VOCALOID;
using Ralleria.VOCALOID.VDM;
using Ralleria.VOCALOID.VSM;
using Ralleria.VOCALOID.MusicalEditor;
using Ralleria.VOCALOID.Design;

namespace Ralleria.VOCALOID.TrackEditor
{
    #region 基本アクション

    #region トラック動作

    /// <summary>
    /// MidiPart分割に対して、カーソルの動作と処理を行うビヘイビアー
    /// </summary>
    public class TrackViewMidiPartDivideBehavior : TrackViewBehaviorBase
    {
        /// <summary>
        /// 割り込みビヘイビアー開始時に呼ばれるメソッド
        /// </summary>
        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.MouseLeftButtonDown += OnMouseLeftButtonDown;
        }

        /// <summary>
        /// 割り込みビヘイビアー終了時に呼ばれるメソッド
        /// </summary>
        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.MouseLeftButtonDown -= OnMouseLeftButtonDown;
        }

        /// <summary>
        /// 永続化すべきアクション
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs args)
        {
            if (Mode != BehaviorMode.MidiPartDivide)
                return;

            var vm = VM;
            // Either missing sequence ends the handler without changing Mode, so the divide mode
            // stays armed for the next click.
            if (vm?.VSMSequence is not { } seq || vm.Sequence is not { } sequence)
                return;

            using var selectionNotifier = new SelectionNotifier(sequence);

            // When the click was not on a MIDI part of a MIDI track, the divide gesture is dropped
            // by going back to Idle.
            if (TargetTrackControl is not MidiTrackControl { Track: { } track } || TargetUIPart is not UIMidiPart { Part: { } part })
            {
                Mode = BehaviorMode.Idle;
                return;
            }
            double dblWidthPerTick = vm.WidthPerTick;
            // The tick is computed from the press position plus the width of one tick. Nearest
            // quantization then snaps it. For example, with 0.5 px per tick and a press at X 100,
            // position 100.5 is converted.
            var dblViewX = dblWidthPerTick + PtDownTrackControlCanvasGrid.X;
            var activeTick = vm.CalcViewPositionToTick(dblViewX, QuantizeStrategy.Nearest);

            // A selected part makes the click apply to the whole selection on every track. An
            // unselected part is divided alone, and only when the tick lies strictly inside it.
            if (part.IsSelected)
            {
                using var trans = new Transaction(seq);
                // 選択されている場合は、すべての選択されているパートに対して分割処理を実施する
                var trackCount = seq.NumTrack;
                // Each track's result is stored on the one shared transaction. A track that cannot
                // be fetched, or a failed divide, stops the loop, so later tracks are left
                // undivided.
                for (ulong i = 0; i < trackCount; i++)
                {
                    var track1 = seq.GetTrack(i);
                    if (track1 == null)
                    {
                        trans.Result = false;
                        break;
                    }
                    trans.Result = WIVSMTrack.DivideSelectedParts(activeTick,track1);
                    if (!trans.Result)
                        break;
                }
            }
            else if (part.AbsBeginTick.Value < activeTick.Value && activeTick.Value < part.AbsEndTick.Value)
            {
                using var trans = new Transaction(seq);
                // 選択されてない場合は、分割するパートのみに対して分割処理を実施する
                trans.Result = WIVSMTrack.DividePart(activeTick, part);
            }

            // Idle is set whether or not a divide happened, so each click in this mode is a
            // one-shot action.
            Mode = BehaviorMode.Idle;

            // 歌詞情報を強制更新するため、イベント更新イベントを発行
            sequence.SelectAllTrackEditorEvents(false);
            vm.DoUpdateView(this, UpdateViewTypeFlag.AllParameterSelectionChanged, null, null);
        }
    }

    /// <summary>
    /// Midiパート挿入に対して、カーソルの動作と処理を行うビヘイビアー
    /// </summary>
    public class TrackViewMidiPartInsertBehavior : TrackViewBehaviorBase
    {
        /// <summary>
        /// 割り込みビヘイビアー開始時に呼ばれるメソッド
        /// </summary>
        protected override void OnAttached()
        {
            base.OnAttached();

            AssociatedObject.MouseMove += OnMouseMove;
            AssociatedObject.MouseLeftButtonUp += OnMouseLeftButtonUp;
            AssociatedObject.PreviewMouseRightButtonDown += OnPreviewMouseRightButtonDown;
            AssociatedObject.LostMouseCapture += OnLostMouseCapture;
        }

        /// <summary>
        /// 割り込みビヘイビアー終了時に呼ばれるメソッド
        /// </summary>
        protected override void OnDetaching()
        {
            base.OnDetaching();

            AssociatedObject.MouseMove -= OnMouseMove;
            AssociatedObject.MouseLeftButtonUp -= OnMouseLeftButtonUp;
            AssociatedObject.PreviewMouseRightButtonDown -= OnPreviewMouseRightButtonDown;
            AssociatedObject.LostMouseCapture -= OnLostMouseCapture;
            
        }

        /// <summary>
        /// マウスが移動時に発生します。Midiパート挿入枠を生成する。
        /// </summary>
        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (Mode != BehaviorMode.MidiPartInsert)
                return;

            // Mouse moves arrive only after MidiPartInsertWait has switched Mode and begun the
            // insert rectangle.
            var vm = VM;
            if (vm == null)
                return;

            // Midiパート挿入枠の描画
            var dblViewPointerX = e.GetPosition(TargetTrackControlCanvasGrid).X;
            (VSMAbsTick insertPartBeginTick, VSMAbsTick insertPartEndTick) =
                vm.GetCreatingPartRange(MouseDownPositionTrackView, dblViewPointerX, MinInsertPartDuration);
            AssociatedObject.UpdateInsertPartRectangle(insertPartBeginTick, insertPartEndTick);

            // ドラッグスクロール
            dblViewPointerX = e.GetPosition(AssociatedObject).X;
            vm.HorizontalDragScroll = dblViewPointerX;
        }

        /// <summary>
        /// マウス上げたときに発生します。Midiパートを挿入する。
        /// </summary>
        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (Mode != BehaviorMode.MidiPartInsert)
                return;

            // Mode is set to Idle before the capture is released. Any LostMouseCapture raised by
            // the release then returns at its guard instead of ending the rectangle a second time.
            void finish()
            {
                // Midiパート挿入枠を終了
                AssociatedObject.EndInsertPartRectangle();
                Mode = BehaviorMode.Idle;
                AssociatedObject.Cursor = null;
                AssociatedObject.ReleaseMouseCapture();
            }
            // error shows the message box first, then runs the same cleanup as finish.
            void error()
            {
                MessageBoxDeliverer.GeneralError(VOCALOID.Properties.Resources.MsgBox_Add_MidiPart_Error);
                finish();
            }

            var vm = VM;
            if (vm?.VSMSequence is not { } seq || vm.Sequence is not { } sequence)
            {
                finish(); return;
            }
            if (TargetTrackControl is not MidiTrackControl { Track: { } miditrack })
            {
                finish(); return;
            }

            using var notifier = new SelectionNotifier(sequence);

            // 挿入枠からパートの挿入
            var dblViewPointerX = e.GetPosition(TargetTrackControlCanvasGrid).X;
            (VSMAbsTick insertPartBeginTick, VSMAbsTick insertPartEndTick) =
                vm.GetCreatingPartRange(MouseDownPositionTrackView, dblViewPointerX, MinInsertPartDuration);
            // Duration is end minus begin. A range from 1920 to 2400 inserts a part of 480 ticks.
            VSMRelTick insertPartDuration = insertPartEndTick - insertPartBeginTick;
            WIVSMMidiPart? newPart = null;

            using (var trans = new Transaction(seq))
            {
                // Every step below returns at its first failure. The transaction is still disposed
                // by its using block, with Result holding the failing value.
                newPart = miditrack.InsertPart(insertPartBeginTick, insertPartDuration, string.Empty);
                if (newPart == null)
                {
                    error();
                    return;
                }
                // A part with a previous part copies that part's voice bank. The first part on the
                // track takes the database's default voice bank, or an empty ID when none is
                // available.
                string voiceBankId = newPart.Prev == null ? (App.DatabaseManager?.DefaultVoiceBank?.CompID ?? string.Empty) : newPart.Prev.VoiceBankID;
                trans.Result = newPart.SetVoiceBankID(voiceBankId);
                if (!trans.Result)
                {
                    error();
                    return;
                }
                // Secondary IDs have no default: they are copied from the previous part or left
                // empty.
                string secondVoiceBankId = newPart.Prev?.SecondaryVoiceBankID ?? string.Empty;
                trans.Result = newPart.SetSecondaryVoiceBankID(secondVoiceBankId);
                if (!trans.Result)
                {
                    error();
                    return;
                }
                // The AI voice bank follows the same rule as the primary voice bank, using the
                // default AI voice bank for the first part.
                string voiceBankId2 = newPart.Prev == null ? (App.DatabaseManager?.DefaultAiVoiceBank?.CompID ?? string.Empty) : newPart.Prev.AiVoiceBankID;
                trans.Result = newPart.SetAiVoiceBankID(voiceBankId2);
                if (!trans.Result)
                {
                    error();
                    return;
                }
                string secondVoiceBankId2 = newPart.Prev?.SecondaryAiVoiceBankID ?? string.Empty;
                trans.Result = newPart.SetSecondaryAiVoiceBankID(secondVoiceBankId2);
                if (!trans.Result)
                {
                    error();
                    return;
                }
                // IsAi decides whether the part's voice is looked up as a Dnn bank by the AI ID or
                // as a Dse bank by the normal ID. When no bank is found, no style or effects are
                // applied and the insert still succeeds.
                var voicebank = newPart.IsAi ? App.DatabaseManager?.GetVoiceBankByCompID(newPart.AiVoiceBankID, VDMVoiceBankType.Dnn) : App.DatabaseManager?.GetVoiceBankByCompID(newPart.VoiceBankID, VDMVoiceBankType.Dse);
                if (voicebank != null)
                {
                    var effects = newPart.EffectManager;
                    if (effects != null)
                    {
                        // Style name and preset are set only when the bank has a default style.
                        // The default style effects are inserted either way.
                        var style = effects.GetVoiceDefaultStyle(voicebank);
                        if (style != null)
                        {
                            newPart.SetStyleName(style.Name);
                            newPart.SetStylePresetID(style.Id);
                        }
                        effects.InsertVoiceDefaultStyleEffects(voicebank);
                    }
                }

                // All events are deselected first, so the new part ends up as the only selection.
                sequence.SelectAllTrackEditorEvents(false);
                sequence.SelectPart(newPart, true);

                vm.DoUpdateView(this, UpdateViewTypeFlag.AllParameterSelectionChanged, null, null);
            }
            // Activation and scrolling run after the transaction block has been disposed. At this
            // point newPart cannot be null, because a null result returned earlier.
            finish();

            // アクティブ設定
            vm.ChangeActivePartAndTrack(newPart);

            // 挿入したパートへスクロール
            MusicalEditorVM?.ScrollToPart(newPart, PartScrollType.PartHeadLeft, VSMAbsTick.Zero);
        }

        /// <summary>
        /// マウスの右クリックで動作をキャンセル
        /// </summary>
        private void OnPreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (Mode != BehaviorMode.MidiPartInsert)
                return;

            // Cancelling with a right click ends the rectangle, resets the mode and the cursor, and
            // releases the capture. The following
            // left button release is ignored because the mode is no longer MidiPartInsert.
            AssociatedObject.EndInsertPartRectangle();
            Mode = BehaviorMode.Idle;
            AssociatedObject.Cursor = null;
            AssociatedObject.ReleaseMouseCapture();
        }

        /// <summary>
        /// マウスキャプチャ失効時に呼ばれるメソッド
        /// </summary>
        private void OnLostMouseCapture(object sender, MouseEventArgs e)
        {
            // Losing capture ends the rectangle and the mode without inserting a part. Unlike the
            // other exits, it leaves the cursor as it is.
            if (Mode != BehaviorMode.MidiPartInsert)
                return;

            AssociatedObject.EndInsertPartRectangle();
            Mode = BehaviorMode.Idle;
        }
    }

    /// <summary>
    /// MidiPart挿入ウェイトに対して、カーソルの動作と処理を行うビヘイビアー
    /// </summary>
    public class TrackViewMidiPartInsertWaitBehavior : TrackViewBehaviorBase
    {
        /// <summary>
        /// 割り込みビヘイビアー開始時に呼ばれるメソッド
        /// </summary>
        protected override void OnAttached()
        {
            base.OnAttached();

            AssociatedObject.MouseMove += OnMouseMove;
            AssociatedObject.MouseLeftButtonUp += OnMouseLeftButtonUp;
            AssociatedObject.LostMouseCapture += OnLostMouseCapture;
        }

        /// <summary>
        /// 割り込みビヘイビアー終了時に呼ばれるメソッド
        /// </summary>
        protected override void OnDetaching()
        {
            base.OnDetaching();

            AssociatedObject.MouseMove -= OnMouseMove;
            AssociatedObject.MouseLeftButtonUp -= OnMouseLeftButtonUp;
            AssociatedObject.LostMouseCapture -= OnLostMouseCapture;
        }

        /// <summary>
        /// マウスが移動時に発生します。
        /// </summary>
        private void OnMouseMove(object sender, MouseEventArgs args)
        {
            // Wait mode sits between the press and the first move. A release before any qualifying
            // move counts as a click, and a move turns the gesture into a part insert.
            if (Mode != BehaviorMode.MidiPartInsertWait)
                return;

            // TrackEditor内部にいる場合は、イベント詳細編集のビヘイビアーを起動しない
            if (RectAsobiTrackView.Contains(args.GetPosition(AssociatedObject)))
                return;

            // トラック情報無しはビヘイビアー起動しない
            if (TargetTrackControl is not MidiTrackControl { Track: { } track })
                return;

            // The rectangle starts at the original press X, not the current pointer. Once Mode
            // switches, the insert behaviour's handlers receive every later move and the release.
            AssociatedObject.BeginInsertPartRectangle(track,PtDownTrackControlCanvasGrid.X);
            Mode = BehaviorMode.MidiPartInsert;
        }

        /// <summary>
        ///     マウスボタンが解放されたときに発生します。
        /// </summary>
        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs args)
        {
            if (Mode != BehaviorMode.MidiPartInsertWait)
                return;

            var vm = VM;
            if (vm?.Sequence is { } sequence)
            {
				sequence.SelectAllTrackEditorEvents(false);
				// TrackEditorの再描画
				vm.DoUpdateView(this, UpdateViewTypeFlag.AllParameterSelectionChanged, null,null);
			}
			
            // A plain click clears event selection and hands over to SongPositionJump mode instead
            // of Idle.
            Mode = BehaviorMode.SongPositionJump;
        }

        /// <summary>
        /// マウスキャプチャ失効時に呼ばれるメソッド
        /// </summary>
        private void OnLostMouseCapture(object sender, MouseEventArgs args)
        {
            if (Mode != BehaviorMode.MidiPartInsertWait)
                return;

            Mode = BehaviorMode.Idle;
        }
    }

    /// <summary>
    /// Static resize helpers shared by the resize behaviours. Each returns false for a null part,
    /// otherwise returns the result of the part's own setter, so callers can store it on a
    /// transaction.
    /// </summary>
    public class TrackViewPartResizeBehaviorBase: TrackViewBehaviorBase
    {
        /// <summary>
        /// Midi パートの始端をリサイズするメソッドです。
        /// </summary>
        protected static bool ResizeLeftMidiPart(WIVSMMidiPart part, VSMRelTick timeDiff)
        {
            if (part == null)
                return false;

            VSMAbsTick newTick;
            // Moving the begin by timeDiff shrinks the duration by the same amount. When that
            // would fall below minPartTick, the begin is pinned to end minus minPartTick. For
            // example, begin 1000, duration 480 and diff 400 leave 80, so if 80 is below
            // minPartTick the new begin becomes 1480 minus minPartTick.
            if (part.DurationTick - timeDiff < Design.Sequence.minPartTick)
                newTick = (part.AbsPosTick + part.DurationTick) - Design.Sequence.minPartTick;
            else
                newTick = (VSMAbsTick)(part.AbsPosTick + timeDiff);
            // パートの位置を変更
            return part.ResizeLeft(newTick);
        }

        /// <summary>
        /// Midi パートの終端をリサイズするメソッドです。
        /// </summary>
        protected static bool ResizeRightMidiPart(WIVSMMidiPart part, VSMRelTick diffTick)
        {
            if (null == part)
                return false;

            // The end edge only changes the duration, which is raised to minPartTick when the sum
            // is smaller. No position change is needed.
            VSMRelTick newDuration = VSMRelTick.Max(part.DurationTick + diffTick, Design.Sequence.minPartTick);
            // パートの位置を変更
            return part.SetDuration(newDuration);
        }

        /// <summary>
        /// Audioパートの始端をリサイズするメソッドです。
        /// </summary>
        protected static bool ResizeLeftAudioPart(WIVSMAudioPart part, VSMRelTick timeDiff)
        {
            if (null == part)
                return false;

            // The region is a value fetched from the part, edited locally and written back with
            // SetRegion. Its begin and end are counted in ticks.
            VSMAudioPartRegion region = part.Region;
            // パートの始端を変更
            region.TickBegin += (int)timeDiff.Value;
            // The minimum length is checked before the zero floor. For example, begin 100 with
            // diff -300 gives -200 and becomes 0, while a begin pushed too close to the end is
            // pulled back to end minus minPartTick.
            if (region.TickEnd - region.TickBegin < Design.Sequence.minPartTick)
                region.TickBegin = region.TickEnd - Design.Sequence.minPartTick;
            else if (region.TickBegin < 0)
                region.TickBegin = 0;
            return part.SetRegion(region);
        }

        /// <summary>
        /// Audioパートの終端をリサイズするメソッドです。
        /// </summary>
        protected static bool ResizeRightAudioPart(WIVSMAudioPart part, VSMRelTick lengthDiff)
        {
            if (null == part)
                return false;

            VSMAudioPartRegion region = part.Region;
            // パートの終端を変更
            region.TickEnd += (int)lengthDiff.Value;
            // Only the lower limit on length is enforced here. The end is moved back to begin plus
            // minPartTick when the region would be too short.
            if (region.TickEnd - region.TickBegin < Design.Sequence.minPartTick)
                region.TickEnd = region.TickBegin + Design.Sequence.minPartTick;
            return part.SetRegion(region);
        }
    }

    /// <summary>
    /// パート始端リサイズに対して、カーソルの動作と処理を行うビヘイビアー
    /// </summary>
    public class TrackViewPartResizeLeftBehavior : TrackViewPartResizeBehaviorBase
    {
        /// <summary>
        /// 割り込みビヘイビアー開始時に呼ばれるメソッド
        /// </summary>
        protected override void OnAttached()
        {
            base.OnAttached();

            AssociatedObject.MouseMove += OnMouseMove;
            AssociatedObject.MouseLeftButtonUp += OnMouseLeftButtonUp;
            AssociatedObject.LostMouseCapture += OnLostMouseCapture;
        }

        /// <summary>
        /// 割り込みビヘイビアー終了時に呼ばれるメソッド
        /// </summary>
        protected override void OnDetaching()
        {
            base.OnDetaching();

            AssociatedObject.MouseMove -= OnMouseMove;
            AssociatedObject.MouseLeftButtonUp -= OnMouseLeftButtonUp;
            AssociatedObject.LostMouseCapture -= OnLostMouseCapture;
        }

        /// <summary>
        /// マウスが移動時に発生します。パートリサイズ枠を生成する。
        /// </summary>
        private void OnMouseMove(object? sender, MouseEventArgs args)
        {
            if (Mode != BehaviorMode.PartResizeLeft)
                return;

            if (VM == null || TargetUIPart is not { Part: { } part})
                return;

            Point curPosOnTrack = args.GetPosition(TargetTrackControlCanvasGrid);
            // The offset is measured against the part under the cursor and then applied to every
            // nominee preview, so all resized parts move their begin edge by the same amount.
            VSMRelTick diffAbsTick = VM.CalcViewPositionToTick(curPosOnTrack.X, QuantizeStrategy.Nearest)
                         - part.AbsBeginTick;
            foreach(object child in AssociatedObject.xPartNomineeCanvas.Children)
            {
                if(child is UINomineePart part2 && part2.Part is { } part3)
                {
                    var p = part3.AbsBeginTick + diffAbsTick;
                    // Audio previews cannot start before their part's AbsPosTick. MIDI previews
                    // have no such floor.
                    if (part3 is WIVSMAudioPart) p = VSMAbsTick.Max(p, part3.AbsPosTick);
                    // The upper limit is the end minus minPartTick, quantized down so it stays on
                    // the grid. With end 1920, the begin can go no later than the grid point at or
                    // before 1920 minus minPartTick.
                    var q = VM.GetQuantizedTick(part3.AbsEndTick - Design.Sequence.minPartTick, QuantizeStrategy.Down);
                    p = VSMAbsTick.Min(p, q);
                    p = VSMAbsTick.Max(p, VSMAbsTick.Zero);
                    part2.AbsPosTick = p;
                    // Duration is recomputed from the fixed end, so only the left edge of the
                    // preview moves.
                    part2.DurationTick = part3.AbsEndTick - part2.AbsPosTick;
                    part2.InvalidateVisual();
                }
            }

            // ドラッグスクロール
            Point curPosOnTrackView = args.GetPosition(AssociatedObject);
            VM.HorizontalDragScroll = curPosOnTrackView.X;
        }

        /// <summary>
        /// マウスボタンが解放されたときに発生します。
        /// </summary>
        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs args)
        {
            if (Mode != BehaviorMode.PartResizeLeft)
                return;
            if (VM == null)
                return;

            using (var trans = new Transaction(VM.VSMSequence))
            {
                foreach (object child in AssociatedObject.xPartNomineeCanvas.Children)
                {
                    // Only previews whose position changed are written back. The applied diff is
                    // preview minus original position, and the static helpers then clamp it.
                    if(child is UINomineePart part && !(part.Part == null) && !(part.OriginalAbsPosTick == part.AbsPosTick))
                    {
                        // The part type picks the wrapper and helper. Parts of other types are
                        // skipped.
                        if (part.Part.Type is VSMPartType.Midi)
                        {
                            WIVSMMidiPart midi = new(part.Part);
                            trans.Result = ResizeLeftMidiPart(
                                midi, part.AbsPosTick - part.OriginalAbsPosTick);
                            if (!trans.Result)
                            {
                                // Breaking at the first failure leaves the remaining parts
                                // unresized, and the error message below is shown once.
                                break;
                            }
                        }
                        else if (part.Part.Type is VSMPartType.Audio)
                        {
                            WIVSMAudioPart audio = new(part.Part);
                            trans.Result = ResizeLeftAudioPart(
                                audio, part.AbsPosTick - part.OriginalAbsPosTick);
                            if (!trans.Result)
                            {
                                break;
                            }
                        }
                    }
                }
                if (!trans.Result)
                {
                    MessageBoxDeliverer.GeneralError(VOCALOID.Properties.Resources.MsgBox_Resize_Part_Error);
                }
            }
            // Previews are cleared and Mode is set to Idle before the capture is released. The
            // LostMouseCapture handler then returns at its guard.
            AssociatedObject.xPartNomineeCanvas.Children.Clear();
            Mode = BehaviorMode.Idle;
            AssociatedObject.Cursor = null;
            // マウスキャプチャーを解放
            AssociatedObject.ReleaseMouseCapture();
        }

        /// <summary>
        /// マウスキャプチャ失効時に呼ばれるメソッド
        /// </summary>
        private void OnLostMouseCapture(object sender, MouseEventArgs args)
        {
            if (Mode != BehaviorMode.PartResizeLeft)
                return;

            // Losing capture mid-drag discards the previews without touching the sequence. The
            // cursor is reset, but no release is needed because capture is already gone.
            AssociatedObject.xPartNomineeCanvas.Children.Clear();
            Mode = BehaviorMode.Idle;
            AssociatedObject.Cursor = null;
        }
    }
    #endregion

    #endregion
}
