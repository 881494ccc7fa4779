/*
 * Defines a pitch-edit handle drawn as a small circle at a fixed spot around a note, chosen by
 * Type. RenderHandleRect gives that spot in the note's local pixels, and OnRender draws a circle
 * centred in it, styled by drag and hover state. HitTestHandleRect reuses the same rect but
 * converts its horizontal extent to ticks. HandleTypeName supplies the localized label for each
 * type.
 */
using System.Windows;
using System.Windows.Media;
using Ralleria.VOCALOID.Design.UI;
using Ralleria.VOCALOID.Properties;

namespace Ralleria.VOCALOID.MusicalEditor
{
    public class UIPitchHandle : UIEditHandleBase
    {
        /// <summary>
        /// Three handle diameters; nothing in this class reads it.
        /// </summary>
        public static readonly double HandleHorizontalLimit = Ralleria.VOCALOID.Design.UI.Note.editHandleDiameter * 3;

        public PitchHandleType Type { get; set; }

        /// <summary>
        /// Returns the localized display name for a handle type; None and any unlisted value give
        /// an empty string.
        /// </summary>
        public static string HandleTypeName(PitchHandleType type)
        {
            switch (type)
            {
                case PitchHandleType.Fine:
                    return Properties.Resources.EditHandle_PitchFine_DisplayName;
                case PitchHandleType.DriftStart:
                    return Properties.Resources.EditHandle_PitchDriftStart_DisplayName;
                case PitchHandleType.DriftEnd:
                    return Properties.Resources.EditHandle_PitchDriftEnd_DisplayName;
                case PitchHandleType.ScalingOrigin:
                    return Properties.Resources.EditHandle_PitchScalingOrigin_DisplayName;
                case PitchHandleType.TransitionStart:
                    return Properties.Resources.EditHandle_PitchTransitionStart_DisplayName;
                case PitchHandleType.TransitionEnd:
                    return Properties.Resources.EditHandle_PitchTransitionEnd_DisplayName;
                default:
                    return string.Empty;
            }
        }

        private Rect tmpRect;
        private Point tmpPoint;
        /// <summary>
        /// Nothing is drawn without a context, for type None, or while the handle is not visible.
        /// </summary>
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
            tmpPoint.Y = tmpRect.Top + Ralleria.VOCALOID.Design.UI.Note.editHandleRadius;
                        if (IsDraggingHandle)
            {
                drawingContext.DrawEllipse(
                    DraggingHandleFillBrush, DraggingHandleFramePen,
                    tmpPoint, Ralleria.VOCALOID.Design.UI.Note.editHandleDrawRadius, Ralleria.VOCALOID.Design.UI.Note.editHandleDrawRadius);
            }
            else if (IsMouseOverHandle)
            {
                drawingContext.DrawEllipse(
                    MouseOverHandleFillBrush, MouseOverHandleFramePen,
                    tmpPoint, Ralleria.VOCALOID.Design.UI.Note.editHandleDrawRadius, Ralleria.VOCALOID.Design.UI.Note.editHandleDrawRadius);
            }
            else
            {
                drawingContext.DrawEllipse(
                    HandleFillBrush, null,
                    tmpPoint, Ralleria.VOCALOID.Design.UI.Note.editHandleDrawRadius, Ralleria.VOCALOID.Design.UI.Note.editHandleDrawRadius);
            }
        }



        /// <summary>
        /// The note's top-left is the origin, and the square is always one diameter across. Fine
        /// and ScalingOrigin are centred on the note, the Start types sit at its left edge and the
        /// End types at its right. Fine and the Transition types sit above the note; the Drift
        /// types and ScalingOrigin sit below it.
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
                case PitchHandleType.Fine:
                    rect.X = NoteWidth / 2 - Ralleria.VOCALOID.Design.UI.Note.editHandleRadius;
                    // Above-the-note handles end editHandleHorizontalMargin above the note's top
                    // edge, and below-the-note handles start that far below its bottom edge.
                    rect.Y = -(Ralleria.VOCALOID.Design.UI.Note.editHandleDiameter + Ralleria.VOCALOID.Design.UI.Note.editHandleHorizontalMargin);
                    break;

                case PitchHandleType.DriftStart:
                    rect.X = 0;
                    rect.Y = NoteHeight + Ralleria.VOCALOID.Design.UI.Note.editHandleHorizontalMargin;
                    break;

                case PitchHandleType.DriftEnd:
                    rect.X = NoteWidth - Ralleria.VOCALOID.Design.UI.Note.editHandleDiameter;
                    rect.Y = NoteHeight + Ralleria.VOCALOID.Design.UI.Note.editHandleHorizontalMargin;
                    break;

                case PitchHandleType.ScalingOrigin:
                    rect.X = NoteWidth / 2 - Ralleria.VOCALOID.Design.UI.Note.editHandleRadius;
                    rect.Y = NoteHeight + Ralleria.VOCALOID.Design.UI.Note.editHandleHorizontalMargin;
                    break;

                case PitchHandleType.TransitionStart:
                    rect.X = 0;
                    rect.Y = -(Ralleria.VOCALOID.Design.UI.Note.editHandleDiameter + Ralleria.VOCALOID.Design.UI.Note.editHandleHorizontalMargin);
                    break;

                case PitchHandleType.TransitionEnd:
                    rect.X = NoteWidth - Ralleria.VOCALOID.Design.UI.Note.editHandleDiameter;
                    rect.Y = -(Ralleria.VOCALOID.Design.UI.Note.editHandleDiameter + Ralleria.VOCALOID.Design.UI.Note.editHandleHorizontalMargin);
                    break;
                    
                // 見逃し防止のため明示した
                case PitchHandleType.None:
                    break;
            }

            return rect;
        }

        protected override Rect HitTestHandleRect()
        {
            // NOTE: headとtailのピッチハンドル全体はtickで管理。ハンドル単位は指定しない
            var rect = RenderHandleRect();
            // The left and right edges, in view pixels including Margin.Left, are converted to
            // ticks without quantizing, so the hit span is not snapped to a grid.
            var left = CalcViewPositionToTick(rect.X + Margin.Left, QuantizeStrategy.None);
            var right = CalcViewPositionToTick(rect.X + Margin.Left + rect.Width, QuantizeStrategy.None);
            rect.X = left.Value;
            rect.Width = right.Value - left.Value;
            // The rect mixes units: X and Width are now ticks, while Y and Height stay in pixels,
            // with Y shifted by Margin.Top.
            rect.Y = rect.Y + Margin.Top;
            return rect;
        }
    }
}
