/*
 * Draws connector lines inside a cell. Each class overrides OnRender to build one or two open
 * StreamGeometry figures through the cell's centre and strokes them with a 1-pixel pen in
 * LineBrush. The four corner classes join the top or bottom edge to one side and stop a margin
 * short of that side; the margin is a per-class double dependency property that defaults to 0. The
 * three-way classes take no margin and run their lines to the cell edges. Every point is computed
 * from ActualWidth and ActualHeight at render time, so the shapes follow the rendered size.
 */
using System.Windows;
using System.Windows.Media;

namespace Ralleria.VOCALOID
{
    /// <summary>
    /// Draws an elbow from the top edge down to the centre, then left to LineCanvasLeftMergin. With
    /// ActualWidth 40, ActualHeight 20 and a margin of 4, the path is (20,0) to (20,10) to (4,10).
    /// </summary>
    public class LineCanvasTopLeft : LineCanvas
    {
        /// <summary>
        /// Registered under the name LineCanvasLeftMergin with a default of 0, so an unset margin
        /// runs the horizontal leg all the way to the left edge.
        /// </summary>
        public static readonly DependencyProperty LineCanvasLetfMerginProperty =
            DependencyProperty.Register(nameof(LineCanvasLeftMergin), typeof(double), typeof(LineCanvasTopLeft),
                new PropertyMetadata(0.0));

        public double LineCanvasLeftMergin
        {
            get { return (double)GetValue(LineCanvasLetfMerginProperty); }
            set { SetValue(LineCanvasLetfMerginProperty, value); }
        }

        /// <summary>
        /// The pen has a flat start cap and a triangle end cap, so the triangle appears only at the
        /// last point of each figure; here that is the left end of the horizontal leg.
        /// </summary>
        protected override void OnRender(DrawingContext dc)
        {
            if (dc == null)
            {
                return;
            }

            Pen penLine = new Pen
            {
                Thickness = 1.0,
                StartLineCap = PenLineCap.Flat,
                EndLineCap = PenLineCap.Triangle,
                Brush = LineBrush
            };
            // Freezing the pen, and later the geometry, makes them unmodifiable, so WPF can keep
            // them in the render data without tracking later changes.
            penLine.Freeze();

            StreamGeometry streamGeometry = new StreamGeometry();
            using (StreamGeometryContext stm = streamGeometry.Open())
            {
                // isFilled and isClosed are both false, so the figure is an open polyline. The
                // Background brush passed to DrawGeometry has no area to fill, and only the pen
                // stroke is visible.
                stm.BeginFigure(new Point(ActualWidth / 2, 0),
                    false, false);
                stm.LineTo(new Point(ActualWidth / 2, ActualHeight / 2), true, false);
                stm.LineTo(new Point(LineCanvasLeftMergin, ActualHeight / 2), true, false);
            }

            streamGeometry.Freeze();
            dc.DrawGeometry(Background, penLine, streamGeometry);
        }
    }

    /// <summary>
    /// Mirror of LineCanvasTopLeft: the horizontal leg runs right from the centre to ActualWidth
    /// minus LineCanvasRightMergin. With width 40, height 20 and margin 4, it ends at (36,10),
    /// where the triangle cap is drawn.
    /// </summary>
    public class LineCanvasTopRight : LineCanvas
    {
        /// <summary>
        /// Defaults to 0, which takes the leg to the right edge; the value is measured inward from
        /// that edge.
        /// </summary>
        public static readonly DependencyProperty LineCanvasRightMerginProperty =
            DependencyProperty.Register(nameof(LineCanvasRightMergin), typeof(double), typeof(LineCanvasTopRight),
                new PropertyMetadata(0.0));

        public double LineCanvasRightMergin
        {
            get { return (double)GetValue(LineCanvasRightMerginProperty); }
            set { SetValue(LineCanvasRightMerginProperty, value); }
        }

        protected override void OnRender(DrawingContext dc)
        {
            if (dc == null)
            {
                return;
            }

            Pen penLine = new Pen
            {
                Thickness = 1.0,
                StartLineCap = PenLineCap.Flat,
                EndLineCap = PenLineCap.Triangle,
                Brush = LineBrush
            };
            penLine.Freeze();

            StreamGeometry streamGeometry = new StreamGeometry();
            using (StreamGeometryContext stm = streamGeometry.Open())
            {
                stm.BeginFigure(new Point(ActualWidth / 2, 0),
                    false, false);
                stm.LineTo(new Point(ActualWidth / 2, ActualHeight / 2), true, false);
                stm.LineTo(new Point(ActualWidth - LineCanvasRightMergin, ActualHeight / 2), true, false);
            }

            streamGeometry.Freeze();
            dc.DrawGeometry(Background, penLine, streamGeometry);
        }
    }

    /// <summary>
    /// Draws the path in the opposite direction: from LineCanvasLeftMergin on the horizontal centre
    /// line, to the centre, then down to the bottom edge. Because the figure ends at the bottom,
    /// the triangle cap lands there rather than at the side.
    /// </summary>
    public class LineCanvasLeftBottom : LineCanvas
    {
        public static readonly DependencyProperty LineCanvasLeftMerginProperty =
            DependencyProperty.Register(nameof(LineCanvasLeftMergin), typeof(double), typeof(LineCanvasLeftBottom),
                new PropertyMetadata(0.0));

        public double LineCanvasLeftMergin
        {
            get { return (double)GetValue(LineCanvasLeftMerginProperty); }
            set { SetValue(LineCanvasLeftMerginProperty, value); }
        }

        protected override void OnRender(DrawingContext dc)
        {
            if (dc == null)
            {
                return;
            }

            Pen penLine = new Pen
            {
                Thickness = 1.0,
                StartLineCap = PenLineCap.Flat,
                EndLineCap = PenLineCap.Triangle,
                Brush = LineBrush
            };
            penLine.Freeze();

            StreamGeometry streamGeometry = new StreamGeometry();
            using (StreamGeometryContext stm = streamGeometry.Open())
            {
                // With width 40, height 20 and margin 4, the points are (4,10), (20,10) and
                // (20,20).
                stm.BeginFigure(new Point(LineCanvasLeftMergin, ActualHeight / 2), false, false);
                stm.LineTo(new Point(ActualWidth / 2, ActualHeight / 2), true, false);
                stm.LineTo(new Point(ActualWidth / 2, ActualHeight), true, false);
            }

            streamGeometry.Freeze();
            dc.DrawGeometry(Background, penLine, streamGeometry);
        }
    }

    /// <summary>
    /// Like LineCanvasLeftBottom, but the start is ActualWidth minus LineCanvasRightMergin, so the
    /// margin is kept from the right edge.
    /// </summary>
    public class LineCanvasRightBottom : LineCanvas
    {
        public static readonly DependencyProperty LineCanvasRightMerginProperty =
            DependencyProperty.Register(nameof(LineCanvasRightMergin), typeof(double), typeof(LineCanvasRightBottom),
                new PropertyMetadata(0.0));

        public double LineCanvasRightMergin
        {
            get { return (double)GetValue(LineCanvasRightMerginProperty); }
            set { SetValue(LineCanvasRightMerginProperty, value); }
        }

        protected override void OnRender(DrawingContext dc)
        {
            if (dc == null)
            {
                return;
            }

            Pen penLine = new Pen
            {
                Thickness = 1.0,
                StartLineCap = PenLineCap.Flat,
                EndLineCap = PenLineCap.Triangle,
                Brush = LineBrush
            };
            penLine.Freeze();

            StreamGeometry streamGeometry = new StreamGeometry();
            using (StreamGeometryContext stm = streamGeometry.Open())
            {
                // With width 40, height 20 and margin 4, the start is (36,10).
                stm.BeginFigure(new Point(ActualWidth - LineCanvasRightMergin, ActualHeight / 2), false, false);
                stm.LineTo(new Point(ActualWidth / 2, ActualHeight / 2), true, false);
                stm.LineTo(new Point(ActualWidth / 2, ActualHeight), true, false);
            }

            streamGeometry.Freeze();
            dc.DrawGeometry(Background, penLine, streamGeometry);
        }
    }

    /// <summary>
    /// Draws a full-height vertical line and a horizontal leg from the right edge to the centre, as
    /// two separate figures so that each gets its own caps.
    /// </summary>
    public class LineCanvasTopRightBottom : LineCanvas
    {
        protected override void OnRender(DrawingContext dc)
        {
            if (dc == null)
            {
                return;
            }

            Pen penLine = new Pen
            {
                Thickness = 1.0,
                StartLineCap = PenLineCap.Flat,
                EndLineCap = PenLineCap.Triangle,
                Brush = LineBrush
            };
            penLine.Freeze();

            StreamGeometry streamGeometry = new StreamGeometry();
            using (StreamGeometryContext stm = streamGeometry.Open())
            {
                // Runs top to bottom, so the triangle cap sits on the bottom edge.
                stm.BeginFigure(new Point(ActualWidth / 2, 0), false, false);
                stm.LineTo(new Point(ActualWidth / 2, ActualHeight), true, false);
            }

            streamGeometry.Freeze();
            dc.DrawGeometry(Background, penLine, streamGeometry);

            // right
            StreamGeometry streamGeometry02 = new StreamGeometry();
            using (StreamGeometryContext stm = streamGeometry02.Open())
            {
                // Starts at the right edge and ends at the centre, so the triangle cap falls at
                // the junction with the vertical line.
                stm.BeginFigure(new Point(ActualWidth, ActualHeight / 2), false, false);
                stm.LineTo(new Point(ActualWidth / 2, ActualHeight / 2), true, false);
            }

            streamGeometry02.Freeze();
            dc.DrawGeometry(Background, penLine, streamGeometry02);
        }
    }

    /// <summary>
    /// Same as LineCanvasTopRightBottom with the horizontal leg on the left, running from x = 0 to
    /// the centre.
    /// </summary>
    public class LineCanvasTopLeftBottom : LineCanvas
    {
        protected override void OnRender(DrawingContext dc)
        {
            if (dc == null)
            {
                return;
            }

            Pen penLine = new Pen
            {
                Thickness = 1.0,
                StartLineCap = PenLineCap.Flat,
                EndLineCap = PenLineCap.Triangle,
                Brush = LineBrush
            };
            penLine.Freeze();

            StreamGeometry streamGeometry = new StreamGeometry();
            using (StreamGeometryContext stm = streamGeometry.Open())
            {
                stm.BeginFigure(new Point(ActualWidth / 2, 0), false, false);
                stm.LineTo(new Point(ActualWidth / 2, ActualHeight), true, false);
            }

            streamGeometry.Freeze();
            dc.DrawGeometry(Background, penLine, streamGeometry);

            // left
            StreamGeometry streamGeometry2 = new StreamGeometry();
            using (StreamGeometryContext stm = streamGeometry2.Open())
            {
                stm.BeginFigure(new Point(0, ActualHeight / 2), false, false);
                stm.LineTo(new Point(ActualWidth / 2, ActualHeight / 2), true, false);
            }

            streamGeometry2.Freeze();
            dc.DrawGeometry(Background, penLine, streamGeometry2);
        }
    }

    /// <summary>
    /// Draws a vertical leg from the centre down to the bottom edge and a horizontal line across
    /// the full width. The horizontal figure ends at the right edge, so its triangle cap is drawn
    /// there.
    /// </summary>
    public class LineCanvasLeftRightBottom : LineCanvas
    {
        protected override void OnRender(DrawingContext dc)
        {
            if (dc == null)
            {
                return;
            }

            Pen penLine = new Pen
            {
                Thickness = 1.0,
                StartLineCap = PenLineCap.Flat,
                EndLineCap = PenLineCap.Triangle,
                Brush = LineBrush
            };
            penLine.Freeze();

            StreamGeometry streamGeometry = new StreamGeometry();
            using (StreamGeometryContext stm = streamGeometry.Open())
            {
                stm.BeginFigure(new Point(ActualWidth / 2, ActualHeight / 2), false, false);
                stm.LineTo(new Point(ActualWidth / 2, ActualHeight), true, false);
            }

            streamGeometry.Freeze();
            dc.DrawGeometry(Background, penLine, streamGeometry);

            StreamGeometry streamGeometry02 = new StreamGeometry();
            using (StreamGeometryContext stm = streamGeometry02.Open())
            {
                stm.BeginFigure(new Point(0, ActualHeight / 2), false, false);
                stm.LineTo(new Point(ActualWidth, ActualHeight / 2), true, false);
            }

            streamGeometry02.Freeze();
            dc.DrawGeometry(Background, penLine, streamGeometry02);
        }
    }

    /// <summary>
    /// Counterpart of LineCanvasLeftRightBottom with the vertical leg pointing up. It starts at the
    /// centre and ends at y = 0, which puts the triangle cap on the top edge.
    /// </summary>
    public class LineCanvasTopLeftRight : LineCanvas
    {
        protected override void OnRender(DrawingContext dc)
        {
            if (dc == null)
            {
                return;
            }

            Pen penLine = new Pen
            {
                Thickness = 1.0,
                StartLineCap = PenLineCap.Flat,
                EndLineCap = PenLineCap.Triangle,
                Brush = LineBrush
            };
            penLine.Freeze();

            StreamGeometry streamGeometry = new StreamGeometry();
            using (StreamGeometryContext stm = streamGeometry.Open())
            {
                stm.BeginFigure(new Point(ActualWidth / 2, ActualHeight / 2), false, false);
                stm.LineTo(new Point(ActualWidth / 2, 0), true, false);
            }

            streamGeometry.Freeze();
            dc.DrawGeometry(Background, penLine, streamGeometry);

            StreamGeometry streamGeometry02 = new StreamGeometry();
            using (StreamGeometryContext stm = streamGeometry02.Open())
            {
                stm.BeginFigure(new Point(0, ActualHeight / 2), false, false);
                stm.LineTo(new Point(ActualWidth, ActualHeight / 2), true, false);
            }

            streamGeometry02.Freeze();
            dc.DrawGeometry(Background, penLine, streamGeometry02);
        }
    }
}
