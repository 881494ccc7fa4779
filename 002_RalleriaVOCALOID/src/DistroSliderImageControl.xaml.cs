/*
 * Draws a slider background as a triangle pointing down, narrow at the bottom centre and at most
 * ImageWidth wide at the top. The triangle is split into DivideCount bands with small gaps between
 * them, filled with the control's Background brush. DistSliderLightImage fills bands from the
 * bottom up to the height that Value marks within Minimum..Maximum; DistSliderDarkImage fills the
 * part above that height. Both recompute all geometry on each render.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace Ralleria.VOCALOID
{
    public class DistSliderLightImage : Control
    {
        /// <summary>
        /// Registered without metadata, so changing ImageWidth, ThumbSize or DivideCount doesn't
        /// request a redraw; only Value's callback calls InvalidateVisual.
        /// </summary>
        public static readonly DependencyProperty ImageWidthProperty = DependencyProperty.Register(nameof(ImageWidth), typeof(double), typeof(DistSliderLightImage));
        public static readonly DependencyProperty ThumbSizeProperty = DependencyProperty.Register(nameof(ThumbSize), typeof(Size), typeof(DistSliderLightImage));
        public static readonly DependencyProperty DivideCountProperty = DependencyProperty.Register(nameof(DivideCount), typeof(int), typeof(DistSliderLightImage));
        public static readonly DependencyProperty MaximumProperty = RangeBase.MaximumProperty.AddOwner(typeof(DistSliderLightImage));
        public static readonly DependencyProperty MinimumProperty = RangeBase.MinimumProperty.AddOwner(typeof(DistSliderLightImage));
        /// <summary>
        /// Borrows the RangeBase Value property with a 0.0 default and a callback that invalidates
        /// the visual, so each Value change re-runs OnRender.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = RangeBase.ValueProperty.AddOwner(typeof(DistSliderLightImage),
            new PropertyMetadata(0.0, new PropertyChangedCallback((d, e) =>
            {
                if (d is DistSliderLightImage image)
                    image.InvalidateVisual();
            })));

        public double ImageWidth
        {
            get { return (double)this.GetValue(ImageWidthProperty); }
            set { this.SetValue(ImageWidthProperty, value); }
        }

        public Size ThumbSize
        {
            get { return (Size)this.GetValue(ThumbSizeProperty); }
            set { this.SetValue(ThumbSizeProperty, value); }
        }

        public int DivideCount
        {
            get { return (int)this.GetValue(DivideCountProperty); }
            set { this.SetValue(DivideCountProperty, value); }
        }

        public double Maximum
        {
            get { return (double)this.GetValue(MaximumProperty); }
            set { this.SetValue(MaximumProperty, value); }
        }

        public double Minimum
        {
            get { return (double)this.GetValue(MinimumProperty); }
            set { this.SetValue(MinimumProperty, value); }
        }

        public double Value
        {
            get { return (double)this.GetValue(ValueProperty); }
            set { this.SetValue(ValueProperty, value); }
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            if (drawingContext == null)
                return;

            // The area is centred horizontally and at most ImageWidth wide. Padding, split evenly
            // above and below, is a tenth of the height or the thumb height, whichever is smaller.
            // For example, ActualWidth 50, ImageWidth 40, ActualHeight 100 and thumb height 20
            // give a 40 × 90 area at (5, 5).
            double surfaceWidth = Math.Min(this.ActualWidth, this.ImageWidth);
            double surfacePadding = Math.Min(this.ActualHeight / 10, this.ThumbSize.Height);
            Rect surface = new Rect()
            {
                X = (this.ActualWidth - surfaceWidth) / 2,
                Y = surfacePadding / 2,
                Width = surfaceWidth,
                Height = this.ActualHeight - surfacePadding,
            };
            // Half-width grows linearly with height above the bottom edge, from zero at the bottom
            // to half the area width at the top; for a 40 × 90 area this is about 0.222 per unit,
            // so 10 at height 45.
            double widthScale = surface.Width / 2 / surface.Height;
            // Value's height above the area bottom; a Value halfway between Minimum and Maximum
            // gives 45 of 90.
            double valuePosition = surface.Height * ((this.Value - this.Minimum) / (this.Maximum - this.Minimum));
            // Each gap is a twentieth of the height divided by the band count, and the bands share
            // the rest equally: 3 bands over 90 give gaps of 1.5 and bands of 29, starting at 0,
            // 30.5 and 61.
            double circlePadding = surface.Height / (20 * this.DivideCount);
            double divideHeight = (surface.Height - circlePadding * (this.DivideCount - 1)) / this.DivideCount;
            double topPosition = 0;
            double bottomPosition = 0;
            double center = surface.TopLeft.X + surface.Width / 2;
            Point topLeft = new Point();
            Point[] polyPoints = new Point[3];
            // With DivideCount 0 the loop never runs, so nothing is drawn.
            for (int i = 0; i < this.DivideCount; i++)
            {
                // topPosition and bottomPosition are the band's lower and upper edges, measured
                // upward from the area bottom, with the upper edge cut at the value height; at
                // value 45, band 0 spans 0..29 and band 1 spans 30.5..45.
                topPosition = (divideHeight + circlePadding) * i;
                bottomPosition = Math.Min(valuePosition, topPosition + divideHeight);
                StreamGeometry sg = new StreamGeometry();
                using (StreamGeometryContext context = sg.Open())
                {
                    // Each band is a trapezoid whose corners sit at the half-widths of its two
                    // edges, with Y flipped so greater heights appear higher on screen.
                    topLeft.X = center + widthScale * topPosition;
                    polyPoints[0].X = center + widthScale * bottomPosition;
                    polyPoints[1].X = center - widthScale * bottomPosition;
                    polyPoints[2].X = center - widthScale * topPosition;
                    topLeft.Y = surface.BottomLeft.Y - topPosition;
                    polyPoints[0].Y = surface.BottomLeft.Y - bottomPosition;
                    polyPoints[1].Y = polyPoints[0].Y;
                    polyPoints[2].Y = topLeft.Y;

                    // Filled and closed, and no pen is passed to DrawGeometry, so each band is
                    // drawn as fill only.
                    context.BeginFigure(topLeft, true, true);
                    context.PolyLineTo(polyPoints, false, true);
                }
                sg.Freeze();
                drawingContext.DrawGeometry(this.Background, null, sg);
                // Stops after the band that reaches the value height, so no bands above it are
                // drawn; in the example the loop ends at band 1.
                if (valuePosition <= bottomPosition)
                    break;
            }
        }
    }

    /// <summary>
    /// Counterpart of DistSliderLightImage that fills the area above the value height, walking
    /// bands from the top one down.
    /// </summary>
    public class DistSliderDarkImage : Control
    {
        public static readonly DependencyProperty ImageWidthProperty = DependencyProperty.Register(nameof(ImageWidth), typeof(double), typeof(DistSliderDarkImage));
        public static readonly DependencyProperty ThumbSizeProperty = DependencyProperty.Register(nameof(ThumbSize), typeof(Size), typeof(DistSliderDarkImage));
        public static readonly DependencyProperty DivideCountProperty = DependencyProperty.Register(nameof(DivideCount), typeof(int), typeof(DistSliderDarkImage));
        public static readonly DependencyProperty MaximumProperty = RangeBase.MaximumProperty.AddOwner(typeof(DistSliderDarkImage));
        public static readonly DependencyProperty MinimumProperty = RangeBase.MinimumProperty.AddOwner(typeof(DistSliderDarkImage));
        public static readonly DependencyProperty ValueProperty = RangeBase.ValueProperty.AddOwner(typeof(DistSliderDarkImage),
            new PropertyMetadata(0.0, new PropertyChangedCallback((d, e) =>
            {
                if (d is DistSliderDarkImage image)
                    image.InvalidateVisual();
            })));

        public double ImageWidth
        {
            get { return (double)this.GetValue(ImageWidthProperty); }
            set { this.SetValue(ImageWidthProperty, value); }
        }

        public Size ThumbSize
        {
            get { return (Size)this.GetValue(ThumbSizeProperty); }
            set { this.SetValue(ThumbSizeProperty, value); }
        }

        public int DivideCount
        {
            get { return (int)this.GetValue(DivideCountProperty); }
            set { this.SetValue(DivideCountProperty, value); }
        }

        public double Maximum
        {
            get { return (double)this.GetValue(MaximumProperty); }
            set { this.SetValue(MaximumProperty, value); }
        }

        public double Minimum
        {
            get { return (double)this.GetValue(MinimumProperty); }
            set { this.SetValue(MinimumProperty, value); }
        }

        public double Value
        {
            get { return (double)this.GetValue(ValueProperty); }
            set { this.SetValue(ValueProperty, value); }
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            if (drawingContext == null)
                return;

            double surfaceWidth = Math.Min(this.ActualWidth, this.ImageWidth);
            double surfacePadding = Math.Min(this.ActualHeight / 10, this.ThumbSize.Height);
            Rect surface = new Rect()
            {
                X = (this.ActualWidth - surfaceWidth) / 2,
                Y = surfacePadding / 2,
                Width = surfaceWidth,
                Height = this.ActualHeight - surfacePadding,
            };
            double widthScale = surface.Width / 2 / surface.Height;
            // Measured down from the top, so surface.Height - valuePosition is again the value's
            // height above the bottom: 45 for a half-range Value over 90.
            double valuePosition = surface.Height - surface.Height * ((this.Value - this.Minimum) / (this.Maximum - this.Minimum));
            double circlePadding = surface.Height / (20 * this.DivideCount);
            double divideHeight = (surface.Height - circlePadding * (this.DivideCount - 1)) / this.DivideCount;
            double topPosition = 0;
            double bottomPosition = 0;
            double center = surface.TopLeft.X + surface.Width / 2;
            Point topLeft = new Point();
            Point[] polyPoints = new Point[3];
            for (int i = this.DivideCount - 1; i >= 0; i--)
            {
                // A band's lower edge is raised to the value height whenever the value lies above
                // the band's start, so nothing is filled below the value.
                topPosition = Math.Max(surface.Height - valuePosition, (divideHeight + circlePadding) * i);
                // The topmost band always runs to the full area height; with 3 bands over 90 and
                // the value at 45, it spans 61..90.
                bottomPosition = i < this.DivideCount - 1 ? topPosition + divideHeight : surface.Height;
                StreamGeometry sg = new StreamGeometry();
                using (StreamGeometryContext context = sg.Open())
                {
                    topLeft.X = center + widthScale * topPosition;
                    polyPoints[0].X = center + widthScale * bottomPosition;
                    polyPoints[1].X = center - widthScale * bottomPosition;
                    polyPoints[2].X = center - widthScale * topPosition;
                    topLeft.Y = surface.BottomLeft.Y - topPosition;
                    polyPoints[0].Y = surface.BottomLeft.Y - bottomPosition;
                    polyPoints[1].Y = polyPoints[0].Y;
                    polyPoints[2].Y = topLeft.Y;

                    context.BeginFigure(topLeft, true, true);
                    context.PolyLineTo(polyPoints, false, true);
                }
                sg.Freeze();
                drawingContext.DrawGeometry(this.Background, null, sg);
                // Stops once a band's lower edge sits at the value height, since every band below
                // would lie under it.
                if (topPosition <= surface.Height - valuePosition)
                    break;
            }
        }
    }
}
