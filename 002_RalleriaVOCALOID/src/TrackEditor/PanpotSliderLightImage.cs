/*
 * Draws the lit part of a pan slider as a thick horizontal bar that grows outward from the centre
 * of the track. Non-negative values extend the bar to the right and negative values extend it to
 * the left. Value, Minimum and Maximum reuse the RangeBase properties through AddOwner, so they
 * can be bound to a slider's own values. Only a change of Value invalidates the visual and makes
 * OnRender recompute both rectangles and stroke a line.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using Ralleria.VOCALOID.Design;

namespace Ralleria.VOCALOID.TrackEditor
{
    /// <summary>
    /// パンポットのスライダーの光のImage
    /// </summary>
    public class PanpotSliderLightImage : Control
    {
        // パンポットでドラッグした時のオブジェクトのサイズよ
        public static readonly DependencyProperty ThumbSizeProperty = DependencyProperty.Register(
            "ThumbSize", typeof(Size), typeof(PanpotSliderLightImage));

        /// <summary>
        /// The width of this size insets the drawing area by half a thumb at each end, capped at a
        /// tenth of the control's width.
        /// </summary>
        public Size ThumbSize
        {
            get { return (Size)GetValue(ThumbSizeProperty); }
            set { SetValue(ThumbSizeProperty, value); }
        }

        public static readonly DependencyProperty MaximumProperty = RangeBase.MaximumProperty.AddOwner(typeof(PanpotSliderLightImage));
        public double Maximum
        {
            get { return (double)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        public static readonly DependencyProperty MinimumProperty = RangeBase.MinimumProperty.AddOwner(typeof(PanpotSliderLightImage));
        public double Minimum
        {
            get { return (double)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        /// <summary>
        /// The default is 0, which draws a zero-width bar at the centre. Only this property has a
        /// change callback, so changing Minimum, Maximum or ThumbSize alone does not trigger a
        /// redraw.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = RangeBase.ValueProperty.AddOwner(typeof(PanpotSliderLightImage),
            new PropertyMetadata((double)0, (d, e) =>
            {
                if (d is PanpotSliderLightImage lightImage)
                {
                    lightImage.InvalidateVisual();
                }
            }));
        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        private Pen? pen;
        /// <summary>
        /// Both rectangles are fully overwritten on every render; they are fields only so they can
        /// be reused, and they carry nothing between renders.
        /// </summary>
        private Rect canvasRect;
        private Rect lightRect;

        private Pen MyPen
        {
            get
            {
                // The pen is built once and then cached, so Background is read only on the first
                // render; later Background changes do not recolour the bar.
                if (pen is null)
                {
                    pen = new Pen
                    {
                        Thickness = 8,
                        Brush = Background,
                        StartLineCap = PenLineCap.Flat,
                        EndLineCap = PenLineCap.Flat,
                    }.SafeFreeze();
                }
                return pen;
            }
        }

        /// <summary>
        /// 描画
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            if (drawingContext is null)
            {
                return;
            }

            // パンポットで引っ張り出す時の
            var tw = Math.Min(ActualWidth / 10, ThumbSize.Width);

            // Example: ActualWidth 200 and ThumbSize.Width 30 give tw = min(20, 30) = 20, a canvas
            // from x=10 with width 180, and a centre at x=100.
            canvasRect.X = tw / 2;
            canvasRect.Y = 0;
            canvasRect.Width = ActualWidth - tw;
            canvasRect.Height = ActualHeight;

            // Zero takes this branch and produces a zero-width bar at the centre.
            if (0 <= Value)
            {
                lightRect.X = canvasRect.Width / 2 + canvasRect.X;
                lightRect.Y = 0;
                // Example with the canvas above: Value 32 and Maximum 64 give 90 × 0.5 = 45, so
                // the bar runs from x=100 to x=145.
                lightRect.Width = canvasRect.Width / 2 * (Value / Maximum);
                // Only the bottom edge is stroked, so a half height places the line at the
                // vertical middle of the control.
                lightRect.Height = ActualHeight / 2;
            }
            else
            {
                // Both Value and Minimum are negative here, so the ratio is positive. Value -32
                // and Minimum -64 give a width of 45 and X = 90 - 45 + 10 = 55, so the bar runs
                // from 55 and ends exactly at the centre, 100.
                lightRect.X = canvasRect.Width / 2 - canvasRect.Width / 2 * (Value / Minimum) + canvasRect.X;
                lightRect.Y = 0;
                lightRect.Width = canvasRect.Width / 2 * (Value / Minimum);
                lightRect.Height = ActualHeight / 2;
            }
            var pathGeometry = new StreamGeometry();
            using (var ctx = pathGeometry.Open())
            {
                // The figure is open and unfilled, so only the pen's 8-unit stroke is drawn. The
                // flat caps stop the bar at the computed x coordinates instead of overhanging
                // them.
                ctx.BeginFigure(lightRect.BottomLeft, false, false);
                ctx.LineTo(lightRect.BottomRight, true, false);
            }
            pathGeometry.Freeze();
            drawingContext.DrawGeometry(null, MyPen, pathGeometry);
        }
    }
}
