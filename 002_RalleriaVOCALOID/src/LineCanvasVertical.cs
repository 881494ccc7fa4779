/*
 * Draws a one-pixel line down the control at half its width, optionally broken by a centred gap
 * for a label. When LineCanvasLabelHeight is 0, a single segment spans the full height. Otherwise
 * two segments stop half the label height above and below the centre. The pen and each geometry
 * are frozen before drawing.
 */
using System.Windows;
using System.Windows.Media;

namespace Ralleria.VOCALOID
{
    public class LineCanvasVertical : LineCanvas
    {
        /// <summary>
        /// AffectsRender makes a new label height redraw the line.
        /// </summary>
        public static readonly DependencyProperty LineCanvasLabelHeightProperty
            = DependencyProperty.Register("LineCanvasLabelHeight", typeof(double), typeof(LineCanvasVertical), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender));

        public double LineCanvasLabelHeight
        {
            get { return (double)GetValue(LineCanvasLabelHeightProperty); }
            set { SetValue(LineCanvasLabelHeightProperty, value); }
        }

        protected override void OnRender(DrawingContext dc)
        {
            if (dc is null)
            {
                return;
            }

            // Flat start cap and round end cap. LineBrush is read here on each render.
            Pen dotPen = new Pen()
            {
                Thickness = 1.0,
                StartLineCap = PenLineCap.Flat,
                EndLineCap = PenLineCap.Round,
                Brush = LineBrush
            };
            dotPen.Freeze();

            // Exactly 0 selects the unbroken line; any other value, however small, splits it.
            if (LineCanvasLabelHeight == 0.0)
            {

                StreamGeometry normalGeometory = new StreamGeometry();
                using (StreamGeometryContext sgn = normalGeometory.Open())
                {

                    sgn.BeginFigure(new Point(ActualWidth / 2, 0.0), false, false);
                    sgn.LineTo(new Point(ActualWidth / 2, ActualHeight), true, false);
                }
                normalGeometory.Freeze();
                // The figures are opened with isFilled false, so Background adds no visible fill
                // and only the pen stroke appears.
                dc.DrawGeometry(Background, dotPen, normalGeometory);
            }
            else
            {
                //真ん中にラベルがある場合
                StreamGeometry normalGeometory = new StreamGeometry();
                using (StreamGeometryContext sgn = normalGeometory.Open())
                {
                    sgn.BeginFigure(new Point(ActualWidth / 2, 0.0), false, false);
                    // For height 100 and label height 20, this upper segment ends at y = 40 and
                    // the lower segment starts at y = 60.
                    sgn.LineTo(new Point(ActualWidth / 2, ActualHeight / 2 - LineCanvasLabelHeight / 2), true, false);

                }
                normalGeometory.Freeze();
                dc.DrawGeometry(Background, dotPen, normalGeometory);
                normalGeometory = new StreamGeometry();
                using (StreamGeometryContext sgn = normalGeometory.Open())
                {
                    // The lower segment starts where the label gap ends and runs to the full
                    // height.
                    sgn.BeginFigure(new Point(ActualWidth / 2, ActualHeight / 2 + LineCanvasLabelHeight / 2), false, false);
                    sgn.LineTo(new Point(ActualWidth / 2, ActualHeight), true, false);

                }
                normalGeometory.Freeze();
                dc.DrawGeometry(Background, dotPen, normalGeometory);
            }
        }
    }
}
