/*
 * Draws the lit part of a volume slider as a thick horizontal bar that starts at the left end of
 * the track. Its length is proportional to where Value sits between Minimum and Maximum. The range
 * properties reuse RangeBase's through AddOwner. Only changes to Value invalidate the visual, and
 * OnRender recomputes the bar each time. Unlike the pan version, the inset uses the full thumb
 * width with no cap.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using Ralleria.VOCALOID.Design;

namespace Ralleria.VOCALOID.TrackEditor
{
    public class VolumeSliderLightImage : Control
    {
        #region プロパティ
        // ボリュームでドラッグした時のオブジェクトのサイズよ
        public static readonly DependencyProperty ThumbSizeProperty = DependencyProperty.Register(
            "ThumbSize", typeof(Size), typeof(VolumeSliderLightImage));

        /// <summary>
        /// Half of this width insets the track at each end, so the bar lines up with the thumb's
        /// centre at both extremes.
        /// </summary>
        public Size ThumbSize
        {
            get { return (Size)GetValue(ThumbSizeProperty); }
            set { SetValue(ThumbSizeProperty, value); }
        }

        public static readonly DependencyProperty MaximumProperty = RangeBase.MaximumProperty.AddOwner(typeof(VolumeSliderLightImage));
        public double Maximum
        {
            get { return (double)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        public static readonly DependencyProperty MinimumProperty = RangeBase.MinimumProperty.AddOwner(typeof(VolumeSliderLightImage));
        public double Minimum
        {
            get { return (double)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        /// <summary>
        /// Only Value redraws on change; changing Minimum, Maximum or ThumbSize alone needs another
        /// trigger to repaint.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = RangeBase.ValueProperty.AddOwner(typeof(VolumeSliderLightImage),
            new PropertyMetadata((double)0, (d,e) => 
            { 
                if (d is VolumeSliderLightImage lightImage)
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
        private Rect canvasRect;
        private Rect lightRect;

        private Pen MyPen
        {
            get
            {
                // Cached on first use, so Background is read only once.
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
        #endregion

        #region メソッド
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

            var tw = ThumbSize.Width;

            canvasRect.X = tw / 2;
            canvasRect.Y = 0;
            canvasRect.Width = ActualWidth - tw;
            canvasRect.Height = ActualHeight;

            // The bar always starts at the left inset, whatever the value.
            lightRect.X = tw / 2;
            lightRect.Y = 0;
            // Example: ActualWidth 200 and ThumbSize.Width 20 give a canvas width of 180. With
            // Minimum 0, Maximum 1 and Value 0.25 the width is 45, so the bar runs from x=10 to
            // x=55.
            lightRect.Width = canvasRect.Width * (Value - Minimum) / (Maximum - Minimum);
            // A half height places the stroked bottom edge at the vertical middle.
            lightRect.Height = ActualHeight / 2;

            var pathGeometry = new StreamGeometry();
            using (var ctx = pathGeometry.Open())
            {
                // Only the bottom edge is stroked as an open line, and the flat caps stop the bar
                // exactly at the computed ends.
                ctx.BeginFigure(lightRect.BottomLeft, false, false);
                ctx.LineTo(lightRect.BottomRight, true, false);
            }
            pathGeometry.Freeze();
            drawingContext.DrawGeometry(null, MyPen, pathGeometry);
        }
        #endregion
    }
}
