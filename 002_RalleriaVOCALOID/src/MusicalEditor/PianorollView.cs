/*
 * Shows and places the editing handles for vibrato and amplitude on the note under the cursor,
 * plus a value bubble (xHandleValue) beside the handle being hovered. It also draws an in-progress
 * pitch curve, manages the erase-selection rectangle, highlights phoneme timing boundary lines,
 * looks up UI notes and groups nominee notes by part. The field tmpMargin is shared scratch state.
 * In the handle methods it first carries the note's top-left origin to each handle's Show, then is
 * overwritten with the bubble position, so handles must be shown before the bubble is placed.
 * Which handles appear depends only on the note's on-screen width, as decided by the
 * Check…DrawState methods. Pitch erasing runs as BeginErasePitchCurve, then repeated
 * UpdateErasePitchCurve calls, then EndErasePitchCurve, which hides the rectangle and recomputes
 * the curve.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Ralleria.VOCALOID.Design.UI;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.MusicalEditor
{
    public partial class PianorollView : ViewBase
    {
        /// <summary>
        /// Positions the five vibrato handles on the note chosen by GetNoteToDisplayHandle. Then,
        /// if type names a handle, it fills and places the value bubble next to that handle and
        /// marks the handle as hovered. With type None the handles are still refreshed, but the
        /// bubble is hidden.
        /// </summary>
        public void UpdateVibratoHandle(VibratoHandleType type, Point mouseCursorPosition)
        {
            // Without the view model no tick-to-pixel conversion is possible, so the method
            // returns early and leaves handles and bubble as they were.
            if (MusicalEditorVM == null)
            {
                return;
            }
            Ralleria.VOCALOID.VSM.WIVSMNote note = GetNoteToDisplayHandle(mouseCursorPosition);
            // No note near the cursor, so every vibrato handle and the bubble are hidden.
            if (note == null)
            {
                HideVibratoHandle();
                return;
            }

            // Note extent in view pixels: a start of 100 and an end of 160 give a width of 60,
            // which is passed to every handle's Show call below.
            double noteStart = MusicalEditorVM.CalcTickToViewPosition(note.AbsPosTick);
            double noteEnd = MusicalEditorVM.CalcTickToViewPosition(note.AbsEndTick);
            double noteTop = MusicalEditorVM.CalcNoteTopPosition(note);
            double noteWidth = noteEnd - noteStart;

            // The note's top-left corner goes in tmpMargin, and Right and Bottom are zeroed so
            // values from an earlier use of the shared field do not leak into the handle layout.
            tmpMargin.Left = noteStart;
            tmpMargin.Top = noteTop;
            tmpMargin.Right = 0;
            tmpMargin.Bottom = 0;
            // CheckVibratoHandleDrawState recomputes the same width and picks how many handles fit
            // on the note.
            switch (this.CheckVibratoHandleDrawState(note))
            {
                case VibratoHandleDrawState.AllShown:
                    this.xVibratoHandle_Rate.Show(tmpMargin, note, noteWidth, MusicalEditorVM.OneKeyHeight, note.VibratoRate);
                    // The duration handle receives 0 as its value argument instead of a note
                    // parameter.
                    this.xVibratoHandle_Duration.Show(tmpMargin, note, noteWidth, MusicalEditorVM.OneKeyHeight, 0);
                    this.xVibratoHandle_Depth.Show(tmpMargin, note, noteWidth, MusicalEditorVM.OneKeyHeight, note.VibratoDepth);
                    this.xVibratoHandle_LeadingDepth.Show(tmpMargin, note, noteWidth, MusicalEditorVM.OneKeyHeight, note.VibratoLeadingDepth);
                    this.xVibratoHandle_FollowingDepth.Show(tmpMargin, note, noteWidth, MusicalEditorVM.OneKeyHeight, note.VibratoFollowingDepth);
                    break;

                // On a medium-width note the Rate and LeadingDepth handles are hidden explicitly,
                // so they do not stay visible from a wider note shown earlier.
                case VibratoHandleDrawState.ShowDurationAndRightSideHandle:
                    this.xVibratoHandle_Rate.Hide();
                    this.xVibratoHandle_Duration.Show(tmpMargin, note, noteWidth, MusicalEditorVM.OneKeyHeight, 0);
                    this.xVibratoHandle_Depth.Show(tmpMargin, note, noteWidth, MusicalEditorVM.OneKeyHeight, note.VibratoDepth);
                    this.xVibratoHandle_LeadingDepth.Hide();
                    this.xVibratoHandle_FollowingDepth.Show(tmpMargin, note, noteWidth, MusicalEditorVM.OneKeyHeight, note.VibratoFollowingDepth);
                    break;

                case VibratoHandleDrawState.AllHidden:
                    HideVibratoHandle();
                    break;
            }

            // Hovering no handle hides only the bubble; the handles keep the state set above.
            if (type == VibratoHandleType.None)
            {
                this.xHandleValue.Hide();
                return;
            }

            this.xHandleValue.SetVibratoParameterNameFormattedText(type);

            // Each case follows the same steps. It sets the bubble width and the value text, then
            // asks GetSpeechBubbleType for a side using the handle centre and a preferred side.
            // GetSpeechBubblePoint turns that side into a top-left point, which replaces the note
            // origin in tmpMargin. Finally the handle is flagged as hovered.
            switch (type)
            {
                case VibratoHandleType.Rate:
                    this.xHandleValue.Width = Ralleria.VOCALOID.Design.UI.Note.speechBubbleFrameWidthShort;
                    this.xHandleValue.SetVibratoParameterValueFormattedText(type, note.VibratoRate);
                    // The preferred side is Right for Rate; ParameterViewer is passed so the side
                    // chosen can depend on it.
                    this.xHandleValue.speechBubbleType = GetSpeechBubbleType(this.xVibratoHandle_Rate.HandleCenterPoint(), this.xHandleValue.Width, SpeechBubbleType.Right, MusicalEditorVM.ParameterViewer);
                    Point rateSpeechBubblePoint = GetSpeechBubblePoint(this.xHandleValue.speechBubbleType, this.xVibratoHandle_Rate.HandleCenterPoint(), this.xHandleValue.Width, this.xHandleValue.ActualHeight);
                    tmpMargin.Left = rateSpeechBubblePoint.X;
                    tmpMargin.Top = rateSpeechBubblePoint.Y;
                    this.xVibratoHandle_Rate.IsMouseOverHandle = true;
                    break;

                case VibratoHandleType.Duration:
                    this.xHandleValue.Width = Ralleria.VOCALOID.Design.UI.Note.speechBubbleFrameWidthMid;
                    // The duration is displayed as a whole-number percentage of the derived start
                    // ratio. A ratio of 0.376 gives 37.6, which rounds to 38. Math.Round rounds
                    // halves to even by default, so 0.125 gives 12.5, which rounds to 12.
                    double durationStartRatio = UINomineeVibratoHandle.GetDurationStartRatioFromDurationRatio(note.VibratoDurationRatio);
                    int displayDuration = (int)Math.Round(durationStartRatio * 100.0);
                    this.xHandleValue.SetVibratoParameterValueFormattedText(type, displayDuration);
                    this.xHandleValue.speechBubbleType = GetSpeechBubbleType(this.xVibratoHandle_Duration.HandleCenterPoint(), this.xHandleValue.Width, SpeechBubbleType.Top, MusicalEditorVM.ParameterViewer);
                    Point durationSpeechBubblePoint = GetSpeechBubblePoint(this.xHandleValue.speechBubbleType, this.xVibratoHandle_Duration.HandleCenterPoint(), this.xHandleValue.Width, this.xHandleValue.ActualHeight);
                    tmpMargin.Left = durationSpeechBubblePoint.X;
                    tmpMargin.Top = durationSpeechBubblePoint.Y;
                    this.xVibratoHandle_Duration.IsMouseOverHandle = true;
                    break;

                case VibratoHandleType.Depth:
                    this.xHandleValue.Width = Ralleria.VOCALOID.Design.UI.Note.speechBubbleFrameWidthShort;
                    this.xHandleValue.SetVibratoParameterValueFormattedText(type, note.VibratoDepth);
                    // Depth prefers the Left side, unlike Rate and LeadingDepth, which prefer
                    // Right.
                    this.xHandleValue.speechBubbleType = GetSpeechBubbleType(this.xVibratoHandle_Depth.HandleCenterPoint(), this.xHandleValue.Width, SpeechBubbleType.Left, MusicalEditorVM.ParameterViewer);
                    Point depthSpeechBubblePoint = GetSpeechBubblePoint(this.xHandleValue.speechBubbleType, this.xVibratoHandle_Depth.HandleCenterPoint(), this.xHandleValue.Width, this.xHandleValue.ActualHeight);
                    tmpMargin.Left = depthSpeechBubblePoint.X;
                    tmpMargin.Top = depthSpeechBubblePoint.Y;
                    this.xVibratoHandle_Depth.IsMouseOverHandle = true;
                    break;

                case VibratoHandleType.LeadingDepth:
                    this.xHandleValue.Width = Ralleria.VOCALOID.Design.UI.Note.speechBubbleFrameWidthMid;
                    this.xHandleValue.SetVibratoParameterValueFormattedText(type, note.VibratoLeadingDepth);
                    this.xHandleValue.speechBubbleType = GetSpeechBubbleType(this.xVibratoHandle_LeadingDepth.HandleCenterPoint(), this.xHandleValue.Width, SpeechBubbleType.Right, MusicalEditorVM.ParameterViewer);
                    Point leadingDepthSpeechBubblePoint = GetSpeechBubblePoint(this.xHandleValue.speechBubbleType, this.xVibratoHandle_LeadingDepth.HandleCenterPoint(), this.xHandleValue.Width, this.xHandleValue.ActualHeight);
                    tmpMargin.Left = leadingDepthSpeechBubblePoint.X;
                    tmpMargin.Top = leadingDepthSpeechBubblePoint.Y;
                    this.xVibratoHandle_LeadingDepth.IsMouseOverHandle = true;
                    break;

                case VibratoHandleType.FollowingDepth:
                    this.xHandleValue.Width = Ralleria.VOCALOID.Design.UI.Note.speechBubbleFrameWidthMid;
                    this.xHandleValue.SetVibratoParameterValueFormattedText(type, note.VibratoFollowingDepth);
                    this.xHandleValue.speechBubbleType = GetSpeechBubbleType(this.xVibratoHandle_FollowingDepth.HandleCenterPoint(), this.xHandleValue.Width, SpeechBubbleType.Left, MusicalEditorVM.ParameterViewer);
                    Point FollowingDepthSpeechBubblePoint = GetSpeechBubblePoint(this.xHandleValue.speechBubbleType, this.xVibratoHandle_FollowingDepth.HandleCenterPoint(), this.xHandleValue.Width, this.xHandleValue.ActualHeight);
                    tmpMargin.Left = FollowingDepthSpeechBubblePoint.X;
                    tmpMargin.Top = FollowingDepthSpeechBubblePoint.Y;
                    this.xVibratoHandle_FollowingDepth.IsMouseOverHandle = true;
                    break;
            }
            // tmpMargin now holds the bubble point from the matching case; if type matched no
            // case, it still holds the note origin.
            this.xHandleValue.Show(tmpMargin);
        }
        /// <summary>
        /// Hides all five vibrato handles and the bubble; this works even when MusicalEditorVM is
        /// null.
        /// </summary>
        public void HideVibratoHandle()
        {
            this.xVibratoHandle_Rate.Hide();
            this.xVibratoHandle_Duration.Hide();
            this.xVibratoHandle_Depth.Hide();
            this.xVibratoHandle_LeadingDepth.Hide();
            this.xVibratoHandle_FollowingDepth.Hide();
            this.xHandleValue.Hide();
        }

        /// <summary>
        /// A null view model or note gives AllHidden. Otherwise a width below editHandleDiameter
        /// hides everything, a width of at least RateHandleVisibleLimitH shows every handle, and
        /// anything in between gives the reduced set. The diameter test runs first, so it decides
        /// the result when both limits apply.
        /// </summary>
        public VibratoHandleDrawState CheckVibratoHandleDrawState(WIVSMNote note)
        {
            if (this.MusicalEditorVM == null || note == null)
            {
                return VibratoHandleDrawState.AllHidden;
            }

            double noteWidth = this.MusicalEditorVM.CalcTickToViewPosition(note.AbsEndTick) - this.MusicalEditorVM.CalcTickToViewPosition(note.AbsPosTick);
            if (noteWidth < Ralleria.VOCALOID.Design.UI.Note.editHandleDiameter)
            {
                return VibratoHandleDrawState.AllHidden;
            }

            if (noteWidth >= UIVibratoHandle.RateHandleVisibleLimitH)
            {
                return VibratoHandleDrawState.AllShown;
            }

            return VibratoHandleDrawState.ShowDurationAndRightSideHandle;
        }

        /// <summary>
        /// This is the amplitude counterpart of UpdateVibratoHandle, with three handles whose
        /// values come from the note's AI note expression instead of its vibrato fields.
        /// </summary>
        public void UpdateAmplitudeHandle(AmplitudeHandleType type, Point mouseCursorPosition)
        {
            // Returns early without a view model, leaving the current handles and bubble
            // unchanged.
            if (MusicalEditorVM == null) {
                return;
            }

            Ralleria.VOCALOID.VSM.WIVSMNote note = GetNoteToDisplayHandle(mouseCursorPosition);
            // No note near the cursor, so the three amplitude handles and the bubble are hidden.
            if (note == null)
            {
                HideAmplitudeHandle();
                return;
            }

            // Note extent in view pixels; the width is shared by all three handles.
            double noteStart = MusicalEditorVM.CalcTickToViewPosition(note.AbsPosTick);
            double noteEnd = MusicalEditorVM.CalcTickToViewPosition(note.AbsEndTick);
            double noteTop = MusicalEditorVM.CalcNoteTopPosition(note);
            double noteWidth = noteEnd - noteStart;

            // Same origin setup as the vibrato path: the note's top-left corner, with Right and
            // Bottom cleared.
            tmpMargin.Left = noteStart;
            tmpMargin.Top = noteTop;
            tmpMargin.Right = 0;
            tmpMargin.Bottom = 0;
            // The expression is read once and feeds both the handle values and the bubble text
            // below.
            Ralleria.VOCALOID.VSM.VSMAiNoteExpression aiNoteExpression = note.GetAiNoteExpression();
            switch (this.CheckAmplitudeHandleDrawState(note))
            {
                case AmplitudeHandleDrawState.AllShown:
                    this.xAmplitudeHandle_Whole.Show(tmpMargin, note, noteWidth, MusicalEditorVM.OneKeyHeight, aiNoteExpression.AmplitudeWhole);
                    this.xAmplitudeHandle_Start.Show(tmpMargin, note, noteWidth, MusicalEditorVM.OneKeyHeight, aiNoteExpression.AmplitudeStart);
                    this.xAmplitudeHandle_End.Show(tmpMargin, note, noteWidth, MusicalEditorVM.OneKeyHeight, aiNoteExpression.AmplitudeEnd);
                    break;

                // A note narrower than HandleHorizontalLimit keeps only the Whole handle; Start
                // and End are hidden explicitly.
                case AmplitudeHandleDrawState.ShowWhole:
                    this.xAmplitudeHandle_Whole.Show(tmpMargin, note, noteWidth, MusicalEditorVM.OneKeyHeight, aiNoteExpression.AmplitudeWhole);
                    this.xAmplitudeHandle_Start.Hide();
                    this.xAmplitudeHandle_End.Hide();
                    break;

                case AmplitudeHandleDrawState.AllHidden:
                    HideAmplitudeHandle();
                    break;
            }

            // Without a hovered handle, only the bubble is hidden.
            if (type == AmplitudeHandleType.None)
            {
                this.xHandleValue.Hide();
                return;
            }

            this.xHandleValue.SetAmplitudeParameterNameFormattedText(type);

            // Default bubble position is 10 px right of the cursor. Every case below overwrites
            // it, so it only takes effect when type matches none of them.
            tmpMargin.Left = mouseCursorPosition.X + 10;
            tmpMargin.Top = mouseCursorPosition.Y;

            switch (type)
            {
                case AmplitudeHandleType.Start:
                    this.xHandleValue.Width = Ralleria.VOCALOID.Design.UI.Note.speechBubbleFrameWidthVeryLong;
                    // Amplitudes are scaled by 100 for display, so 0.25f is shown as 25.
                    this.xHandleValue.SetAmplitudeParameterValueFormattedText(type, aiNoteExpression.AmplitudeStart * 100f);
                    this.xHandleValue.speechBubbleType = GetSpeechBubbleType(this.xAmplitudeHandle_Start.HandleCenterPoint(), this.xHandleValue.Width, SpeechBubbleType.Right, MusicalEditorVM.ParameterViewer);
                    Point startSpeechBubblePoint = GetSpeechBubblePoint(this.xHandleValue.speechBubbleType, this.xAmplitudeHandle_Start.HandleCenterPoint(), this.xHandleValue.Width, this.xHandleValue.ActualHeight);
                    tmpMargin.Left = startSpeechBubblePoint.X;
                    tmpMargin.Top = startSpeechBubblePoint.Y;
                    this.xAmplitudeHandle_Start.IsMouseOverHandle = true;
                    break;

                case AmplitudeHandleType.End:
                    this.xHandleValue.Width = Ralleria.VOCALOID.Design.UI.Note.speechBubbleFrameWidthVeryLong;
                    this.xHandleValue.SetAmplitudeParameterValueFormattedText(type, aiNoteExpression.AmplitudeEnd * 100f);
                    // End prefers the Left side and Start prefers Right, so by default the bubble
                    // sits toward the note's interior.
                    this.xHandleValue.speechBubbleType = GetSpeechBubbleType(this.xAmplitudeHandle_End.HandleCenterPoint(), this.xHandleValue.Width, SpeechBubbleType.Left, MusicalEditorVM.ParameterViewer);
                    Point endSpeechBubblePoint = GetSpeechBubblePoint(this.xHandleValue.speechBubbleType, this.xAmplitudeHandle_End.HandleCenterPoint(), this.xHandleValue.Width, this.xHandleValue.ActualHeight);
                    tmpMargin.Left = endSpeechBubblePoint.X;
                    tmpMargin.Top = endSpeechBubblePoint.Y;
                    this.xAmplitudeHandle_End.IsMouseOverHandle = true;
                    break;

                case AmplitudeHandleType.Whole:
                    this.xHandleValue.Width = Ralleria.VOCALOID.Design.UI.Note.speechBubbleFrameWidthVeryLong;
                    this.xHandleValue.SetAmplitudeParameterValueFormattedText(type, aiNoteExpression.AmplitudeWhole * 100f);
                    // Whole prefers the Bottom side.
                    this.xHandleValue.speechBubbleType = GetSpeechBubbleType(this.xAmplitudeHandle_Whole.HandleCenterPoint(), this.xHandleValue.Width, SpeechBubbleType.Bottom, MusicalEditorVM.ParameterViewer);
                    Point wholeSpeechBubblePoint = GetSpeechBubblePoint(this.xHandleValue.speechBubbleType, this.xAmplitudeHandle_Whole.HandleCenterPoint(), this.xHandleValue.Width, this.xHandleValue.ActualHeight);
                    tmpMargin.Left = wholeSpeechBubblePoint.X;
                    tmpMargin.Top = wholeSpeechBubblePoint.Y;
                    this.xAmplitudeHandle_Whole.IsMouseOverHandle = true;
                    break;
            }
            // The bubble is shown at whichever position the switch left in tmpMargin.
            this.xHandleValue.Show(tmpMargin);
        }
        /// <summary>
        /// Hides the three amplitude handles and the shared value bubble.
        /// </summary>
        public void HideAmplitudeHandle()
        {
            this.xAmplitudeHandle_Whole.Hide();
            this.xAmplitudeHandle_Start.Hide();
            this.xAmplitudeHandle_End.Hide();
            this.xHandleValue.Hide();
        }

        /// <summary>
        /// Uses the same width thresholds as the vibrato check, with HandleHorizontalLimit deciding
        /// between all three handles and Whole alone. A null view model or note gives AllHidden.
        /// </summary>
        public AmplitudeHandleDrawState CheckAmplitudeHandleDrawState(WIVSMNote note)
        {
            if (this.MusicalEditorVM == null || note == null)
            {
                return AmplitudeHandleDrawState.AllHidden;
            }

            double noteWidth = this.MusicalEditorVM.CalcTickToViewPosition(note.AbsEndTick) - this.MusicalEditorVM.CalcTickToViewPosition(note.AbsPosTick);
            if (noteWidth < Ralleria.VOCALOID.Design.UI.Note.editHandleDiameter)
            {
                return AmplitudeHandleDrawState.AllHidden;
            }

            // At this point the width is at least editHandleDiameter, so only this limit separates
            // AllShown from ShowWhole.
            if (noteWidth >= UIAmplitudeHandle.HandleHorizontalLimit)
            {
                return AmplitudeHandleDrawState.AllShown;
            }

            return AmplitudeHandleDrawState.ShowWhole;
        }

        /// <summary>
        /// Each boundary line decides its own highlight from the cursor position; children that are
        /// not boundary lines fail the as cast and are skipped.
        /// </summary>
        public void UpdatePhonemeTimingHighlight(Point mouseCursorPosition)
        {
            for (int i = 0; i < this.xPhonemeTimingBoundaryLineCanvas.VirtualChildren.Count; i++)
            {
                UIPhonemeTimingBoundaryLine id = this.xPhonemeTimingBoundaryLineCanvas.VirtualChildren[i] as UIPhonemeTimingBoundaryLine;
                if (id != null) {
                    id.SetHighlight(mouseCursorPosition);
                }
            }
        }

        /// <summary>
        /// Turns off the highlight on every boundary line and calls InvalidateVisual on each, so
        /// the cleared state is redrawn.
        /// </summary>
        public void ClearPhonemeTimingHighlight()
        {
            for (int i = 0; i < this.xPhonemeTimingBoundaryLineCanvas.VirtualChildren.Count; i++)
            {
                UIPhonemeTimingBoundaryLine id = this.xPhonemeTimingBoundaryLineCanvas.VirtualChildren[i] as UIPhonemeTimingBoundaryLine;
                if (id != null)
                {
                    id.IsHighlight = false;
                    id.InvalidateVisual();
                }
            }
        }

        /// <summary>
        /// Rebuilds the nominee canvas as a chain of pitch points drawn with the editing pen. A
        /// null list leaves the canvas untouched, while an empty list leaves it with no pitch
        /// points after ClearNominees.
        /// </summary>
        public void UpdateEditPitchCurve(List<Point> points)
        {
            if (points == null)
            {
                return;
            }
            this.ClearNominees();

            // Each point links to the one before it so a segment can be drawn from its
            // predecessor; the first point gets null.
            UINomineePitchPoint previousPoint = null;
            for (int i = 0; i < points.Count; i++)
            {
                var nominee = new UINomineePitchPoint { Point = points[i], PitchCurvePen = penEditingPitchCurve, PreviousPitchPoint = previousPoint };
                xNomineeCanvas.Children.Add(nominee);
                previousPoint = nominee;
            }
            // One invalidation after all points are added, rather than one per point.
            xNomineeCanvas.InvalidateVisual();
        }

        /// <summary>
        /// Starts an erase selection as a zero-width rectangle at pt.X that spans the full view
        /// height. It must be made Visible here, because UpdateErasePitchCurve only resizes a
        /// visible rectangle.
        /// </summary>
        public void BeginErasePitchCurve(Point pt)
        {
            //erase points
            tmpMargin.Left = pt.X;
            tmpMargin.Top = 0;
            tmpMargin.Right = 0;
            tmpMargin.Bottom = 0;
            this.xErasePitchRectangle.Margin = tmpMargin;
            this.xErasePitchRectangle.Width = 0;
            this.xErasePitchRectangle.Height = ActualHeight;
            xErasePitchRectangle.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Keeps the rectangle between the start and current x whichever way the drag goes. A start
        /// of 200 and a current position of 150 give Left 150 and Width 50; a current position of
        /// 260 gives Left 200 and Width 60.
        /// </summary>
        public void UpdateErasePitchCurve(Point pt, Point ptStart)
        {
            // Calls made after EndErasePitchCurve find the rectangle Hidden and do nothing.
            if (this.xErasePitchRectangle.Visibility == Visibility.Visible)
            {
                if (0 <= (pt.X - ptStart.X))
                {
                    tmpMargin.Left = ptStart.X;
                    tmpMargin.Top = 0;
                    tmpMargin.Right = 0;
                    tmpMargin.Bottom = 0;
                    this.xErasePitchRectangle.Margin = tmpMargin;
                    this.xErasePitchRectangle.Width = pt.X - ptStart.X;
                    this.xErasePitchRectangle.Height = ActualHeight;
                }
                else
                {
                    tmpMargin.Left = pt.X;
                    tmpMargin.Top = 0;
                    tmpMargin.Right = 0;
                    tmpMargin.Bottom = 0;
                    this.xErasePitchRectangle.Margin = tmpMargin;
                    this.xErasePitchRectangle.Width = ptStart.X - pt.X;
                    this.xErasePitchRectangle.Height = ActualHeight;
                }
            }
        }

        /// <summary>
        /// Ending a pencil stroke needs no overlay cleanup, only a recomputed pitch curve.
        /// </summary>
        public void EndPencilPitchCurve()
        {
            UpdatePitchCurve();
        }

        /// <summary>
        /// The rectangle is collapsed and set to Hidden before the curve is recomputed, which also
        /// makes later UpdateErasePitchCurve calls no-ops until the next Begin.
        /// </summary>
        public void EndErasePitchCurve()
        {
            this.xErasePitchRectangle.Width = 0;
            this.xErasePitchRectangle.Height = 0;
            this.xErasePitchRectangle.Visibility = Visibility.Hidden;

            UpdatePitchCurve();
        }

        /// <summary>
        /// Linear search of the active track's virtual children for the UI element whose Note
        /// equals the given note. Returns the first match, or null for a null note or when there is
        /// no match.
        /// </summary>
        public UINoteBase GetUINote(WIVSMNote note)
        {
            if (note == null)
            {
                return null;
            }
            foreach (var v in xNoteInsideActiveTrackCanvas.VirtualChildren)
            {
                UINoteBase uiNote = v as UINoteBase;
                if (uiNote != null && uiNote.Note != null && uiNote.Note.Equals(note))
                {
                    return uiNote;
                }
            }
            return null;
        }

        /// <summary>
        /// Splits nominee notes, in canvas order, into runs of consecutive entries whose Note has
        /// the same parent part. Runs are not merged: parts A, A, B, A give [[A, A], [B], [A]].
        /// Children that are not nominee notes, or that have no note, are skipped.
        /// </summary>
        public List<List<UINomineeNote>> GetNomineeNoteLists()
        {
            List<List<UINomineeNote>> allNominees = new List<List<UINomineeNote>>();
            List<UINomineeNote> nominees = new List<UINomineeNote>();
            foreach (object obj in xNomineeCanvas.Children)
            {
                UINomineeNote nominee = obj as UINomineeNote;
                if (nominee != null && nominee.Note != null)
                {
                    if (nominees.Count > 0)
                    {
                        // A run is compared by its first entry's part. While that part is null,
                        // later nominees are not added to the run.
                        WIVSMMidiPart part = nominees[0].Note?.Parent;
                        if (part != null)
                        {
                            // A different part closes the current run and starts a new one with
                            // this nominee.
                            if (!part.Equals(nominee.Note?.Parent))
                            {
                                allNominees.Add(nominees);
                                nominees = new List<UINomineeNote>();
                            }
                            nominees.Add(nominee);
                        }
                    }
                    else
                    {
                        nominees.Add(nominee);
                    }
                }
            }
            // Adds the last open run; with no qualifying nominees the result is an empty outer
            // list.
            if (nominees.Count > 0)
            {
                allNominees.Add(nominees);
            }
            return allNominees;
        }
    }
}
