/*
 * Draws one note as a filled rectangle, but only while its tick lies inside its part's span, from
 * the part's start up to but not including its end. X and width come from ticks times
 * WidthPerTick, and the row from Number among MainViewModel's key rows.
 */
using System.Windows;
using System.Windows.Media;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.TrackEditor
{
    public class UINoteInPart : UIElement
    {
        private Point[] tmpPts = new Point[3];
        private Rect tmpRect;

        public WIVSMNote Note { get; set; }

        public VSMAbsTick AbsPosTick { get; set; }

        public VSMRelTick DurationTick { get; set; }

        public int Number { get; set; }

        public WIVSMMidiPart Part { get; set; }

        public VSMRelTick PartDurationTick { get; set; }

        public double UIMidiPartWidth { get; set; }

        public double UIMidiPartHeight { get; set; }

        public double WidthPerTick { get; set; }

        public Brush Background { get; set; }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            if (drawingContext == null || Part == null)
                return;

            VSMAbsTick partAbsPosTick1 = Part.AbsPosTick;
            VSMAbsTick partAbsPosTick2 = partAbsPosTick1 + Part.DurationTick;
            if (AbsPosTick < partAbsPosTick1)
                return;
            if (partAbsPosTick2 <= AbsPosTick)
                return;

            double heightPerNote = UIMidiPartHeight / MainViewModel.MaxKeyCount;

            tmpRect.X = AbsPosTick.Value * WidthPerTick;
            tmpRect.Y = UIMidiPartHeight - (Number - MainViewModel.MinKeyNumber + 1) * heightPerNote;
            tmpRect.Width = DurationTick.Value * WidthPerTick;
            tmpRect.Height = heightPerNote;

            // Keeps a note visible when rows are thinner than a pixel: a part 64 high with 128
            // keys gives rows 0.5 high, which are drawn 1 high.
            if (tmpRect.Height < 1)
                tmpRect.Height = 1;

            // Builds a closed, filled figure through the four corners. Its segments are unstroked
            // and no pen is passed, so only the fill shows; freezing the geometry makes it
            // read-only.
            StreamGeometry geometry = new StreamGeometry();
            using (StreamGeometryContext ctxt = geometry.Open())
            {
                ctxt.BeginFigure(tmpRect.TopLeft, true, true);
                tmpPts[0] = tmpRect.TopRight;
                tmpPts[1] = tmpRect.BottomRight;
                tmpPts[2] = tmpRect.BottomLeft;
                ctxt.PolyLineTo(tmpPts, false, true);
            }

            geometry.Freeze();
            drawingContext.DrawGeometry(Background, null, geometry);
        }
    }
}
