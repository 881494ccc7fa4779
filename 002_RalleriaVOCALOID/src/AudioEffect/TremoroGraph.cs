/*
 * Draws a preview of a tremolo LFO as one stroked polyline of 240 samples. The wave is a sine or a
 * square whose height follows the AM depth and whose number of cycles across the width comes from
 * either a Hz rate or a tick value. Any graph property change invalidates the visual, so OnRender
 * rebuilds the whole curve from the current values. The sample buffers are allocated once and
 * reused on every render.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Ralleria.VOCALOID.AudioEffect
{
    public class TremoroGraph : Border
    {
        /// <summary>
        /// Number of samples across the width; the arrays below are sized from it.
        /// </summary>
        private const int count = 240;
        public SolidColorBrush LineBrush
        {
            get { return (SolidColorBrush)GetValue(LineBrushProperty); }
            set { SetValue(LineBrushProperty, value); }
        }

        public double GphAMDepth
        {
            get { return (double)GetValue(GphAMDepthProperty); }
            set { SetValue(GphAMDepthProperty, value); }
        }

        public double GphRateHz
        {
            get { return (double)GetValue(GphRateHzProperty); }
            set { SetValue(GphRateHzProperty, value); }
        }

        public double GphRateTempo
        {
            get { return (double)GetValue(GphRateTempoProperty); }
            set { SetValue(GphRateTempoProperty, value); }
        }

        public bool GphTypeSquare
        {
            get { return (bool)GetValue(GphTypeSquareProperty); }
            set { SetValue(GphTypeSquareProperty, value); }
        }

        public bool GphIsTempo
        {
            get { return (bool)GetValue(GphIsTempoProperty); }
            set { SetValue(GphIsTempoProperty, value); }
        }

        private readonly double[] graphValueX = new double[count];
        private readonly double[] graphValueY = new double[count];
        /// <summary>
        /// Holds every sample after the first, since the figure's start point takes the place of
        /// sample 0.
        /// </summary>
        private readonly Point[] tmpPoints = new Point[count - 1];
        /// <summary>
        /// Fixed curve color used for the pen in OnRender.
        /// </summary>
        private readonly SolidColorBrush sbrush = new SolidColorBrush(Color.FromArgb(255, 41, 171, 226));
        
        public static readonly DependencyProperty LineBrushProperty =
            DependencyProperty.Register("LineBrush", typeof(SolidColorBrush),
                typeof(TremoroGraph), new PropertyMetadata(
                    new SolidColorBrush((Color) ColorConverter.ConvertFromString("#6c6e6f"))));

        public static readonly DependencyProperty GphAMDepthProperty =
            DependencyProperty.Register("GphAMDepth", typeof(double),
                typeof(TremoroGraph), new PropertyMetadata(0.0,
                    (d, e) => {
                        (d as TremoroGraph)?.InvalidateVisual();
                    }));

        public static readonly DependencyProperty GphRateHzProperty =
            DependencyProperty.Register("GphRateHz", typeof(double),
                typeof(TremoroGraph), new PropertyMetadata(0.0,
                    (d, e) => {
                        (d as TremoroGraph)?.InvalidateVisual();
                    }));

        public static readonly DependencyProperty GphRateTempoProperty =
            DependencyProperty.Register("GphRateTempo", typeof(double),
                typeof(TremoroGraph), new PropertyMetadata(0.0,
                    (d, e) => {
                        (d as TremoroGraph)?.InvalidateVisual();
                    }));

        public static readonly DependencyProperty GphTypeSquareProperty =
            DependencyProperty.Register("GphTypeSquare", typeof(bool),
                typeof(TremoroGraph), new PropertyMetadata(false,
                    (d, e) => {
                        (d as TremoroGraph)?.InvalidateVisual();
                    }));
                    
        public static readonly DependencyProperty GphIsTempoProperty =
            DependencyProperty.Register("GphIsTempo", typeof(bool),
                typeof(TremoroGraph), new PropertyMetadata(true,
                    (d, e) => {
                        (d as TremoroGraph)?.InvalidateVisual();
                    }));

        
        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);
            if (dc == null)
            {
                return;
            }

            // In tempo mode the cycle count is 960 divided by the tick value, so a GphRateTempo of
            // 480 gives 2 cycles across the width. In Hz mode, GphRateHz is used directly as the
            // cycle count.
            double rate;
            if(GphIsTempo)
            {
                double rateTempo = GphRateTempo;
                // Returning here avoids dividing by zero; the border itself has already been drawn
                // by base.OnRender.
                if(rateTempo == 0)
                {
                    return;
                }
                rate = 960.0F / rateTempo;
            }
            else
            {
                rate = GphRateHz;
            }
            for (int j = 0; j < count; j++)
            {
                // phase runs from 0 to 239/240, so the last sample stops just short of the right
                // edge.
                double phase = (double)j / count;
                double y;

                if (GphTypeSquare)
                {
                    const double threshold = 0;
                    if (System.Math.Sin(2 * System.Math.PI * phase * rate) > threshold)
                    {
                        // A depth of 127 gives ±1, the full half-height; a depth of 64 gives about
                        // ±0.5.
                        y = GphAMDepth / 127;
                    }
                    else
                    {
                        y = -GphAMDepth / 127;
                    }
                }
                else
                {
                    y = GphAMDepth *
                        System.Math.Sin(2 * System.Math.PI * phase * rate) / 127;
                }
                // Negated because screen Y grows downward, so positive values plot above the
                // center line.
                graphValueY[j] = -y;
                graphValueX[j] = phase;
            }
            var tempPen = new Pen
            {
                Thickness = 2.0F,
                Brush = this.sbrush,
            };
            // A frozen pen and geometry can no longer change, so rendering does not track them for
            // changes.
            tempPen.Freeze();
            double x = graphValueX[0] * ActualWidth;
            // The figure starts at the left edge on the center line, whatever value sample 0
            // holds.
            var p = new Point(x, ActualHeight / 2D);
            var geometry = new StreamGeometry();

            using (StreamGeometryContext ctx = geometry.Open())
            {
                ctx.BeginFigure(p, false, false);
                for (int i = 0; i < (count - 1); i++)
                {
                    this.tmpPoints[i].X = this.graphValueX[i + 1] * ActualWidth;
                    // Maps -1..1 onto the full height: with a height of 100, a value of 0.5 lands
                    // at 50 + 50 × 0.5 = 75.
                    this.tmpPoints[i].Y = (ActualHeight / 2D) + ((ActualHeight / 2D) * this.graphValueY[i + 1]);
                }
                ctx.PolyLineTo(this.tmpPoints, true, true);
            }
            geometry.Freeze();
            dc.DrawGeometry(null, tempPen, geometry);
        }
    }
}
