/*
 * Draws the master volume curve inside the visible part of a scroll viewer. It draws a polyline
 * through the break points in Bps, a marker ellipse on each kept point in view, a lead-in from the
 * viewport's left edge at the Default level to the first point, and a horizontal line that holds
 * the last value to the right edge. X comes from tick times WidthPerTick, and Y from a linear map
 * of Minimum..Maximum onto the view height less one marker height. Points whose markers overlap
 * after zoom-dependent thinning are skipped, and with no break points only a flat line at Default
 * is drawn.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using Ralleria.VOCALOID.Design.UI;
using UIBreakPoint = Ralleria.VOCALOID.Design.UI.BreakPoint;

namespace Ralleria.VOCALOID.TrackEditor
{
    public class UIMasterVolume
    : Control
    {
        /// <summary>
        /// Scratch rectangles and points that are set before use in each render pass; none carries
        /// state between passes.
        /// </summary>
        private Rect tmpRect;
        private Rect tmpRectPrev;
        private Rect tmpRectThinning;
        private Rect tmpRectPrevThinning;
        private Point tmpPt;
        private Point tmpPtPrev;
        private Point tmpCenter;
        private Rect tmpRect1;
        /// <summary>
        /// Break points to draw, expected in ascending tick order, since the loop stops at the
        /// first point past the right edge of the viewport.
        /// </summary>
        public List<MasterVolumeBreakPoint> Bps { get; private set; } = new List<MasterVolumeBreakPoint>();
        public ScrollViewer? SV { get; set; }
        public ZoomScrollViewer? ZSV { get; set; }
        /// <summary>
        /// Value the curve has before the first break point, and across the whole view when Bps is
        /// empty.
        /// </summary>
        public int Default { get; set; }
        public int Minimum { get; set; }
        public int Maximum { get; set; }
        /// <summary>
        /// Pixels per tick, used to turn a break point's tick into an X coordinate.
        /// </summary>
        public double WidthPerTick { get; set; }
        public double ViewHeight { get; set; }
        public Brush? BrushControl { get; set; }
        public Brush? BrushControlSelected { get; set; }
        public Pen? PenControl { get; set; }
        #region override
        protected override void OnRender(DrawingContext drawingContext)
        {
            // Exception handling
            base.OnRender(drawingContext);
            if (   drawingContext is null
                || SV is null
                || ZSV is null
                || Bps is null
            ) return;
            // Visible width, cut so it does not run past the content extent less half a marker
            // width.
            double vieww = Math.Min(SV.ViewportWidth, SV.ExtentWidth - UIBreakPoint.width / 2);
            // Viewport in content coordinates; drawing decisions are made against this rectangle.
            Rect targetRect = new Rect(SV.HorizontalOffset, SV.VerticalOffset, vieww, SV.ViewportHeight);

            // Calculation required for drawing
            double effectiveViewHeight = ViewHeight - UIBreakPoint.height;

            // With no break points, the curve is a 1-pixel-high bar at the Default level across
            // the viewport.
            if (Bps.Count == 0)
            {
                // Line Y for a value is ViewHeight minus its scaled offset plus half a marker
                // height, which insets the line range by half a marker at top and bottom. With
                // ViewHeight 110, marker height 10, Minimum 0, Maximum 100 and Default 50,
                // effectiveViewHeight is 100, defaultY is 55 and the bar sits at Y 55.
                double defaultY = ((Default - Minimum) * (effectiveViewHeight / (Maximum - Minimum))) + (UIBreakPoint.height / 2);
                tmpRect1.X = targetRect.Left;
                tmpRect1.Y = ViewHeight - defaultY;
                tmpRect1.Width = targetRect.Width;
                tmpRect1.Height = 1;
                drawingContext.DrawRectangle(BrushControl, null, tmpRect1);
                return;
            }

            // 直線を間引く量(ピクセル単位)
            int thinningRange;
            // Thinning range in pixels grows with horizontal zoom: 0 up to 5, 3 above 5 up to 20,
            // and 5 above 20.
            if (ZSV.SliderHorizontalZoom <= 5) thinningRange = 0;
            else if (5 < ZSV.SliderHorizontalZoom && ZSV.SliderHorizontalZoom <= 20) thinningRange = 3;
            else thinningRange = 5;

            double breakPointHalfWidth = UIBreakPoint.width / 2.0;
            double breakPointHalfHeight = UIBreakPoint.height / 2.0;
            // Default converted the same way as each point's value, for the lead-in segment.
            double defaultYByValue = ((Default - Minimum) * (effectiveViewHeight / (Maximum - Minimum))) + (UIBreakPoint.height / 2);

            // prev is the last point kept as a segment start. begin records that a segment has
            // been drawn inside the viewport, and end records that the curve has been carried past
            // the right edge, which suppresses the trailing horizontal line.
            MasterVolumeBreakPoint? prev = null;
            bool begin = false;
            bool end = false;
            foreach (var ctrl in Bps)
            {
                // The marker rectangle's top is effectiveViewHeight - yctrl and its left edge is
                // the point's X; line points use that top plus one marker height. With the numbers
                // above, value 0 gives line Y 105 and value 100 gives line Y 5.
                double yctrl = ((ctrl.Value - Minimum) * (effectiveViewHeight / (Maximum - Minimum))) + breakPointHalfHeight;

                tmpRect.X = vl(ctrl);
                tmpRect.Y = effectiveViewHeight - yctrl;
                tmpRect.Width = UIBreakPoint.width;
                tmpRect.Height = UIBreakPoint.height;

                if (targetRect.IntersectsWith(tmpRect))
                {
                    // prev is null only for the first entry of Bps, because every later pass sets
                    // it unless it skips by thinning, which needs a non-null prev. This branch
                    // therefore draws the lead-in from the left edge at the Default level.
                    if (prev is null)
                    {
                        tmpPtPrev.X = targetRect.Left;
                        tmpPtPrev.Y = effectiveViewHeight - defaultYByValue + UIBreakPoint.height;
                        tmpPt.X = vl(ctrl);
                        tmpPt.Y = effectiveViewHeight - yctrl + UIBreakPoint.height;
                        if (targetRect.Left <= tmpPt.X
                            && tmpPt.X <= targetRect.Right)
                        {
                            begin = true;
                            drawingContext.DrawLine(PenControl, tmpPtPrev, tmpPt);
                        }
                    }
                    else
                    {
                        double yprev = ((prev.Value - Minimum) * (effectiveViewHeight / (Maximum - Minimum))) + (UIBreakPoint.height / 2);

                        tmpRectPrev.X = vl(prev);
                        tmpRectPrev.Y = effectiveViewHeight - yprev;
                        tmpRectPrev.Width = UIBreakPoint.width;
                        tmpRectPrev.Height = UIBreakPoint.height;

                        // Both markers are shrunk by the thinning range from the left and top
                        // only. If they still overlap, this point is skipped and prev stays on the
                        // earlier point, so the next segment starts there. With a 10-pixel marker
                        // and range 3, points at X 100 and 105 on the same value give 103..110 and
                        // 108..115, which overlap, so the second point is dropped.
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

                        tmpPt.X = vl(ctrl);
                        tmpPt.Y = effectiveViewHeight - yctrl + UIBreakPoint.height;
                        tmpPtPrev.X = vl(prev);
                        tmpPtPrev.Y = effectiveViewHeight - yprev + UIBreakPoint.height;
                        // A segment is drawn when its end point lies horizontally inside the
                        // viewport; its start may lie left of it.
                        if (targetRect.Left <= tmpPt.X
                            && tmpPt.X <= targetRect.Right)
                        {
                            begin = true;
                            drawingContext.DrawLine(PenControl, tmpPtPrev, tmpPt);
                        }
                        else if (targetRect.Right < tmpPt.X)
                        {
                            // End point past the right edge: once something has been drawn, the
                            // segment crossing the edge is drawn and the loop stops.
                            if (!begin)
                            {
                                tmpPtPrev.X = targetRect.Left;
                                break;
                            }
                            drawingContext.DrawLine(PenControl, tmpPtPrev, tmpPt);
                            end = true;
                            break;
                        }

                        // prev's marker is drawn after the segment leaving it, so the ellipse
                        // covers the ends of both segments meeting at that point.
                        tmpCenter.X = tmpRectPrev.Left + UIBreakPoint.centerHorizontalOffset;
                        tmpCenter.Y = tmpRectPrev.Top + UIBreakPoint.centerVerticalOffset;

                        // Selected markers use the selected brush and radii enlarged by
                        // selectedAddRadius.
                        if (prev.IsSelected)
                            drawingContext.DrawEllipse(BrushControlSelected, null, tmpCenter,
                                breakPointHalfWidth + UIBreakPoint.selectedAddRadius, breakPointHalfHeight + UIBreakPoint.selectedAddRadius);
                        else
                            drawingContext.DrawEllipse(BrushControl, null, tmpCenter,
                                breakPointHalfWidth, breakPointHalfHeight);
                    }
                }
                else if (targetRect.Right < vl(ctrl))
                {
                    // Marker wholly right of the viewport. If it is the first point, the loop
                    // stops and the lead-in is drawn after it; otherwise the segment crossing the
                    // right edge is drawn from prev and the loop stops.
                    if (prev is null) break;
                    double yprev = ((prev.Value - Minimum) * (effectiveViewHeight / (Maximum - Minimum))) + (UIBreakPoint.height / 2);

                    tmpPt.X = vl(ctrl);
                    tmpPt.Y = effectiveViewHeight - yctrl + UIBreakPoint.height;
                    tmpPtPrev.X = vl(prev);
                    tmpPtPrev.Y = effectiveViewHeight - yprev + UIBreakPoint.height;
                    drawingContext.DrawLine(PenControl, tmpPtPrev, tmpPt);
                    end = true;
                    break;
                }
                // Points left of the viewport also become prev, so the first segment into view
                // starts from the last point before it.
                prev = ctrl;
            }

            // Without end, the curve has not been carried past the right edge and is finished
            // here.
            if (!end)
            {
                if (prev is null && 0 != Bps.Count)
                {
                    // 範囲外側点間直線
                    double yfirst = ((Bps[0].Value - Minimum) * (effectiveViewHeight / (Maximum - Minimum))) + (UIBreakPoint.height / 2);
                    // Every point lies right of the viewport, so the left edge at the Default
                    // level is joined to the first point.
                    tmpPt.X = vl(Bps[0]);
                    tmpPt.Y = effectiveViewHeight - yfirst + UIBreakPoint.height;
                    tmpPtPrev.X = targetRect.Left;
                    tmpPtPrev.Y = effectiveViewHeight - defaultYByValue + UIBreakPoint.height;
                    drawingContext.DrawLine(PenControl, tmpPtPrev, tmpPt);
                }
                else if (prev is not null)
                {
                    // The last kept value holds to the right: a bar runs from the point to the
                    // right edge when the point is in view, and across the whole viewport width
                    // otherwise.
                    double ylast = ((prev.Value - Minimum) * (effectiveViewHeight / (Maximum - Minimum))) + (UIBreakPoint.height / 2);
                    // 範囲外側点間水平線
                    tmpPtPrev.X = vl(prev);
                    tmpPtPrev.Y = effectiveViewHeight - ylast + UIBreakPoint.height;
                    if (targetRect.Left <= tmpPtPrev.X
                        && tmpPtPrev.X <= targetRect.Right)
                    {
                        tmpRect1.X = tmpPtPrev.X;
                        tmpRect1.Y = tmpPtPrev.Y;
                        tmpRect1.Width = targetRect.Right - tmpPtPrev.X;
                        tmpRect1.Height = 1;
                        drawingContext.DrawRectangle(BrushControl, null, tmpRect1);
                    }
                    else
                    {
                        tmpRect1.X = targetRect.Left;
                        tmpRect1.Y = tmpPtPrev.Y;
                        tmpRect1.Width = targetRect.Width;
                        tmpRect1.Height = 1;
                        drawingContext.DrawRectangle(BrushControl, null, tmpRect1);
                    }
                }
            }
            // The loop has not drawn the last kept point's marker, so it is drawn here when it
            // meets the viewport.
            if (prev is not null)
            {
                double yprev = ((prev.Value - Minimum) * (effectiveViewHeight / (Maximum - Minimum))) + (UIBreakPoint.height / 2);
                tmpRectPrev.X = vl(prev);
                tmpRectPrev.Y = effectiveViewHeight - yprev;
                tmpRectPrev.Width = UIBreakPoint.width;
                tmpRectPrev.Height = UIBreakPoint.height;

                if (targetRect.IntersectsWith(tmpRectPrev))
                {
                    tmpCenter.X = tmpRectPrev.Left + UIBreakPoint.centerHorizontalOffset;
                    tmpCenter.Y = tmpRectPrev.Top + UIBreakPoint.centerVerticalOffset;
                    if (prev.IsSelected) // ブレークポイントが選択されていた場合
                        drawingContext.DrawEllipse(BrushControlSelected, null, tmpCenter,
                            breakPointHalfWidth + UIBreakPoint.selectedAddRadius, breakPointHalfHeight + UIBreakPoint.selectedAddRadius);
                    else
                        drawingContext.DrawEllipse(BrushControl, null, tmpCenter,
                            breakPointHalfWidth, breakPointHalfHeight);
                }
            }
        }
        #endregion
        #region private
        /// <summary>
        /// Turns a break point's tick into an X pixel coordinate; tick 480 at WidthPerTick 0.1
        /// gives 48.
        /// </summary>
        private double vl(MasterVolumeBreakPoint ctrl)
        {
            return ctrl.RelPosTick.Value * WidthPerTick;
        }
        #endregion
    }
}
