/*
 * Hit-tests, preview drawing and drag arithmetic for note editing in the piano roll. The three
 * Search methods turn a pointer position into a result record (handle, phoneme boundary or note),
 * which callers use to choose an edit. Each edit follows a Begin/Update/End cycle. Begin stores
 * its state in a field (insertNoteParameter, resizeNoteParameter, the snap list) or shows an
 * overlay rectangle, Update reads that state back, and End hides the overlay or drops the state.
 * Dragged and resized notes are previewed as UINomineeNote children of xNomineeCanvas, built by
 * CreateDragNominee, and ClearNominees removes them. Several methods write the shared tmpMargin
 * scratch value before assigning it to a Margin.
 */
using Microsoft.Xaml.Behaviors;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Ralleria.VOCALOID.Design;
using Ralleria.VOCALOID.MusicalEditor;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.MusicalEditor
{
    /// <summary>
    /// PianorollView.xaml の相互作用ロジック
    /// </summary>
    public partial class PianorollView : ViewBase
    {
        /// <summary>
        /// ビブラート編集機能のマウスオーバー・左ドラッグのためのハンドルを探す。
        /// </summary>
        /// <param name="pt">ビブラート編集機能のハンドルを探すポジション</param>
        public VibratoModeSearchResults SearchVibratoObject(Point pt)
        {
            // Starts as an all-None result, so an early return reports that nothing was hit.
            var ret = new VibratoModeSearchResults(null, HitObjectTypeEnum.None, VibratoHandleType.None, false, false);

            // With a TextBox or ListBoxItem focused, the default None result is returned and no
            // hit testing takes place.
            var focus = FocusManager.GetFocusedElement(MainWin);
            if (focus is TextBox ||
                focus is ListBoxItem)
            {
                // リネーム中と所属のリネーム中はキーボードショートカットを有効にしたくない
                return ret;
            }

            // ハンドルはノート枠にかぶさって見えるので、ハンドルの探索を先行して行う
            var pot = GetNoteToDisplayHandle(pt);
            // GetNoteToDisplayHandle gives the note whose vibrato handles are shown at this point.
            // The handles are tested in a fixed order, and the first one hit wins.
            if (pot != null)
            {
                ret.Note = pot;
                if (xVibratoHandle_Rate.IsHit(pt))
                {
                    ret.HitObjectType = HitObjectTypeEnum.Handle;
                    ret.HitVibratoHandleType = VibratoHandleType.Rate;
                }
                else if (xVibratoHandle_Duration.IsHit(pt))
                {
                    ret.HitObjectType = HitObjectTypeEnum.Handle;
                    ret.HitVibratoHandleType = VibratoHandleType.Duration;
                }
                else if (xVibratoHandle_Depth.IsHit(pt))
                {
                    ret.HitObjectType = HitObjectTypeEnum.Handle;
                    ret.HitVibratoHandleType = VibratoHandleType.Depth;
                }
                else if (xVibratoHandle_LeadingDepth.IsHit(pt))
                {
                    ret.HitObjectType = HitObjectTypeEnum.Handle;
                    ret.HitVibratoHandleType = VibratoHandleType.LeadingDepth;
                }
                else if (xVibratoHandle_FollowingDepth.IsHit(pt))
                {
                    ret.HitObjectType = HitObjectTypeEnum.Handle;
                    ret.HitVibratoHandleType = VibratoHandleType.FollowingDepth;
                }
            }
            // A note hit replaces HitObjectType and the edge flags, but not HitVibratoHandleType.
            // This happens only when no note shows handles here or the hit note is that same note.
            // A different note under the pointer is ignored, so the handle-bearing note keeps
            // precedence.
            if (SearchNoteInsideActiveTrackCanvas(pt, out var note, out var isEdgeLeft, out var isEdgeRight))
            {
                if (pot == null || pot.Equals(note))
                {
                    ret.Note = note;
                    ret.HitObjectType = HitObjectTypeEnum.Note;
                    ret.IsEdgeLeft = isEdgeLeft;
                    ret.IsEdgeRight = isEdgeRight;
                }
            }
            return ret;
        }

        /// <summary>
        /// 現在アクティブなトラックのキャンバスからマウスの位置にあるノートを探す。
        /// </summary>
        /// <param name="pt">ノートの探索に使用する座標</param>
        /// <param name="note">座標上に存在するノート</param>
        /// <param name="isEdgeLeft">ノートの左端をドラッグ可能な位置か</param>
        /// <param name="isEdgeRight">ノートの右端をドラッグ可能な位置か</param>
        /// <returns>座標上にノートが存在していたか</returns>
        private bool SearchNoteInsideActiveTrackCanvas(Point pt, out WIVSMNote note, out bool isEdgeLeft, out bool isEdgeRight)
        {
            // All outputs are reset first, so a miss yields false, a null note and both edge flags
            // false.
            bool ret = false;
            note = null;
            isEdgeLeft = false;
            isEdgeRight = false;
            // Walks the children from last to first. In a Canvas, later children draw over earlier
            // ones when ZIndex is equal, so the visually topmost UINote wins.
            for (int i = xNoteInsideActiveTrackCanvas.Children.Count - 1; 0 <= i; i--)
            {
                if (xNoteInsideActiveTrackCanvas.Children[i] is UINote u)
                {
                    if (u.Note != null && u.IsHitNote(pt))
                    {
                        ret = true;
                        note = u.Note;
                        // Gets the note's left edge relative to this view from the difference of
                        // the two screen positions, then scales it by App.DpiScaleFactor.X before
                        // comparing it with pt.X.
                        Point ptNowF = (Point)(u.PointToScreen(zeroPoint) - this.PointToScreen(zeroPoint));
                        double ptNow = ptNowF.X * App.DpiScaleFactor.X;
                        // The left and right edges are checked independently. A note narrower than
                        // twice RangeNearFindNote can therefore report both edges as grabbable at
                        // once.
                        if (Math.Abs(pt.X - ptNow) < RangeNearFindNote)
                        {
                            isEdgeLeft = true;
                        }
                        if (Math.Abs(pt.X - (ptNow + u.ActualWidth)) < RangeNearFindNote)
                        {
                            isEdgeRight = true;
                        }
                        // Stops at the first hit, so notes lying underneath are never reported.
                        break;
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// アンプリチュード編集機能のマウスオーバー・左ドラッグのためのハンドルを探す。
        /// </summary>
        /// <param name="pt">アンプリチュード編集機能のハンドルを探すポジション</param>
        public AmplitudeModeSearchResults SearchAmplitudeObject(Point pt)
        {
            // Follows the same steps as SearchVibratoObject, with three amplitude handles in place
            // of the vibrato handles.
            AmplitudeModeSearchResults ret = new AmplitudeModeSearchResults(null, HitObjectTypeEnum.None, AmplitudeHandleType.None, false, false);

            var focus = FocusManager.GetFocusedElement(MainWin);
            if (focus is TextBox ||
                focus is ListBoxItem)
            {
                // リネーム中と所属のリネーム中はキーボードショートカットを有効にしたくない
                return ret;
            }

            // The note whose amplitude handles are displayed at the pointer, or null if there is
            // none.
            var pot = GetNoteToDisplayHandle(pt);
            if (pot != null)
            {
                // ハンドルはノート枠にかぶさって見えるので、ハンドルの探索を先行して行う
                ret.Note = pot;
                // The handles are checked in the order Whole, Start, End, and only the first one
                // hit is recorded.
                if (xAmplitudeHandle_Whole.IsHit(pt))
                {
                    ret.HitObjectType = HitObjectTypeEnum.Handle;
                    ret.HitAmplitudeHandleType = AmplitudeHandleType.Whole;
                }
                else if (xAmplitudeHandle_Start.IsHit(pt))
                {
                    ret.HitObjectType = HitObjectTypeEnum.Handle;
                    ret.HitAmplitudeHandleType = AmplitudeHandleType.Start;
                }
                else if (xAmplitudeHandle_End.IsHit(pt))
                {
                    ret.HitObjectType = HitObjectTypeEnum.Handle;
                    ret.HitAmplitudeHandleType = AmplitudeHandleType.End;
                }
            }
            // A note hit overwrites HitObjectType but leaves HitAmplitudeHandleType as set above.
            // It is applied only when no note shows handles here or the hit note is that same
            // note.
            if (SearchNoteInsideActiveTrackCanvas(pt, out var note, out var isEdgeLeft, out var isEdgeRight))
            {
                if (pot == null || pot.Equals(note))
                {
                    ret.Note = note;
                    ret.HitObjectType = HitObjectTypeEnum.Note;
                    ret.IsEdgeLeft = isEdgeLeft;
                    ret.IsEdgeRight = isEdgeRight;
                }
            }
            return ret;
        }

        /// <summary>
        /// 音素タイミング機能のマウスオーバー・左ドラッグのためのハンドルを探す。
        /// </summary>
        /// <param name="pt">音素タイミング機能のハンドルを探すポジション</param>
        public PhonemeTimingModeSearchResult SearchPhonemeTimingObject(Point pt)
        {
            // A default-constructed result, returned unchanged when focus or the view model rules
            // out a search.
            var ret = new PhonemeTimingModeSearchResult();

            var focus = FocusManager.GetFocusedElement(MainWin);
            if (focus is TextBox ||
                focus is ListBoxItem)
            {
                // リネーム中と所属のリネーム中はキーボードショートカットを有効にしたくない
                return ret;
            }

            if (MusicalEditorVM == null)
            {
                return ret;
            }

            // The first boundary line reporting a hit other than None wins, in VirtualChildren
            // order. A line reporting None still replaces ret, so a miss leaves the last line's
            // result in ret.
            foreach (var child in xPhonemeTimingBoundaryLineCanvas.VirtualChildren)
            {
                if (child is UIPhonemeTimingBoundaryLine l)
                {
                    ret = l.GetHitResult(pt);
                    if (ret.HitObjectType != HitObjectTypeEnum.None)
                    {
                        return ret;
                    }
                }
            }

            // 前半部分で境界線が見つからなかった場合でもノートが見つかっている可能性がある
            if (SearchNoteInsideActiveTrackCanvas(pt, out var note, out _, out _))
            {
                // Only the note is reported here; the edge flags from the note search are
                // discarded.
                ret.HitObjectType = HitObjectTypeEnum.Note;
                ret.Note = note;
                return ret;
            }

            return ret;
        }

        /// <summary>
        /// ノートの矩形選択を開始する。
        /// </summary>
        /// <param name="pt">矩形選択の開始座標</param>
        public void BeginRectangleSelection(Point pt)
        {
            // The rectangle starts as a zero-size box at the press point and is placed by its
            // Left/Top margin. Thickness is a struct, so each assignment to Margin copies the
            // current tmpMargin values.
            tmpMargin.Left = pt.X;
            tmpMargin.Top = pt.Y;
            tmpMargin.Right = 0;
            tmpMargin.Bottom = 0;
            xDragRectangle.Margin = tmpMargin;
            xDragRectangle.Width = 0;
            xDragRectangle.Height = 0;
            xDragRectangle.Visibility = System.Windows.Visibility.Visible;
        }

        /// <summary>
        /// ノートの矩形選択を更新する。
        /// </summary>
        /// <param name="pt">矩形選択の更新座標</param>
        /// <param name="ptStart">矩形選択の開始座標</param>
        public void UpdateRectangleSelection(Point pt, Point ptStart)
        {
            // Only acts between BeginRectangleSelection and EndRectangleSelection, while the
            // rectangle is visible.
            if (xDragRectangle.Visibility == Visibility.Visible)
            {
                // The four branches cover the four quadrants of the drag relative to the start
                // point. The top-left corner always goes at the smaller X and Y, and the size is
                // the absolute difference. Example: start (100,50) and pointer (40,80) take the
                // second branch, giving Left 40, Top 50, Width 60, Height 30.
                if (0 <= pt.X - ptStart.X && 0 <= pt.Y - ptStart.Y)
                {
                    tmpMargin.Left = ptStart.X;
                    tmpMargin.Top = ptStart.Y;
                    tmpMargin.Right = 0;
                    tmpMargin.Bottom = 0;
                    xDragRectangle.Margin = tmpMargin;
                    xDragRectangle.Width = pt.X - ptStart.X;
                    xDragRectangle.Height = pt.Y - ptStart.Y;
                }
                else if (pt.X - ptStart.X < 0 && 0 <= pt.Y - ptStart.Y)
                {
                    tmpMargin.Left = pt.X;
                    tmpMargin.Top = ptStart.Y;
                    tmpMargin.Right = 0;
                    tmpMargin.Bottom = 0;
                    xDragRectangle.Margin = tmpMargin;
                    xDragRectangle.Width = ptStart.X - pt.X;
                    xDragRectangle.Height = pt.Y - ptStart.Y;
                }
                else if (0 <= pt.X - ptStart.X && pt.Y - ptStart.Y < 0)
                {
                    tmpMargin.Left = ptStart.X;
                    tmpMargin.Top = pt.Y;
                    tmpMargin.Right = 0;
                    tmpMargin.Bottom = 0;
                    xDragRectangle.Margin = tmpMargin;
                    xDragRectangle.Width = pt.X - ptStart.X;
                    xDragRectangle.Height = ptStart.Y - pt.Y;
                }
                else
                {
                    tmpMargin.Left = pt.X;
                    tmpMargin.Top = pt.Y;
                    tmpMargin.Right = 0;
                    tmpMargin.Bottom = 0;
                    xDragRectangle.Margin = tmpMargin;
                    xDragRectangle.Width = Math.Abs(ptStart.X - pt.X);
                    xDragRectangle.Height = Math.Abs(ptStart.Y - pt.Y);
                }
            }
        }

        /// <summary>
        /// ノートの矩形選択を終了する。
        /// </summary>
        public void EndRectangleSelection()
        {
            // Sizes are zeroed as well as hidden, so the next Begin never briefly shows an old
            // rectangle.
            xDragRectangle.Width = 0;
            xDragRectangle.Height = 0;
            xDragRectangle.Visibility = System.Windows.Visibility.Hidden;
        }

        /// <summary>
        /// ノートの挿入を開始する。
        /// </summary>
        /// <param name="track">ノートの挿入先のトラック</param>
        /// <param name="pt">ノートの挿入の開始座標</param>
        /// <param name="startPosTick">ノート挿入を開始したTickの位置</param>
        /// <param name="minNoteDurationTick">ノートの最小長</param>
        public void BeginInsertNote(WIVSMTrack track, Point pt, VSMAbsTick startPosTick, VSMRelTick minNoteDurationTick)
        {
            // Without a view model nothing is shown and insertNoteParameter stays as it was.
            MusicalEditorViewModel vm = this.MusicalEditorVM;
            if (vm == null) return;

            // The row comes from the pointer Y, and its top is counted up from the bottom of the
            // view. Example: ActualHeight 1280, OneKeyHeight 10 and note number 60 give Top = 1280
            // - 10 * 61 = 670.
            int noteNumber = vm.GetNoteNumber(this.ActualHeight, pt.Y);
            tmpMargin.Left = vm.CalcTickToViewPosition(startPosTick);
            tmpMargin.Top = this.ActualHeight - vm.OneKeyHeight * (noteNumber + 1);
            tmpMargin.Right = 0;
            tmpMargin.Bottom = tmpMargin.Top + vm.OneKeyHeight;
            xInsertNoteRectangle.Fill = track.GetOverlayFillBrush();
            xInsertNoteRectangle.Margin = tmpMargin;
            // The initial width is one quantize step. UpdateInsertNote later stretches it from the
            // stored start tick.
            xInsertNoteRectangle.Width = vm.WidthPerQuantize;
            xInsertNoteRectangle.Height = vm.OneKeyHeight;
            xInsertNoteRectangle.Visibility = System.Windows.Visibility.Visible;
            // Later calls to UpdateInsertNote read the start tick, minimum duration and latest
            // point from this object.
            insertNoteParameter = new InsertNoteParameter
            {
                CurrentPoint = pt,
                StartPosTick = startPosTick,
                MinDurationTick = minNoteDurationTick,
            };
        }

        /// <summary>
        /// ノートの挿入を更新する
        /// </summary>
        /// <param name="pt">ノートの挿入の更新座標</param>
        public void UpdateInsertNote(Point pt)
        {
            // Ignored unless BeginInsertNote has run and EndInsertNote has not cleared the
            // parameter.
            if (insertNoteParameter != null)
            {
                insertNoteParameter.CurrentPoint = pt;
                UpdateInsertNote();
            }
        }

        /// <summary>
        /// ノートの挿入を更新する
        /// </summary>
        public void UpdateInsertNote()
        {
            // Can be called without a new point; it recomputes the range from the stored start
            // tick and the last stored pointer X.
            MusicalEditorViewModel vm = MusicalEditorVM;
            if (vm == null || insertNoteParameter == null)
            {
                return;
            }
            // Returns early once EndInsertNoteRectangle has hidden the rectangle, even if
            // insertNoteParameter is still set.
            if (xInsertNoteRectangle.Visibility != Visibility.Visible)
            {
                return;
            }
            // GetCreatingNoteRange turns the start tick, the current X and the minimum duration
            // into absolute begin and end ticks, which are then drawn.
            var (absBegin, absEnd) = vm.GetCreatingNoteRange(insertNoteParameter.StartPosTick, insertNoteParameter.CurrentPoint.X, insertNoteParameter.MinDurationTick);
            UpdateInsertNoteRectangle(absBegin, absEnd);
        }

        /// <summary>
        /// ノートの挿入を終了する。
        /// </summary>
        public void EndInsertNote()
        {
            // Unlike EndInsertNoteRectangle, this also drops insertNoteParameter, so later
            // UpdateInsertNote calls do nothing.
            xInsertNoteRectangle.Width = 0;
            xInsertNoteRectangle.Height = 0;
            xInsertNoteRectangle.Visibility = System.Windows.Visibility.Hidden;
            insertNoteParameter = null;
        }

        /// <summary>
        /// 挿入するノートの矩形の長さを更新する。
        /// </summary>
        /// <param name="absBegin">挿入するノートの絶対Tickで表す開始位置</param>
        /// <param name="absEnd">挿入するノートの絶対Tickで表す終了位置</param>
        public void UpdateInsertNoteRectangle(VSMAbsTick absBegin, VSMAbsTick absEnd)
        {
            // Changes only the horizontal extent. Top and Bottom come from whatever the shared
            // tmpMargin last held.
            if (xInsertNoteRectangle.Visibility == Visibility.Visible)
            {
                MusicalEditorViewModel vm = MusicalEditorVM;
                if (vm == null) return;
                double xStart = vm.CalcTickToViewPosition(absBegin);
                double current = vm.CalcTickToViewPosition(absEnd);
                tmpMargin.Left = xStart;
                tmpMargin.Right = 0;
                xInsertNoteRectangle.Margin = tmpMargin;
                // The width is the view distance between the two ticks, measured from the same
                // Left that was just set.
                xInsertNoteRectangle.Width = current - tmpMargin.Left;
            }
        }

        /// <summary>
        /// 挿入するノートの矩形の長さの更新を終了する。
        /// </summary>
        public void EndInsertNoteRectangle()
        {
            // Hides the rectangle but keeps insertNoteParameter. UpdateInsertNote then stops at
            // its visibility check, while UpdateInsertNote(Point) still records new points.
            xInsertNoteRectangle.Width = 0;
            xInsertNoteRectangle.Height = 0;
            xInsertNoteRectangle.Visibility = System.Windows.Visibility.Hidden;
        }

        /// <summary>
        /// ノートのドラッグを移動を準備する。
        /// </summary>
        /// <param name="mouseDownNote">マウスボタンを押したノート</param>
        public void PrepareNoteDrag(WIVSMNote mouseDownNote)
        {
            // A null note returns before the flag is touched, so the previous prepared state and
            // snap list stay as they were.
            if (mouseDownNote == null)
            {
                return;
            }

            // The flag is cleared before the view model and part checks. If either is missing,
            // CalcNotePositionOffset skips quantize and snapping entirely.
            isMoveNotePrepared = false;
            noteSnapPositionList.Clear();

            MusicalEditorViewModel vm = this.MusicalEditorVM;
            if (vm == null) return;

            WIVSMMidiPart part = vm.ActivePart;
            if (part == null) return;

            isMoveNotePrepared = true;
            // The grid used for the whole drag is fixed here. While temporary quantize is on,
            // PrevQuantizeType is used in place of the current setting.
            this.quantizeForMoveNote = vm.IsTemporaryQuantize ? vm.PrevQuantizeType : vm.Quantize;
            for (ulong i = 0L; i < part.NumNotes; ++i)
            {
                WIVSMNote note = part.GetNote(i);
                // Only unselected notes give snap targets, since the selected ones move with the
                // drag.
                if (note != null && !note.IsSelected)
                {
                    this.noteSnapPositionList.Add(note.AbsPosTick);
                    this.noteSnapPositionList.Add(note.AbsEndTick);
                    // Subtracting the dragged note's length lets its end line up with another
                    // note's start or end. Example: another note at 960–1440 and a dragged length
                    // of 480 add 960, 1440, 480 and 960. A start at 480 puts the dragged end on
                    // 960.
                    this.noteSnapPositionList.Add(note.AbsPosTick - mouseDownNote.DurationTick);
                    this.noteSnapPositionList.Add(note.AbsEndTick - mouseDownNote.DurationTick);
                }
            }
            // Sorted so CalcNotePositionOffset can binary-search it. Duplicates, like the two 960s
            // above, are kept.
            this.noteSnapPositionList.Sort();
        }

        /// <summary>
        /// ドラッグ中のノートの移動量を計算する。
        /// </summary>
        /// <param name="pt">ドラッグ移動を終了した位置</param>
        /// <param name="ptStart">ドラッグ移動を開始した位置</param>
        /// <param name="targetNote">ドラッグ移動の対象となったノート</param>
        /// <param name="offset">ドラッグ移動による時間方向のオフセット</param>
        /// <param name="offsetNoteNumber">ドラッグ移動による音程方向のオフセット</param>
        public void CalcNotePositionOffset(MusicalEditorViewModel vm, Point pt, Point ptStart, WIVSMNote targetNote, out VSMRelTick offset, out int offsetNoteNumber)
        {
            // Both outputs are zero on every early return, which means no move.
            offset = VSMRelTick.Zero;
            offsetNoteNumber = 0;

            if (vm == null || targetNote == null)
            {
                return;
            }

            WIVSMSequence sequence = vm.VSMSequence;
            if (sequence == null)
            {
                return;
            }

            double xMove = pt.X - ptStart.X;
            // The pointer's horizontal travel is added to the target note's own view position, and
            // the result is converted back to a tick with no quantization.
            double xNow = vm.CalcTickToViewPosition(targetNote.AbsPosTick) + xMove;
            var tickPositionFirst = vm.CalcViewPositionToTick(xNow, QuantizeStrategy.None).Normalized;
            VSMAbsTick newTick;
            // The gate reads the live vm.Quantize, while the grid below uses the value captured in
            // PrepareNoteDrag.
            if (vm.Quantize != QuantizeTypeEnum.Off && this.isMoveNotePrepared)
            {
                var quantize = this.quantizeForMoveNote;
                newTick = sequence.GetQuantizedTick(tickPositionFirst, QuantizeStrategy.Nearest, quantize);
                VSMAbsTick positionPrev = sequence.GetQuantizedTick(targetNote.AbsPosTick, QuantizeStrategy.Down, quantize);
                // positionForMove keeps the note's existing offset from its grid line. Example:
                // grid 240, note at 250 and raw tick 500 give positionPrev 240, durationToNote 10
                // and positionForMove 480 + 10 = 490, to be weighed against the nearest grid tick
                // of 480.
                VSMRelTick durationToNote = (targetNote.AbsPosTick - positionPrev).Value;
                VSMAbsTick positionForMove = sequence.GetQuantizedTick(tickPositionFirst, QuantizeStrategy.Down, quantize) + durationToNote;
                newTick = tickPositionFirst.Nearest(newTick, positionForMove);
                var nearestTick = VSMAbsTick.Zero;
                bool hasNearest = false;
                if (this.noteSnapPositionList.Count > 0)
                {
                    try
                    {
                        // List.BinarySearch returns the index of an exact match, or the bitwise
                        // complement of the index of the next larger element.
                        int index = this.noteSnapPositionList.BinarySearch(tickPositionFirst);
                        if (index >= 0 && index < this.noteSnapPositionList.Count)
                        {
                            nearestTick = this.noteSnapPositionList[index];
                            hasNearest = true;
                        }
                        else
                        {
                            int indexCompl = ~index;
                            // The raw tick lies before every snap entry, so the first entry is the
                            // only neighbour.
                            if (indexCompl == 0)
                            {
                                nearestTick = this.noteSnapPositionList[0];
                                hasNearest = true;
                            }
                            else if (indexCompl < this.noteSnapPositionList.Count)
                            {
                                int prevIdx = indexCompl - 1;
                                var nextTick = this.noteSnapPositionList[indexCompl];
                                var prevTick = this.noteSnapPositionList[prevIdx];
                                nearestTick = tickPositionFirst.Nearest(prevTick, nextTick);
                                hasNearest = true;
                            }
                        }
                    }
                    catch (InvalidOperationException)
                    {
                    }
                }
                if (hasNearest)
                {
                    // The grid candidate and the note-snap candidate are weighed against the raw
                    // tick to pick the final one.
                    newTick = tickPositionFirst.Nearest(newTick, nearestTick);
                }
            }
            else
            {
                newTick = tickPositionFirst;
            }
            // The tick offset is derived from the target note, yet it is applied to every nominee
            // in the preview.
            offset = newTick - targetNote.AbsPosTick;

            // Without nominees there is no lower-bound check and no pitch offset, so
            // offsetNoteNumber stays 0.
            if (xNomineeCanvas.Children.Count == 0)
            {
                return;
            }
            // Only the first nominee is checked. If its new position would fall below zero, the
            // offset is reduced so it lands exactly on zero. Example: a note at 100 with offset
            // -150 gives -50, and the offset becomes -150 - (-50) = -100.
            var nominee = xNomineeCanvas.Children[0] as UINomineeNote;
            if (nominee != null)
            {
                var note = nominee.Note;
                if (note != null)
                {
                    var newPosition = note.AbsPosTick + offset;
                    if (newPosition < VSMAbsTick.Zero)
                    {
                        offset = offset.Value - newPosition.Value;
                    }
                }
            }

            // The pitch offset is the difference between the rows under the start and current
            // pointer Y. Example: rows 60 and 63 give +3.
            int noteNumberFirst = vm.GetNoteNumber(this.ActualHeight, ptStart.Y);
            int noteNumber = vm.GetNoteNumber(this.ActualHeight, pt.Y);
            offsetNoteNumber = noteNumber - noteNumberFirst;
        }

        /// <summary>
        /// ノートをドラッグ移動中のプレビュー用に並べるキャンバスを作成する。
        /// </summary>
        public void CreateDragNominee()
        {
            MusicalEditorViewModel vm = this.MusicalEditorVM;
            if (vm == null) return;

            // One nominee is built per selected note, recording its original position and number
            // so updates can always be measured from the drag start.
            foreach (var obj in this.xNoteInsideActiveTrackCanvas.VirtualChildren)
            {
                if (obj is UINoteBase u)
                {
                    if (u.Note != null)
                    {
                        if (u.Note.IsSelected)
                        {
                            UINomineeNote nominee = new UINomineeNote
                            {
                                Note = u.Note,
                                RelPosTick = u.Note.RelPosTick,
                                OriginalRelPosTick = u.Note.RelPosTick,
                                DurationTick = u.Note.DurationTick,
                                Number = u.Note.NoteNumber,
                                OriginalNumber = u.Note.NoteNumber,
                                Width = u.Width,
                                Height = u.Height,
                                Background = u.Note.GetOverlayFillBrush(),
                                SnapsToDevicePixels = false,
                                ViewHeight = this.ActualHeight,
                                WidthPerTick = vm.WidthPerTick,
                                VM = vm
                            };
                            // Existing children are not cleared first, so calling this twice
                            // without ClearNominees gives duplicate previews.
                            // CalcNotePositionOffset relies on Children[0] being one of these.
                            xNomineeCanvas.Children.Add(nominee);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// ノートのドラッグ移動プレビュー用のキャンバスを更新する。
        /// </summary>
        /// <param name="offset">ドラッグ移動による時間方向のオフセット</param>
        /// <param name="offsetNoteNumber">ドラッグ移動による音程方向のオフセット</param>
        public void UpdateDragNominee(WIVSMNote targetNote, VSMRelTick offset, int offsetNoteNumber)
        {
            if (targetNote == null)
            {
                return;
            }

            MusicalEditorViewModel vm = this.MusicalEditorVM;
            if (vm == null) return;

            int num = targetNote.NoteNumber + offsetNoteNumber;
            // The guide sound plays only when the dragged note's resulting number changes, so
            // moving within one row does not replay it.
            if (this.LastGuideSoundNumber != num)
            {
                vm.PlaybackGuideSound(targetNote.Parent, num, targetNote.Phonemes, targetNote.LangID);
                this.LastGuideSoundNumber = num;
            }
            foreach (object obj in this.xNomineeCanvas.Children)
            {
                if (obj is UINomineeNote nominee)
                {
                    // Positions are always original plus offset, never cumulative, so repeated
                    // updates during one drag do not drift.
                    nominee.RelPosTick = nominee.OriginalRelPosTick + offset;
                    if (offsetNoteNumber == 0)
                    {
                        nominee.Number = nominee.OriginalNumber;
                    }
                    else
                    {
                        // Each nominee is clamped separately to the key range. At the top or
                        // bottom of the range a chord can therefore collapse onto the same number
                        // while other notes keep moving.
                        nominee.Number = Math.Clamp(nominee.OriginalNumber + offsetNoteNumber, MainViewModel.MinKeyNumber, MainViewModel.MaxKeyNumber);
                    }
                    nominee.InvalidateVisual();
                }
            }
        }

        /// <summary>
        /// 指定した対象のノートの長さを、端をドラッグして変更し始める。
        /// </summary>
        /// <param name="pt">長さを変更するノートの端をドラッグしている現在座標</param>
        /// <param name="targetNote">長さを変更するノート</param>
        /// <param name="isLeft">長さを変更しているのは左側の端か</param>
        public void BeginResizeNote(Point pt, WIVSMNote targetNote, bool isLeft)
        {
            // Replaces any earlier resize state. UpdateResizeNote reads the side, point and target
            // from here.
            resizeNoteParameter = new ResizeNoteParameter
            {
                IsLeft = isLeft,
                CurrentPoint = pt,
                TargetNote = targetNote,
            };
        }

        /// <summary>
        /// 指定した対象のノートの長さを、端をドラッグして変更し中の状態を更新する。
        /// </summary>
        /// <param name="pt">長さを変更するノートの端をドラッグしている現在座標</param>
        public void UpdateResizeNote(Point pt)
        {
            // Ignored unless BeginResizeNote has run and EndResizeNote has not cleared the state.
            if (resizeNoteParameter != null)
            {
                resizeNoteParameter.CurrentPoint = pt;
                UpdateResizeNote();
            }
        }

        /// <summary>
        /// 指定した対象のノートの長さを、端をドラッグして変更し中の状態を更新する。
        /// </summary>
        public void UpdateResizeNote()
        {
            if (resizeNoteParameter == null)
            {
                return;
            }
            if (resizeNoteParameter.TargetNote == null)
            {
                return;
            }

            // The IsLeft flag from BeginResizeNote chooses the left-edge or right-edge preview
            // arithmetic.
            if (resizeNoteParameter.IsLeft)
            {
                this.UpdateResizeLeftNominee(resizeNoteParameter.CurrentPoint, resizeNoteParameter.TargetNote);
            }
            else
            {
                this.UpdateResizeRightNominee(resizeNoteParameter.CurrentPoint, resizeNoteParameter.TargetNote);
            }
        }

        /// <summary>
        /// ノートの端のドラッグ移動が終了した。各種後処理を行う。
        /// </summary>
        public void EndResizeNote()
        {
            // Only the state is dropped. The resized nominees stay on xNomineeCanvas until
            // ClearNominees.
            resizeNoteParameter = null;
        }

        /// <summary>
        /// ノートの左側の端をドラッグ移動中ノートやWaveformDisplayControl用のキャンバスを移動する。
        /// </summary>
        /// <param name="pt">ドラッグ移動の現在地</param>
        /// <param name="targetNote">ドラッグ移動の対象ノート</param>
        public void UpdateResizeLeftNominee(Point pt, WIVSMNote targetNote)
        {
            MusicalEditorViewModel vm = this.MusicalEditorVM;
            if (vm == null) return;

            WIVSMSequence sequence = vm.VSMSequence;
            if (sequence == null) return;

            // The part's begin tick converts the nominees' part-relative ticks into absolute
            // ticks.
            WIVSMMidiPart part = targetNote?.Parent;
            if (part == null) return;

            VSMAbsTick posPart = part.AbsBeginTick;
            QuantizeTypeEnum quantize = vm.Quantize;
            // The new start is the pointer tick rounded to the nearest grid line and never below
            // zero.
            VSMAbsTick newDurStart = VSMAbsTick.Max(vm.CalcViewPositionToTick(pt.X, QuantizeStrategy.Nearest, quantize), VSMAbsTick.Zero);
            // The latest allowed start is the note end minus minNoteTick, rounded down to the
            // grid, so the note keeps at least that length.
            VSMAbsTick newDurEnd = targetNote.AbsEndTick - Design.Sequence.minNoteTick;
            if (quantize != QuantizeTypeEnum.Off)
            {
                newDurEnd = sequence.GetQuantizedTick(newDurEnd, QuantizeStrategy.Down, quantize);
            }
            else
            {
                // Do nothing
            }
            // The shift of the target's start is applied to every nominee. Example with quantize
            // off: note 960–1440, pointer at 1500 and minNoteTick m give diff = (1440 - m) - 960.
            VSMRelTick diff = VSMAbsTick.Min(newDurStart, newDurEnd) - targetNote.AbsPosTick;
            foreach (object obj in xNomineeCanvas.Children)
            {
                if (obj is UINomineeNote nominee)
                {
                    // Each nominee has its own limit, its original end minus minNoteTick, so it
                    // keeps its end and a minimum length.
                    VSMAbsTick end = VSMAbsTick.Max(posPart + nominee.OriginalEndPosTick - Design.Sequence.minNoteTick, VSMAbsTick.Zero);
                    if (quantize != QuantizeTypeEnum.Off)
                    {
                        end = sequence.GetQuantizedTick(end, QuantizeStrategy.Down, quantize);
                    }
                    else
                    {
                        // Do nothing
                    }
                    nominee.RelPosTick = VSMRelTick.Min(end - posPart, nominee.OriginalRelPosTick + diff);
                    // The end stays fixed, so the duration grows or shrinks by exactly the amount
                    // the start moved.
                    nominee.DurationTick = nominee.OriginalEndPosTick - nominee.RelPosTick;
                    nominee.InvalidateVisual();
                }
            }

        }

        /// <summary>
        /// ノートの右側の端をドラッグ移動中ノートやWaveformDisplayControl用のキャンバスを移動する。
        /// </summary>
        /// <param name="pt">ドラッグ移動の現在地</param>
        /// <param name="targetNote">ドラッグ移動の対象ノート</param>
        public void UpdateResizeRightNominee(Point pt, WIVSMNote targetNote)
        {
            MusicalEditorViewModel vm = this.MusicalEditorVM;
            if (vm == null) return;

            WIVSMSequence sequence = vm.VSMSequence;
            if (sequence == null) return;

            WIVSMMidiPart part = targetNote?.Parent;
            if (part == null) return;

            VSMAbsTick posPart = part.AbsBeginTick;
            QuantizeTypeEnum quantize = vm.Quantize;
            // The new end is the pointer tick rounded to the nearest grid line and never below
            // zero.
            VSMAbsTick newDurEnd = VSMAbsTick.Max(vm.CalcViewPositionToTick(pt.X, QuantizeStrategy.Nearest, quantize), VSMAbsTick.Zero);
            // The earliest allowed end is the start plus minNoteTick, rounded up to the grid.
            VSMAbsTick newDurStart = targetNote.AbsPosTick + Design.Sequence.minNoteTick;
            if (quantize != QuantizeTypeEnum.Off)
            {
                newDurStart = sequence.GetQuantizedTick(newDurStart, QuantizeStrategy.Up, quantize);
            }
            else
            {
                // Do nothing
            }
            // The shift of the target's end is applied to every nominee. Example: a part at 1920,
            // a note at rel 0–480 and the pointer at tick 2000 give diff = 2000 - 2400 = -400 when
            // 1920 + m does not exceed 2000.
            VSMRelTick diff = VSMAbsTick.Max(newDurEnd, newDurStart) - targetNote.AbsEndTick;
            foreach (object obj in xNomineeCanvas.Children)
            {
                if (obj is UINomineeNote nominee)
                {
                    // Each nominee keeps its start, and its end may not come before start plus
                    // minNoteTick. Continuing the example, the end is max(1920 + m, 1920 + 480 -
                    // 400) = 2000, so the duration is 80.
                    VSMAbsTick start = VSMAbsTick.Max(posPart + nominee.OriginalRelPosTick + Design.Sequence.minNoteTick, VSMAbsTick.Zero);
                    if (quantize != QuantizeTypeEnum.Off)
                    {
                        start = sequence.GetQuantizedTick(start, QuantizeStrategy.Up, quantize);
                    }
                    else
                    {
                        // Do nothing
                    }
                    VSMAbsTick end = VSMAbsTick.Max(start, posPart + nominee.OriginalEndPosTick + diff);
                    nominee.DurationTick = end - posPart - nominee.OriginalRelPosTick;
                    nominee.InvalidateVisual();
                }
            }
        }

        /// <summary>
        /// ノートの分割を行う際のプレビュー用キャンバスを更新する。
        /// </summary>
        /// <param name="pt">分割の編集を行っているポジション</param>
        /// <param name="targetNote">分割対象のノート</param>
        /// <param name="hitNote">分割対象のノートではあるか</param>
        public void UpdateSplitNominee(Point pt, WIVSMNote targetNote, bool hitNote)
        {
            // With no target the split marker is collapsed. A null view model returns without
            // changing its visibility.
            if (targetNote == null)
            {
                xDivideNoteRectangle.Visibility = System.Windows.Visibility.Collapsed;
                return;
            }
            if (hitNote)
            {
                MusicalEditorViewModel vm = this.MusicalEditorVM;
                if (vm == null) return;
                xDivideNoteRectangle.Height = vm.OneKeyHeight;
                // Uses the default grid with nearest rounding. The marker shows only when the tick
                // falls strictly inside the note, never on either end.
                VSMAbsTick tickNow = vm.CalcViewPositionToTick(pt.X, QuantizeStrategy.Nearest);
                if (targetNote.AbsPosTick.Value < tickNow.Value && tickNow.Value < targetNote.AbsEndTick.Value)
                {
                    double bothDuration = vm.CalcTickToViewPosition(tickNow);
                    // The marker row comes from the pointer Y, not from the note's own number.
                    int noteNumber = vm.GetNoteNumber(this.ActualHeight, pt.Y);
                    int top = (int)(ActualHeight - vm.OneKeyHeight * (noteNumber + 1));
                    tmpMargin.Left = bothDuration;
                    tmpMargin.Top = top;
                    tmpMargin.Right = 0;
                    tmpMargin.Bottom = 0;
                    xDivideNoteRectangle.Margin = tmpMargin;
                    xDivideNoteRectangle.Visibility = Visibility.Visible;
                    return;
                }
            }
            // Reached when hitNote is false or the tick lies on or outside the note's ends.
            xDivideNoteRectangle.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// ドラッグ中のノートの移動プレビュー用のキャンバスをクリアする。
        /// </summary>
        public void ClearNominees()
        {
            // Removes every preview nominee. The ?. skips the call when the canvas field is null.
            xNomineeCanvas?.Children.Clear();
        }
    }
}
