/*
 * Draws the nominee master volume points as a polyline with a marker on each kept point, clipped
 * to the scroll viewer's viewport. It uses the same value-to-Y mapping, tick-to-X conversion and
 * zoom-dependent thinning as the master volume curve. Unlike that curve, it draws no lead-in at a
 * default level, no trailing horizontal line and no selected markers, and it draws nothing at all
 * when Bps is empty.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using Ralleria.VOCALOID.Design.UI;
using UIBreakPoint = Ralleria.VOCALOID.Design.UI.BreakPoint;

namespace Ralleria.VOCALOID.TrackEditor
{
    public class UINomineeMasterVolume
    : Control
    {
        private Rect tmpRect;
        private Rect tmpRectPrev;
        private Rect tmpRectThinning;
        private Rect tmpRectPrevThinning;
        private Point tmpPt;
        private Point tmpPtPrev;
        private Point tmpCenter;
        /// <summary>
        /// Points are expected in ascending tick order; the loop stops at the first one past the
        /// right edge.
        /// </summary>
        public List<NomineeMasterVolumeBreakPoint> Bps { get; private set; } = new List<NomineeMasterVolumeBreakPoint>();
        public ScrollViewer? SV { get; set; }
        public ZoomScrollViewer? ZSV { get; set; }
        public int Default { get; set; }
        public int Minimum { get; set; }
        public int Maximum { get; set; }
        public double WidthPerTick { get; set; }
        public double ViewHeight { get; set; }
        public Brush? BrushControl { get; set; }
        public Pen? PenControl { get; set; }
        public NomineeEditToolType NomineeType { get; set; }
        #region override
        protected override void OnRender(DrawingContext drawingContext)
        {
            // Exception handling
            base.OnRender(drawingContext);
            if (   drawingContext is null
                || ZSV is null
                || SV is null
                || Bps is null
                || 0 == Bps.Count
            ) return;
            Rect targetRect = new Rect(SV.HorizontalOffset, SV.VerticalOffset, SV.ViewportWidth, SV.ViewportHeight);

            // 直線を間引く量(ピクセル単位)
            int thinningRange;
            // Thinning range in pixels: 0 up to zoom 5, 3 above 5 up to 20, and 5 above 20.
            if (ZSV.SliderHorizontalZoom <= 5) thinningRange = 0;
            else if (5 < ZSV.SliderHorizontalZoom && ZSV.SliderHorizontalZoom <= 20) thinningRange = 3;
            else thinningRange = 5;

            double breakPointHalfWidth = UIBreakPoint.width / 2.0;
            double breakPointHalfHeight = UIBreakPoint.height / 2.0;
            // Values map linearly onto this height, offset by half a marker, so line Y runs from
            // ViewHeight - h/2 at Minimum to h/2 at Maximum, where h is the marker height.
            double effectiveViewHeight = ViewHeight - UIBreakPoint.height;

            // prev is the last point kept as a segment start, and begin records that a segment
            // ending inside the viewport has been drawn.
            NomineeMasterVolumeBreakPoint? prev = null;
            bool begin = false;
            foreach (var ctrl in Bps)
            {
                double yctrl = ((ctrl.Value - Minimum) * (effectiveViewHeight / (Maximum - Minimum))) + breakPointHalfHeight;

                tmpRect.X = vn(ctrl);
                tmpRect.Y = effectiveViewHeight - yctrl;
                tmpRect.Width = UIBreakPoint.width;
                tmpRect.Height = UIBreakPoint.height;

                // The first point only becomes prev; segments start from the second point.
                if (prev is not null)
                {
                    double yprev = ((prev.Value - Minimum) * (effectiveViewHeight / (Maximum - Minimum))) + breakPointHalfHeight;

                    tmpRectPrev.X = vn(prev);
                    tmpRectPrev.Y = effectiveViewHeight - yprev;
                    tmpRectPrev.Width = UIBreakPoint.width;
                    tmpRectPrev.Height = UIBreakPoint.height;

                    // Both marker rectangles are shrunk from the left and top by the thinning
                    // range. If they still overlap, the point is skipped and prev is kept, so the
                    // next segment starts from the earlier point.
                    tmpRectPrevThinning.X = tmpRectPrev.X + thinningRange;
                    tmpRectPrevThinning.Y = tmpRectPrev.Y + thinningRange;
                    tmpRectPrevThinning.Width = tmpRectPrev.Width - thinningRange;
                    tmpRectPrevThinning.Height = tmpRectPrev.Height - thinningRange;
                    tmpRectThinning.X = tmpRect.X + thinningRange;
                    tmpRectThinning.Y = tmpRect.Y + thinningRange;
                    tmpRectThinning.Width = tmpRect.Width - thinningRange;
                    tmpRectThinning.Height = tmpRect.Height - thinningRange;
                    if (tmpRectPrevThinning.IntersectsWith(tmpRectThinning))
                    {
                        continue;
                    }

                    tmpPt.X = vn(ctrl);
                    tmpPt.Y = effectiveViewHeight - yctrl + UIBreakPoint.height;
                    tmpPtPrev.X = vn(prev);
                    tmpPtPrev.Y = effectiveViewHeight - yprev + UIBreakPoint.height;
                    // The segment and prev's marker are drawn only when the end point is
                    // horizontally in view; the marker goes on after the line so it covers the
                    // segment ends.
                    if (targetRect.Left <= tmpPt.X
                        && tmpPt.X <= targetRect.Right)
                    {
                        begin = true;
                        drawingContext.DrawLine(PenControl, tmpPtPrev, tmpPt);

                        tmpCenter.X = tmpRectPrev.Left + UIBreakPoint.centerHorizontalOffset;
                        tmpCenter.Y = tmpRectPrev.Top + UIBreakPoint.centerVerticalOffset;

                        drawingContext.DrawEllipse(BrushControl, null, tmpCenter, breakPointHalfWidth, breakPointHalfHeight);
                    }
                    else if (targetRect.Right < tmpPt.X)
                    {
                        // End point beyond the right edge. When nothing has been drawn and prev is
                        // also past the edge, the whole curve starts right of the view and nothing
                        // is drawn; otherwise the segment crossing the edge is drawn and the loop
                        // stops.
                        if (!begin && targetRect.Right < tmpPtPrev.X) break;
                        drawingContext.DrawLine(PenControl, tmpPtPrev, tmpPt);
                        break;
                    }
                }
                // Points left of the viewport still become prev, so the first visible segment
                // starts from the last point before it.
                prev = ctrl;
            }
            // The loop does not draw the last kept point's marker, so it is drawn here when it
            // meets the viewport.
            if (prev is not null)
            {
                double yprev = ((prev.Value - Minimum) * (effectiveViewHeight / (Maximum - Minimum))) + (UIBreakPoint.height / 2);
                tmpRectPrev.X = vn(prev);
                tmpRectPrev.Y = effectiveViewHeight - yprev;
                tmpRectPrev.Width = UIBreakPoint.width;
                tmpRectPrev.Height = UIBreakPoint.height;
                if (targetRect.IntersectsWith(tmpRectPrev))
                {
                    tmpCenter.X = tmpRectPrev.Left + UIBreakPoint.centerHorizontalOffset;
                    tmpCenter.Y = tmpRectPrev.Top + UIBreakPoint.centerVerticalOffset;
                    drawingContext.DrawEllipse(BrushControl, null, tmpCenter, breakPointHalfWidth, breakPointHalfHeight);
                }
            }
        }
        #endregion
        #region private
        /// <summary>
        /// Tick position times WidthPerTick gives the X pixel coordinate.
        /// </summary>
        private double vn(NomineeMasterVolumeBreakPoint ctrl)
        {
            return ctrl.RelPosTick.Value * WidthPerTick;
        }
        #endregion
    }
}
