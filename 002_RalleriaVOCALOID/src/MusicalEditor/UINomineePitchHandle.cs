/*
 * Shows a floating pitch-edit handle that follows a vertical drag. Show anchors it at a margin and
 * works out how far it may travel up and down from the current value. Redraw moves it within those
 * bounds, and CalcHandleOffsetY turns the cursor's vertical travel into a value change. Hide
 * clears the note, sizes and stored offsets, so Show must run again before Redraw or
 * CalcHandleOffsetY give meaningful results.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Ralleria.VOCALOID.Design.UI;

namespace Ralleria.VOCALOID.MusicalEditor
{
    public class UINomineePitchHandle : UIPitchHandle
    {
        public double CursorOffsetY { get; set; }

        private Rect tmpRect;
        private Point tmpPoint;
        private Thickness tmpMargin;
        /// <summary>
        /// Lowest and highest Margin.Top the handle may take; Show sets them from the current value
        /// and Redraw clamps to them.
        /// </summary>
        private double minTop;
        private double maxTop;

        protected override void OnRender(DrawingContext drawingContext)
        {
            if (drawingContext is null)
            {
                return;
            }
            else if (Type == PitchHandleType.None)
            {
                return;
            }
            else if (Visibility != Visibility.Visible)
            {
                return;
            }

            tmpRect = RenderHandleRect();

            // 手元の編集ハンドルの描画
            tmpPoint.X = tmpRect.Left + Ralleria.VOCALOID.Design.UI.Note.editHandleRadius;
            tmpPoint.Y = tmpRect.Top + Ralleria.VOCALOID.Design.UI.Note.editHandleRadius - CursorOffsetY;
            // Dragging takes precedence over hover. The idle branch passes a null pen, so that
            // circle has no outline; all three use editHandleRadius, unlike the base class.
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
        }

        /// <summary>
        /// Checkpoint for CalcHandleOffsetY: once LastCalculatedCursorY is set, travel is measured
        /// from it and added to LastCalculatedOffset instead of being measured from
        /// startMargin.Top. Hide resets both.
        /// </summary>
        public double? LastCalculatedCursorY { get; set; }
        public float LastCalculatedOffset { get; set; }


        private Thickness startMargin;


        public override void Show(Thickness margin, Ralleria.VOCALOID.VSM.WIVSMNote note, double noteWidth, double noteHeight, double value)
        {
            Margin = margin;
            startMargin = margin;

            Note = note;
            NoteWidth = noteWidth;
            NoteHeight = noteHeight;

            // The room above is the headroom to maxPitchHandleValue and the room below is the
            // value itself, both scaled by the same two factors. For example, Top 100, value 2,
            // maximum 10 and a combined factor of 5 give minTop 60 and maxTop 110.
            minTop = margin.Top - (Ralleria.VOCALOID.Design.UI.Note.maxPitchHandleValue - value) * Ralleria.VOCALOID.Design.UI.Note.nomineeEditHandleDisplayValueCoef * Ralleria.VOCALOID.Design.UI.Note.nomineeEditHandlePixelPerValue;
            maxTop = margin.Top + value * Ralleria.VOCALOID.Design.UI.Note.nomineeEditHandleDisplayValueCoef * Ralleria.VOCALOID.Design.UI.Note.nomineeEditHandlePixelPerValue;

            Visibility = Visibility.Visible;
            InvalidateVisual();
        }

        public void Redraw(double y)
        {
            tmpMargin = Margin;
            // Only Top changes; Left stays as Show set it.
            tmpMargin.Top = Math.Min(maxTop, Math.Max(minTop, y));

            Margin = tmpMargin;
            InvalidateVisual();
        }

        public override void Hide()
        {
            Type = PitchHandleType.None;
            Margin = HideMargin;
            Note = null;
            NoteWidth = 0;
            NoteHeight = 0;
            Visibility = Visibility.Hidden;
            LastCalculatedCursorY = default(double?);
            LastCalculatedOffset = 0;

            InvalidateVisual();
        }

        public float CalcHandleOffsetY(double y)
        {
            // Ctrl is read at the moment of each call, so pressing or releasing it mid-drag
            // changes the scale for later calls.
            var handlePixelPerValue = (Keyboard.Modifiers & ModifierKeys.Control) != 0 ?
                Ralleria.VOCALOID.Design.UI.Note.nomineeEditHandlePixelPerValueForMinorAdjustment :
                Ralleria.VOCALOID.Design.UI.Note.nomineeEditHandlePixelPerValue;

            // Positive when the cursor is above the reference point, so dragging upward raises the
            // result. For example, startMargin.Top 100, y 90 and no checkpoint give 10 pixels,
            // which are then multiplied by the scale and divided by the display coefficient.
            var cursorOffsetY = LastCalculatedCursorY != null ? LastCalculatedCursorY - y : startMargin.Top - y;
            return LastCalculatedOffset + (float)((cursorOffsetY * handlePixelPerValue) / Ralleria.VOCALOID.Design.UI.Note.nomineeEditHandleDisplayValueCoef);
        }
    }
}
