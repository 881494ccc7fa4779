/*
 * Draws the LFO curve of a phaser as a sine line across the control's width. Changes to depth, Hz
 * rate, tempo rate or the tempo flag each invalidate the visual, which makes WPF call OnRender
 * again. OnRender takes the cycle count either from the tempo value or from the Hz value. It then
 * samples 240 points into reused arrays, scales them to the control's size and strokes them as one
 * polyline.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Ralleria.VOCALOID.AudioEffect
{
    /// <summary>
    /// グラフ表示クラス
    /// 線を描画する
    /// </summary>
    public class PhaserGraph : Border
    {
        public static readonly DependencyProperty LineBrushProperty =
            DependencyProperty.Register(
            nameof(LineBrush),
            typeof(SolidColorBrush),
            typeof(PhaserGraph),
            new PropertyMetadata(
                new SolidColorBrush((Color)ColorConverter.ConvertFromString("#6c6e6f"))
                ));

        public static readonly DependencyProperty GphDepthProperty =
            DependencyProperty.Register(
            nameof(GphDepth),
            typeof(double),
            typeof(PhaserGraph),
            new PropertyMetadata(
                0d,
                (d, e) =>
                {
                    var pg = d as PhaserGraph;
                    // Invalidating forces a new OnRender pass, so the curve follows the property
                    // on every change.
                    pg?.InvalidateVisual();
                }
            ));

        public static readonly DependencyProperty GphRateHzProperty =
            DependencyProperty.Register(
            nameof(GphRateHz),
            typeof(double),
            typeof(PhaserGraph),
            new PropertyMetadata(
                0d,
                (d, e) =>
                {
                    var pg = d as PhaserGraph;
                    pg?.InvalidateVisual();
                }
            ));

        public static readonly DependencyProperty GphRateTempoProperty =
            DependencyProperty.Register(
            nameof(GphRateTempo),
            typeof(double),
            typeof(PhaserGraph),
            new PropertyMetadata(
                0d,
                (d, e) =>
                {
                    var pg = d as PhaserGraph;
                    pg?.InvalidateVisual();
                }
            ));

        public static readonly DependencyProperty GphIsTempoProperty =
            DependencyProperty.Register(
            nameof(GphIsTempo),
            typeof(bool),
            typeof(PhaserGraph),
            new PropertyMetadata(
                true,
                (d, e) =>
                {
                    var pg = d as PhaserGraph;
                    pg?.InvalidateVisual();
                }
            ));

        public SolidColorBrush LineBrush
        {
            get => (SolidColorBrush)GetValue(LineBrushProperty);
            set => SetValue(LineBrushProperty, value);
        }

        public double GphDepth
        {
            get => (double)GetValue(GphDepthProperty);
            set => SetValue(GphDepthProperty, value);
        }

        public double GphRateHz
        {
            get => (double)GetValue(GphRateHzProperty);
            set => SetValue(GphRateHzProperty, value);
        }
        public double GphRateTempo
        {
            get => (double)GetValue(GphRateTempoProperty);
            set => SetValue(GphRateTempoProperty, value);
        }
        public bool GphIsTempo
        {
            get => (bool)GetValue(GphIsTempoProperty);
            set => SetValue(GphIsTempoProperty, value);
        }
        /// <summary>
        /// The sample arrays are fields reused across renders. tmpPoints has one fewer slot because
        /// sample 0 becomes the figure's start point.
        /// </summary>
        private const int count = 240;
        private readonly double[] graphValueX = new double[240];
        private readonly double[] graphValueY = new double[240];
        private readonly Point[] tmpPoints = new Point[239]; 
        /// <summary>
        /// The curve's stroke colour is fixed here.
        /// </summary>
        readonly SolidColorBrush sbrush = new SolidColorBrush(Color.FromArgb(0xff, 0x29, 0xab, 0xe2));
        protected override void OnRender(DrawingContext? dc)
        {
            base.OnRender(dc);
            if(dc == null) { return; }

            // LFOレート計算
            var rate = 0.0;
            if (GphIsTempo) // TEMPO
            {
                var tempo = this.GphRateTempo;
                // A zero tempo would divide by zero, so nothing is drawn. In Hz mode a zero rate
                // instead gives a flat line.
                if (tempo == 0)
                    return;
                    // For example, a tempo value of 480 gives a rate of 2, which draws two full
                    // sine periods across the width.
                    rate = 960.0 / tempo;
            }
            else
                rate = this.GphRateHz;

            // Pointの計算
            for (int i = 0; i < count;i++)
            {
                // X runs from 0 up to 239/240, so the last sample stops just short of the right
                // edge.
                var valueX = (double)i / count;
                // Depth is divided by 127, so a depth of 127 reaches full half-height. For
                // example, depth 63.5 at x = 0.125 with rate 2 gives sin(π/2) × 0.5 = 0.5.
                var valueY = this.GphDepth * Math.Sin(2.0*Math.PI*valueX * rate) / 127.0;
                graphValueX[i] = valueX;
                graphValueY[i] = valueY;
            }

            // pen
            Pen pen = new Pen
            {
                Thickness = 2,
                Brush = sbrush
            };
            // Freezing makes the pen unmodifiable, which lets WPF skip change tracking for it.
            pen.Freeze();

            // The start sits at x 0 on the vertical centre, which matches sample 0 because sin(0)
            // is 0.
            Point startPoint = new Point(graphValueX[0], this.ActualHeight / 2);
            StreamGeometry geometry = new StreamGeometry();

            using (StreamGeometryContext ctx = geometry.Open())
            {
                // 始点
                ctx.BeginFigure(startPoint, false, false);
                for (int i = 0; i < count - 1;i++)
                {
                    this.tmpPoints[i].X = this.graphValueX[i + 1] * this.ActualWidth;
                    // WPF's Y axis points down, so a value of 1 maps to the top edge, 0 to the
                    // middle and -1 to the bottom.
                    this.tmpPoints[i].Y = this.ActualHeight / 2 - this.ActualHeight / 2 * this.graphValueY[i + 1];
                }
                // The segments are stroked and joined smoothly.
                ctx.PolyLineTo(this.tmpPoints, true, true);
            }
            geometry.Freeze();

            // A null brush means the geometry is only outlined, never filled.
            dc.DrawGeometry(null, pen, geometry);
        }
    }
}
