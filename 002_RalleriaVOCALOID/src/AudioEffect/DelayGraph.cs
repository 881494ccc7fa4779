/*
 * Draws a stereo delay picture inside a Border. It shows two columns, one per channel, each a
 * quarter of the control's width, with a dotted line down each column's centre and a stack of up
 * to 15 semi-transparent bars for the dry signal, the wet signal and successive echoes. Every Gph
 * property change calls InvalidateVisual, so OnRender rebuilds the whole picture from the current
 * values. OnRender places the columns from GphSpatial and picks each channel's feedback and delay
 * time, then DrawOrangeRect sizes and spaces the bars. Both methods write into the shared scratch
 * fields tmpRect and tmpPoints, so each column's geometry is recomputed before use.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Ralleria.VOCALOID.AudioEffect
{
    public class DelayGraph : Border
    {
        /// <summary>
        /// Brush for the dotted centre lines. OnRender builds its pen from this brush on every
        /// render.
        /// </summary>
        public static readonly DependencyProperty LineBrushProperty =
            DependencyProperty.Register(
                "LineBrush",
                typeof(SolidColorBrush),
                typeof(DelayGraph),
                new PropertyMetadata(
                    new SolidColorBrush((Color)ColorConverter.ConvertFromString("#6c6e6f"))
                )
            );
        public SolidColorBrush LineBrush
        {
            get { return (SolidColorBrush)GetValue(LineBrushProperty); }
            set { SetValue(LineBrushProperty, value); }
        }

        /// <summary>
        /// Fill for each channel column, drawn behind the bars.
        /// </summary>
        public static readonly DependencyProperty SpecialBackgroundBrushProperty =
            DependencyProperty.Register(
                "SpecialBackgroundBrush",
                typeof(SolidColorBrush),
                typeof(DelayGraph),
                new PropertyMetadata(
                    new SolidColorBrush((Color)ColorConverter.ConvertFromString("#2c2f30"))
                )
            );
        public SolidColorBrush SpecialBackgroundBrush
        {
            get { return (SolidColorBrush)GetValue(SpecialBackgroundBrushProperty); }
            set { SetValue(SpecialBackgroundBrushProperty, value); }
        }

        /// <summary>
        /// Controls column placement. OnRender uses 100 minus this value, so 0 puts both columns
        /// against the centre and 100 puts them at the outer edges.
        /// </summary>
        public static readonly DependencyProperty GphSpatialProperty =
            DependencyProperty.Register(
                "GphSpatial",
                typeof(double),
                typeof(DelayGraph),
                new PropertyMetadata(
                    (double)0.0,
                    (d, e) => {
                        (d as DelayGraph)?.InvalidateVisual(); // update
                    }
                )
            );
        public double GphSpatial
        {
            get { return (double)GetValue(GphSpatialProperty); }
            set { SetValue(GphSpatialProperty, value); }
        }

        /// <summary>
        /// The wet share in percent. The dry bar gets 100 minus this share of the column width, and
        /// the first wet bar gets the share itself.
        /// </summary>
        public static readonly DependencyProperty GphDryWetProperty =
            DependencyProperty.Register(
                "GphDryWet",
                typeof(double),
                typeof(DelayGraph),
                new PropertyMetadata(
                    (double)0.0,
                    (d, e) => {
                        (d as DelayGraph)?.InvalidateVisual(); // update
                    }
                )
            );
        public double GphDryWet
        {
            get { return (double)GetValue(GphDryWetProperty); }
            set { SetValue(GphDryWetProperty, value); }
        }

        /// <summary>
        /// Delay time for the left channel when GphIsTime is true. OnRender converts it before
        /// spacing the bars.
        /// </summary>
        public static readonly DependencyProperty GphDelayTimeTimeLProperty =
            DependencyProperty.Register(
                "GphDelayTimeTimeL",
                typeof(double),
                typeof(DelayGraph),
                new PropertyMetadata(
                    (double)0.0,
                    (d, e) => {
                        (d as DelayGraph)?.InvalidateVisual(); // update
                    }
                )
            );
        public double GphDelayTimeTimeL
        {
            get { return (double)GetValue(GphDelayTimeTimeLProperty); }
            set { SetValue(GphDelayTimeTimeLProperty, value); }
        }

        public static readonly DependencyProperty GphDelayTimeTimeRProperty =
            DependencyProperty.Register(
                "GphDelayTimeTimeR",
                typeof(double),
                typeof(DelayGraph),
                new PropertyMetadata(
                    (double)0.0,
                    (d, e) => {
                        (d as DelayGraph)?.InvalidateVisual(); // update
                    }
                )
            );
        public double GphDelayTimeTimeR
        {
            get { return (double)GetValue(GphDelayTimeTimeRProperty); }
            set { SetValue(GphDelayTimeTimeRProperty, value); }
        }

        /// <summary>
        /// A delay value used directly as the bar-spacing input when GphIsTime is false.
        /// </summary>
        public static readonly DependencyProperty GphDelayTimeTempoLProperty =
            DependencyProperty.Register(
                "GphDelayTimeTempoL",
                typeof(double),
                typeof(DelayGraph),
                new PropertyMetadata(
                    (double)0.0,
                    (d, e) => {
                        (d as DelayGraph)?.InvalidateVisual(); // update
                    }
                )
            );
        public double GphDelayTimeTempoL
        {
            get { return (double)GetValue(GphDelayTimeTempoLProperty); }
            set { SetValue(GphDelayTimeTempoLProperty, value); }
        }

        public static readonly DependencyProperty GphDelayTimeTempoRProperty =
            DependencyProperty.Register(
                "GphDelayTimeTempoR",
                typeof(double),
                typeof(DelayGraph),
                new PropertyMetadata(
                    (double)0.0,
                    (d, e) => {
                        (d as DelayGraph)?.InvalidateVisual(); // update
                    }
                )
            );
        public double GphDelayTimeTempoR
        {
            get { return (double)GetValue(GphDelayTimeTempoRProperty); }
            set { SetValue(GphDelayTimeTempoRProperty, value); }
        }

        /// <summary>
        /// Feedback for the left channel, and for both channels in cross mode. Each echo bar is the
        /// previous bar's width times the absolute value of this over 64.
        /// </summary>
        public static readonly DependencyProperty GphFeedbackLProperty =
            DependencyProperty.Register(
                "GphFeedbackL",
                typeof(double),
                typeof(DelayGraph),
                new PropertyMetadata(
                    (double)0.0,
                    (d, e) => {
                        (d as DelayGraph)?.InvalidateVisual(); // update
                    }
                )
            );
        public double GphFeedbackL
        {
            get { return (double)GetValue(GphFeedbackLProperty); }
            set { SetValue(GphFeedbackLProperty, value); }
        }

        public static readonly DependencyProperty GphFeedbackRProperty =
            DependencyProperty.Register(
                "GphFeedbackR",
                typeof(double),
                typeof(DelayGraph),
                new PropertyMetadata(
                    (double)0.0,
                    (d, e) => {
                        (d as DelayGraph)?.InvalidateVisual(); // update
                    }
                )
            );
        public double GphFeedbackR
        {
            get { return (double)GetValue(GphFeedbackRProperty); }
            set { SetValue(GphFeedbackRProperty, value); }
        }

        /// <summary>
        /// Selects the Time pair of delay properties instead of the Tempo pair.
        /// </summary>
        public static readonly DependencyProperty GphIsTimeProperty =
            DependencyProperty.Register(
                "GphIsTime",
                typeof(bool),
                typeof(DelayGraph),
                new PropertyMetadata(
                    false,
                    (d, e) => {
                        (d as DelayGraph)?.InvalidateVisual(); // update
                    }
                )
            );
        public bool GphIsTime
        {
            get { return (bool)GetValue(GphIsTimeProperty); }
            set { SetValue(GphIsTimeProperty, value); }
        }

        /// <summary>
        /// When true, both channels use the left values and the echoes alternate between channels.
        /// </summary>
        public static readonly DependencyProperty GphIsCrossModeProperty =
            DependencyProperty.Register(
                "GphIsCrossMode",
                typeof(bool),
                typeof(DelayGraph),
                new PropertyMetadata(
                    false,
                    (d, e) => {
                        (d as DelayGraph)?.InvalidateVisual(); // update
                    }
                )
            );
        public bool GphIsCrossMode
        {
            get { return (bool)GetValue(GphIsCrossModeProperty); }
            set { SetValue(GphIsCrossModeProperty, value); }
        }

        /// <summary>
        /// Scratch storage shared by every rectangle outline. DrawOrangeRect overwrites tmpRect, so
        /// OnRender must reset it for each channel.
        /// </summary>
        private readonly Point[] tmpPoints = new Point[3];
        private Rect tmpRect;
        /// <summary>
        /// Fill for the delay bars, a half-transparent colour created once and reused on every
        /// render.
        /// </summary>
        private readonly SolidColorBrush sbrush =
            new SolidColorBrush(Color.FromArgb(0x80, 0xFF, 0xA1, 0x24));

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);

            if (dc is null) return;

            // A single frozen dotted pen serves the centre lines of both channels.
            var pen = new Pen()
            {
                Thickness = 1.0,
                StartLineCap = PenLineCap.Flat,
                EndLineCap = PenLineCap.Round,
                DashStyle = DashStyles.Dot,
                Brush = LineBrush,
            };
            pen.Freeze();

            // update
            var spa = 100.0 - GphSpatial;
            // Runs once per channel, 0 for left and 1 for right, and first resets all of tmpRect
            // because DrawOrangeRect changed it. With a 400-pixel width and GphSpatial 0, spa is
            // 100, so the left column starts at 100 and the right one at 400 − 100 − 100 = 200,
            // meeting in the middle. With GphSpatial 100 they start at 0 and 300.
            for (int channelIndex = 0; channelIndex < 2; channelIndex++)
            {
                tmpRect.Width = ActualWidth / 4.0; // half media width / 2
                tmpRect.Height = ActualHeight;
                double MediaSqueezedLeft = (ActualWidth / 4.0 * spa) / 100.0;
                // The right column mirrors the left one about the centre.
                if (channelIndex == 1)
                    MediaSqueezedLeft = ActualWidth - MediaSqueezedLeft - tmpRect.Width;

                // An eighth of the width is half a column, so the line runs down the middle of the
                // column.
                double LineX = MediaSqueezedLeft + ActualWidth / 8.0;
                tmpRect.X = MediaSqueezedLeft;
                tmpRect.Y = 0.0;
                var sgBg = new StreamGeometry();
                // A closed, filled outline of the column, drawn with the background brush and no
                // pen.
                using (StreamGeometryContext sgc = sgBg.Open())
                {
                    sgc.BeginFigure(tmpRect.TopLeft, true, true);
                    this.tmpPoints[0] = tmpRect.TopRight;
                    this.tmpPoints[1] = tmpRect.BottomRight;
                    this.tmpPoints[2] = tmpRect.BottomLeft;
                    sgc.PolyLineTo(tmpPoints, false, true);
                }
                sgBg.Freeze();
                dc.DrawGeometry(SpecialBackgroundBrush, null, sgBg);

                {
                    var sgLine = new StreamGeometry();
                    using (StreamGeometryContext sgc = sgLine.Open())
                    {
                        sgc.BeginFigure(new Point(LineX, 0.0), false, false);
                        sgc.LineTo(new Point(LineX, ActualHeight), true, false);
                    }
                    sgLine.Freeze();
                    dc.DrawGeometry(null, pen, sgLine);

                    var feedback = GphFeedbackL;
                    double delayTime;
                    // Time values are scaled by Design.Sequence.resolution × 120 / 60000, which is
                    // resolution / 500, so a delay of 250 becomes half a resolution. Tempo values
                    // are used as they are.
                    if (GphIsTime)
                        delayTime = GphDelayTimeTimeL * Design.Sequence.resolution * 120.0 / 60000.0;
                    else
                        delayTime = GphDelayTimeTempoL;
                    // Only the right channel outside cross mode switches to the R values. In cross
                    // mode both columns are drawn from the L values.
                    if ((channelIndex == 1) && !GphIsCrossMode)
                    {
                        feedback = GphFeedbackR;
                        if (GphIsTime)
                            delayTime = GphDelayTimeTimeR * Design.Sequence.resolution * 120.0 / 60000.0;
                        else
                            delayTime = GphDelayTimeTempoR;
                    }
                    // channelIndex becomes the lr argument, which is compared there against 0.0
                    // and 1.0.
                    DrawOrangeRect(dc, MediaSqueezedLeft, GphDryWet, feedback, GphIsCrossMode, delayTime, channelIndex);
                }
            }
        }

        /// <summary>
        /// Draws the bars of one column from top to bottom, each 6 pixels tall and centred
        /// horizontally in the column. Bar 0 is the dry share, bar 1 the wet share, and every later
        /// bar is the previous width scaled by |fb|/64. With a 400-pixel width, dw 50 and fb 32,
        /// the widths are 50, 50, 25, 12.5 and so on.
        /// </summary>
        private void DrawOrangeRect(DrawingContext dc, double xoffset, double dw, double fb, bool cross, double dt, double lr)
        {
            if (dc is null) return;

            double rectw = 0.0;
            for (int echoIndex = 0; echoIndex < 15; echoIndex++)
            {
                if (echoIndex == 0)
                    rectw = ActualWidth / 4.0 * (1.0 - dw / 100.0);
                else if (echoIndex == 1)
                    rectw = ActualWidth / 4.0 * (dw / 100.0);
                else
                    rectw = System.Math.Abs(rectw * fb / 64.0);

                // In cross mode the right column skips bar 1 and the odd later bars, while the
                // left column skips the even later bars. Echoes therefore alternate sides: the
                // left shows 0, 1, 3, 5…, and the right shows 0, 2, 4…. The width is computed
                // before any skip, so the scaling chain continues across hidden bars.
                if ((echoIndex == 1) && cross && (lr == 1.0))
                    continue; // next
                if ((1 < echoIndex) && cross && (((echoIndex % 2 == 1) && (lr == 1.0)) || ((echoIndex % 2 == 0) && (lr == 0.0))))
                    continue; // next

                tmpRect.Width = rectw;
                tmpRect.Height = 6.0;
                tmpRect.X = xoffset + (ActualWidth / 4.0 - tmpRect.Width) / 2.0;
                // Each step down adds the bar height plus dt/40. With dt 40, the bars start at 0,
                // 7, 14 and so on.
                tmpRect.Y = 0.0 + echoIndex * (dt / 40.0) + echoIndex * tmpRect.Height;
                // Stops at the first bar whose top lies below the control's height, so a long
                // delay shows fewer than 15 bars.
                if (ActualHeight < tmpRect.Y)
                    break; // for

                var sgDelay = new StreamGeometry();
                using (StreamGeometryContext sgc = sgDelay.Open())
                {
                    sgc.BeginFigure(tmpRect.TopLeft, true, true);
                    this.tmpPoints[0] = tmpRect.TopRight;
                    this.tmpPoints[1] = tmpRect.BottomRight;
                    this.tmpPoints[2] = tmpRect.BottomLeft;
                    sgc.PolyLineTo(tmpPoints, false, true);
                }
                sgDelay.Freeze();
                dc.DrawGeometry(this.sbrush, null, sgDelay);
            }
        }
    }
}
