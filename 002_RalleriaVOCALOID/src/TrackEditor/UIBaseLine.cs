/*
 * Draws a one-pixel horizontal line across the visible width of a scroll viewer, at the height
 * that Default takes within the Minimum to Maximum range.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Ralleria.VOCALOID.TrackEditor
{
    public class UIBaseLine : Control
    {
        private Rect tmpRect;
        private const double breakPointHeight = 5;

        public ScrollViewer SV { get; set; }

        public int Default { get; set; }

        public int Minimum { get; set; }

        public int Maximum { get; set; }

        public double ViewHeight { get; set; }

        public Brush BrushBase { get; set; }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            if (drawingContext == null || SV == null || ViewHeight == 0)
                return;

            double h = ViewHeight - breakPointHeight;
            tmpRect.X = SV.HorizontalOffset;
            // Maps Default linearly into the height less a break-point margin, then adds half the
            // margin back. With ViewHeight 105, Minimum 0, Maximum 128 and Default 64 this gives
            // 100 - 50 + 2.5 = 52.5; Maximum must differ from Minimum.
            tmpRect.Y = h - (Default - Minimum) * (h / (Maximum - Minimum)) + breakPointHeight / 2;
            tmpRect.Width = SV.ViewportWidth;
            tmpRect.Height = 1;

            drawingContext.DrawRectangle(BrushBase, null, tmpRect);
        }
    }
}
