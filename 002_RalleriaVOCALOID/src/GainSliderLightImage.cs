/*
 * Draws the filled part of a vertical gain slider: a line rising from the bottom of the track by
 * the fraction of Value between Minimum and Maximum. Minimum, Maximum and Value reuse RangeBase's
 * dependency properties, and changes to Value trigger a redraw through a property callback.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Controls.Primitives;

namespace Ralleria.VOCALOID
{
    public class GainSliderLightImage : System.Windows.Controls.Control
    {
        public static readonly DependencyProperty ThumbSizeProperty = DependencyProperty.Register("ThumbSize", typeof(Size), typeof(GainSliderLightImage));
        public Size ThumbSize
        {
            get { return (Size)GetValue(ThumbSizeProperty); }
            set { SetValue(ThumbSizeProperty, value); }
        }

        public static readonly DependencyProperty MaximumProperty = RangeBase.MaximumProperty.AddOwner(typeof(GainSliderLightImage));
        public double Maximum
        {
            get { return (double)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        public static readonly DependencyProperty MinimumProperty = RangeBase.MinimumProperty.AddOwner(typeof(GainSliderLightImage));
        public double Minimum
        {
            get { return (double)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        /// <summary>
        /// The callback calls InvalidateVisual so OnRender reruns whenever Value changes; the
        /// default value is 0.0.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = RangeBase.ValueProperty.AddOwner(typeof(GainSliderLightImage), new PropertyMetadata(0.0, new PropertyChangedCallback((d, e) => (d as GainSliderLightImage)?.InvalidateVisual())));
        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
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
            var yaxis = Math.Min(xaxis, thumbSize.Height);
            var rect = new System.Windows.Rect
            {
                X = ActualWidth / 2,
                Y = yaxis / 2,
                Width = ActualWidth,
                Height = ActualHeight - yaxis
            };

            // The fill starts at the track bottom, yaxis/2 + (ActualHeight - yaxis), which equals
            // ActualHeight - yaxis/2.
            var start = rect.Y + rect.Height;
            // Scales the normalised value to the track length; with ActualHeight 200, thumb height
            // 12, range -48 to 6 and Value -21, rect.Height is 188 and the fraction is 0.5, so the
            // line runs from y 194 up to y 100.
            var gainHeight = rect.Height * ((Value - Minimum) / (Maximum - Minimum));

            var pen = new Pen { Thickness = 2, Brush = Background };
            // A flat start cap keeps the line flush with the track bottom, while the round end cap
            // rounds off its top.
            pen.StartLineCap = PenLineCap.Flat;
            pen.EndLineCap = PenLineCap.Round;
            pen.Freeze();
            var geometry = new StreamGeometry();
            using (var context = geometry.Open())
            {
                context.BeginFigure(new Point(ActualWidth / 2, start), false, false);
                context.LineTo(new Point(ActualWidth / 2, start - gainHeight), true, false);
            }
            geometry.Freeze();

            drawingContext.DrawGeometry(null, pen, geometry);
        }
    }
}
