/*
 * Three controls that each stroke one open line shape with a 1-pixel BracketBrush pen in their own
 * OnRender, sized from ActualWidth and ActualHeight. Each one freezes its pen and geometry and
 * draws with no fill brush. BracketBrush is a plain CLR property rather than a dependency
 * property, so changing it after layout does not trigger OnRender again.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using Ralleria.VOCALOID.Design;

namespace Ralleria.VOCALOID
{
    /// <summary>
    /// Draws from the bottom-right corner up to half height, then left to the left edge; e.g. a 20
    /// by 10 control gives the points (20,10), (20,5), (0,5).
    /// </summary>
    public class SquareRightBracket : Control
    {
        public Brush? BracketBrush { get; set; }

        protected override void OnRender(DrawingContext? drawingContext)
        {
            base.OnRender(drawingContext);
            if (drawingContext is null)
            {
                return;
            }

            // Freezing makes the pen immutable so WPF can skip change tracking; CanFreeze guards
            // against a brush that cannot be frozen.
            var uiPart = new Pen(BracketBrush, 1);
            if (uiPart.CanFreeze)
            {
                uiPart.Freeze();
            }
            var geometry = new StreamGeometry();
            using (var gCtx = geometry.Open())
            {
                // With isFilled and isClosed false, BeginFigure starts an open polyline, and each
                // LineTo adds a stroked segment to it.
                gCtx.BeginFigure(new Point(base.ActualWidth, base.ActualHeight), false, false);
                gCtx.LineTo(new Point(base.ActualWidth, base.ActualHeight / 2), true, false);
                gCtx.LineTo(new Point(0, base.ActualHeight / 2), true, false);
            }
            geometry.Freeze();
            drawingContext.DrawGeometry(null, uiPart, geometry);
        }
    }

    /// <summary>
    /// The mirror of SquareRightBracket: it goes up the left edge from the bottom to half height,
    /// then right to the right edge. A 20 by 10 control gives (0,10), (0,5), (20,5).
    /// </summary>
    public class SquareLeftBracket : Control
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
            using (var gCtx = geometry.Open())
            {
                gCtx.BeginFigure(new Point(0, base.ActualHeight), false, false);
                gCtx.LineTo(new Point(0, base.ActualHeight / 2), true, false);
                gCtx.LineTo(new Point(base.ActualWidth, base.ActualHeight / 2), true, false);
            }
            geometry.Freeze();
            drawingContext.DrawGeometry(null, uiPart, geometry);
        }
    }

    /// <summary>
    /// Draws only a full-width horizontal line at half height, e.g. (0,5) to (20,5) for a 20 by 10
    /// control.
    /// </summary>
    public class SquareCenterBracket : Control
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
            using (var gCtx = geometry.Open())
            {
                gCtx.BeginFigure(new Point(0, base.ActualHeight / 2), false, false);
                gCtx.LineTo(new Point(base.ActualWidth, base.ActualHeight / 2), true, false);
            }
            geometry.Freeze();
            drawingContext.DrawGeometry(null, uiPart, geometry);
        }
    }
}
