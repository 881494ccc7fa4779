/*
 * Renders one part's lane for a control parameter into a DrawingContext, culled to the
 * ZoomScrollViewer's visible rectangle. Render first maps the part's absolute start and end ticks
 * to pixels and returns early when the part lies wholly outside the viewport. Velocity and Mouth
 * controls become bars standing on a baseline. Every other type becomes a stepped line that holds
 * StartValue from the part start, steps at each breakpoint, and holds the last value to the part
 * end, with a dot per breakpoint. The tmp fields are scratch geometry rewritten inside each call.
 */
using System;
using System.Windows;
using System.Windows.Media;

using Ralleria.VOCALOID;
using Ralleria.VOCALOID.VSM;
using Ralleria.VOCALOID.Design.UI;


namespace Ralleria.VOCALOID.MusicalEditor
{
    /// <summary>
    /// Draws one part's lane for a control parameter: value bars for Velocity and Mouth, otherwise a
    /// stepped curve of breakpoints held from the part start.
    /// </summary>
    public class UIControlParameter : UIControlParameterBase
    {
        #region テンポラリ

        /// <summary>
        /// Scratch geometry set and read within one Render call: tmpViewRect is the viewport,
        /// tmpRect the current bar or breakpoint box, tmpRectPrev the previous breakpoint box, the
        /// Thinning pair those boxes shrunk for the closeness test, and tmpRect1 is reused for
        /// every 1-pixel segment.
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
        /// Value the curve holds from the part start until the first breakpoint, and across the
        /// whole part when there are no breakpoints; it goes through CalcHeight like any breakpoint
        /// value.
        /// </summary>
        public int StartValue { get; set; }

        /// <summary>
        /// 選択オブジェクト描画強調時の Brush
        /// </summary>
        public Brush BrushControlSelected { get; set; }


        /// <summary>
        /// 表示・レンダリング
        /// </summary>
        public void Render( DrawingContext drawingContext, ControlParameterTypeEnum type, ZoomScrollViewer zsv,
                            int min, int max, double widthPerTick, double viewHeight )
        {
            // Nothing is drawn without a context, part, viewer or control list, or when the lane
            // has no positive height; an empty list is not an early exit, because the curve branch
            // still draws a flat StartValue line.
            if ((drawingContext == null) || (this.Part == null) || (zsv == null) || (this.Ctrls == null) || (viewHeight <= 0)) {
                    return;
            }
            
            // The viewport in content coordinates; every culling test below compares against this
            // rectangle, so X values computed from ticks must share the scroller's horizontal
            // space.
            tmpViewRect.X                   = zsv.HorizontalOffset;
            tmpViewRect.Y                   = zsv.VerticalOffset;
            tmpViewRect.Width               = zsv.ViewportWidth;
            tmpViewRect.Height              = zsv.ViewportHeight;

            // Ticks map to pixels by plain multiplication, e.g. a part starting at tick 480 with
            // widthPerTick 0.25 begins at x = 120.
            double partStartPosX            = this.Part.AbsPosTick.Value * widthPerTick;
            double partEndPosX              = this.Part.AbsEndTick.Value * widthPerTick;

            // A part ending before the viewport's left edge or starting after its right edge is
            // skipped whole.
            if ((partEndPosX < tmpViewRect.Left) || (tmpViewRect.Right < partStartPosX )) {
                return; 
            }

            double drawStartPosX            = partStartPosX;
            double drawEndPosX              = partEndPosX;

            double width                    = drawEndPosX - drawStartPosX;
            // height is the usable band between the top and bottom margins, and yOffset is its
            // bottom, the baseline; a value whose CalcHeight is h sits at y = yOffset - h, since
            // WPF y grows downward. With both margins at 10 and viewHeight 100, height is 80 and
            // the baseline is y = 90.
            double height                   = viewHeight - (ControlParamter.minLineBottomOffset + ControlParamter.maxLineTopOffset);
            double yOffset                  = ControlParamter.maxLineTopOffset + height;


            // Velocity and Mouth are drawn as bars standing on the baseline, one bar per control.
            if ( (type == ControlParameterTypeEnum.Velocity) || (type == ControlParameterTypeEnum.Mouth)) {
                if ( this.Ctrls.Count != 0 ) {
                    for ( int i = 0; i < this.Ctrls.Count; i++ ) {
                        // Entries that are not Bar are skipped.
                        Bar bar    = this.Ctrls[i] as Bar;

                        if ( bar != null ) {
                            // The bar height is clamped to 1..height, so a minimum value still
                            // shows a 1-pixel bar and nothing rises above the top margin; e.g.
                            // with height 80 a computed 95 becomes 80 and a computed 0 becomes 1.
                            double rangeH  = CalcHeight( bar.Value, height, min, max );
                            rangeH         = Math.Min( height, Math.Max( 1, rangeH ) );

                            // The bar's box grows upward from the baseline, and only boxes
                            // touching the viewport are drawn.
                            tmpRect.X       = CalcX( bar, widthPerTick );
                            tmpRect.Y       = yOffset - rangeH;
                            tmpRect.Width   = Ralleria.VOCALOID.Design.UI.Bar.width;
                            tmpRect.Height  = rangeH;

                            if ( this.tmpViewRect.IntersectsWith( this.tmpRect ) ) {
                                if ( bar.IsSelected ) {
                                    //選択状態のときは線を太くする
                                    this.tmpRect.Width += Design.UI.Bar.selectedAddWidth;
                                    drawingContext.DrawRectangle( this.BrushControlSelected, null, this.tmpRect );
                                } else {
                                    drawingContext.DrawRectangle( this.BrushControl, null, this.tmpRect ); 
                                }
                            }
                        }
                    }
                    
                }
            } else {
                // With no controls the lane is a single 1-pixel line at StartValue spanning the
                // whole part, and the method ends.
                if ( this.Ctrls.Count == 0 ) {
                    double flatPosY     = CalcHeight( this.StartValue, height, min, max );
                    tmpRect1.X          = drawStartPosX;
                    tmpRect1.Y          = yOffset - flatPosY;
                    tmpRect1.Width      = width;
                    tmpRect1.Height     = 1;
                    drawingContext.DrawRectangle( BrushControl, null, tmpRect1 );
                    return;
                }

                // r shrinks the breakpoint boxes used in the closeness test below: 0 up to zoom 5,
                // 3 above 5 up to 20, and 5 beyond. Smaller test boxes overlap less, so at higher
                // horizontal zoom fewer neighbouring points are dropped.
                int r;
                //ズームに合わせて太さ変更
                if (zsv.SliderHorizontalZoom <= 5) {
                    r = 0;
                } else if (5 < zsv.SliderHorizontalZoom && zsv.SliderHorizontalZoom <= 20) {
                    r = 3;
                } else {
                    r = 5;
                }

                // prev is the last breakpoint the loop kept; flag1 records that a segment ending
                // inside the viewport was drawn, and flag2 that the segment reaching past the
                // right edge was drawn, which makes the trailing hold after the loop unnecessary.
                double startPosY    = CalcHeight( this.StartValue, height, min, max );
                BreakPoint prev     = null;
                bool flag1 = false;
                bool flag2 = false;

                //x, y
                for ( int i = 0; i < this.Ctrls.Count; i++ ) {
                    // Entries that are not BreakPoint are ignored and never become prev.
                    BreakPoint bp = this.Ctrls[i] as BreakPoint;

                    if ( bp != null ) {
                        double bpPosY   = CalcHeight( bp.Value, height, min, max );

                        // tmpRect is the breakpoint's marker box, used both for viewport culling
                        // and for the closeness test.
                        tmpRect.X     = CalcX( bp, widthPerTick );
                        tmpRect.Y     = yOffset - bpPosY;
                        tmpRect.Width  = Design.UI.BreakPoint.width;
                        tmpRect.Height = Design.UI.BreakPoint.height;

                        if ( tmpViewRect.IntersectsWith( tmpRect ) ) {

                            // For the first kept breakpoint the line starts at the part start at
                            // StartValue's height and runs to this point, but only when the point
                            // lies inside the part, from its start up to but excluding its end.
                            if ( prev == null ) {
                                this.tmpPtPrev.X      = drawStartPosX;
                                this.tmpPtPrev.Y      = yOffset - startPosY;
                                this.tmpPt.X          = CalcX( bp, widthPerTick );
                                this.tmpPt.Y          = yOffset - bpPosY;

                                if ( drawStartPosX <= this.tmpPt.X && this.tmpPt.X < drawEndPosX ) {
                                    flag1 = true;

                                    // Each step is two 1-pixel rectangles: a horizontal run at the
                                    // previous height from the previous X to this X, one pixel
                                    // wider so it meets the riser, then a vertical riser at this X
                                    // between the two heights. E.g. from (100, 60) to (140, 40)
                                    // gives a run at x 100, y 60, width 41, and a riser at x 140
                                    // from y 40 with height 20.
                                    this.tmpRect1.X        = this.tmpPtPrev.X;
                                    this.tmpRect1.Y        = this.tmpPtPrev.Y;
                                    this.tmpRect1.Width     = this.tmpPt.X - this.tmpPtPrev.X + 1;
                                    this.tmpRect1.Height    = 1;
                                    drawingContext.DrawRectangle( this.BrushControl, null, this.tmpRect1 );

                                    this.tmpRect1.X         = this.tmpPt.X;

                                    // When this point is higher (smaller y) the riser's top is
                                    // moved up by the difference so it spans both heights; when
                                    // lower, the riser starts at the previous height and extends
                                    // down.
                                    if ( this.tmpPt.Y <= this.tmpPtPrev.Y ) {
                                        this.tmpRect1.Y         -= ( this.tmpPtPrev.Y - this.tmpPt.Y );
                                    }

                                    this.tmpRect1.Width     = 1;
                                    this.tmpRect1.Height    = Math.Abs( this.tmpPtPrev.Y - this.tmpPt.Y );
                                    drawingContext.DrawRectangle( this.BrushControl, null, this.tmpRect1 );
                                }
                                //ブレークポイントの1つ目
                            } else {
                                //ズームでポイント消失するときに太くしてみる→r
                                double prevPosY = CalcHeight( prev.Value, height, min, max );

                                // tmpRectPrev is the previous kept breakpoint's marker box, used
                                // for the closeness test and for its dot.
                                this.tmpRectPrev.X    = CalcX( prev, widthPerTick );
                                this.tmpRectPrev.Y    = yOffset - prevPosY;
                                this.tmpRectPrev.Width = Design.UI.BreakPoint.width;
                                this.tmpRectPrev.Height = Design.UI.BreakPoint.height;

                                // Both boxes lose r from their left and top while keeping their
                                // right and bottom edges; if the shrunk boxes still overlap, this
                                // point is skipped without becoming prev, so the next point is
                                // compared with and joined to the last kept one.
                                this.tmpRectPrevThinning.X = this.tmpRectPrev.X + r;
                                this.tmpRectPrevThinning.Y = this.tmpRectPrev.Y + r;
                                this.tmpRectPrevThinning.Width = this.tmpRectPrev.Width - r;
                                this.tmpRectPrevThinning.Height = this.tmpRectPrev.Height - r;
                                this.tmpRectThinning.X = tmpRect.X + r;
                                this.tmpRectThinning.Y = tmpRect.Y + r;
                                this.tmpRectThinning.Width = tmpRect.Width - r;
                                this.tmpRectThinning.Height = tmpRect.Height - r;

                                if ( this.tmpRectPrevThinning.IntersectsWith( this.tmpRectThinning ) ) {
                                   continue;
                                }

                                this.tmpPt.X          = CalcX( bp, widthPerTick );
                                this.tmpPt.Y          = yOffset - bpPosY;
                                this.tmpPtPrev.X      = CalcX( prev, widthPerTick );
                                this.tmpPtPrev.Y      = yOffset - prevPosY;

                                // When this point's X lies within the viewport, the step from the
                                // previous point is drawn and flag1 is set.
                                if ( tmpViewRect.Left <= this.tmpPt.X && this.tmpPt.X <= tmpViewRect.Right ) {
                                    flag1 = true;

                                    this.tmpRect1.X       = this.tmpPtPrev.X;
                                    this.tmpRect1.Y       = this.tmpPtPrev.Y;
                                    this.tmpRect1.Width   = this.tmpPt.X - this.tmpPtPrev.X + 1;
                                    this.tmpRect1.Height  = 1;
                                    drawingContext.DrawRectangle( BrushControl, null, this.tmpRect1 );

                                    this.tmpRect1.X       = this.tmpPt.X;
                                    if ( this.tmpPt.Y <= this.tmpPtPrev.Y ) {
                                        this.tmpRect1.Y       -= ( this.tmpPtPrev.Y - this.tmpPt.Y );
                                    }

                                    this.tmpRect1.Width   = 1;
                                    this.tmpRect1.Height  = Math.Abs( this.tmpPtPrev.Y - this.tmpPt.Y );
                                    drawingContext.DrawRectangle( BrushControl, null, this.tmpRect1 );
                                } else if ( this.tmpViewRect.Right < this.tmpPt.X ) {
                                        // For a point past the right edge, the step into it is
                                        // drawn only if an earlier segment was drawn in view,
                                        // after which flag2 is set; either way the loop ends here.
                                        if ( flag1 ) {
                                            this.tmpRect1.X       = this.tmpPtPrev.X;
                                            this.tmpRect1.Y       = this.tmpPtPrev.Y;
                                            this.tmpRect1.Width   = this.tmpPt.X - this.tmpPtPrev.X + 1;
                                            this.tmpRect1.Height  = 1;
                                            drawingContext.DrawRectangle(BrushControl, null, this.tmpRect1);

                                            this.tmpRect1.X       = this.tmpPt.X;
                                            if ( this.tmpPt.Y <= this.tmpPtPrev.Y ) {
                                                this.tmpRect1.Y       = this.tmpRect.Y - ( this.tmpPtPrev.Y - this.tmpPt.Y );
                                            }

                                            this.tmpRect1.Width = 1;
                                            this.tmpRect1.Height = Math.Abs( this.tmpPtPrev.Y - this.tmpPt.Y );
                                            drawingContext.DrawRectangle( BrushControl, null, this.tmpRect1 );
                                            flag2 = true;
                                            break;
                                        }
                                        this.tmpPtPrev.X = this.tmpViewRect.Left;
                                        break;
                                }

                                // prev's dot is drawn only now, after the segment leading out of
                                // it, so each breakpoint's dot is painted when its successor is
                                // processed and lies on top of that segment's start. It is
                                // centered at fixed offsets from the box's left and top with radii
                                // half the box size.
                                this.tmpCenter.X        = tmpRectPrev.Left + Design.UI.BreakPoint.centerHorizontalOffset;
                                this.tmpCenter.Y        = tmpRectPrev.Top + Design.UI.ControlParamter.breakPointCenterVerticalOffset;

                                double radiusX = tmpRectPrev.Width / 2.0;
                                double radiusY = tmpRectPrev.Height / 2.0;

                                // A selected breakpoint uses the selected brush and radii enlarged
                                // by selectedAddRadius.
                                if ( prev.IsSelected ) {
                                    drawingContext.DrawEllipse( BrushControlSelected,
                                                                null,
                                                                this.tmpCenter,
                                                                radiusX + Design.UI.BreakPoint.selectedAddRadius,
                                                                radiusY + Design.UI.BreakPoint.selectedAddRadius );
                                } else {
                                    drawingContext.DrawEllipse( BrushControl,
                                                                null,
                                                                this.tmpCenter,
                                                                radiusX,
                                                                radiusY );
                                }
                            }
                        } else if ( tmpViewRect.Right < CalcX( bp, widthPerTick ) ) {
                                // The first breakpoint whose box lies entirely right of the
                                // viewport ends the loop, which treats Ctrls as ordered by
                                // position; boxes to the left fall through and still become prev,
                                // so the first visible point is joined to them.
                                break;
                        }

                        prev = bp;
                    }
                }

                // Unless the loop ended past the right edge, the curve is closed out: with no kept
                // breakpoint a flat StartValue line spans the part, otherwise the last value is
                // held from the last point toward the part end.
                if ( !flag2 ) {
                    if ( prev == null ) {
                        tmpRect1.X      = drawStartPosX;
                        tmpRect1.Y      = yOffset - startPosY;
                        tmpRect1.Width  = width;
                        tmpRect1.Height = 1;
                        drawingContext.DrawRectangle( BrushControl, null, this.tmpRect1 );
                    } else {
                        double prevPosY = CalcHeight( prev.Value, height, min, max );

                        this.tmpPtPrev.X = CalcX( prev, widthPerTick );
                        this.tmpPtPrev.Y = yOffset - prevPosY;

                        // When the last point lies inside the part, the hold runs to the part end
                        // if that end is left of the viewport's right edge, otherwise it gets a
                        // width derived from the viewport left and the part end; a point outside
                        // the part gets a hold to the part end.
                        if (drawStartPosX <= this.tmpPtPrev.X && this.tmpPtPrev.X <= drawEndPosX) {
                            if (partEndPosX < tmpViewRect.Left + tmpViewRect.Width) {
                                this.tmpRect1.X = this.tmpPtPrev.X;
                                this.tmpRect1.Y = this.tmpPtPrev.Y;
                                this.tmpRect1.Width = partEndPosX - this.tmpPtPrev.X;
                                this.tmpRect1.Height = 1;
                                drawingContext.DrawRectangle(BrushControl, null, this.tmpRect1);
                            } else {
                                this.tmpRect1.X = this.tmpPtPrev.X;
                                this.tmpRect1.Y = this.tmpPtPrev.Y;
                                this.tmpRect1.Width = tmpViewRect.Left + drawEndPosX - this.tmpPtPrev.X;
                                this.tmpRect1.Height = 1;
                                drawingContext.DrawRectangle(BrushControl, null, this.tmpRect1);
                            }
                        } else {
                            this.tmpRect1.X = this.tmpPtPrev.X;
                            this.tmpRect1.Y = this.tmpPtPrev.Y;
                            this.tmpRect1.Width = partEndPosX - this.tmpPtPrev.X;
                            this.tmpRect1.Height = 1;
                            drawingContext.DrawRectangle(BrushControl, null, this.tmpRect1);
                        }
                    }
                }

                // The last kept breakpoint gets its dot here, because inside the loop a dot is
                // only drawn for prev when a later point is processed.
                if ( prev != null ) {
                    double prevPosY     = CalcHeight( prev.Value, height, min, max );
                    tmpRectPrev.X       = CalcX( prev, widthPerTick );
                    tmpRectPrev.Y       = yOffset - prevPosY;
                    tmpRectPrev.Width   = Design.UI.BreakPoint.width;
                    tmpRectPrev.Height  = Design.UI.BreakPoint.height;

                    if ( this.tmpViewRect.IntersectsWith( this.tmpRectPrev ) ) {
                        this.tmpCenter.X        = tmpRectPrev.Left + Design.UI.BreakPoint.centerHorizontalOffset;
                        this.tmpCenter.Y        = tmpRectPrev.Top + Design.UI.ControlParamter.breakPointCenterVerticalOffset;
                        double radiusX          = tmpRectPrev.Width / 2.0;
                        double radiusY          = tmpRectPrev.Height / 2.0;

                        if ( prev.IsSelected ) {
                            drawingContext.DrawEllipse( this.BrushControlSelected,
                                                        null,
                                                        this.tmpCenter,
                                                        radiusX + Design.UI.BreakPoint.selectedAddRadius,
                                                        radiusY + Design.UI.BreakPoint.selectedAddRadius );
                        } else {
                            drawingContext.DrawEllipse( BrushControl, null, this.tmpCenter, radiusX, radiusY );
                        }
                    }
                }
            }
        }
    }
}
