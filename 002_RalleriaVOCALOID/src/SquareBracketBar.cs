/*
 * Draws a 1-pixel BracketBrush line at half height, from the left edge to the horizontal centre;
 * e.g. a 40 by 10 control gives (0,5) to (20,5). BracketBrush is a plain property, so changing it
 * does not cause a redraw by itself.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Ralleria.VOCALOID.Design;

namespace Ralleria.VOCALOID
{
    public class SquareBracketBar : Control
    {
        public Brush? BracketBrush { get; set; }

        protected override void OnRender(DrawingContext? drawingContext)
        {
            base.OnRender(drawingContext);
            if (drawingContext is null)
            {
                return;
            }

            var uiPart = new Pen(BracketBrush, 1);
            if (uiPart.CanFreeze)
            {
                uiPart.Freeze();
            }
            var geometry = new StreamGeometry();
            // The figure is open and unfilled, and DrawGeometry gets no fill brush, so only the
            // stroke shows.
            using (var gCtx = geometry.Open())
            {
                gCtx.BeginFigure(new Point(0.0, ActualHeight / 2), false, false);
                gCtx.LineTo(new Point(ActualWidth / 2, ActualHeight / 2), true, false);
            }
            geometry.Freeze();
            drawingContext.DrawGeometry(null, uiPart, geometry);
        }
    }
}
