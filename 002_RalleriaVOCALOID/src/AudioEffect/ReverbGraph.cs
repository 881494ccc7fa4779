/*
 * Draws a small reverb shape from three properties: a dry/wet level read as a percent, and a delay
 * time and reverb time as set by the reverb panel. Each property change invalidates the visual,
 * and OnRender rebuilds two strokes. The first is a vertical level line at the left edge. The
 * second is a vertical edge at the delay position rising to the dry/wet height, then a slope down
 * to a width set by the reverb time. Pens and geometries are frozen once built, and a reused Rect
 * and point array hold the corners.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Ralleria.VOCALOID.AudioEffect
{
    public class ReverbGraph : Border
    {
        #region DependencyProperty

        public static readonly DependencyProperty LineBrushProperty =
            DependencyProperty.Register("LineBrush",
                typeof(SolidColorBrush), typeof(ReverbGraph),
                new PropertyMetadata(new SolidColorBrush((Color)ColorConverter.ConvertFromString("#6c6e6f"))));
        public SolidColorBrush LineBrush
        {
            set => SetValue(LineBrushProperty, value);
            get => (SolidColorBrush)GetValue(LineBrushProperty);
        }

        /// <summary>
        /// Each of the three graph properties calls InvalidateVisual on change, so OnRender runs
        /// again.
        /// </summary>
        public static readonly DependencyProperty RevGphDryWetProperty =
            DependencyProperty.Register("RevGphDryWet",
                typeof(double), typeof(ReverbGraph),
                new PropertyMetadata(0.0, (d, e) =>
                {
                    var g = d as ReverbGraph;
                    g?.InvalidateVisual();
                }));
        public double RevGphDryWet
        {
            set => SetValue(RevGphDryWetProperty, value);
            get => (double)GetValue(RevGphDryWetProperty);
        }

        public static readonly DependencyProperty RevGphDelayTimeProperty =
            DependencyProperty.Register("RevGphDelayTime",
                typeof(double), typeof(ReverbGraph),
                new PropertyMetadata(0.0, (d, e) =>
                {
                    var g = d as ReverbGraph;
                    g?.InvalidateVisual();
                }));
        public double RevGphDelayTime
        {
            set => SetValue(RevGphDelayTimeProperty, value);
            get => (double)GetValue(RevGphDelayTimeProperty);
        }

        public static readonly DependencyProperty RevGphRevTimeProperty =
            DependencyProperty.Register("RevGphRevTime",
                typeof(double), typeof(ReverbGraph),
                new PropertyMetadata(0.0, (d, e) =>
                {
                    var g = d as ReverbGraph;
                    g?.InvalidateVisual();
                }));
        public double RevGphRevTime
        {
            set => SetValue(RevGphRevTimeProperty, value);
            get => (double)GetValue(RevGphRevTimeProperty);
        }

        #endregion

        /// <summary>
        /// The one stroke brush used for both the level line and the shape.
        /// </summary>
        private readonly SolidColorBrush sbrush = new SolidColorBrush(Color.FromArgb(255, 0x29, 0xab, 0xe2)); // #29abe2
        /// <summary>
        /// Reused on every render for the two PolyLineTo points, which are read while the geometry
        /// is built.
        /// </summary>
        private readonly Point[] tmpPoints = new Point[2];
        private Rect tmpRect;

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);

            if (dc is null)
                return;

            const double revGraphWidth = 40;
            const double revGraphMargin = 14;

            // Height of the dry/wet level line, measured down from the top: RevGphDryWet is read
            // as a percent, 0 to 100, across the height inside the two 14-pixel margins. With
            // ActualHeight 100, a value of 50 gives 100 - 14 - (100 - 28) * 0.5 = 50.
            var wety = ActualHeight - revGraphMargin - (ActualHeight - revGraphMargin * 2) * RevGphDryWet / 100.0;

            // draw graph lines
            {
                // The level line runs at x = 2 from the bottom margin up to wety. The figure is
                // opened unfilled, so the Background passed as fill has no visible effect and only
                // the stroke shows.
                var linePen = new Pen
                {
                    Thickness = 1,
                    StartLineCap = PenLineCap.Flat,
                    EndLineCap = PenLineCap.Round,
                    Brush = sbrush
                };
                linePen.Freeze();
                var streamG = new StreamGeometry();
                using (var sgc = streamG.Open())
                {
                    sgc.BeginFigure(new Point(2, ActualHeight - revGraphMargin), false, false);
                    sgc.LineTo(new Point(2, wety), isStroked: true, isSmoothJoin: false);
                }
                streamG.Freeze();

                dc.DrawGeometry(Background, linePen, streamG);
            }

            // draw delay/reverb time graph
            {
                // Worked example: RevGphDelayTime 100 gives xPos = 40 / 200 * 100 = 20; with
                // ActualWidth 200, RevGphRevTime 2.4 gives width = 160 / 4.8 * 2.4 = 80. The
                // height uses the same percent scale as wety, so the shape's top meets the level
                // line.
                var xOffset = 2.0;
                var xPos = revGraphWidth / 200.0 * RevGphDelayTime;
                var width = (ActualWidth - revGraphWidth) / 4.8 * RevGphRevTime;
                var height = (ActualHeight - revGraphMargin * 2) * RevGphDryWet / 100.0;

                tmpRect.X = xPos;
                tmpRect.Y = ActualHeight - revGraphMargin - height;
                tmpRect.Width = width;
                tmpRect.Height = height;

                // offsetX
                if (tmpRect.X < xOffset)
                    tmpRect.X = xOffset;

                // draw graph rect
                var graphPen = new Pen
                {
                    Thickness = 2,
                    Brush = sbrush
                };
                graphPen.Freeze();

                var streamG = new StreamGeometry();
                using (var sgc = streamG.Open())
                {
                    // Only three corners are used: up the left edge from bottom-left to top-left,
                    // then diagonally down to bottom-right. The figure is neither closed nor
                    // filled, so no base line is drawn.
                    sgc.BeginFigure(tmpRect.BottomLeft, false, false);
                    tmpPoints[0] = tmpRect.TopLeft;
                    tmpPoints[1] = tmpRect.BottomRight;
                    sgc.PolyLineTo(tmpPoints, isStroked: true, isSmoothJoin: true);
                }
                streamG.Freeze();

                dc.DrawGeometry(null, graphPen, streamG);
            }
        }
    }
}
