/*
 * Draws the provisional control shapes for an edit in progress, with the shape chosen by the
 * parameter type and the NomineeEditToolType. For Velocity and Mouth, the Pencil tool yields
 * stepped lines between NomineeBreakPoints, the Line tool a straight line between exactly two
 * points, and any other tool one bar per NomineeBar. Other types get a stepped curve with dots for
 * non-Line tools, clipped to the part unless the tool is Other. For those types the Line tool
 * shows one square marker, or a straight line with squares at both ends. Culling uses the
 * ZoomScrollViewer viewport.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;

using Ralleria.VOCALOID;
using Ralleria.VOCALOID.VSM;
using Ralleria.VOCALOID.Design.UI;

namespace Ralleria.VOCALOID.MusicalEditor
{
    /// <summary>
    /// オブジェクトの描画
    /// </summary>
    public class UINomineeControlParameter : UIControlParameterBase
    {
        #region テンポラリ

        /// <summary>
        /// Scratch geometry reused inside Render: the viewport, the current and previous point
        /// boxes, their shrunk copies for the closeness test, the two endpoints of a step or line,
        /// a dot center, and tmpRect1 for each 1-pixel segment.
        /// </summary>
        Rect tmpViewRect;
        Rect tmpRect;
        Rect tmpRectPrev;
        Rect tmpRectThinning;
        Rect tmpRectPrevThinning;
        Point tmpPt;
        Point tmpPtPrev;
        Point tmpCenter;
        Rect tmpRect1;

        #endregion

        public VSMRelTick RelPosTick { get; set; }

        /// <summary>
        /// オブジェクトの描画
        /// </summary>
        /// <param name="type">描画パラメータのタイプ</param>
        /// <param name="min">最小値</param>
        /// <param name="max">最大値</param>
        /// <param name="viewHeight">エリアの高さ</param>
        public void Render( DrawingContext drawingContext, ControlParameterTypeEnum type, ZoomScrollViewer zsv,
                            int min, int max, double widthPerTick, double viewHeight, NomineeEditToolType nomineeType )
        {
            // Returns without drawing when any input is missing or the lane height is not
            // positive; an empty control list also ends up drawing nothing in every branch below.
            if ( ( drawingContext == null ) || ( zsv == null ) || ( this.Ctrls == null ) || ( viewHeight <= 0 ) || ( this.Part == null ) ) {
                return;
            }

            //表示されている範囲を取る
            tmpViewRect.X                   = zsv.HorizontalOffset;
            tmpViewRect.Y                   = zsv.VerticalOffset;
            tmpViewRect.Width               = zsv.ViewportWidth;
            tmpViewRect.Height              = zsv.ViewportHeight;

            // Part start and end in pixels, e.g. ticks 960 and 1920 at widthPerTick 0.5 give 480
            // and 960; a part wholly left or right of the viewport draws nothing.
            double posX                     = this.Part.AbsPosTick.Value * widthPerTick;
            double endPosX                  = this.Part.AbsEndTick.Value * widthPerTick;

            //Partから描画する範囲が外れていたら処理終了
            if ( ( endPosX < tmpViewRect.Left ) || ( tmpViewRect.Right < posX ) ) {
                return; 
            }

            // height is the band between the top and bottom margins and yOffset its bottom, so a
            // value whose CalcHeight is h is drawn at y = yOffset - h.
            double height                   = viewHeight - ( ControlParamter.minLineBottomOffset + ControlParamter.maxLineTopOffset );
            double yOffset                  = ControlParamter.maxLineTopOffset + height;

            // For Velocity and Mouth the preview depends on the tool, and this branch always
            // returns.
            if ((type == ControlParameterTypeEnum.Velocity) || (type == ControlParameterTypeEnum.Mouth)) {
                switch (nomineeType)
                {
                    case NomineeEditToolType.Pencil:
                        {
                            // Pencil: consecutive NomineeBreakPoints are joined by steps, a
                            // horizontal run at the earlier height plus a vertical riser at the
                            // later X; no dots are drawn and no points are thinned.
                            NomineeBreakPoint prev = null;
                            for (int i = 0; i < Ctrls.Count; i++)
                            {
                                NomineeBreakPoint bp = Ctrls[i] as NomineeBreakPoint;
                                if (bp == null)
                                {
                                    continue;
                                }

                                // The first usable point only becomes prev; steps begin with the
                                // second one.
                                if (prev != null)
                                {
                                    tmpPt.X        = CalcX(bp, widthPerTick);
                                    tmpPt.Y        = yOffset - CalcHeight(bp.Value, height, min, max);
                                    tmpPtPrev.X       = CalcX(prev, widthPerTick);
                                    tmpPtPrev.Y       = yOffset - CalcHeight(prev.Value, height, min, max);

                                    // A point inside the viewport gets the run and riser. A point
                                    // left of the viewport draws nothing but still becomes prev.
                                    // The first point past the right edge draws its step and ends
                                    // the loop, treating the list as ordered by position.
                                    if (tmpViewRect.Left <= tmpPt.X && tmpPt.X <= tmpViewRect.Right)
                                    {
                                        // The run is one pixel wider than the X distance so it
                                        // meets the riser; e.g. from x 200 to x 230 it is 31
                                        // pixels wide.
                                        tmpRect1.X    = tmpPtPrev.X;
                                        tmpRect1.Y    = tmpPtPrev.Y;
                                        tmpRect1.Width = tmpPt.X - tmpPtPrev.X + 1;
                                        tmpRect1.Height = 1;
                                        drawingContext.DrawRectangle(BrushControl, null, tmpRect1);

                                        tmpRect1.X    = tmpPt.X;
                                        // If the later point is higher (smaller y) the riser is
                                        // moved up so it covers both heights; otherwise it hangs
                                        // down from the earlier height.
                                        if (tmpPt.Y <= tmpPtPrev.Y)
                                        {
                                            tmpRect1.Y    -= (tmpPtPrev.Y - tmpPt.Y);
                                        }

                                        tmpRect1.Width = 1;
                                        tmpRect1.Height = Math.Abs(tmpPtPrev.Y - tmpPt.Y);
                                        drawingContext.DrawRectangle(BrushControl, null, tmpRect1);
                                    }
                                    else if (tmpViewRect.Right < tmpPt.X)
                                    {
                                        tmpRect1.X = tmpPtPrev.X;
                                        tmpRect1.Y = tmpPtPrev.Y;
                                        tmpRect1.Width = tmpPt.X - tmpPtPrev.X + 1;
                                        tmpRect1.Height = 1;
                                        drawingContext.DrawRectangle(BrushControl, null, tmpRect1);

                                        tmpRect1.X = tmpPt.X;
                                        if (tmpPt.Y <= tmpPtPrev.Y)
                                        {
                                            tmpRect1.Y = tmpRect.Y - (tmpPtPrev.Y - tmpPt.Y);
                                        }
                                        tmpRect1.Width = 1;
                                        tmpRect1.Height = Math.Abs(tmpPtPrev.Y - tmpPt.Y);
                                        drawingContext.DrawRectangle(BrushControl, null, tmpRect1);

                                        break;
                                    }
                                }

                                prev = bp;
                            }
                        }
                        break;
                    case NomineeEditToolType.Line:
                        // Line: only a list of exactly two NomineeBreakPoints draws anything, a
                        // straight PenControl line between their mapped positions; any other count
                        // or a non-breakpoint entry leaves the preview empty.
                        if (Ctrls.Count == 2)
                        {
                            NomineeBreakPoint bp1 = Ctrls[0] as NomineeBreakPoint;
                            if (bp1 == null)
                            {
                                break;
                            }

                            NomineeBreakPoint bp2 = Ctrls[1] as NomineeBreakPoint;
                            if (bp2 == null)
                            {
                                break;
                            }

                            tmpPtPrev.X        = CalcX(bp1, widthPerTick);
                            tmpPtPrev.Y        = yOffset - CalcHeight(bp1.Value, height, min, max);
                            tmpPt.X       = CalcX(bp2, widthPerTick);
                            tmpPt.Y       = yOffset - CalcHeight(bp2.Value, height, min, max);
                            drawingContext.DrawLine(PenControl, tmpPtPrev, tmpPt);
                        }
                        break;
                    case NomineeEditToolType.Other:
                    default:
                        {
                            // Any other tool draws one bar per NomineeBar standing on the
                            // baseline, skipping all other entries.
                            for (int i = 0; i < Ctrls.Count; i++)
                            {
                                NomineeBar curve = Ctrls[i] as NomineeBar;
                                if (curve == null)
                                {
                                    continue;
                                }

                                // Unlike the breakpoints, the bar's raw Value is used as its pixel
                                // height, clamped to 1..height; e.g. with height 80, a value of 0
                                // gives a 1-pixel bar and 127 gives 80.
                                double curveValue   = Math.Min(height, (double)Math.Max(1, curve.Value));

                                tmpRect.X = CalcX(curve, widthPerTick);
                                tmpRect.Y = yOffset - curveValue;
                                tmpRect.Width = Design.UI.Bar.width;
                                tmpRect.Height = curveValue;

                                if (tmpViewRect.IntersectsWith(tmpRect))
                                {
                                    drawingContext.DrawRectangle(BrushControl, null, tmpRect);
                                }
                            }
                        }
                        break;
                }

                // Velocity and Mouth are fully handled above; everything below serves the other
                // parameter types.
                return;
            } 
            
            // Tools other than Line draw a stepped curve through the NomineeBreakPoints, with a
            // dot at each kept point.
            if (nomineeType != NomineeEditToolType.Line) {
                //ズームに合わせて太さ変更
                int r;
                // r shrinks the boxes used in the closeness test: 0 up to zoom 5, 3 above 5 up to
                // 20, and 5 beyond, so at higher zoom fewer nearby points are dropped.
                if (zsv.SliderHorizontalZoom <= 5)
                {
                    r = 0;
                }
                else if (5 < zsv.SliderHorizontalZoom && zsv.SliderHorizontalZoom <= 20)
                {
                    r = 3;
                }
                else
                {
                    r = 5;
                }

                if (nomineeType != NomineeEditToolType.Other)
                {
                    // Except for the Other tool, drawing is clipped to the part's horizontal span
                    // over the full lane height, so steps and dots cannot spill past the part
                    // edges. The matching Pop follows the loop and no return lies between them; an
                    // early exit added here would leave the clip pushed on the context.
                    RectangleGeometry clipRect = new RectangleGeometry(new Rect(posX, 0, endPosX - posX, viewHeight));
                    drawingContext.PushClip(clipRect);
                }

                // prev is the last point kept; flag1 records that a step ending inside the
                // viewport was drawn.
                NomineeBreakPoint prev = null;
                bool flag1 = false;

                //x, y
                for (int i = 0; i < Ctrls.Count; i++)
                {
                    NomineeBreakPoint curveCtrl = Ctrls[i] as NomineeBreakPoint;
                    if (curveCtrl == null)
                    {
                        continue;
                    }

                    double curvePosY    = CalcHeight(curveCtrl.Value, height, min, max);

                    // tmpRect is this point's marker box, compared with the previous one in the
                    // closeness test.
                    tmpRect.X = CalcX(curveCtrl, widthPerTick);
                    tmpRect.Y           = yOffset - curvePosY;
                    tmpRect.Width       = Design.UI.BreakPoint.width;
                    tmpRect.Height      = Design.UI.BreakPoint.height;

                            //直近の点
                            if (prev != null) {
                                double prevPosY     = CalcHeight(prev.Value, height, min, max);

                                //太さ調整のため点の位置計算
                                tmpRectPrev.X        = CalcX(prev, widthPerTick);
                                tmpRectPrev.Y        = yOffset - prevPosY;
                                tmpRectPrev.Width    = Design.UI.BreakPoint.width;
                                tmpRectPrev.Height   = Design.UI.BreakPoint.height;

                                // Both boxes lose r from their left and top while keeping their
                                // right and bottom edges; when the shrunk boxes still overlap, the
                                // point is skipped without becoming prev, so the next point is
                                // compared with and joined to the last kept one.
                                tmpRectPrevThinning.X   = tmpRectPrev.X + r;
                                tmpRectPrevThinning.Y   = tmpRectPrev.Y + r;
                                tmpRectPrevThinning.Width   = tmpRectPrev.Width - r;
                                tmpRectPrevThinning.Height  = tmpRectPrev.Height - r;

                                tmpRectThinning.X       = tmpRect.X + r;
                                tmpRectThinning.Y       = tmpRect.Y + r;
                                tmpRectThinning.Width   = tmpRect.Width - r;
                                tmpRectThinning.Height  = tmpRect.Height - r;

                                //近すぎるのはスキップする
                                if ( tmpRectPrevThinning.IntersectsWith( tmpRectThinning ) ) {
                                    continue;
                                }

                                tmpPt.X        = CalcX( curveCtrl, widthPerTick );
                                tmpPt.Y        = yOffset - curvePosY;
                                tmpPtPrev.X       = CalcX( prev, widthPerTick );
                                tmpPtPrev.Y       = yOffset - prevPosY;

                                // A point inside the viewport gets the step from prev, then prev's
                                // dot is drawn on top of the step's start.
                                if ( tmpViewRect.Left <= tmpPt.X && tmpPt.X <= tmpViewRect.Right ) {
                                    flag1 = true;
                                    tmpRect1.X    = tmpPtPrev.X;
                                    tmpRect1.Y    = tmpPtPrev.Y;
                                    tmpRect1.Width = tmpPt.X - tmpPtPrev.X + 1;
                                    tmpRect1.Height = 1;
                                    drawingContext.DrawRectangle(BrushControl, null, tmpRect1);

                                    tmpRect1.X = tmpPt.X;
                                    if ( tmpPt.Y <= tmpPtPrev.Y ) {
                                        tmpRect1.Y    -= ( tmpPtPrev.Y - tmpPt.Y );
                                    }
                                    tmpRect1.Width = 1;
                                    tmpRect1.Height = Math.Abs( tmpPtPrev.Y - tmpPt.Y );
                                    drawingContext.DrawRectangle(BrushControl, null, tmpRect1);

                                    // The dot is centered at fixed offsets from the box's left and
                                    // top, with radii half the box size.
                                    tmpCenter.X       = tmpRectPrev.Left + Design.UI.BreakPoint.centerHorizontalOffset;
                                    tmpCenter.Y       = tmpRectPrev.Top + Design.UI.ControlParamter.breakPointCenterVerticalOffset;

                                    double midX   = tmpRectPrev.Width / 2.0;
                                    double midY   = tmpRectPrev.Height / 2.0;
                                    drawingContext.DrawEllipse(BrushControl, null, tmpCenter, midX, midY);
                                }
                                else if (tmpViewRect.Right < tmpPt.X)
                                {
                                    // A point past the right edge ends the loop; its step is drawn
                                    // only if a step was already drawn in view.
                                    if (!flag1)
                                    {
                                        break;
                                    }

                                    tmpRect1.X = tmpPtPrev.X;
                                    tmpRect1.Y = tmpPtPrev.Y;
                                    tmpRect1.Width = tmpPt.X - tmpPtPrev.X + 1;
                                    tmpRect1.Height = 1;
                                    drawingContext.DrawRectangle(BrushControl, null, tmpRect1);

                                    tmpRect1.X = tmpPt.X;
                                    if (tmpPt.Y <= tmpPtPrev.Y)
                                    {
                                        tmpRect1.Y = tmpRect.Y - (tmpPtPrev.Y - tmpPt.Y);
                                    }
                                    tmpRect1.Width = 1;
                                    tmpRect1.Height = Math.Abs(tmpPtPrev.Y - tmpPt.Y);
                                    drawingContext.DrawRectangle(BrushControl, null, tmpRect1);

                                    break;
                                }
                            }

                            //1個前の点
                            prev = curveCtrl;
                    }

                // The last kept point's dot is drawn here, since dots inside the loop are only
                // drawn for prev.
                if (prev != null) {
                    double prevPosY = CalcHeight( prev.Value, height, min, max );
                    tmpRectPrev.X = CalcX( prev, widthPerTick );
                    tmpRectPrev.Y = yOffset - prevPosY;
                    tmpRectPrev.Width = Design.UI.BreakPoint.width;
                    tmpRectPrev.Height = Design.UI.BreakPoint.height;

                    if (tmpViewRect.IntersectsWith( tmpRectPrev )) {
                        tmpCenter.X = tmpRectPrev.Left + Design.UI.BreakPoint.centerHorizontalOffset;
                        tmpCenter.Y = tmpRectPrev.Top + Design.UI.ControlParamter.breakPointCenterVerticalOffset;
                        double midX = tmpRectPrev.Width / 2.0;
                        double midY = tmpRectPrev.Height / 2.0;
                        drawingContext.DrawEllipse( BrushControl, null, tmpCenter, midX, midY );
                    }
                }

                // Pops the clip pushed above under the same condition, keeping the context's
                // pushes and pops balanced.
                if (nomineeType != NomineeEditToolType.Other)
                {
                    drawingContext.Pop();
                }

                return;
            } else {
                // Line tool for other types: a single point is shown as a square centered on its
                // mapped position, whereas the curve's dots are placed from the box corner.
                if (Ctrls.Count == 1)
                {
                    NomineeBreakPoint curveCtrl = Ctrls[0] as NomineeBreakPoint;
                    if (curveCtrl == null)
                    {
                        return;
                    }

                    tmpPt.X               = CalcX(curveCtrl, widthPerTick);
                    tmpPt.Y              = yOffset - CalcHeight(curveCtrl.Value, height, min, max);

                    // Centering subtracts half the marker size; e.g. a 6 by 6 marker at (300, 50)
                    // would cover x 297 to 303 and y 47 to 53.
                    tmpRect.X = tmpPt.X - Design.UI.BreakPoint.width / 2.0;
                    tmpRect.Y = tmpPt.Y - Design.UI.BreakPoint.height / 2.0;
                    tmpRect.Width = Design.UI.BreakPoint.width;
                    tmpRect.Height = Design.UI.BreakPoint.height;

                    drawingContext.DrawRectangle(BrushControl, null, tmpRect);
                    return;
                }
                else if (Ctrls.Count == 2)
                {
                    // Two points give a straight PenControl line with a centered square at each
                    // end; any other count, or a non-breakpoint entry, draws nothing.
                    NomineeBreakPoint curveCtrl0 = Ctrls[0] as NomineeBreakPoint;
                    if (curveCtrl0 == null)
                    {
                        return;
                    }

                    NomineeBreakPoint curveCtrl1 = Ctrls[1] as NomineeBreakPoint;
                    if (curveCtrl1 == null)
                    {
                        return;
                    }

                    tmpPtPrev.X           = CalcX(curveCtrl0, widthPerTick);
                    tmpPtPrev.Y          = yOffset - CalcHeight(curveCtrl0.Value, height, min, max);
                    tmpPt.X          = CalcX(curveCtrl1, widthPerTick);
                    tmpPt.Y         = yOffset - CalcHeight(curveCtrl1.Value, height, min, max);
                    drawingContext.DrawLine(PenControl, tmpPtPrev, tmpPt);

                    tmpRect.X = tmpPtPrev.X - Design.UI.BreakPoint.width / 2.0;
                    tmpRect.Y = tmpPtPrev.Y - Design.UI.BreakPoint.height / 2.0;
                    tmpRect.Width = Design.UI.BreakPoint.width;
                    tmpRect.Height = Design.UI.BreakPoint.height;
                    drawingContext.DrawRectangle(BrushControl, null, tmpRect);

                    // The second square reuses the width and height just set for the first and
                    // only moves its corner.
                    tmpRect.X = tmpPt.X - Design.UI.BreakPoint.width / 2.0;
                    tmpRect.Y = tmpPt.Y - Design.UI.BreakPoint.height / 2.0;
                    drawingContext.DrawRectangle(BrushControl, null, tmpRect);
                }
            }
        }
    }
}
