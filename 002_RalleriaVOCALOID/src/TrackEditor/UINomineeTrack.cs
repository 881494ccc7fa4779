/*
 * Draws the break-point curves of volume or panpot automation lanes for a list of nominees. For
 * each lane it walks the points in order, joining each drawn point to the previous drawn one with
 * a line and marking that earlier one with a dot. The last drawn point gets its dot after the
 * loop. A point is skipped when its marker overlaps the previous drawn marker, and the overlap
 * test shrinks the markers as the horizontal zoom slider value rises. X comes from each point's
 * tick times WidthPerTick, and Y from CalcBreakPointRelativePosY.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.TrackEditor
{
    public class UINomineeTrack : Control
    {
        private Rect tmpRect;
        private Rect tmpRectPrev;
        private Rect tmpRectThinning;
        private Rect tmpRectPrevThinning;
        private Point tmpPt;
        private Point tmpPtPrev;
        private Point tmpCenter;

        public ScrollViewer SV { get; set; }

        public ZoomScrollViewer ZSV { get; set; }

        public List<AutomationNominees> Nominees { get; private set; } = new List<AutomationNominees>();

        public int VolumeMinimum { get; set; }

        public int VolumeMaximum { get; set; }

        public int PanpotMinimum { get; set; }

        public int PanpotMaximum { get; set; }

        public double WidthPerTick { get; set; }

        public Brush BrushControl { get; set; }

        public Pen PenControl { get; set; }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            if (drawingContext == null || SV == null || ZSV == null || Nominees == null || Nominees.Count == 0)
                return;

            Rect bounds = new Rect(SV.HorizontalOffset, SV.VerticalOffset, SV.ViewportWidth, SV.ViewportHeight);

            int thinning;
            if (ZSV.SliderHorizontalZoom <= 5)
                thinning = 0;
            else if (5 < ZSV.SliderHorizontalZoom && ZSV.SliderHorizontalZoom <= 20)
                thinning = 3;
            else
                thinning = 5;

            double radiusX = Design.UI.BreakPoint.width / 2;
            double radiusY = Design.UI.BreakPoint.height / 2;

            for (int i = 0; i < Nominees.Count; i++)
            {
                List<NomineeLaneBreakPoint> bps = Nominees[i].Bps;
                if (bps == null || bps.Count == 0)
                    continue;

                // The first point's type decides the panpot or volume range for every point in the
                // lane; a lane with zero height is skipped.
                if (bps[0]?.BreakPoint != null && Nominees[i].TrackHeight != 0)
                {
                    bool isPanpot = bps[0].BreakPoint is WIVSMPanpot;
                    int minimum = isPanpot ? PanpotMinimum : VolumeMinimum;
                    int maximum = isPanpot ? PanpotMaximum : VolumeMaximum;

                    double height = Nominees[i].TrackHeight - Design.UI.BreakPoint.height;

                    // Holds the last point actually drawn. Skipped points do not replace it, so
                    // the next point is tested against the same earlier point.
                    NomineeLaneBreakPoint prev = null;
                    for (int j = 0; j < bps.Count; j++)
                    {
                        NomineeLaneBreakPoint point = bps[j];
                        if (point == null)
                            continue;

                        double y = CalcBreakPointRelativePosY(isPanpot, point, height, minimum, maximum) - Design.UI.BreakPoint.height / 2;

                        tmpRect.X = CalcBreakPointPosX(point);
                        tmpRect.Y = y;
                        tmpRect.Width = Design.UI.BreakPoint.width;
                        tmpRect.Height = Design.UI.BreakPoint.height;

                        if (prev != null)
                        {
                            double prevY = CalcBreakPointRelativePosY(isPanpot, prev, height, minimum, maximum) - Design.UI.BreakPoint.height / 2;

                            tmpRectPrev.X = CalcBreakPointPosX(prev);
                            tmpRectPrev.Y = prevY;
                            tmpRectPrev.Width = Design.UI.BreakPoint.width;
                            tmpRectPrev.Height = Design.UI.BreakPoint.height;

                            // Both rectangles are inset by thinning on the left and top while
                            // keeping their right and bottom edges. With a marker 10 wide and
                            // points 8 apart, at thinning 0 the spans 0-10 and 8-18 meet and the
                            // point is skipped; at thinning 5 the spans 5-10 and 13-18 do not meet
                            // and the point is drawn.
                            tmpRectPrevThinning.X = tmpRectPrev.X + thinning;
                            tmpRectPrevThinning.Y = tmpRectPrev.Y + thinning;
                            tmpRectPrevThinning.Width = tmpRectPrev.Width - thinning;
                            tmpRectPrevThinning.Height = tmpRectPrev.Height - thinning;

                            tmpRectThinning.X = tmpRect.X + thinning;
                            tmpRectThinning.Y = tmpRect.Y + thinning;
                            tmpRectThinning.Width = tmpRect.Width - thinning;
                            tmpRectThinning.Height = tmpRect.Height - thinning;

                            if (tmpRectPrevThinning.IntersectsWith(tmpRectThinning))
                                continue;

                            // Line ends sit one marker height below each rectangle's top, which is
                            // half a marker below the scaled value.
                            tmpPt.X = CalcBreakPointPosX(point);
                            tmpPt.Y = y + Design.UI.BreakPoint.height;
                            tmpPtPrev.X = CalcBreakPointPosX(prev);
                            tmpPtPrev.Y = prevY + Design.UI.BreakPoint.height;

                            // The segment and the earlier point's dot are drawn only while the
                            // current point's X lies within the viewport's horizontal span.
                            if (bounds.Left <= tmpPt.X && tmpPt.X <= bounds.Right)
                            {
                                // 線
                                drawingContext.DrawLine(PenControl, tmpPtPrev, tmpPt);

                                // 丸
                                tmpCenter.X = tmpRectPrev.Left + Design.UI.BreakPoint.centerHorizontalOffset;
                                tmpCenter.Y = tmpRectPrev.Top + Design.UI.BreakPoint.centerVerticalOffset;
                                drawingContext.DrawEllipse(BrushControl, null, tmpCenter, radiusX, radiusY);
                            }
                            else if (bounds.Right < tmpCenter.X)
                            {
                                break;
                            }
                        }

                        prev = point;
                    }

                    // Inside the loop a point is dotted only once a later point is drawn, so the
                    // last drawn point is dotted here, and only if its marker meets the viewport.
                    if (prev != null)
                    {
                        double y = CalcBreakPointRelativePosY(isPanpot, prev, height, minimum, maximum) - Design.UI.BreakPoint.height / 2;

                        tmpRectPrev.X = CalcBreakPointPosX(prev);
                        tmpRectPrev.Y = y;
                        tmpRectPrev.Width = Design.UI.BreakPoint.width;
                        tmpRectPrev.Height = Design.UI.BreakPoint.height;

                        if (bounds.IntersectsWith(tmpRectPrev))
                        {
                            tmpCenter.X = tmpRectPrev.Left + Design.UI.BreakPoint.centerHorizontalOffset;
                            tmpCenter.Y = tmpRectPrev.Top + Design.UI.BreakPoint.centerVerticalOffset;
                            drawingContext.DrawEllipse(BrushControl, null, tmpCenter, radiusX, radiusY);
                        }
                    }
                }
            }
        }

        private double CalcBreakPointPosX(NomineeLaneBreakPoint ctrl)
        {
            return ctrl.RelPosTick.Value * WidthPerTick;
        }

        /// <summary>
        /// Scales a value into the lane, with the top at bp.Y and the bottom at bp.Y + height.
        /// Volume rises with its value: a range of 0 to 100 and a height of 100 put 100 at bp.Y and
        /// 0 at bp.Y + 100. Panpot is mirrored first: a range of -64 to 64 and a height of 128 put
        /// 64 at bp.Y + 128 and -64 at bp.Y. Maximum must differ from minimum.
        /// </summary>
        internal static double CalcBreakPointRelativePosY(bool isPanpot, NomineeLaneBreakPoint bp, double height, int minimum, int maximum)
        {
            if (isPanpot)
            {
                int value = maximum - (bp.Value - minimum);
                return bp.Y + height - (value - minimum) * (height / (maximum - minimum));
            }
            return bp.Y + height - (bp.Value - minimum) * (height / (maximum - minimum));
        }
    }
}
