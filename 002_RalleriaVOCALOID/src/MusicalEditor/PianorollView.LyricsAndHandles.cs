/*
 * Manages the piano roll's previews for dragging note handles and opens the in-place lyric and
 * phoneme editors. Each drag follows a Begin/Update/End sequence. The Begin step positions a
 * "nominee" preview control from the view model's tick and note-number conversions, the Update
 * step passes the cursor coordinate to that control's Redraw, and the End step hides it. Hovering
 * for pitch editing hit-tests the note under the cursor, decides how many of the six pitch handles
 * fit inside the note's phoneme span, and places a value bubble beside the hovered handle. The
 * tmpMargin field is shared scratch space for several of these methods, so each method sets every
 * side it relies on before assigning it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Transactions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Markup;
using System.Windows.Threading;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.MusicalEditor
{
    /// <summary>
    /// PianorollView.xaml の相互作用ロジック
    /// </summary>
    public partial class PianorollView : ViewBase
    {
        /// <summary>
        /// Only the vertical coordinate is passed on, because the amplitude preview moves up and
        /// down only.
        /// </summary>
        public void UpdateMoveAmplitudeHandle(Point mouseCursorPosition)
        {
            this.xNomineeAmplitudeHandle.Redraw(mouseCursorPosition.Y);
        }

        /// <summary>
        /// Clears the dragging flag on whichever real amplitude handle matches the nominee's
        /// current Type, then hides the nominee. Type is read before Hide is called. For None or
        /// any other value, no flag is cleared and the nominee is only hidden.
        /// </summary>
        public void EndMoveAmplitudeHandle()
        {
            switch (this.xNomineeAmplitudeHandle.Type)
            {
                case AmplitudeHandleType.Whole:
                    this.xAmplitudeHandle_Whole.IsDraggingHandle = false;
                    break;
                case AmplitudeHandleType.Start:
                    this.xAmplitudeHandle_Start.IsDraggingHandle = false;
                    break;
                case AmplitudeHandleType.End:
                    this.xAmplitudeHandle_End.IsDraggingHandle = false;
                    break;
                default:
                    break;
            }

            this.xNomineeAmplitudeHandle.Hide();
        }

        /// <summary>
        /// Gets the offset from the nominee control and records the cursor Y the first time, or
        /// whenever the offset changes. LastCalculatedCursorY therefore holds the Y at which the
        /// current offset was first reached, not the latest Y. For example, an offset of 0.1 at
        /// y=50 records 50, and y=52 still giving 0.1 leaves it at 50. If y=60 then gives 0.2, both
        /// values are updated to 60 and 0.2.
        /// </summary>
        public float CalcAmplitudeHandleOffsetY(double y)
        {
            float offset = this.xNomineeAmplitudeHandle.CalcHandleOffsetY(y);

            if (!this.xNomineeAmplitudeHandle.LastCalculatedCursorY.HasValue
                || offset != this.xNomineeAmplitudeHandle.LastCalculatedOffset)
            {
                this.xNomineeAmplitudeHandle.LastCalculatedCursorY = y;
                this.xNomineeAmplitudeHandle.LastCalculatedOffset = offset;
            }

            return offset;
        }

        /// <summary>
        /// Reports whether any drag preview is active. The pitch, vibrato and amplitude previews
        /// count as active when their Type is not None. The phoneme boundary line has no such type
        /// check, so its visibility is used instead.
        /// </summary>
        public bool IsMovingNomineeHandle()
        {
            return (this.xNomineePitchHandle.Type != PitchHandleType.None)
                || (this.xNomineeVibratoHandle.Type != VibratoHandleType.None)
                || (this.xNomineeAmplitudeHandle.Type != AmplitudeHandleType.None)
                || (this.xNomineePhonemeTimingBoundaryLine.Visibility == Visibility.Visible);
        }

        /// <summary>
        /// Returns without showing anything when the view model or note is null, or when the index
        /// falls outside the note's current phoneme positions. The positions are offsets relative
        /// to the note start, so each one is added to AbsPosTick to get an absolute tick.
        /// </summary>
        public void BeginMovePhonemeTiming(WIVSMNote note, int phonemePositionIndex, Point pt)
        {
            MusicalEditorViewModel vm = this.MusicalEditorVM;
            if (vm == null || note == null)
                return;

            List<int> phonemePositions = note.GetPhonemePositions();
            if (phonemePositionIndex < 0 || phonemePositionIndex >= phonemePositions.Count)
                return;

            List<int> originalPhonemePositions = note.GetOriginalPhonemePositions();

            // When an earlier note shares this phoneme position, the line is stretched by the
            // key-row difference between the two notes. For example, note 62 with a previous note
            // at 60 and OneKeyHeight 12 gives 24. The value is negative when the previous note is
            // higher, and 0 when there is no such note.
            double ExpansionHeight()
            {
                WIVSMNote prev = note.PrevIdenticalPhonemePositionNote(phonemePositionIndex);
                if (prev == null)
                    return 0;

                int noteDiff = note.NoteNumber - prev.NoteNumber;
                return noteDiff * vm.OneKeyHeight;
            }
            this.xNomineePhonemeTimingBoundaryLine.LineExpansionHeight = ExpansionHeight();
            this.xNomineePhonemeTimingBoundaryLine.Height = vm.OneKeyHeight;

            // The line's left edge is the view X of the phoneme boundary tick, and its top is this
            // note's key row. Right and Bottom are zeroed because tmpMargin may still hold values
            // from other methods.
            int phonemePosition = phonemePositions[phonemePositionIndex];
            VSM.VSMAbsTick phonemeAbsTick = note.AbsPosTick + phonemePosition;
            this.tmpMargin.Left = vm.CalcTickToViewPosition(phonemeAbsTick);
            this.tmpMargin.Top = vm.CalcNoteNumberTopPosition(note.NoteNumber);
            this.tmpMargin.Bottom = 0;
            this.tmpMargin.Right = 0;

            // The pixel distance from the current boundary to its original position is computed
            // only when the original-position list has an entry at this index. Otherwise it stays
            // null.
            double? phonemeOriginalPositionOffset = null;
            if (phonemePositionIndex < originalPhonemePositions.Count)
            {
                int phonemeOriginalPosition = originalPhonemePositions[phonemePositionIndex];
                VSM.VSMAbsTick phonemeOriginalAbsTick = note.AbsPosTick + phonemeOriginalPosition;
                double phonemeOriginalLeft = vm.CalcTickToViewPosition(phonemeOriginalAbsTick);
                phonemeOriginalPositionOffset = phonemeOriginalLeft - this.tmpMargin.Left;
            }

            // The movement range defaults to a zero-width range at the current tick. It is
            // replaced only when the note-relative acceptable range has positive duration, after
            // shifting that range by the note start into absolute ticks.
            VSM.VSMAbsTickRange minMaxRange = new VSM.VSMAbsTickRange(phonemeAbsTick, phonemeAbsTick);
            VSM.VSMTickRange acceptRange = note.GetAcceptablePhonemePositionRange(phonemePositionIndex);
            if (acceptRange.DurationTick > 0)
            {
                minMaxRange = acceptRange.Add(note.AbsPosTick);
            }

            // Despite its name, this is a distance in view pixels between the press point and the
            // boundary line. It is the grab offset passed to ShowControl.
            double deltaAbstick = pt.X - this.tmpMargin.Left;

            // The view model is assigned before ShowControl and Redraw, which run next.
            this.xNomineePhonemeTimingBoundaryLine.VM = vm;
            this.xNomineePhonemeTimingBoundaryLine.Margin = this.tmpMargin;
            this.xNomineePhonemeTimingBoundaryLine.ShowControl(phonemeAbsTick, phonemeOriginalPositionOffset, minMaxRange, deltaAbstick, note);

            // Draws the line once at the press X so it appears straight away, before any
            // mouse-move update.
            this.xNomineePhonemeTimingBoundaryLine.Redraw(pt.X);
        }

        /// <summary>
        /// Only the horizontal coordinate matters, because a phoneme boundary moves along the time
        /// axis.
        /// </summary>
        public void UpdateMovePhonemeTiming(Point mouseCursorPosition)
        {
            this.xNomineePhonemeTimingBoundaryLine.Redraw(mouseCursorPosition.X);
        }

        /// <summary>
        /// Hides the boundary line, which also makes IsMovingNomineeHandle stop reporting this
        /// drag.
        /// </summary>
        public void EndMovePhonemeTiming()
        {
            this.xNomineePhonemeTimingBoundaryLine.HideControl();
        }

        /// <summary>
        /// Returns the position currently held by the boundary line preview, typically read before
        /// the drag ends.
        /// </summary>
        public VSM.VSMRelTick GetPhonemePosition()
        {
            return this.xNomineePhonemeTimingBoundaryLine.GetPhonemePosition();
        }

        /// <summary>
        /// Adds the drag offset to the starting amplitude value selected by handle type, then
        /// clamps it to the allowed AI expression range and shows it multiplied by 100. For
        /// example, if the range were 0 to 1, a start of 0.3 with an offset of 0.9 gives 1.2, which
        /// clamps to 1.0 and is shown as 100. For None, the value stays 0 before clamping.
        /// </summary>
        public void UpdateSpeechBubbleAmplitudeHandleValue(AmplitudeHandleType amplitudeHandleType, VSM.VSMAiNoteExpression initialAiNoteExpression, float offset)
        {
            float min = VSM.WIVSMNote.MinAiNoteExpression;
            float max = VSM.WIVSMNote.MaxAiNoteExpression;
            float val = 0;

            switch (amplitudeHandleType)
            {
                case AmplitudeHandleType.Whole:
                    val = initialAiNoteExpression.AmplitudeWhole + offset;
                    break;
                case AmplitudeHandleType.Start:
                    val = initialAiNoteExpression.AmplitudeStart + offset;
                    break;
                case AmplitudeHandleType.End:
                    val = initialAiNoteExpression.AmplitudeEnd + offset;
                    break;
                case AmplitudeHandleType.None:
                default:
                    break;
            }

            val = Math.Clamp(val, min, max);

            this.xHandleValue.SetAmplitudeParameterValueFormattedText(amplitudeHandleType, (val * 100));
            this.xHandleValue.Update();
        }

        /// <summary>
        /// Opens the lyric text field over a note. It returns early when the view model, sequence,
        /// note, its owning track (two Parent steps up) or its UI note is missing. The note is
        /// first made the only selected note in the active track, then the field is sized,
        /// positioned and given its language settings, and finally shown and focused.
        /// </summary>
        public void BeginLyricEdit(WIVSMNote note)
        {
            //編集の前処理
            //・ノートの選択
            MusicalEditorViewModel vm = this.MusicalEditorVM;
            Sequence seq;
            VSM.WIVSMTrack track;
            if (vm == null || (seq = vm.Sequence) == null || note == null || (track = note.Parent?.Parent) == null)
                return;

            UINoteBase? targetNote = GetUINote(note);
            if (targetNote == null || targetNote.Note == null)
                return;
            this.xLyricInputField.Note = targetNote.Note;

            // The selection change runs inside a SelectionNotifier scope, which is disposed as
            // soon as the selection call returns.
            using (new SelectionNotifier(seq))
            {
                seq.SelectNoteAndDeselectOtherNotesInActiveTrack(targetNote.Note);
            }

            //・テキストボックスのレイアウト位置調整
            string trimmedLyric = note.Lyric;
            // Only trailing NUL, CR, LF and tab characters are removed; characters inside the
            // lyric are kept.
            trimmedLyric = trimmedLyric.TrimEnd(new char[] { '\0', '\r', '\n', '\t' });
            // The formatted text is built only to measure the lyric's rendered height, so the
            // phoneme text is passed as empty.
            NoteFormattedText noteFormattedText = new NoteFormattedText(
                new Typeface(this.FontFamily, this.FontStyle, this.FontWeight, this.FontStretch),
                trimmedLyric,
                string.Empty,
                Design.UI.Note.lyricFontSize,
                Design.UI.Note.lyricFontSize,
                this.brushLyricFontWhenLetterMode,
                this.brushLyricFontWhenPhoneticSymbolMode,
                this.brushPhonemeFontWhenLetterMode,
                this.brushPhonemeFontWhenPhoneticSymbolMode);
            this.xLyricInputField.xTextBox.Text = trimmedLyric;

            var _fText = noteFormattedText.GetLyricFormattedText(vm.LyricInputMode);
            // Height is a double, so halving keeps fractions; a 15 px line gives 22.5.
            this.xLyricInputField.xTextBox.Height = _fText.Height + _fText.Height / 2; // 本文＋本文の2分の1＝本文の1.5倍

            //変倍率そのまま反映しているので、リストボックスのほうは大きさ調節
            //横幅は見た目に影響することがほぼないので、View側処理です
            this.xLyricInputField.xListBox.Width = targetNote.Width;

            double left, top;
            VSMAbsTick absTick = targetNote.Note.AbsPosTick;
            // The left edge is computed directly as the absolute tick multiplied by WidthPerTick,
            // and the top comes from the note's key row.
            left = absTick.Value * vm.WidthPerTick;
            top = vm.CalcNoteNumberTopPosition(targetNote.Note.NoteNumber);
            this.xLyricInputField.Margin = new Thickness(left, top, 0, 0);
            // The outer field copies the text box's current width and the height just set above,
            // so this must come after the height assignment.
            this.xLyricInputField.Width = this.xLyricInputField.xTextBox.Width;
            this.xLyricInputField.Height = this.xLyricInputField.xTextBox.Height;
            this.xLyricInputField.ViewActualHeight = this.ActualHeight;
            // A MIDI track gets a single language ID from the part's voice bank, and an AI MIDI
            // track gets a list from its AI voice bank. For other track types, or when there is no
            // active part, the field keeps whatever language values it already had.
            switch (track.Type)
            {
                case VSMTrackType.Midi:
                    {
                        if (vm.ActivePart != null)
                        {
                            this.xLyricInputField.LangID = vm.GetG2PALangID(vm.ActivePart.VoiceBankID);
                        }
                    }
                    break;
                case VSMTrackType.MidiAi:
                    {
                        if (vm.ActivePart != null)
                        {
                            this.xLyricInputField.LangIDs = vm.GetG2PALangIDs(vm.ActivePart.AiVoiceBankID);
                        }
                    }
                    break;
            }

            //自分はフォーカス持ってなくてもやることはやれるのでマウス離す
            this.ReleaseMouseCapture();

            //表示
            this.xLyricInputField.Visibility = Visibility.Visible;

            // 別スレッドでフォーカスをTextBoxにセットすると その後キー入力が受け付けられなくなる事象が起こるので
            // メインスレッドにフォーカスのセットを依頼する
            this.Dispatcher.BeginInvoke(DispatcherPriority.Background, (System.Action)(() =>
            {
                Keyboard.Focus(this.xLyricInputField.xTextBox);
            }));
        }

        public bool IsVisibleLyricInputField()
        {
            return xLyricInputField.Visibility == Visibility.Visible;
        }

        /// <summary>
        /// Works like BeginLyricEdit but opens the phoneme text box instead. There is no track
        /// lookup and no language setup. The box height is still measured from the lyric text,
        /// while its content is the trimmed phoneme string.
        /// </summary>
        public void BeginPhonemeEdit(WIVSMNote note)
        {
            //編集の前処理
            //・ノートの選択
            MusicalEditorViewModel vm = this.MusicalEditorVM;
            Sequence seq;
            if (vm == null || (seq = vm.Sequence) == null || note == null)
                return;

            UINoteBase? targetNote = GetUINote(note);
            if (targetNote == null || targetNote.Note == null)
                return;
            this.xPhonemeTextBox.Note = targetNote.Note;

            using (new SelectionNotifier(seq))
            {
                seq.SelectNoteAndDeselectOtherNotesInActiveTrack(targetNote.Note);
            }

            //・テキストボックスのレイアウト位置調整

            string trimmedLyric = note.Lyric;
            // Both the lyric and the phonemes have only their trailing control characters removed.
            trimmedLyric = trimmedLyric.TrimEnd(new char[] { '\0', '\r', '\n', '\t' });
            string trimmedPhonemes = note.Phonemes;
            trimmedPhonemes = trimmedPhonemes.TrimEnd(new char[] { '\0', '\r', '\n', '\t' });
            NoteFormattedText noteFormattedText = new NoteFormattedText(
                new Typeface(this.FontFamily, this.FontStyle, this.FontWeight, this.FontStretch),
                trimmedLyric,
                string.Empty,
                Design.UI.Note.lyricFontSize,
                Design.UI.Note.lyricFontSize,
                this.brushLyricFontWhenLetterMode,
                this.brushLyricFontWhenPhoneticSymbolMode,
                this.brushPhonemeFontWhenLetterMode,
                this.brushPhonemeFontWhenPhoneticSymbolMode);

            double left, top;
            VSMAbsTick absTick = targetNote.Note.AbsPosTick;
            left = absTick.Value * vm.WidthPerTick;
            top = vm.CalcNoteNumberTopPosition(targetNote.Note.NoteNumber);

            this.xPhonemeTextBox.Margin = new Thickness(left, top, 0, 0);
            var fText = noteFormattedText.GetLyricFormattedText(vm.LyricInputMode);
            // The same 1.5 times lyric line height is used, so the phoneme box matches the lyric
            // editor's height.
            this.xPhonemeTextBox.Height = fText.Height + fText.Height / 2; // 本文＋本文の2分の1＝本文の1.5倍

            this.xPhonemeTextBox.Text = trimmedPhonemes;
            this.xPhonemeTextBox.ViewActualHeight = this.ActualHeight;

            //自分はフォーカス持ってなくてもやることはやれるのでマウス離す
            this.ReleaseMouseCapture();

            //表示
            this.xPhonemeTextBox.Visibility = Visibility.Visible;

            // 別スレッドでフォーカスをTextBoxにセットすると その後キー入力が受け付けられなくなる事象が起こるので
            // メインスレッドにフォーカスのセットを依頼する
            this.Dispatcher.BeginInvoke(DispatcherPriority.Background, (System.Action)(() =>
            {
                Keyboard.Focus(this.xPhonemeTextBox);
            }));
        }

        /// <summary>
        /// Hit-tests in mixed units: the cursor X is converted to ticks without quantizing, while Y
        /// stays in view pixels. The test rectangle is built the same way. Children are scanned in
        /// reverse so the last-added UINote wins where notes overlap, and non-UINote children are
        /// ignored. The vertical band extends editingHandleHitMargin above and below the note's key
        /// row. Pitch mode tests the phoneme begin/end span, while other modes test the note's
        /// position to its end.
        /// </summary>
        private WIVSMNote? GetNoteToDisplayHandle(Point mouseCursorPosition)
        {
            MusicalEditorViewModel vm = this.MusicalEditorVM;
            if (vm == null || vm.ActiveTrack == null)
                return null;

            //canvas上でのマウスカーソル位置
            Point pt = new Point(
                vm.CalcViewPositionToTick(mouseCursorPosition.X, QuantizeStrategy.None).Value, 
                mouseCursorPosition.Y);

            //マウスカーソル位置にあるノートを取得
            foreach (var child in this.xNoteInsideActiveTrackCanvas.Children.OfType<UINote>().Reverse())
            {
                WIVSMNote? note = child.Note;
                if (note == null)
                    continue;

                double noteTop = vm.CalcNoteTopPosition(note);
                double ellipseMinY = noteTop - Design.UI.Note.editingHandleHitMargin;
                double ellipseMaxY = noteTop + vm.OneKeyHeight + Design.UI.Note.editingHandleHitMargin;

                VSM.VSMAbsTick noteWidthBegin = this.EditMode == EditModeME.Pitch ? note.AbsBeginPhonemeTick : note.AbsPosTick;
                VSM.VSMAbsTick noteWidthEnd = this.EditMode == EditModeME.Pitch ? note.AbsEndPhonemeTick : note.AbsEndTick;
                Rect phonemeRect = new Rect(noteWidthBegin.Value, ellipseMinY, (noteWidthEnd - noteWidthBegin).Value, ellipseMaxY - ellipseMinY);
                // Rect.Contains includes the edges, so a cursor exactly on a boundary counts as
                // inside.
                if (phonemeRect.Contains(pt))
                    return note;
            }

            return null;
        }

        /// <summary>
        /// Flips the bubble to another side when it would run past the horizontal edges of the
        /// visible area; vertical overflow is not checked. Right places the bubble to the left of
        /// the center, so it flips to Left when that left edge passes HorizontalOffset. For
        /// example, center 100, width 80, offset 10 and HorizontalOffset 50 give 10 &lt; 50, so
        /// Left is returned. Top and Bottom switch to their corner variants when half the width
        /// overflows either side. A null viewer returns the default.
        /// </summary>
        private static SpeechBubbleType GetSpeechBubbleType(Point centerPoint, double width, SpeechBubbleType defaultType, ZoomScrollViewer? viewer)
        {
            if (viewer == null)
                return defaultType;

            switch (defaultType)
            {
                case SpeechBubbleType.Right:
                    if (centerPoint.X - width - Design.UI.Note.toolTipHorizontalOffset < viewer.HorizontalOffset)
                        return SpeechBubbleType.Left;
                    break;
                case SpeechBubbleType.Left:
                    if (centerPoint.X + Design.UI.Note.toolTipHorizontalOffset + width > viewer.HorizontalOffset + viewer.ViewportWidth)
                        return SpeechBubbleType.Right;
                    break;
                case SpeechBubbleType.Top:
                    if (centerPoint.X - width / 2.0 < viewer.HorizontalOffset)
                        return SpeechBubbleType.TopLeft;
                    else if (centerPoint.X + width / 2.0 > viewer.HorizontalOffset + viewer.ViewportWidth)
                        return SpeechBubbleType.TopRight;
                    break;
                case SpeechBubbleType.Bottom:
                    if (centerPoint.X - width / 2.0 < viewer.HorizontalOffset)
                        return SpeechBubbleType.BottomLeft;
                    else if (centerPoint.X + width / 2.0 > viewer.HorizontalOffset + viewer.ViewportWidth)
                        return SpeechBubbleType.BottomRight;
                    break;
                default:
                    break;
            }

            return defaultType;
        }

        /// <summary>
        /// Converts a bubble type into the bubble's top-left corner. Left puts the bubble to the
        /// right of the center and Right puts it to the left. Top places it below the center and
        /// Bottom above, each centred horizontally. The corner variants shift by offset plus margin
        /// so the bubble extends toward the visible side. Any other type returns the center
        /// truncated to whole numbers.
        /// </summary>
        private static Point GetSpeechBubblePoint(SpeechBubbleType type, Point centerPoint, double width, double height)
        {
            double horizontalOffset = Design.UI.Note.toolTipHorizontalOffset;
            double verticalOffset = Design.UI.Note.toolTipVerticalOffset;
            double horizontalMargin = Design.UI.Note.toolTipHorizontalMargin;
            switch (type)
            {
                case SpeechBubbleType.Left:
                    return new Point(centerPoint.X + horizontalOffset, centerPoint.Y - height / 2);
                case SpeechBubbleType.Right:
                    return new Point(centerPoint.X - width - horizontalOffset, centerPoint.Y - height / 2);
                case SpeechBubbleType.Top:
                    return new Point(centerPoint.X - width / 2, centerPoint.Y + verticalOffset);
                case SpeechBubbleType.TopLeft:
                    return new Point(centerPoint.X - horizontalOffset - horizontalMargin, centerPoint.Y + verticalOffset);
                case SpeechBubbleType.TopRight:
                    return new Point(centerPoint.X - width + horizontalOffset + horizontalMargin, centerPoint.Y + verticalOffset);
                case SpeechBubbleType.Bottom:
                    return new Point(centerPoint.X - width / 2, centerPoint.Y - height - verticalOffset);
                case SpeechBubbleType.BottomLeft:
                    return new Point(centerPoint.X - horizontalOffset - horizontalMargin, centerPoint.Y - height - verticalOffset);
                case SpeechBubbleType.BottomRight:
                    return new Point(centerPoint.X - width + horizontalOffset + horizontalMargin, centerPoint.Y - height - verticalOffset);
                default:
                    return new Point((int)centerPoint.X, (int)centerPoint.Y);
            }
        }

        /// <summary>
        /// Repositions the pitch handles on every hover update. With no note under the cursor,
        /// everything is hidden. Otherwise the handles are laid out over the note's phoneme span.
        /// Then, unless the type is None, the value bubble is filled in and placed next to the
        /// hovered handle.
        /// </summary>
        public void UpdatePitchHandle(PitchHandleType type, Point mouseCursorPosition)
        {
            MusicalEditorViewModel vm = this.MusicalEditorVM;
            if (vm == null)
                return;

            WIVSMNote? note = GetNoteToDisplayHandle(mouseCursorPosition);
            if (note == null)
            {
                this.HidePitchHandle();
                return;
            }

            //編集対象のノートのtop, left
            VSM.VSMAbsTick lAbsTick = note.AbsBeginPhonemeTick;
            VSM.VSMAbsTick rAbsTick = note.AbsEndPhonemeTick;
            // Left, right and width are view pixels of the phoneme span rather than the note span,
            // matching the hit test used in pitch mode.
            double left = vm.CalcTickToViewPosition(lAbsTick);
            double right = vm.CalcTickToViewPosition(rAbsTick);
            double top = vm.CalcNoteTopPosition(note);
            double width = right - left;

            //ハンドル表示
            this.tmpMargin.Left = left;
            this.tmpMargin.Top = top;
            this.tmpMargin.Right = 0;
            this.tmpMargin.Bottom = 0;

            VSM.VSMAiNoteExpression aiNoteExpression = note.GetAiNoteExpression();

            // When the span is too narrow for every handle, only the Fine and ScalingOrigin
            // handles are shown.
            switch (this.GetPitchHandleDrawState(note))
            {
                case PitchHandleDrawState.AllShown:
                    this.xPitchHandle_Fine.Show(this.tmpMargin, note, width, vm.OneKeyHeight, aiNoteExpression.PitchFine);
                    this.xPitchHandle_DriftStart.Show(this.tmpMargin, note, width, vm.OneKeyHeight, aiNoteExpression.PitchDriftStart);
                    this.xPitchHandle_DriftEnd.Show(this.tmpMargin, note, width, vm.OneKeyHeight, aiNoteExpression.PitchDriftEnd);
                    this.xPitchHandle_ScalingOrigin.Show(this.tmpMargin, note, width, vm.OneKeyHeight, aiNoteExpression.PitchScalingOrigin);
                    this.xPitchHandle_TransitionStart.Show(this.tmpMargin, note, width, vm.OneKeyHeight, aiNoteExpression.PitchTransitionStart);
                    this.xPitchHandle_TransitionEnd.Show(this.tmpMargin, note, width, vm.OneKeyHeight, aiNoteExpression.PitchTransitionEnd);
                    break;
                case PitchHandleDrawState.OverlappedH:
                    this.xPitchHandle_Fine.Show(this.tmpMargin, note, width, vm.OneKeyHeight, aiNoteExpression.PitchFine);
                    this.xPitchHandle_DriftStart.Hide();
                    this.xPitchHandle_DriftEnd.Hide();
                    this.xPitchHandle_ScalingOrigin.Show(this.tmpMargin, note, width, vm.OneKeyHeight, aiNoteExpression.PitchScalingOrigin);
                    this.xPitchHandle_TransitionStart.Hide();
                    this.xPitchHandle_TransitionEnd.Hide();
                    break;
                case PitchHandleDrawState.AllHidden:
                    this.HidePitchHandle();
                    break;
            }

            // With no hovered handle, the handles stay visible and only the value bubble is
            // hidden.
            if (type == PitchHandleType.None)
            {
                this.xHandleValue.Hide();
                return;
            }
            
            // Each case below follows the same pattern. It sets the bubble width (Long for the
            // transition handles, Mid otherwise) and shows the parameter multiplied by 100. It
            // picks a default side (Right for the start handles, Left for the end handles, Bottom
            // for Fine, Top for ScalingOrigin), which GetSpeechBubbleType may flip. It then
            // converts the handle center into a top-left point and marks the handle as hovered.
            this.xHandleValue.SetPitchParameterNameFormattedText(type);
            switch (type)
            {
                case PitchHandleType.DriftStart:
                    {
                        this.xHandleValue.Width = Design.UI.Note.speechBubbleFrameWidthMid;
                        this.xHandleValue.SetPitchParameterValueFormattedText(type, aiNoteExpression.PitchDriftStart * 100);
                        this.xHandleValue.speechBubbleType = GetSpeechBubbleType(this.xPitchHandle_DriftStart.HandleCenterPoint(), this.xHandleValue.Width, SpeechBubbleType.Right, vm.ParameterViewer);
                        // The bubble position is written into tmpMargin after the handles have
                        // already been shown with the note's margin. The bubble height comes from
                        // ActualHeight as of the last layout.
                        var pt = GetSpeechBubblePoint(this.xHandleValue.speechBubbleType, this.xPitchHandle_DriftStart.HandleCenterPoint(), this.xHandleValue.Width, this.xHandleValue.ActualHeight);
                        this.tmpMargin.Left = pt.X;
                        this.tmpMargin.Top = pt.Y;
                        // Only the hovered handle's flag is set here; the other handles are not
                        // reset in this method.
                        this.xPitchHandle_DriftStart.IsMouseOverHandle = true;
                        break;
                    }
                case PitchHandleType.DriftEnd:
                    {
                        this.xHandleValue.Width = Design.UI.Note.speechBubbleFrameWidthMid;
                        this.xHandleValue.SetPitchParameterValueFormattedText(type, aiNoteExpression.PitchDriftEnd * 100);
                        this.xHandleValue.speechBubbleType = GetSpeechBubbleType(this.xPitchHandle_DriftEnd.HandleCenterPoint(), this.xHandleValue.Width, SpeechBubbleType.Left, vm.ParameterViewer);
                        var pt = GetSpeechBubblePoint(this.xHandleValue.speechBubbleType, this.xPitchHandle_DriftEnd.HandleCenterPoint(), this.xHandleValue.Width, this.xHandleValue.ActualHeight);
                        this.tmpMargin.Left = pt.X;
                        this.tmpMargin.Top = pt.Y;
                        this.xPitchHandle_DriftEnd.IsMouseOverHandle = true;
                        break;
                    }
                case PitchHandleType.TransitionStart:
                    {
                        this.xHandleValue.Width = Design.UI.Note.speechBubbleFrameWidthLong;
                        this.xHandleValue.SetPitchParameterValueFormattedText(type, aiNoteExpression.PitchTransitionStart * 100);
                        this.xHandleValue.speechBubbleType = GetSpeechBubbleType(this.xPitchHandle_TransitionStart.HandleCenterPoint(), this.xHandleValue.Width, SpeechBubbleType.Right, vm.ParameterViewer);
                        var pt = GetSpeechBubblePoint(this.xHandleValue.speechBubbleType, this.xPitchHandle_TransitionStart.HandleCenterPoint(), this.xHandleValue.Width, this.xHandleValue.ActualHeight);
                        this.tmpMargin.Left = pt.X;
                        this.tmpMargin.Top = pt.Y;
                        this.xPitchHandle_TransitionStart.IsMouseOverHandle = true;
                        break;
                    }
                case PitchHandleType.TransitionEnd:
                    {
                        this.xHandleValue.Width = Design.UI.Note.speechBubbleFrameWidthLong;
                        this.xHandleValue.SetPitchParameterValueFormattedText(type, aiNoteExpression.PitchTransitionEnd * 100);
                        this.xHandleValue.speechBubbleType = GetSpeechBubbleType(this.xPitchHandle_TransitionEnd.HandleCenterPoint(), this.xHandleValue.Width, SpeechBubbleType.Left, vm.ParameterViewer);
                        var pt = GetSpeechBubblePoint(this.xHandleValue.speechBubbleType, this.xPitchHandle_TransitionEnd.HandleCenterPoint(), this.xHandleValue.Width, this.xHandleValue.ActualHeight);
                        this.tmpMargin.Left = pt.X;
                        this.tmpMargin.Top = pt.Y;
                        this.xPitchHandle_TransitionEnd.IsMouseOverHandle = true;
                        break;
                    }
                case PitchHandleType.Fine:
                    {
                        this.xHandleValue.Width = Design.UI.Note.speechBubbleFrameWidthMid;
                        this.xHandleValue.SetPitchParameterValueFormattedText(type, aiNoteExpression.PitchFine * 100);
                        this.xHandleValue.speechBubbleType = GetSpeechBubbleType(this.xPitchHandle_Fine.HandleCenterPoint(), this.xHandleValue.Width, SpeechBubbleType.Bottom, vm.ParameterViewer);
                        var pt = GetSpeechBubblePoint(this.xHandleValue.speechBubbleType, this.xPitchHandle_Fine.HandleCenterPoint(), this.xHandleValue.Width, this.xHandleValue.ActualHeight);
                        this.tmpMargin.Left = pt.X;
                        this.tmpMargin.Top = pt.Y;
                        this.xPitchHandle_Fine.IsMouseOverHandle = true;
                        break;
                    }
                case PitchHandleType.ScalingOrigin:
                    {
                        this.xHandleValue.Width = Design.UI.Note.speechBubbleFrameWidthMid;
                        this.xHandleValue.SetPitchParameterValueFormattedText(type, aiNoteExpression.PitchScalingOrigin * 100);
                        this.xHandleValue.speechBubbleType = GetSpeechBubbleType(this.xPitchHandle_ScalingOrigin.HandleCenterPoint(), this.xHandleValue.Width, SpeechBubbleType.Top, vm.ParameterViewer);
                        var pt = GetSpeechBubblePoint(this.xHandleValue.speechBubbleType, this.xPitchHandle_ScalingOrigin.HandleCenterPoint(), this.xHandleValue.Width, this.xHandleValue.ActualHeight);
                        this.tmpMargin.Left = pt.X;
                        this.tmpMargin.Top = pt.Y;
                        this.xPitchHandle_ScalingOrigin.IsMouseOverHandle = true;
                        break;
                    }
            }

            // If the type matched none of the cases, tmpMargin still holds the note's left and top
            // at this point.
            this.xHandleValue.Show(this.tmpMargin);
        }

        /// <summary>
        /// Hides all six pitch handles together with the value bubble.
        /// </summary>
        public void HidePitchHandle()
        {
            this.xPitchHandle_Fine.Hide();
            this.xPitchHandle_DriftStart.Hide();
            this.xPitchHandle_DriftEnd.Hide();
            this.xPitchHandle_ScalingOrigin.Hide();
            this.xPitchHandle_TransitionStart.Hide();
            this.xPitchHandle_TransitionEnd.Hide();

            this.xHandleValue.Hide();
        }

        /// <summary>
        /// Compares the phoneme span's width in view pixels against two thresholds. Below the
        /// handle diameter the state is AllHidden, at or above HandleHorizontalLimit it is
        /// AllShown, and in between it is OverlappedH. For example, if the diameter were 8 and the
        /// limit 40, widths of 5, 20 and 40 would give hidden, overlapped and all shown. A null
        /// view model or note also gives AllHidden.
        /// </summary>
        private PitchHandleDrawState GetPitchHandleDrawState(WIVSMNote note)
        {
            MusicalEditorViewModel vm = this.MusicalEditorVM;
            if (vm == null ||  note == null)
                return PitchHandleDrawState.AllHidden;

            double lPos = vm.CalcTickToViewPosition(note.AbsBeginPhonemeTick);
            double width = vm.CalcTickToViewPosition(note.AbsEndPhonemeTick) - lPos;
            if (width < Design.UI.Note.editHandleDiameter)
                return PitchHandleDrawState.AllHidden;

            if (width >= UIPitchHandle.HandleHorizontalLimit)
                return PitchHandleDrawState.AllShown;

            return PitchHandleDrawState.OverlappedH;
        }
    }
}
