/*
 * Draws a compressor transfer curve, output level against input level over -60 to 0 dB, as a
 * 2-pixel line inside a Border. The constructor fills 61 input levels one dB apart. Each render
 * works out the matching outputs from the threshold, ratio and knee flags, maps them to the
 * control's actual size and strokes them as a single polyline. A change to the threshold, the
 * ratio or any knee flag invalidates the visual, so OnRender runs again. The value arrays and the
 * point buffer are reused on every render, while the pen and geometry are built anew each time.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Ralleria.VOCALOID.AudioEffect
{
    public class CompGraph : Border
    {
        public SolidColorBrush LineBrush
        {
            get { return (SolidColorBrush)GetValue(LineBrushProperty); }
            set { SetValue(LineBrushProperty, value); }
        }
        public static readonly DependencyProperty LineBrushProperty = DependencyProperty.Register(
            "LineBrush", typeof(SolidColorBrush), typeof(CompGraph),
            new PropertyMetadata(new SolidColorBrush((Color)ColorConverter.ConvertFromString("#6c6e6f")))
        );

        public double CompGphThreshold
        {
            get { return (double)GetValue(CompGphThresholdProperty); }
            set { SetValue(CompGphThresholdProperty, value); }
        }
        /// <summary>
        /// Threshold in dB, on the same -60..0 scale as the curve. OnRender draws the compressed
        /// shape only when it is below 0. The callback only invalidates, so the curve is recomputed
        /// on the next render.
        /// </summary>
        public static readonly DependencyProperty CompGphThresholdProperty = DependencyProperty.Register(
            "CompGphThreshold", typeof(double), typeof(CompGraph),
            new PropertyMetadata(0.0, (d, e) =>
            {
                var ctrl = d as CompGraph;
                if (ctrl != null) { ctrl.InvalidateVisual(); }
            })
        );

        public double CompGphRatio
        {
            get { return (double)GetValue(CompGphRatioProperty); }
            set { SetValue(CompGphRatioProperty, value); }
        }
        /// <summary>
        /// Ratio of input dB to output dB. OnRender compresses only above 1. Positive infinity
        /// gives a decay of 1, so above the knee the output stays flat at the threshold.
        /// </summary>
        public static readonly DependencyProperty CompGphRatioProperty = DependencyProperty.Register(
            "CompGphRatio", typeof(double), typeof(CompGraph),
            new PropertyMetadata(0.0, (d, e) =>
            {
                var ctrl = d as CompGraph;
                if (ctrl != null) { ctrl.InvalidateVisual(); }
            })
        );

        public bool CompGphKneeBtn1IsChecked
        {
            get { return (bool)GetValue(CompGphKneeBtn1IsCheckedProperty); }
            set { SetValue(CompGphKneeBtn1IsCheckedProperty, value); }
        }
        /// <summary>
        /// OnRender reads the knee flags by priority: button 2 first, then button 3. Button 1 and
        /// the all-false case both fall through to the widest knee, so this flag only triggers a
        /// redraw.
        /// </summary>
        public static readonly DependencyProperty CompGphKneeBtn1IsCheckedProperty = DependencyProperty.Register(
            "CompGphKneeBtn1IsChecked", typeof(bool), typeof(CompGraph),
            new PropertyMetadata(false, (d, e) =>
            {
                var ctrl = d as CompGraph;
                if (ctrl != null) { ctrl.InvalidateVisual(); }
            })
        );

        public bool CompGphKneeBtn2IsChecked
        {
            get { return (bool)GetValue(CompGphKneeBtn2IsCheckedProperty); }
            set { SetValue(CompGphKneeBtn2IsCheckedProperty, value); }
        }
        /// <summary>
        /// Defaults to true, so a graph nobody has configured draws with the 10 dB half-width knee.
        /// </summary>
        public static readonly DependencyProperty CompGphKneeBtn2IsCheckedProperty = DependencyProperty.Register(
            "CompGphKneeBtn2IsChecked", typeof(bool), typeof(CompGraph),
            new PropertyMetadata(true, (d, e) =>
            {
                var ctrl = d as CompGraph;
                if (ctrl != null) { ctrl.InvalidateVisual(); }
            })
        );

        public bool CompGphKneeBtn3IsChecked
        {
            get { return (bool)GetValue(CompGphKneeBtn3IsCheckedProperty); }
            set { SetValue(CompGphKneeBtn3IsCheckedProperty, value); }
        }
        public static readonly DependencyProperty CompGphKneeBtn3IsCheckedProperty = DependencyProperty.Register(
            "CompGphKneeBtn3IsChecked", typeof(bool), typeof(CompGraph),
            new PropertyMetadata(false, (d, e) =>
            {
                var ctrl = d as CompGraph;
                if (ctrl != null) { ctrl.InvalidateVisual(); }
            })
        );

        private const double dbMax = 0.0f;                // 上限デシベル[dB]
        private const double dbMin = -60.0f;              // 下限デシベル[dB]
        /// <summary>
        /// 61 points cover dbMin..dbMax inclusive at 1 dB spacing, which matches the division by 60
        /// used when mapping to pixels.
        /// </summary>
        private const int numGraphPoint = 61;
        private readonly double[] graphValueX = new double[numGraphPoint];
        private readonly double[] graphValueY = new double[numGraphPoint];
        /// <summary>
        /// Knee half-widths in dB, indexed by fKnee: 26 for the fallback case, 10 for button 2, 0
        /// (a hard corner) for button 3.
        /// </summary>
        private readonly double[] kneeWin = new double[] { 26.0, 10.0, 0.0 };
        /// <summary>
        /// Holds the 60 points after the first one. Point 0 goes separately to BeginFigure, so this
        /// buffer is one entry shorter than the value arrays.
        /// </summary>
        private readonly Point[] points = new Point[60];
        private readonly SolidColorBrush sbrush = new SolidColorBrush(
            Color.FromArgb(255, 41, 171, 226)
        );
        private int fKnee;

        public CompGraph()
        {
            // Input i maps to -60 + i dB, so index 0 is -60 and index 60 is 0. Outputs start as a
            // copy of the inputs, giving a straight diagonal until the first render.
            for (int i = 0; i < CompGraph.numGraphPoint; i++)
            {
                double x = CompGraph.dbMin - (-1.0) * i;
                graphValueX[i] = x;
                graphValueY[i] = x;
            }
        }

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);
            if (dc == null)
            {
                return;
            }

            if (CompGphKneeBtn2IsChecked)
            {
                fKnee = 1;
            }
            else if (CompGphKneeBtn3IsChecked)
            {
                fKnee = 2;
            }
            else
            {
                fKnee = 0;
            }

            // Compression is drawn only for a threshold below 0 dB together with a ratio above 1.
            // Any other pair, NaN included, falls through to the straight identity line.
            if ((CompGphThreshold < 0.0) && (CompGphRatio > 1.0))
            {
                var half_knee_win = kneeWin[fKnee];
                // decay is the fraction of the excess above threshold that is removed: ratio 4
                // gives 0.75, an infinite ratio gives 1. slope reduces to decay / (4 *
                // half-width). With a zero half-width it is 0/0, but the knee branch is then never
                // entered, since no input is both at least T and below T.
                var decay = (1.0 - 1.0 / CompGphRatio);
                var slope = decay * half_knee_win / (4.0 * half_knee_win * half_knee_win);
                for (var i = 0; i < numGraphPoint; ++i)
                {
                    if ((graphValueX[i] < (CompGphThreshold - half_knee_win)))
                    {
                        graphValueY[i] = graphValueX[i];
                    }
                    else if ((graphValueX[i] < (CompGphThreshold + half_knee_win)))
                    {
                        // Inside the knee, x runs from 0 to twice the half-width, and the
                        // quadratic drop meets the straight segment at the top end. Example:
                        // threshold -20, ratio 4, half-width 10 gives slope 0.01875. Input -10
                        // gives x 20 and output -10 - 7.5 = -17.5, the same value the branch above
                        // the knee gives.
                        var x = half_knee_win + graphValueX[i] - CompGphThreshold;
                        graphValueY[i] = graphValueX[i] - slope * x * x;
                    }
                    else
                    {
                        // With the same settings, input 0 has an offset of 20 and gives output 0 -
                        // 0.75 * 20 = -15.
                        var offset = graphValueX[i] - CompGphThreshold;
                        graphValueY[i] = graphValueX[i] - decay * offset;
                    }
                }
            }
            else
            {
                // Outside the compression case the earlier results are overwritten so the line
                // returns to input = output.
                for (var i = 0; i < numGraphPoint; ++i)
                {
                    graphValueY[i] = graphValueX[i];
                }
            }

            Pen pen = new Pen();
            pen.Thickness = 2.0;
            pen.Brush = sbrush;
            pen.Freeze();

            // Maps dB to pixels with -60 at the bottom (y = ActualHeight) and 0 at the top (y =
            // 0). For example, -30 lands at mid-height.
            var y = ActualHeight - (graphValueY[0] - dbMin) / 60.0 * ActualHeight;
            var p0 = new Point(0.0, y);

            StreamGeometry geometry = new StreamGeometry();
            using (StreamGeometryContext ctx = geometry.Open())
            {
                // The figure is neither filled nor closed, so only the stroke appears.
                ctx.BeginFigure(p0, false, false);
                for (var i = 0; i < 60; ++i)
                {
                    // Point i takes value index i + 1 and sits at (i + 1)/60 of the width, so the
                    // last point reaches the right edge.
                    points[i].X = ActualWidth / 60 * (i + 1);
                    points[i].Y = ActualHeight - (graphValueY[i + 1] - dbMin) / 60 * ActualHeight;
                }

                // Segments are stroked and smoothly joined, which keeps the knee corner of the pen
                // from showing spikes.
                ctx.PolyLineTo(points, true, true);
            }

            geometry.Freeze();
            dc.DrawGeometry(null, pen, geometry);
        }
    }
}
