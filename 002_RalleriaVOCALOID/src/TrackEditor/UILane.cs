/*
 * Draws one control-parameter lane, clipped to the horizontal range that SV shows. The lane has a
 * line rising from the default level at the view's left edge, straight segments joining the
 * breakpoints in Bps, circle markers on the kept breakpoints, and a flat line carrying the last
 * drawn level to the view's right edge. Breakpoint values become heights through GetYHandler,
 * while the starting level uses a linear Default/Minimum/Maximum mapping; ticks become x through
 * WidthPerTick. The zoom reported by ZSV decides how many crowded breakpoints are dropped. All
 * inputs are plain properties, so a change shows only after the control renders again.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Ralleria.VOCALOID.Design.UI;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.TrackEditor
{
    /// <summary>
    /// UILaneクラス
    /// </summary>
    public class UILane : Control
    {
        /// <summary>
        /// Scratch geometry reused by OnRender. Each use assigns the fields it reads before reading
        /// them, so no value carries over between renders.
        /// </summary>
        private Rect tmpRect;            // tmpだよ目印
        private Rect tmpRectPrev;        // tmpだよ目印
        private Rect tmpRectThinning;    // tmpだよ目印
        private Rect tmpRectPrevThinning;// tmpだよ目印
        private Point tmpPt;             // tmpだよ目印
        private Point tmpPtPrev;         // tmpだよ目印
        private Point tmpCenter;         // tmpだよ目印
        private Rect tmpRect1;           // tmpだよ目印

        /// <summary>
        /// Called as (value, yMax, Minimum, Maximum) for every breakpoint height, and OnRender then
        /// adds half a breakpoint height. While this is null, nothing is drawn at all.
        /// </summary>
        public GetY GetYHandler             // EventHandler
        { get; set; }

        /// <summary>
        /// The walk goes in list order and stops at the first point beyond the view's right edge,
        /// so later points are drawn only if the list is in tick order. An empty list draws just
        /// the default level line.
        /// </summary>
        public List<LaneBreakPoint> Bps     // ブレークポイントのリスト(0番目は原点)
        { get; private set; } = new List<LaneBreakPoint>();

        public ScrollViewer SV              // ScrollViewer
        { get; set; }

        public ZoomScrollViewer ZSV         // カスタムZoomScrollViewer
        { get; set; }

        /// <summary>
        /// The starting level before the first breakpoint, mapped linearly between Minimum and
        /// Maximum. Maximum must differ from Minimum, because that mapping divides by their
        /// difference.
        /// </summary>
        public int Default                  // 既定値
        { get; set; } = 0;

        public int Minimum                  // 最小値
        { get; set; } = 0;
                                            
        public int Maximum                  // 最大値
        { get; set; } = 0;

        public double WidthPerTick
        { get; set; }

        /// <summary>
        /// Line points sit at yMax - y + one breakpoint height, which is ViewHeight - y. That is
        /// the bottom edge of each breakpoint's box.
        /// </summary>
        public double ViewHeight            // UIControlが追加されたコントロールの高さ
        { get; set; }

        /// <summary>
        /// Also fills the 1-pixel level lines, not only the unselected markers.
        /// </summary>
        public Brush BrushControl                // ブレークポイントの塗りつぶし
        { get; set; }

        /// <summary>
        /// Selected markers also grow by selectedAddRadius on both radii.
        /// </summary>
        public Brush BrushControlSelected        // 選択中のブレークポイントの塗りつぶし
        { get; set; }

        /// <summary>
        /// Strokes only the connecting segments; the markers are drawn without a pen.
        /// </summary>
        public Pen PenControl               // ブレークポイントの枠線
        { get; set; }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            if (drawingContext == null || SV == null || ZSV == null ||
                Bps == null || GetYHandler == null)
            {
                return;
            }

            // 描画範囲を独自に作る
            // Rectangleを使って, 他のブレークポイントと重なっているかなどを判定する
            Rect viewRect = new Rect(SV.HorizontalOffset, 0, SV.ViewportWidth, SV.ViewportHeight);
            double yMax = ViewHeight - Design.UI.BreakPoint.height;  // UIControlが追加されたコントロールをブレークポイントの高さだけ縮める


            // 要素数0の場合の処理
            if (Bps.Count == 0)  // ブレークポイント(原点)が設定されていないということ
            {
                // ブレークポイント(原点)を描画
                var yDefault = (Default - Minimum) * (yMax / (Maximum - Minimum)) + Design.UI.BreakPoint.height / 2;

                // パターンラインを作成
                tmpRect1.X = viewRect.Left;
                // Example: with yMax 80, Minimum 0, Maximum 128 and Default 64, yDefault is 64 ×
                // 80/128 = 40 plus half a breakpoint height. The 1-pixel line then sits that far
                // up from the bottom, across the visible width.
                tmpRect1.Y = ViewHeight - yDefault;
                tmpRect1.Width = viewRect.Width;
                tmpRect1.Height = 1;

                // パターンラインを描画
                drawingContext.DrawRectangle(BrushControl, null, tmpRect1);
                return;  // パターンラインのみなのでこれ以上は処理しない
            }


            // thinning
            int thinning;
            // Inset in pixels for the overlap test further down. A zoom up to 5 gives 0, above 5
            // up to 20 gives 3, and above 20 gives 5.
            if (ZSV.SliderHorizontalZoom <= 5)
            {
                thinning = 0;
            }
            else if (5 < ZSV.SliderHorizontalZoom && ZSV.SliderHorizontalZoom <= 20)
            {
                thinning = 3;
            }
            else
            {
                thinning = 5;
            }


            // 描画する
            double posX = Design.UI.BreakPoint.width / 2;
            double offsetY = Design.UI.BreakPoint.height / 2;

            // This is the height the first segment starts from at the view's left edge.
            var yValueDefault = (Default - Minimum) * (yMax / (Maximum - Minimum)) + offsetY;

            // previous is the last kept breakpoint. isFirst records that a segment ending inside
            // the view was drawn, and isEnd records that the walk closed with a segment leaving
            // the right edge.
            LaneBreakPoint previous = null;
            bool isFirst = false;
            bool isEnd = false;

            // Each point falls into one of three cases: its box touches the view, it lies wholly
            // right of the view (which ends the walk), or it lies left of the view and is only
            // remembered as previous.
            foreach (var bp in Bps)
            {
                var yValue = GetYHandler.Invoke(bp.Value, yMax, Minimum, Maximum) + offsetY;

                // ブレークポイントをRectangleで囲う
                tmpRect.X = ToViewX(bp);
                // The box top is yMax - yValue, so its bottom edge (top + height) is where the
                // connecting lines attach.
                tmpRect.Y = yMax - yValue;
                tmpRect.Width = Design.UI.BreakPoint.width;
                tmpRect.Height = Design.UI.BreakPoint.height;

                if (viewRect.IntersectsWith(tmpRect))  // 描画範囲にあるとき
                {
                    // This is true only for the first element, since every other path through the
                    // loop either sets previous or leaves the loop.
                    if (previous == null)  // ブレークポイント(原点)が設定されていないとき
                    {
                        // ブレークポイント(原点)-境界線
                        tmpPtPrev.X = viewRect.Left;
                        tmpPtPrev.Y = yMax - yValueDefault + Design.UI.BreakPoint.height;

                        // ブレークポイント-境界線
                        tmpPt.X = ToViewX(bp);
                        tmpPt.Y = yMax - yValue + Design.UI.BreakPoint.height;

                        // The first point's own marker is not drawn here. It is drawn when it
                        // becomes previous, or by the block after the loop.
                        if (viewRect.Left <= tmpPt.X && tmpPt.X <= viewRect.Right)  // 最初の検索場所では何もしない
                        {
                            isFirst = true;
                            drawingContext.DrawLine(PenControl, tmpPtPrev, tmpPt);
                        }
                    }
                    else
                    {
                        var yPrevValue = GetYHandler.Invoke(previous.Value, yMax, Minimum, Maximum) + offsetY;

                        // ブレークポイント(手前)をRectangleで囲う
                        tmpRectPrev.X = ToViewX(previous);
                        tmpRectPrev.Y = yMax - yPrevValue;
                        tmpRectPrev.Width = Design.UI.BreakPoint.width;
                        tmpRectPrev.Height = Design.UI.BreakPoint.height;

                        // 間引くため, ブレークポイントを小さくしたRectangleで囲う
                        tmpRectPrevThinning.X = tmpRectPrev.X + thinning;
                        tmpRectPrevThinning.Y = tmpRectPrev.Y + thinning;
                        tmpRectPrevThinning.Width = tmpRectPrev.Width - thinning;
                        tmpRectPrevThinning.Height = tmpRectPrev.Height - thinning;

                        // 間引くため, ブレークポイントを小さくしたRectangleで囲う
                        tmpRectThinning.X = tmpRect.X + thinning;
                        tmpRectThinning.Y = tmpRect.Y + thinning;
                        tmpRectThinning.Width = tmpRect.Width - thinning;
                        tmpRectThinning.Height = tmpRect.Height - thinning;

                        // 小さくしたブレークポイントが入り組んでいたら飛ばす
                        if (tmpRectPrevThinning.IntersectsWith(tmpRectThinning))
                        {
                            continue;
                        }

                        // ブレークポイント-境界線
                        tmpPt.X = ToViewX(bp);
                        tmpPt.Y = yMax - yValue + Design.UI.BreakPoint.height;

                        // ブレークポイント(手前)-境界線
                        tmpPtPrev.X = ToViewX(previous);
                        tmpPtPrev.Y = yMax - yPrevValue + Design.UI.BreakPoint.height;

                        // 境界線
                        if (viewRect.Left <= tmpPt.X && tmpPt.X <= viewRect.Right)
                        {
                            isFirst = true;
                            drawingContext.DrawLine(PenControl, tmpPtPrev, tmpPt);
                        }
                        else if (viewRect.Right < tmpPt.X)
                        {
                            // The segment leaving the view is drawn only after an in-view segment.
                            // Without one, the walk ends with isEnd false, and the flat tail line
                            // is drawn at previous's height after the loop.
                            if (isFirst)
                            {
                                drawingContext.DrawLine(PenControl, tmpPtPrev, tmpPt);
                                isEnd = true;
                                break;
                            }
                            tmpPtPrev.X = viewRect.Left;
                            break;
                        }

                        // 中央
                        tmpCenter.X = tmpRectPrev.Left + Design.UI.BreakPoint.centerHorizontalOffset;
                        tmpCenter.Y = tmpRectPrev.Top + Design.UI.BreakPoint.centerVerticalOffset;

                        // 丸
                        if (previous.IsSelected)  // 選択中
                        {
                            drawingContext.DrawEllipse(BrushControlSelected, null, tmpCenter,
                                posX + Design.UI.BreakPoint.selectedAddRadius, offsetY + Design.UI.BreakPoint.selectedAddRadius);
                        }
                        else  // 非選択
                        {
                            drawingContext.DrawEllipse(BrushControl, null, tmpCenter, posX, offsetY);
                        }
                    }
                }
                else if (viewRect.Right < ToViewX(bp))
                {
                    // On the first element this means every point lies right of the view. The
                    // block after the loop then draws the line from the default level to Bps[0].
                    if (previous == null)
                    {
                        break;
                    }
                    var yPrevValue = GetYHandler.Invoke(previous.Value, yMax, Minimum, Maximum) + offsetY;

                    // ブレークポイント-境界線
                    tmpPt.X = ToViewX(bp);
                    tmpPt.Y = yMax - yValue + Design.UI.BreakPoint.height;

                    // ブレークポイント(手前)-境界線
                    tmpPtPrev.X = ToViewX(previous);
                    tmpPtPrev.Y = yMax - yPrevValue + Design.UI.BreakPoint.height;

                    // 境界線
                    drawingContext.DrawLine(PenControl, tmpPtPrev, tmpPt);

                    isEnd = true;
                    break;
                }

                previous = bp;
            }

            // Unless a segment already closed the view on the right, the drawing is finished
            // either by the line from the default level to the first point or by a flat line at
            // previous's level.
            if (!isEnd)
            {
                if (previous == null)  // パターンラインのみで曲線がないとき
                {
                    var yBps0Value = GetYHandler.Invoke(Bps[0].Value, yMax, Minimum, Maximum) + offsetY;

                    // ブレークポイント(1番目)のPoint
                    tmpPt.X = ToViewX(Bps[0]);
                    tmpPt.Y = yMax - yBps0Value + Design.UI.BreakPoint.height;

                    // ブレークポイント(起点)のPoint
                    tmpPtPrev.X = viewRect.Left;
                    tmpPtPrev.Y = yMax - yValueDefault + Design.UI.BreakPoint.height;

                    // 境界線
                    drawingContext.DrawLine(PenControl, tmpPtPrev, tmpPt);
                }
                else
                {
                    var yPrevValue = GetYHandler.Invoke(previous.Value, yMax, Minimum, Maximum) + offsetY;

                    // ブレークポイント(1番目), (最後)のPoint
                    tmpPtPrev.X = ToViewX(previous);
                    tmpPtPrev.Y = yMax - yPrevValue + Design.UI.BreakPoint.height;

                    // When previous is inside the view, the flat line starts at its x. For
                    // example, a view spanning 0–500 with previous at x 320 gives a 180-pixel
                    // line; otherwise the line spans the whole view.
                    if (viewRect.Left <= tmpPtPrev.X && tmpPtPrev.X <= viewRect.Right)
                    {
                        // パターンライン-境界線
                        tmpRect1.X = tmpPtPrev.X;
                        tmpRect1.Y = tmpPtPrev.Y;
                        tmpRect1.Width = viewRect.Right - tmpPtPrev.X;
                        tmpRect1.Height = 1;

                        // パターンラインを描画
                        drawingContext.DrawRectangle(BrushControl, null, tmpRect1);
                    }
                    else
                    {
                        // パターンライン-境界線
                        tmpRect1.X = viewRect.Left;
                        tmpRect1.Y = tmpPtPrev.Y;
                        tmpRect1.Width = viewRect.Width;
                        tmpRect1.Height = 1;

                        // パターンラインを描画
                        drawingContext.DrawRectangle(BrushControl, null, tmpRect1);
                    }
                }
            }


            // The loop draws markers only for points that have a successor. The last kept point
            // therefore gets its circle here, if its box touches the view.
            if (previous != null)
            {
                var yPrevValue = GetYHandler.Invoke(previous.Value, yMax, Minimum, Maximum) + offsetY;

                // ブレークポイント(最後)をRectangleで囲う
                tmpRectPrev.X = ToViewX(previous);
                tmpRectPrev.Y = yMax - yPrevValue;
                tmpRectPrev.Width = Design.UI.BreakPoint.width;
                tmpRectPrev.Height = Design.UI.BreakPoint.height;

                if (viewRect.IntersectsWith(tmpRectPrev))
                {
                    // 中央
                    tmpCenter.X = tmpRectPrev.Left + Design.UI.BreakPoint.centerHorizontalOffset;
                    tmpCenter.Y = tmpRectPrev.Top + Design.UI.BreakPoint.centerVerticalOffset;

                    // 丸
                    if (previous.IsSelected)  // 選択中
                    {
                        drawingContext.DrawEllipse(BrushControlSelected, null, tmpCenter,
                            posX + Design.UI.BreakPoint.selectedAddRadius, offsetY + Design.UI.BreakPoint.selectedAddRadius);
                    }
                    else  // 非選択
                    {
                        drawingContext.DrawEllipse(BrushControl, null, tmpCenter, posX, offsetY);
                    }
                }
            }
        }

        /// <summary>
        /// Relative tick times pixels per tick, in the same coordinates as SV.HorizontalOffset. For
        /// example, 960 ticks at 0.05 gives x 48.
        /// </summary>
        private double ToViewX(LaneBreakPoint ctrl)
        {
            return ctrl.RelPosTick.Value * WidthPerTick;
        }
    }
}
