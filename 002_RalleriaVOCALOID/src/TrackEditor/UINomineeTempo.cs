/*
 * Draws a chain of breakpoints inside the scrolled view. Each breakpoint's tick sets its x through
 * vo, and its value sets its y between Minimum and Maximum. OnRender reads the scroll offsets from
 * SV and the horizontal zoom from ZSV, then walks Bps once. It links each kept breakpoint to the
 * one before it, with a straight line in Line mode or a horizontal-then-vertical step otherwise.
 * Breakpoints that crowd the previous kept one at the current zoom are skipped, and the walk stops
 * once it passes the right edge of the view.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Ralleria.VOCALOID.TrackEditor;

public class UINomineeTempo : Control
{
    public ScrollViewer SV { get; set; }
    public ZoomScrollViewer ZSV { get; set; }

    public int Default { get; set; }
    public int Minimum { get; set; }
    public int Maximum { get; set; }
    /// <summary>
    /// Pixels per tick; vo multiplies a breakpoint's relative tick by it, so 480 ticks at 0.1 give
    /// x = 48.
    /// </summary>
    public double WidthPerTick { get; set; }
    /// <summary>
    /// Full drawing height; one breakpoint height is taken off it before mapping values, so the
    /// highest value still leaves room for a whole breakpoint box.
    /// </summary>
    public double ViewHeight { get; set; }
    public Brush BrushControl { get; set; }
    public Pen PenControl { get; set; }
    /// <summary>
    /// Line draws straight segments between breakpoints; any other value draws
    /// horizontal-then-vertical steps.
    /// </summary>
    public NomineeEditToolType NomineeType { get; set; }

    /// <summary>
    /// Scratch geometry overwritten during each OnRender pass; the values carry no meaning from one
    /// render to the next.
    /// </summary>
    private Rect tmpRect = new();
    private Rect tmpRectPrev = new();
    private Rect tmpRectThinning = new();
    private Rect tmpRectPrevThinning = new();
    private Point tmpPt = new();
    private Point tmpPtPrev = new();
    private Point tmpCenter = new();
    private Rect tmpRect1 = new(); // 一時的なRect用

    /// <summary>
    /// Drawn in list order; the early exit at the right edge of the view assumes the list runs in
    /// ascending tick order.
    /// </summary>
    public List<NomineeTempoBreakPoint> Bps { get; private set; } = [];

    protected override void OnRender(DrawingContext drawingContext)
    {
        base.OnRender(drawingContext);

        // Nothing is drawn unless both scroll viewers are set and there is at least one
        // breakpoint.
        if (drawingContext == null
            || ZSV == null || SV == null || Bps == null || Bps.Count == 0)
            return;

        // Visible area in content coordinates; only its left and right edges are used to decide
        // what is drawn inside the loop.
        var viewRect = new Rect(SV.HorizontalOffset, SV.VerticalOffset, SV.ViewportWidth, SV.ViewportHeight);

        // Inset applied to each breakpoint box before the crowding test: 0 px at zoom 5 or below,
        // 3 px up to 20, 5 px above. A larger inset means two boxes must sit closer before the
        // second one is dropped.
        int thinningPx;
        if (ZSV.SliderHorizontalZoom <= 5)
            thinningPx = 0;
        else if (5 < ZSV.SliderHorizontalZoom && ZSV.SliderHorizontalZoom <= 20)
            thinningPx = 3;
        else
            thinningPx = 5;

        var centerHorizontalOffset = Design.UI.BreakPoint.width / 2.0;
        var centerVerticalOffset = Design.UI.BreakPoint.height / 2.0;
        // Usable range for the value-to-y mapping; with ViewHeight 100 and a 10 px breakpoint it
        // is 90.
        var fixViewHeight = ViewHeight - Design.UI.BreakPoint.height;

        // Last kept breakpoint; it only advances at the end of an iteration, so a point that is
        // skipped or that breaks the loop leaves it in place.
        NomineeTempoBreakPoint prevCtrl = null;
        bool existCtrlInViewRect = false;

        if (NomineeType == NomineeEditToolType.Line)
        {
            foreach (var curCtrl in Bps)
            {
                // Value to y: with Minimum 0, Maximum 200, value 100, fixViewHeight 90 and a 10 px
                // box, cvp = 100 * 0.45 + 5 = 50 and the box top is 90 - 50 = 40, so larger values
                // sit higher.
                var cvp = (curCtrl.Value - Minimum) * (fixViewHeight / (Maximum - Minimum)) + centerVerticalOffset;

                tmpRect.X = vo(curCtrl);
                tmpRect.Y = fixViewHeight - cvp;
                tmpRect.Width = Design.UI.BreakPoint.width;
                tmpRect.Height = Design.UI.BreakPoint.height;

                if(prevCtrl != null)
                {
                    var pvp = (prevCtrl.Value - Minimum) * (fixViewHeight / (Maximum - Minimum)) + centerVerticalOffset;

                    tmpRectPrev.X = vo(prevCtrl);
                    tmpRectPrev.Y = fixViewHeight - pvp;
                    tmpRectPrev.Width = Design.UI.BreakPoint.width;
                    tmpRectPrev.Height = Design.UI.BreakPoint.height;

                    tmpRectPrevThinning.X = tmpRectPrev.X + thinningPx;
                    tmpRectPrevThinning.Y = tmpRectPrev.Y + thinningPx;
                    tmpRectPrevThinning.Width = tmpRectPrev.Width - thinningPx;
                    tmpRectPrevThinning.Height = tmpRectPrev.Height - thinningPx;

                    tmpRectThinning.X = tmpRect.X + thinningPx;
                    tmpRectThinning.Y = tmpRect.Y + thinningPx;
                    tmpRectThinning.Width = tmpRect.Width - thinningPx;
                    tmpRectThinning.Height = tmpRect.Height - thinningPx;

                    // When the inset boxes overlap, the current point is dropped without becoming
                    // prevCtrl. The next point is then tested against the same kept breakpoint, so
                    // a dense cluster collapses to its first member.
                    if (tmpRectPrevThinning.IntersectsWith(tmpRectThinning))
                    {
                        continue;
                    }

                    // Segment ends sit at the bottom-left corner of each breakpoint box: the box's
                    // left x and its top plus one box height.
                    tmpPt.X = vo(curCtrl);
                    tmpPt.Y = fixViewHeight - cvp + Design.UI.BreakPoint.height;

                    tmpPtPrev.X = vo(prevCtrl);
                    tmpPtPrev.Y = fixViewHeight - pvp + Design.UI.BreakPoint.height;

                    // Only the current point's x decides visibility, so a segment coming in from a
                    // point left of the view is still drawn.
                    if (viewRect.Left <= tmpPt.X && tmpPt.X <= viewRect.Right)
                    {
                        existCtrlInViewRect = true;

                        drawingContext.DrawLine(PenControl, tmpPtPrev, tmpPt);

                        // The previous kept breakpoint gets its dot here, after its outgoing
                        // segment; the last kept one is handled after the loop.
                        tmpCenter.X = tmpRectPrev.Left + Design.UI.BreakPoint.centerHorizontalOffset;
                        tmpCenter.Y = tmpRectPrev.Top + Design.UI.BreakPoint.centerVerticalOffset;

                        drawingContext.DrawEllipse(BrushControl, null, tmpCenter, centerHorizontalOffset, centerVerticalOffset);
                    }
                    else if (viewRect.Right < tmpPt.X)
                    {
                        // If nothing was drawn yet and even the previous point lies past the right
                        // edge, the rest of the list is off-screen. Otherwise the segment leaving
                        // the view is drawn and the walk stops.
                        if (existCtrlInViewRect == false && viewRect.Right < tmpPtPrev.X)
                        {
                            break;
                        }

                        drawingContext.DrawLine(PenControl, tmpPtPrev, tmpPt);

                        break;
                    }
                }

                prevCtrl = curCtrl;
            }

            // Draws the dot for the final kept breakpoint, which the loop never reaches as a
            // previous point; after a right-edge break this is the point just before the break.
            if (prevCtrl != null)
            {
                var pvp = (prevCtrl.Value - Minimum) * (fixViewHeight / (Maximum - Minimum)) + centerVerticalOffset;

                tmpRectPrev.X = vo(prevCtrl);
                tmpRectPrev.Y = fixViewHeight - pvp;
                tmpRectPrev.Width = Design.UI.BreakPoint.width;
                tmpRectPrev.Height = Design.UI.BreakPoint.height;

                if (viewRect.IntersectsWith(tmpRectPrev))
                {
                    tmpCenter.X = tmpRectPrev.Left + Design.UI.BreakPoint.centerHorizontalOffset;
                    tmpCenter.Y = tmpRectPrev.Top + Design.UI.BreakPoint.centerVerticalOffset;

                    drawingContext.DrawEllipse(BrushControl, null, tmpCenter, centerHorizontalOffset, centerVerticalOffset);
                }
            }
        }
        else
        {
            // Same walk as the Line branch, but each link is a step: the previous value is held
            // horizontally, then jumps vertically at the current point's x.
            foreach (var curCtrl in Bps)
            {
                var cvp = (curCtrl.Value - Minimum) * (fixViewHeight / (Maximum - Minimum)) + centerVerticalOffset;

                tmpRect.X = vo(curCtrl);
                tmpRect.Y = fixViewHeight - cvp;
                tmpRect.Width = Design.UI.BreakPoint.width;
                tmpRect.Height = Design.UI.BreakPoint.height;

                if (prevCtrl != null)
                {
                    var pvp = (prevCtrl.Value - Minimum) * (fixViewHeight / (Maximum - Minimum)) + centerVerticalOffset;

                    tmpRectPrev.X = vo(prevCtrl);
                    tmpRectPrev.Y = fixViewHeight - pvp;
                    tmpRectPrev.Width = Design.UI.BreakPoint.width;
                    tmpRectPrev.Height = Design.UI.BreakPoint.height;

                    tmpRectPrevThinning.X = tmpRectPrev.X + thinningPx;
                    tmpRectPrevThinning.Y = tmpRectPrev.Y + thinningPx;
                    tmpRectPrevThinning.Width = tmpRectPrev.Width - thinningPx;
                    tmpRectPrevThinning.Height = tmpRectPrev.Height - thinningPx;

                    tmpRectThinning.X = tmpRect.X + thinningPx;
                    tmpRectThinning.Y = tmpRect.Y + thinningPx;
                    tmpRectThinning.Width = tmpRect.Width - thinningPx;
                    tmpRectThinning.Height = tmpRect.Height - thinningPx;

                    if (tmpRectPrevThinning.IntersectsWith(tmpRectThinning))
                    {
                        continue;
                    }

                    tmpPt.X = vo(curCtrl);
                    tmpPt.Y = fixViewHeight - cvp + Design.UI.BreakPoint.height;

                    tmpPtPrev.X = vo(prevCtrl);
                    tmpPtPrev.Y = fixViewHeight - pvp + Design.UI.BreakPoint.height;

                    if (viewRect.Left <= tmpPt.X && tmpPt.X <= viewRect.Right)
                    {
                        existCtrlInViewRect = true;

                        // Horizontal part, 1 px high and widened by 1 so it meets the vertical
                        // part at the current x.
                        tmpRect1.X = tmpPtPrev.X;
                        tmpRect1.Y = tmpPtPrev.Y;
                        tmpRect1.Width = tmpPt.X - tmpPtPrev.X + 1;
                        tmpRect1.Height = 1;
                        drawingContext.DrawRectangle(BrushControl, null, tmpRect1);

                        tmpRect1.X = tmpPt.X;
                        // The vertical part starts at the previous y. When the current point is
                        // higher (smaller y), it moves up by the gap so it spans from the current
                        // y to the previous y; for example, previous 50 and current 30 give y 30
                        // and height 20.
                        if (tmpPt.Y <= tmpPtPrev.Y)
                        {
                            tmpRect1.Y = tmpRect1.Y - (tmpPtPrev.Y - tmpPt.Y);
                        }
                        tmpRect1.Width = 1;
                        tmpRect1.Height = Math.Abs(tmpPtPrev.Y - tmpPt.Y);
                        drawingContext.DrawRectangle(BrushControl, null, tmpRect1);

                        tmpCenter.X = tmpRectPrev.Left + Design.UI.BreakPoint.centerHorizontalOffset;
                        tmpCenter.Y = tmpRectPrev.Top + Design.UI.BreakPoint.centerVerticalOffset;
                        drawingContext.DrawEllipse(BrushControl, null, tmpCenter, centerHorizontalOffset, centerVerticalOffset);
                    }
                    else if (viewRect.Right < tmpPt.X)
                    {
                        if (existCtrlInViewRect == false && viewRect.Right < tmpPtPrev.X)
                        {
                            break;
                        }

                        // The step that leaves the view on the right is still drawn before the
                        // walk stops.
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

                prevCtrl = curCtrl;
            }

            if (prevCtrl != null)
            {
                var pvp = (prevCtrl.Value - Minimum) * (fixViewHeight / (Maximum - Minimum)) + centerVerticalOffset;

                tmpRectPrev.X = vo(prevCtrl);
                tmpRectPrev.Y = fixViewHeight - pvp;
                tmpRectPrev.Width = Design.UI.BreakPoint.width;
                tmpRectPrev.Height = Design.UI.BreakPoint.height;

                if (viewRect.IntersectsWith(tmpRectPrev))
                {
                    tmpCenter.X = tmpRectPrev.Left + Design.UI.BreakPoint.centerHorizontalOffset;
                    tmpCenter.Y = tmpRectPrev.Top + Design.UI.BreakPoint.centerVerticalOffset;

                    drawingContext.DrawEllipse(BrushControl, null, tmpCenter, centerHorizontalOffset, centerVerticalOffset);
                }
            }
        }
    }

    /// <summary>
    /// Horizontal content position of a breakpoint: relative tick times WidthPerTick.
    /// </summary>
    private double vo(NomineeTempoBreakPoint ctrl)
    {
        return ctrl.RelPosTick.Value * WidthPerTick;
    }
}
