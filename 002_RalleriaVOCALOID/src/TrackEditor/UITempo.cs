/*
 * Draws the tempo lane: a step-shaped line through the tempo breakpoints in Bps, a dot for each
 * visible breakpoint and, optionally, a flat global tempo line. OnRender picks brushes from the
 * editing flags and hands the viewport to RenderControls. RenderControls walks Bps in order, holds
 * each value horizontally until the next breakpoint, and fills the stretch before the first and
 * after the last breakpoint from the view edges. Values map to y linearly between Minimum and
 * Maximum, and Default sets the level drawn when no breakpoint precedes the view.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Ralleria.VOCALOID.TrackEditor;

public class UITempo : Control
{
    public ScrollViewer SV { get; set; }
    public ZoomScrollViewer ZSV { get; set; }

    public int Default { get; set; }
    public int Minimum { get; set; }
    public int Maximum { get; set; }
    public double WidthPerTick { get; set; }
    public double ViewHeight { get; set; }
    public Brush BrushControl { get; set; }
    public Brush BrushControlSelected { get; set; }
    public Brush BrushGlobalTempoControl { get; set; }
    /// <summary>
    /// When true, OnRender adds a 1 px line at GlobalTempoValue across the view.
    /// </summary>
    public bool IsVSTGlobalTempoEnabled { get; set; }
    /// <summary>
    /// With ARA, lines and unselected dots use BrushControl even when tempo cannot be edited.
    /// </summary>
    public bool IsVSTWithARA { get; set; }
    /// <summary>
    /// Also turns on the enlarged, differently coloured dots for selected breakpoints.
    /// </summary>
    public bool CanEditTempo { get; set; }
    public int GlobalTempoValue { get; set; }

    // Rect/Point を使用する WPF 描画メソッド内での不要なアロケーションを排除
    private Rect tmpRect = new();
    private Rect tmpRectPrev = new();
    private Rect tmpRectThinning = new();
    private Rect tmpRectPrevThinning = new();
    private Point tmpPt = new();
    private Point tmpPtPrev = new();
    private Point tmpCenter = new();
    private Rect tmpRect1 = new(); // 一時的なRect用

    /// <summary>
    /// Only TempoBreakPoint entries are drawn; other entries are passed over without becoming the
    /// previous point. The right-edge exits assume ascending tick order.
    /// </summary>
    public List<BreakPoint> Bps { get; private set; } = [];

    protected override void OnRender(DrawingContext drawingContext)
    {
        base.OnRender(drawingContext);

        // メソッドの先頭で、すべての前提条件チェックを完了
        if (drawingContext == null || SV == null || ZSV == null || Bps == null)
            return;

        // ヘルパー変数を使用してコードを簡潔化
        var effectiveViewportWidth = Math.Min(SV.ViewportWidth, SV.ExtentWidth - (Design.UI.BreakPoint.width / 2.0));
        var viewRect = new Rect(SV.HorizontalOffset, SV.VerticalOffset, effectiveViewportWidth, SV.ViewportHeight);
        var fixViewHeight = ViewHeight - Design.UI.BreakPoint.height; // 描画領域の高さを事前に計算

        // The normal brush is BrushControl with ARA or when tempo is editable, and
        // BrushGlobalTempoControl otherwise; selected dots use BrushControlSelected only when
        // editable.
        var normalBrush = IsVSTWithARA ? BrushControl : (CanEditTempo ? BrushControl : BrushGlobalTempoControl);
        var selectedBrush = CanEditTempo ? BrushControlSelected : BrushGlobalTempoControl;
        var selectionHighlight = CanEditTempo;

        RenderControls(drawingContext, Bps, viewRect, normalBrush, selectedBrush, selectionHighlight);

        // VST global tempoがEnabledの時は、グローバルテンポ線を表示する
        if (IsVSTGlobalTempoEnabled)
        {
            tmpRect.X = viewRect.Left;
            // Same level the tempo line uses for that value: a breakpoint box's top plus one box
            // height, its bottom edge.
            tmpRect.Y = fixViewHeight - (GlobalTempoValue - Minimum) * (fixViewHeight / (Maximum - Minimum)) + (Design.UI.BreakPoint.height / 2.0);
            tmpRect.Width = viewRect.Width;
            tmpRect.Height = 1;
            // Drawn with BrushControl whatever the editing flags are.
            drawingContext.DrawRectangle(BrushControl, null, tmpRect);
        }
    }

    private void RenderControls(DrawingContext drawingContext, List<BreakPoint> bps, Rect viewRect, Brush normalBrush, Brush selectedBrush, bool selectionHighlight)
    {
        if (drawingContext == null || normalBrush == null || selectedBrush == null)
        {
            return;
        }

        // 既定のテンポ線を描画
        var tempoMax = Maximum;
        var tempoMin = Minimum;
        var breakPointHeight = Design.UI.BreakPoint.height / 2.0;
        var fixViewHeight = ViewHeight - Design.UI.BreakPoint.height;
        // A breakpoint at Default has its box top at fixViewHeight minus this, and
        // defaultBpTopBase adds one box height to reach the y where lines run. With fixViewHeight
        // 90, a 10 px box, range 0 to 200 and Default 120, the base is 59, the top 31 and the line
        // y 41.
        var defaultLineYBase = (Default - tempoMin) * (fixViewHeight / (tempoMax - tempoMin)) + breakPointHeight;
        var defaultBpYBase = fixViewHeight - defaultLineYBase;
        var defaultBpTopBase = defaultBpYBase + Design.UI.BreakPoint.height;

        // With no breakpoints, one flat line at Default spans the view; ViewHeight minus the base
        // equals defaultBpTopBase, since ViewHeight is fixViewHeight plus one box height.
        if (bps.Count == 0)
        {
            var viewRectTop = ViewHeight - defaultLineYBase;
            var viewRectLeft = viewRect.Left;

            tmpRect1.X = viewRectLeft;
            tmpRect1.Y = viewRectTop;
            tmpRect1.Width = viewRect.Width;
            tmpRect1.Height = 1;
            drawingContext.DrawRectangle(normalBrush, null, tmpRect1);
            return;
        }

        // Inset for the crowding test, chosen by horizontal zoom; a null ZSV falls through to 5.
        int thinningPx;
        if (ZSV != null && ZSV.SliderHorizontalZoom <= 5)
        {
            thinningPx = 0;
        }
        else if (ZSV != null && 5 < ZSV.SliderHorizontalZoom && ZSV.SliderHorizontalZoom <= 20)
        {
            thinningPx = 3;
        }
        else
        {
            thinningPx = 5;
        }

        var centerHorizontalOffset = Design.UI.BreakPoint.width / 2.0;
        var centerVerticalOffset = Design.UI.BreakPoint.height / 2.0;
        TempoBreakPoint prevCtrl = null;
        bool existCtrlInViewRect = false;
        bool break_loop = false;

        // prevCtrl is set only at the end of an iteration, so a point dropped by the overlap test
        // or one that breaks the loop keeps the last kept point as the reference.
        foreach (var currentCtrl in bps)
        {
            var cCtrl = currentCtrl as TempoBreakPoint;
            if (cCtrl != null)
            {
                // いくつか事前計算できる再計算を減らして軽量化
                var viewPos = (cCtrl.Value - tempoMin) * (fixViewHeight / (tempoMax - tempoMin)) + breakPointHeight;
                tmpRect.X = vp(cCtrl);
                tmpRect.Y = fixViewHeight - viewPos;
                tmpRect.Width = Design.UI.BreakPoint.width;
                tmpRect.Height = Design.UI.BreakPoint.height;

                // A point whose box misses the view draws nothing here, but if it is not past the
                // right edge it still becomes prevCtrl, so later lines start from its level.
                if (viewRect.IntersectsWith(tmpRect))
                {
                    // First tempo point reached with none before it: a step is drawn from the
                    // view's left edge at the Default level to this point. Its dot comes later,
                    // when it becomes the previous point or after the loop.
                    if (prevCtrl == null)
                    {
                        var defaultLineX = viewRect.Left;
                        var defaultBpTop = defaultBpTopBase;

                        var breakPointX = vp(cCtrl);
                        var breakPointY = fixViewHeight - viewPos;
                        var breakPointTop = breakPointY + Design.UI.BreakPoint.height;

                        tmpPtPrev.X = defaultLineX;
                        tmpPtPrev.Y = defaultBpTop;
                        tmpPt.X = breakPointX;
                        tmpPt.Y = breakPointTop;

                        if (viewRect.Left <= tmpPt.X && tmpPt.X <= viewRect.Right)
                        {
                            existCtrlInViewRect = true;

                            tmpRect1.X = tmpPtPrev.X;
                            tmpRect1.Y = tmpPtPrev.Y;
                            tmpRect1.Width = tmpPt.X - tmpPtPrev.X + 1;
                            tmpRect1.Height = 1;
                            drawingContext.DrawRectangle(normalBrush, null, tmpRect1);

                            tmpRect1.X = tmpPt.X;
                            // The vertical part starts at the previous y and moves up by the gap
                            // when the current point is higher, so it always spans both levels.
                            if (tmpPt.Y <= tmpPtPrev.Y)
                            {
                                tmpRect1.Y = tmpRect1.Y - (tmpPtPrev.Y - tmpPt.Y);
                            }
                            tmpRect1.Width = 1;
                            tmpRect1.Height = Math.Abs(tmpPtPrev.Y - tmpPt.Y);
                            drawingContext.DrawRectangle(normalBrush, null, tmpRect1);
                        }
                    }
                    else
                    {
                        var prevViewPos = (prevCtrl.Value - tempoMin) * (fixViewHeight / (tempoMax - tempoMin)) + breakPointHeight;

                        tmpRectPrev.X = vp(prevCtrl);
                        tmpRectPrev.Y = fixViewHeight - prevViewPos;
                        tmpRectPrev.Width = Design.UI.BreakPoint.width;
                        tmpRectPrev.Height = Design.UI.BreakPoint.height;

                        // tmpRectPrevをthinningする
                        tmpRectPrevThinning.X = tmpRectPrev.X + thinningPx;
                        tmpRectPrevThinning.Y = tmpRectPrev.Y + thinningPx;
                        tmpRectPrevThinning.Width = tmpRectPrev.Width - thinningPx;
                        tmpRectPrevThinning.Height = tmpRectPrev.Height - thinningPx;
                        // tmpRectをthinningする
                        tmpRectThinning.X = tmpRect.X + thinningPx;
                        tmpRectThinning.Y = tmpRect.Y + thinningPx;
                        tmpRectThinning.Width = tmpRect.Width - thinningPx;
                        tmpRectThinning.Height = tmpRect.Height - thinningPx;
                        // 指定した Rectangle と重なる場合は
                        if (tmpRectPrevThinning.IntersectsWith(tmpRectThinning))
                        {
                            continue;
                        }

                        tmpPt.X = vp(cCtrl);
                        tmpPt.Y = fixViewHeight - viewPos + Design.UI.BreakPoint.height;

                        tmpPtPrev.X = vp(prevCtrl);
                        tmpPtPrev.Y = fixViewHeight - prevViewPos + Design.UI.BreakPoint.height;

                        // The current point is in view, so the step from the previous point to it
                        // is drawn.
                        if (viewRect.Left <= tmpPt.X && tmpPt.X <= viewRect.Right)
                        {
                            existCtrlInViewRect = true;

                            tmpRect1.X = tmpPtPrev.X;
                            tmpRect1.Y = tmpPtPrev.Y;
                            tmpRect1.Width = tmpPt.X - tmpPtPrev.X + 1;
                            tmpRect1.Height = 1;
                            drawingContext.DrawRectangle(normalBrush, null, tmpRect1);

                            tmpRect1.X = tmpPt.X;
                            if (tmpPt.Y <= tmpPtPrev.Y)
                            {
                                tmpRect1.Y = tmpRect1.Y - (tmpPtPrev.Y - tmpPt.Y);
                            }
                            tmpRect1.Width = 1;
                            tmpRect1.Height = Math.Abs(tmpPtPrev.Y - tmpPt.Y);
                            drawingContext.DrawRectangle(normalBrush, null, tmpRect1);
                        }
                        else if (viewRect.Right < tmpPt.X)
                        {
                            // If something was already drawn, the step leaving the view is drawn
                            // too. break_loop then suppresses the tail line, since this step
                            // already reaches past the right edge.
                            if (existCtrlInViewRect)
                            {
                                tmpRect1.X = tmpPtPrev.X;
                                tmpRect1.Y = tmpPtPrev.Y;
                                tmpRect1.Width = tmpPt.X - tmpPtPrev.X + 1;
                                tmpRect1.Height = 1;
                                drawingContext.DrawRectangle(normalBrush, null, tmpRect1);

                                tmpRect1.X = tmpPt.X;
                                if (tmpPt.Y <= tmpPtPrev.Y)
                                {
                                    tmpRect1.Y = tmpRect.Y - (tmpPtPrev.Y - tmpPt.Y);
                                }
                                tmpRect1.Width = 1;
                                tmpRect1.Height = Math.Abs(tmpPtPrev.Y - tmpPt.Y);
                                drawingContext.DrawRectangle(normalBrush, null, tmpRect1);
                                break_loop = true; // forを抜けるフラグ
                                break; // forを抜ける
                            }
                            tmpPtPrev.X = viewRect.Left;
                            // With nothing drawn yet, the loop stops with break_loop false, and
                            // the tail line after the loop is drawn at the previous point's level.
                            break; // forを抜ける
                        }
                        // Dot for the previous kept point, drawn after its outgoing step; selected
                        // points grow by selectedAddRadius when highlighting is on.
                        tmpCenter.X = tmpRectPrev.Left + Design.UI.BreakPoint.centerHorizontalOffset;
                        tmpCenter.Y = tmpRectPrev.Top + Design.UI.BreakPoint.centerVerticalOffset;

                        if (selectionHighlight && prevCtrl.IsSelected)
                        {
                            drawingContext.DrawEllipse(selectedBrush, null, tmpCenter,
                                centerHorizontalOffset + Design.UI.BreakPoint.selectedAddRadius,
                                centerVerticalOffset + Design.UI.BreakPoint.selectedAddRadius);
                        }
                        else
                        {
                            drawingContext.DrawEllipse(normalBrush, null, tmpCenter,
                                centerHorizontalOffset,
                                centerVerticalOffset);
                        }
                    }
                }
                else if (viewRect.Right < vp(cCtrl))
                {
                    // A point whose box misses the view and lies past its right edge ends the
                    // walk; the tail below then holds the previous level up to the right edge.
                    break;
                }

                prevCtrl = cCtrl;
            }
        }

        // forを抜けていない場合は既定線の最後まで描画する
        if (!break_loop)
        {
            // No tempo point lies at or before the view's right edge, so a flat Default line spans
            // the view.
            if (prevCtrl == null)
            {
                tmpRect1.X = viewRect.Left;
                tmpRect1.Y = defaultBpTopBase;
                tmpRect1.Width = viewRect.Width;
                tmpRect1.Height = 1;
                drawingContext.DrawRectangle(normalBrush, null, tmpRect1);
            }
            else
            {
                var prevViewPos = (prevCtrl.Value - tempoMin) * (fixViewHeight / (tempoMax - tempoMin)) + breakPointHeight;
                tmpPtPrev.X = vp(prevCtrl);
                tmpPtPrev.Y = fixViewHeight - prevViewPos + Design.UI.BreakPoint.height;

                // If the last kept point is in view, its level runs from it to the right edge;
                // otherwise its level spans the whole view width.
                if (viewRect.Left <= tmpPtPrev.X && tmpPtPrev.X <= viewRect.Right)
                {
                    tmpRect1.X = tmpPtPrev.X;
                    tmpRect1.Y = tmpPtPrev.Y;
                    tmpRect1.Width = viewRect.Right - tmpPtPrev.X;
                    tmpRect1.Height = 1;
                    drawingContext.DrawRectangle(normalBrush, null, tmpRect1);
                }
                else
                {
                    tmpRect1.X = viewRect.Left;
                    tmpRect1.Y = tmpPtPrev.Y;
                    tmpRect1.Width = viewRect.Width;
                    tmpRect1.Height = 1;
                    drawingContext.DrawRectangle(normalBrush, null, tmpRect1);
                }
            }
        }

        // Dot for the last kept point, which the loop never draws as a previous point.
        if (prevCtrl != null)
        {
            var prevViewPos = (prevCtrl.Value - tempoMin) * (fixViewHeight / (tempoMax - tempoMin)) + breakPointHeight;
            tmpRectPrev.X = vp(prevCtrl);
            tmpRectPrev.Y = fixViewHeight - prevViewPos;
            tmpRectPrev.Width = Design.UI.BreakPoint.width;
            tmpRectPrev.Height = Design.UI.BreakPoint.height;

            if (viewRect.IntersectsWith(tmpRectPrev))
            {
                tmpCenter.X = tmpRectPrev.Left + Design.UI.BreakPoint.centerHorizontalOffset;
                tmpCenter.Y = tmpRectPrev.Top + Design.UI.BreakPoint.centerVerticalOffset;

                if (selectionHighlight && prevCtrl.IsSelected)
                {
                    drawingContext.DrawEllipse(selectedBrush, null, tmpCenter,
                        centerHorizontalOffset + Design.UI.BreakPoint.selectedAddRadius,
                        centerVerticalOffset + Design.UI.BreakPoint.selectedAddRadius);
                }
                else
                {
                    drawingContext.DrawEllipse(normalBrush, null, tmpCenter,
                        centerHorizontalOffset,
                        centerVerticalOffset);
                }
            }
        }
    }

    /// <summary>
    /// Horizontal content position: relative tick times WidthPerTick.
    /// </summary>
    private double vp(TempoBreakPoint ctrl)
    {
        return ctrl.RelPosTick.Value * WidthPerTick;
    }
}
