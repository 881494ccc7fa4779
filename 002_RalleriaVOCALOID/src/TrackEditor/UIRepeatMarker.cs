/*
 * Draws a repeat-range marker as a small flag and tests whether a point hits it. The flag's
 * straight edge is on the left for a start marker and on the right for an end marker. IsHit places
 * a Width by Height box on the matching side of the marker's view position.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.TrackEditor
{
    public class UIRepeatMarker : Control
    {
        private static double FlagHeight => 10;

        private static int HitOffset => 4;

        private readonly Point[] tmpPt4 = new Point[3];
        private Point tmpPt;
        private Rect tmpRect;

        public bool IsStartMarker { get; set; }

        public VSMAbsTick AbsPosTick { get; set; }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            if (drawingContext == null)
                return;

            StreamGeometry geometry = new StreamGeometry();
            using (StreamGeometryContext ctxt = geometry.Open())
            {
                if (IsStartMarker)
                {
                    // The figure runs up the straight edge from its bottom, across the top, and
                    // back down to one pixel in from the straight edge. The fill is therefore a
                    // triangle with its right angle at the straight edge's top.
                    tmpPt.X = 0;
                    tmpPt.Y = FlagHeight;
                    tmpPt4[0].X = 0;
                    tmpPt4[0].Y = 0;
                    tmpPt4[1].X = Width;
                    tmpPt4[1].Y = 0;
                    tmpPt4[2].X = 1;
                    tmpPt4[2].Y = FlagHeight;
                }
                else
                {
                    tmpPt.X = Width;
                    tmpPt.Y = FlagHeight;
                    tmpPt4[0].X = Width;
                    tmpPt4[0].Y = 0;
                    tmpPt4[1].X = 0;
                    tmpPt4[1].Y = 0;
                    tmpPt4[2].X = Width - 1;
                    tmpPt4[2].Y = FlagHeight;
                }

                ctxt.BeginFigure(tmpPt, true, true);
                ctxt.PolyLineTo(tmpPt4, false, true);
            }
            geometry.Freeze();
            drawingContext.DrawGeometry(Background, null, geometry);
        }

        public bool IsHit(TrackEditorViewModel vm, Point pt)
        {
            if (vm == null)
                return false;

            double x = vm.CalcTickToViewPosition(AbsPosTick);

            // Both cases shift right by HitOffset. At view x 100 with Width 12 and HitOffset 4, a
            // start marker hits from 104 to 116 and an end marker from 92 to 104.
            tmpRect.X = IsStartMarker ? (x + HitOffset) : (x - Width + HitOffset);
            tmpRect.Y = 0;
            tmpRect.Width = Width;
            tmpRect.Height = Height;
            return tmpRect.Contains(pt);
        }
    }
}
