/*
 * Draws a time-signature label: a 36 by 15 filled box at the left, centred vertically, a line down
 * its left edge drawn with EdgeLinePen, and the pre-formatted text centred across the box width.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.TrackEditor
{
    public class UITimeSig : Control
    {
        private Rect tmpRect;
        private Point[] tmpPt2 = new Point[2];
        private Point[] tmpPt3 = new Point[3];
        private Point tmpPt;

        public WIVSMTimeSig TimeSig { get; set; }

        public Pen EdgeLinePen { get; set; }

        public FormattedText FormattedTimeSig { get; set; }

        public bool IsSelected { get; set; }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            if (drawingContext == null)
                return;

            double TimeSigWidth = 36;
            double TimeSigHeight = 15;

            tmpRect.X = 0;
            // Centres the box: an ActualHeight of 25 gives a top of (25 - 15) / 2 = 5.
            tmpRect.Y = (ActualHeight - TimeSigHeight) / 2;
            tmpRect.Width = TimeSigWidth;
            tmpRect.Height = TimeSigHeight;
            StreamGeometry bgGeometry = new StreamGeometry();
            using (StreamGeometryContext ctxt = bgGeometry.Open())
            {
                ctxt.BeginFigure(tmpRect.TopLeft, true, true);
                tmpPt3[0] = tmpRect.TopRight;
                tmpPt3[1] = tmpRect.BottomRight;
                tmpPt3[2] = tmpRect.BottomLeft;
                ctxt.PolyLineTo(tmpPt3, false, true);
            }
            bgGeometry.Freeze();
            drawingContext.DrawGeometry(Background, null, bgGeometry);

            StreamGeometry edgeLineGeometry = new StreamGeometry();
            using (StreamGeometryContext ctxt = edgeLineGeometry.Open())
            {
                // Starts at the top-left corner and strokes down the left edge shifted half a
                // pixel; the figure is closed, which adds a segment back to the start. The
                // half-pixel shift lets a one-pixel pen fall on whole pixels instead of spreading
                // across two.
                ctxt.BeginFigure(tmpRect.TopLeft, true, true);
                tmpPt2[0] = tmpRect.TopLeft;
                tmpPt2[1] = tmpRect.BottomLeft;
                tmpPt2[0].X += 0.5;
                tmpPt2[1].X += 0.5;
                ctxt.PolyLineTo(tmpPt2, true, true);
            }
            edgeLineGeometry.Freeze();
            drawingContext.DrawGeometry(null, EdgeLinePen, edgeLineGeometry);

            if (FormattedTimeSig != null)
            {
                // The shared FormattedText is restyled with this control's font size and
                // foreground on every render, before its width is measured for centring. Its top
                // is fixed at 3 rather than tied to the box.
                FormattedTimeSig.SetFontSize(FontSize);
                FormattedTimeSig.SetForegroundBrush(Foreground);
                tmpPt.X = (tmpRect.Width - FormattedTimeSig.Width) / 2;
                tmpPt.Y = 3;
                drawingContext.DrawText(FormattedTimeSig, tmpPt);
            }
        }
    }
}
