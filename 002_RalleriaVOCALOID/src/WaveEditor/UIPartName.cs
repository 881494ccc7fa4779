/*
 * Draws a part's name as one line of text at a fixed inset from the control's top-left corner. The
 * name is shortened with an ellipsis when it is too wide, and it is not drawn at all when the
 * control is too narrow. The caller supplies the FormattedText and font size, and each render
 * changes that object's size, width limit and trimming.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.WaveEditor
{
    public class UIPartName : UIControl
    {
        private Point tmpPt = new();

        private const double partNameOffsetX = 4.0;
        private const double partNameOffsetY = 1.0;
        private const double partNameEndMargin = 5.0;
        private const double partNameDisplayLimitWidth = 12.0;

        public VSMAbsTick AbsPosTick { get; set; }
        public VSMRelTick DurationTick { get; set; }

        public FormattedText FormattedName { get; set; }
        public double PartNameFontSize { get; set; }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            if (drawingContext == null) return;
            if (FormattedName is null) return;

            FormattedName.SetFontSize(PartNameFontSize);

            FormattedName.MaxTextWidth = Math.Max(Width - partNameOffsetX - partNameEndMargin, 0);
            FormattedName.MaxLineCount = 1;

            // Measuring with trimming off and then on shows whether the text would be cut, because
            // the two widths differ only when the ellipsis was applied.
            FormattedName.Trimming = TextTrimming.None;
            double beforeWidth = FormattedName.Width;
            FormattedName.Trimming = TextTrimming.CharacterEllipsis;
            double afterWidth = FormattedName.Width;
            if (beforeWidth != afterWidth)
            {
                // A shortened name is drawn only when its ellipsized width is over 12 pixels and
                // fits the control, so a lone ellipsis on a tiny part is skipped.
                if (partNameDisplayLimitWidth < FormattedName.Width && FormattedName.Width <= Width)
                {
                    tmpPt.X = partNameOffsetX;
                    tmpPt.Y = partNameOffsetY;
                    drawingContext.DrawText(FormattedName, tmpPt);
                }
            }
            else if (beforeWidth <= Width)
            {
                FormattedName.Trimming = TextTrimming.None;
                tmpPt.X = partNameOffsetX;
                tmpPt.Y = partNameOffsetY;
                drawingContext.DrawText(FormattedName, tmpPt);
            }
        }
    }
}
