/*
 * Draws the background track of a vertical gain slider. It is a 2-pixel, round-capped line in the
 * Background brush, drawn down the control's horizontal centre and inset by a margin derived from
 * the thumb height.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Ralleria.VOCALOID
{
    public class GainSliderDarkImage : System.Windows.Controls.Control
    {
        public static readonly DependencyProperty ThumbSizeProperty = DependencyProperty.Register("ThumbSize", typeof(Size), typeof(GainSliderDarkImage));
        public Size ThumbSize
        {
            get { return (Size)GetValue(ThumbSizeProperty); }
            set { SetValue(ThumbSizeProperty, value); }
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            if (drawingContext == null)
            {
                return;
            }

            var xaxis = ActualHeight / 10;
            var thumbSize = this.ThumbSize;
            // The margin is the smaller of a tenth of the height and the thumb height; with
            // ActualHeight 200 and thumb height 12 it is 12, so the line runs from y 6 to y 188.
            var yaxis = Math.Min(xaxis, thumbSize.Height);
            var rect = new System.Windows.Rect
            {
                X = ActualWidth / 2,
                Y = yaxis / 2,
                Width = ActualWidth,
                Height = ActualHeight - yaxis
            };

            var pen = new Pen { Thickness = 2, Brush = Background };
            pen.StartLineCap = PenLineCap.Round;
            pen.EndLineCap = PenLineCap.Round;
            pen.Freeze();
            var geometry = new StreamGeometry();
            using (var context = geometry.Open())
            {
                context.BeginFigure(new Point(ActualWidth / 2, rect.Y), false, false);
                context.LineTo(new Point(ActualWidth / 2, rect.Height), true, false);
            }
            geometry.Freeze();

            drawingContext.DrawGeometry(null, pen, geometry);
        }
    }
}
