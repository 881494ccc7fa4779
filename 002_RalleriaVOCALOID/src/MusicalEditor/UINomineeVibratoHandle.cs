/*
 * Shows a floating vibrato-edit handle in one of several modes chosen by Type. Rate and depth
 * modes work like the pitch handle: Show sets vertical clamp bounds, Redraw moves the handle
 * within them, and the offset methods turn vertical cursor travel into integer value changes.
 * Duration mode instead tracks the cursor horizontally along the note. CalcVibratoDurationRatio
 * and CalcHandlePosition map a cursor X to a fraction of the note and a pixel offset, which Show,
 * Redraw and OnRender share. Hide clears all per-drag state.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Ralleria.VOCALOID.Design.UI;

namespace Ralleria.VOCALOID.MusicalEditor
{
    public class UINomineeVibratoHandle : UIVibratoHandle
    {
        /// <summary>
        /// Latest cursor position for Duration mode; Show and OnRender derive the handle's X from
        /// it, and Redraw updates it.
        /// </summary>
        public Point CursorPoint { get; set; }
        /// <summary>
        /// Subtracted from the cursor X in CalcVibratoDurationRatio before the cursor is measured
        /// against the note start.
        /// </summary>
        public double CursorOffsetX { get; set; }
        /// <summary>
        /// Lifts the drawn circle of the vertical modes above its layout position; Duration ignores
        /// it.
        /// </summary>
        public double CursorOffsetY { get; set; }
        /// <summary>
        /// Checkpoint for the offset methods: once set, travel is measured from it and added to
        /// LastCalculatedOffset rather than being measured from startMargin.Top.
        /// </summary>
        public double? LastCalculatedCursorY { get; set; }
        public int LastCalculatedOffset { get; set; }

        private Rect tmpRect;
        private Point tmpPoint;
        /// <summary>
        /// Bottom corners of the Duration shape, refilled on every render and passed to PolyLineTo.
        /// </summary>
        private readonly Point[] tmpPoints = new Point[2];
        private Thickness tmpMargin;
        /// <summary>
        /// Clamp bounds for Margin.Top in the vertical modes, set by Show.
        /// </summary>
        private double minTop;
        private double maxTop;
        private Thickness startMargin;

        protected override void OnRender(DrawingContext drawingContext)
        {
            if (drawingContext is null)
            {
                return;
            }
            else if (Type == VibratoHandleType.None)
            {
                return;
            }
            else if (Visibility != Visibility.Visible)
            {
                return;
            }

            tmpRect = RenderHandleRect();
            // Types outside the listed cases draw nothing.
            switch (Type)
            {
                default:
                    return;

                case VibratoHandleType.Rate:
                case VibratoHandleType.Depth:
                case VibratoHandleType.LeadingDepth:
                case VibratoHandleType.FollowingDepth:
                    // 手元の編集ハンドルの描画
                    tmpPoint.X = tmpRect.Left + Ralleria.VOCALOID.Design.UI.Note.editHandleRadius;
                    tmpPoint.Y = tmpRect.Top + Ralleria.VOCALOID.Design.UI.Note.editHandleRadius - CursorOffsetY;
                    if (IsDraggingHandle)
                    {
                        drawingContext.DrawEllipse(
                            DraggingHandleFillBrush, DraggingHandleFramePen,
                            tmpPoint, Ralleria.VOCALOID.Design.UI.Note.editHandleRadius, Ralleria.VOCALOID.Design.UI.Note.editHandleRadius);
                    }
                    else if (IsMouseOverHandle)
                    {
                        drawingContext.DrawEllipse(
                            MouseOverHandleFillBrush, MouseOverHandleFramePen,
                            tmpPoint, Ralleria.VOCALOID.Design.UI.Note.editHandleRadius, Ralleria.VOCALOID.Design.UI.Note.editHandleRadius);
                    }
                    else
                    {
                        drawingContext.DrawEllipse(
                            HandleFillBrush, null,
                            tmpPoint, Ralleria.VOCALOID.Design.UI.Note.editHandleRadius, Ralleria.VOCALOID.Design.UI.Note.editHandleRadius);
                    }
                    break;

                case VibratoHandleType.Duration:
                    // 手元の編集ハンドルの描画
                    var vm = MusicalEditorVM;
                    if (vm is not null && Note is not null)
                    {
                        // Note edges in view coordinates, compared with the shape's base so the
                        // base stays between the note's start and end.
                        var noteStart = vm.CalcTickToViewPosition(Note.AbsPosTick);
                        var noteEnd = vm.CalcTickToViewPosition(Note.AbsEndTick);

                        // cursorX is the handle's pixel offset from the note start, the same value
                        // Show and Redraw add to Margin.Left, so local X zero sits at that point.
                        var cursorX = CalcHandlePosition(CursorPoint.X);
                        var left = noteStart + cursorX - Ralleria.VOCALOID.Design.UI.Note.editHandleRadius;
                        var right = noteStart + cursorX + Ralleria.VOCALOID.Design.UI.Note.editHandleRadius;

                        // ハンドルの形状を作る
                        var geo = new StreamGeometry();
                        using (var geoContext = geo.Open())
                        {
                            tmpPoint.X = tmpRect.Left + Ralleria.VOCALOID.Design.UI.Note.editHandleRadius;
                            tmpPoint.Y = tmpRect.Top;
                            // The apex is the top centre of the rect, which is local X zero
                            // because the Duration rect starts at minus the radius. The figure is
                            // filled and closed, giving a triangle.
                            geoContext.BeginFigure(tmpPoint, true, true);
                            // Near the note start, the base runs from the note start (local
                            // -cursorX) one diameter to the right. The apex stays at the cursor,
                            // so the triangle leans instead of sticking out to the left.
                            if (left < noteStart)
                            {
                                tmpPoint.X = -cursorX;
                                tmpPoint.Y = tmpRect.Bottom;
                                tmpPoints[0] = tmpPoint;

                                tmpPoint.X = Ralleria.VOCALOID.Design.UI.Note.editHandleDiameter - cursorX;
                                tmpPoints[1] = tmpPoint;
                            }
                            else if (noteEnd <= right)
                            {
                                // Near the note end, the base is moved so its right corner lands
                                // NoteWidth past the note start. For example, NoteWidth 100,
                                // diameter 10 and cursorX 98 give noteRight 8 and a base from -8
                                // to 2, that is 90 to 100 past the note start.
                                var noteRight = Ralleria.VOCALOID.Design.UI.Note.editHandleDiameter - ((int)NoteWidth - cursorX);
                                tmpPoint.X = -noteRight;
                                tmpPoint.Y = tmpRect.Bottom;
                                tmpPoints[0] = tmpPoint;

                                tmpPoint.X = Ralleria.VOCALOID.Design.UI.Note.editHandleDiameter - noteRight;
                                tmpPoints[1] = tmpPoint;
                            }
                            else
                            {
                                // Otherwise the base is the rect's own bottom edge, centred under
                                // the apex.
                                tmpPoints[0] = tmpRect.BottomLeft;
                                tmpPoints[1] = tmpRect.BottomRight;
                            }
                            geoContext.PolyLineTo(tmpPoints, true, true);
                        }
                        // Freezing makes the geometry unmodifiable before it is handed to
                        // DrawGeometry.
                        geo.Freeze();

                        if (IsDraggingHandle)
                        {
                            drawingContext.DrawGeometry(
                                DraggingHandleFillBrush, DraggingHandleFramePen, geo);
                        }
                        else if (IsMouseOverHandle)
                        {
                            drawingContext.DrawGeometry(
                                MouseOverHandleFillBrush, MouseOverHandleFramePen, geo);
                        }
                        else
                        {
                            drawingContext.DrawGeometry(
                                HandleFillBrush, null, geo);
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Places a diameter-sized square relative to the note's top-left. Rate and LeadingDepth
        /// sit at the left edge and Depth and FollowingDepth at the right, all above the note; the
        /// leading/following pair is pushed further up by editHandleSecondLowVerticalOffset times
        /// the margin. Duration sits below the note, centred on local X zero, and None leaves the
        /// square at the origin.
        /// </summary>
        protected override Rect RenderHandleRect()
        {
            var rect = new Rect
            {
                Width = Ralleria.VOCALOID.Design.UI.Note.editHandleDiameter,
                Height = Ralleria.VOCALOID.Design.UI.Note.editHandleDiameter,
            };

            switch (Type)
            {
                case VibratoHandleType.Rate:
                    rect.X = 0;
                    rect.Y = -(Ralleria.VOCALOID.Design.UI.Note.editHandleDiameter + Ralleria.VOCALOID.Design.UI.Note.editHandleHorizontalMargin);
                    break;

                case VibratoHandleType.Duration:
                    rect.X = -Ralleria.VOCALOID.Design.UI.Note.editHandleRadius;
                    rect.Y = NoteHeight + Ralleria.VOCALOID.Design.UI.Note.editHandleHorizontalMargin;
                    break;

                case VibratoHandleType.Depth:
                    rect.X = NoteWidth - Ralleria.VOCALOID.Design.UI.Note.editHandleDiameter;
                    rect.Y = -(Ralleria.VOCALOID.Design.UI.Note.editHandleDiameter + Ralleria.VOCALOID.Design.UI.Note.editHandleHorizontalMargin);
                    break;

                case VibratoHandleType.LeadingDepth:
                    rect.X = 0;
                    rect.Y = -(Ralleria.VOCALOID.Design.UI.Note.editHandleDiameter + Ralleria.VOCALOID.Design.UI.Note.editHandleHorizontalMargin * Ralleria.VOCALOID.Design.UI.Note.editHandleSecondLowVerticalOffset);
                    break;

                case VibratoHandleType.FollowingDepth:
                    rect.X = NoteWidth - Ralleria.VOCALOID.Design.UI.Note.editHandleDiameter;
                    rect.Y = -(Ralleria.VOCALOID.Design.UI.Note.editHandleDiameter + Ralleria.VOCALOID.Design.UI.Note.editHandleHorizontalMargin * Ralleria.VOCALOID.Design.UI.Note.editHandleSecondLowVerticalOffset);
                    break;
            }
            return rect;
        }

        public override void Show(Thickness margin, Ralleria.VOCALOID.VSM.WIVSMNote note, double noteWidth, double noteHeight, double value = 0)
        {
            Note = note;
            NoteWidth = noteWidth;
            NoteHeight = noteHeight;

            // The vertical range uses nomineeEditHandlePixelPerValue alone, without the display
            // coefficient the pitch handle applies, and each type has its own maximum.
            switch (Type)
            {
                case VibratoHandleType.Rate:
                    minTop = margin.Top - (Ralleria.VOCALOID.Design.UI.Note.maxVibratoRateHandleValue - value) * Ralleria.VOCALOID.Design.UI.Note.nomineeEditHandlePixelPerValue;
                    maxTop = margin.Top + value * Ralleria.VOCALOID.Design.UI.Note.nomineeEditHandlePixelPerValue;
                    break;

                case VibratoHandleType.Depth:
                    minTop = margin.Top - (Ralleria.VOCALOID.Design.UI.Note.maxVibratoDepthHandleValue - value) * Ralleria.VOCALOID.Design.UI.Note.nomineeEditHandlePixelPerValue;
                    maxTop = margin.Top + value * Ralleria.VOCALOID.Design.UI.Note.nomineeEditHandlePixelPerValue;
                    break;

                case VibratoHandleType.LeadingDepth:
                case VibratoHandleType.FollowingDepth:
                    minTop = margin.Top - (Ralleria.VOCALOID.Design.UI.Note.maxAiVibratoDepthHandleValue - value) * Ralleria.VOCALOID.Design.UI.Note.nomineeEditHandlePixelPerValue;
                    maxTop = margin.Top + value * Ralleria.VOCALOID.Design.UI.Note.nomineeEditHandlePixelPerValue;
                    break;

                case VibratoHandleType.Duration:
                    // CalcHandlePosition reads Note, NoteWidth, CursorPoint and CursorOffsetX, so
                    // Note and NoteWidth must be assigned above first, and the caller must set the
                    // cursor fields beforehand. Without a Note it returns 0.
                    margin.Left = margin.Left + CalcHandlePosition(CursorPoint.X);
                    break;
            }

            Margin = margin;
            // Stored after the Duration shift, so the anchor includes the handle's horizontal
            // offset.
            startMargin = margin;
            Visibility = Visibility.Visible;
            InvalidateVisual();
        }

        public void Redraw(Ralleria.VOCALOID.VSM.WIVSMNote note, Point mouseCursorPosition)
        {
            tmpMargin = Margin;

            switch (Type)
            {
                case VibratoHandleType.Rate:
                case VibratoHandleType.Depth:
                case VibratoHandleType.LeadingDepth:
                case VibratoHandleType.FollowingDepth:
                    // Clamped into [minTop, maxTop]; only Top changes.
                    tmpMargin.Top = Math.Min(maxTop, Math.Max(minTop, mouseCursorPosition.Y));
                    break;

                case VibratoHandleType.Duration:
                    var vm = MusicalEditorVM;
                    // If the view model or note is missing, Margin.Left and CursorPoint stay
                    // unchanged, but the visual is still invalidated.
                    if (vm is not null && note is not null)
                    {
                        var noteStart = vm.CalcTickToViewPosition(note.AbsPosTick);
                        // noteStart comes from the note passed in, while CalcHandlePosition reads
                        // the Note property set by Show.
                        tmpMargin.Left = noteStart + CalcHandlePosition(mouseCursorPosition.X);
                        // Stored so the next render builds the shape at this same position.
                        CursorPoint = mouseCursorPosition;
                    }
                    break;
            }

            Margin = tmpMargin;
            InvalidateVisual();
        }

        public override void Hide()
        {
            Type = VibratoHandleType.None;
            Margin = HideMargin;
            Note = null;
            NoteWidth = 0;
            NoteHeight = 0;
            Visibility = Visibility.Hidden;
            // Clearing the checkpoint makes the next offset calculation start from startMargin
            // again.
            LastCalculatedCursorY = default(double?);
            LastCalculatedOffset = 0;

            InvalidateVisual();
        }

        /// <summary>
        /// Takes the cursor's rise since the checkpoint or startMargin.Top, multiplies it by the
        /// pixel scale, and adds it to LastCalculatedOffset. The int cast truncates toward zero, so
        /// a 7-pixel rise at scale 0.5 adds 3. CalcVibratoDepthOffset computes the same way.
        /// </summary>
        public int CalcVibratoRateOffset(double y)
        {
                    var handlePixelPerValue = (Keyboard.Modifiers & ModifierKeys.Control) != 0 ?
                Ralleria.VOCALOID.Design.UI.Note.nomineeEditHandlePixelPerValueForMinorAdjustment :
                Ralleria.VOCALOID.Design.UI.Note.nomineeEditHandlePixelPerValue;

            var cursorOffsetY = LastCalculatedCursorY != null ? LastCalculatedCursorY - y : startMargin.Top - y;
            return LastCalculatedOffset + (int)(cursorOffsetY * handlePixelPerValue);
        }

        /// <summary>
        /// Maps the cursor's position along the note to the share of the note lying after it. For
        /// example, noteStart 200, NoteWidth 100, CursorOffsetX 10 and cursorX 230 give 0.2 along
        /// the note and a return of 0.8. Positions before or past the note clamp to a return of 1
        /// or 0, and a missing note or view model returns 0.
        /// </summary>
        public double CalcVibratoDurationRatio(Ralleria.VOCALOID.VSM.WIVSMNote note, double cursorX)
        {
            var vm = MusicalEditorVM;
            if (note is null || vm is null)
            {
                return 0;
            }

            var noteStart = vm.CalcTickToViewPosition(note.AbsPosTick);
            var durationEndRatio = Math.Clamp((cursorX - CursorOffsetX - noteStart) / NoteWidth, 0.0, 1.0d);
            return GetDurationRatioFromDurationStartRatio(durationEndRatio);
        }

        /// <summary>
        /// Both conversions are the same 1 - x map, so each undoes the other.
        /// </summary>
        public static double GetDurationStartRatioFromDurationRatio(double durationRatio)
        {
            return (1 - durationRatio);
        }
        public static double GetDurationRatioFromDurationStartRatio(double durationStartRatio)
        {
            return (1 - durationStartRatio);
        }

        public int CalcVibratoDepthOffset(double y)
        {
                    var handlePixelPerValue = (Keyboard.Modifiers & ModifierKeys.Control) != 0 ?
                Ralleria.VOCALOID.Design.UI.Note.nomineeEditHandlePixelPerValueForMinorAdjustment :
                Ralleria.VOCALOID.Design.UI.Note.nomineeEditHandlePixelPerValue;

            var cursorOffsetY = LastCalculatedCursorY != null ? LastCalculatedCursorY - y : startMargin.Top - y;
            return LastCalculatedOffset + (int)(cursorOffsetY * handlePixelPerValue);
        }

        /// <summary>
        /// The two conversions cancel, so the result is the clamped fraction along the note times
        /// NoteWidth, truncated to whole pixels; the example above gives 20. A result between 0 and
        /// NoteWidth is used as the pixel offset from the note start.
        /// </summary>
        public int CalcHandlePosition(double cursorX)
        {
            if (Note is null)
            {
                return 0;
            }

            var durationStartRatio = GetDurationStartRatioFromDurationRatio(CalcVibratoDurationRatio(Note, cursorX));
            int handlePositionX = (int)(NoteWidth * durationStartRatio);

            return handlePositionX;
        }
    }
}
