/*
 * Draws a lane of nominee breakpoints as segments with circle markers, clipped to the horizontal
 * range of SV's view. Values map linearly between Minimum and Maximum onto a height of yMax, and
 * ticks map to x through WidthPerTick. ZSV's zoom sets how much crowded points are thinned. There
 * is no default-level line and no selection colouring, and an empty list draws nothing.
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
    /// UINomineeLaneクラス
    /// </summary>
    public class UINomineeLane : Control
    {
        /// <summary>
        /// Scratch geometry overwritten before each read in OnRender; it carries no state between
        /// renders.
        /// </summary>
        private Rect tmpRect;            // tmpだよ目印
        private Rect tmpRectPrev;        // tmpだよ目印
        private Rect tmpRectThinning;    // tmpだよ目印
        private Rect tmpRectPrevThinning;// tmpだよ目印
        private Point tmpPt;             // tmpだよ目印
        private Point tmpPtPrev;         // tmpだよ目印
        private Point tmpCenter;         // tmpだよ目印

        /// <summary>
        /// The walk goes in list order and is abandoned at the first segment that leaves the right
        /// edge, so later points are reached only if the list is in tick order.
        /// </summary>
        public List<NomineeLaneBreakPoint> Bps     // ブレークポイントのリスト(0番目は原点)
        { get; private set; } = new List<NomineeLaneBreakPoint>();

        public ScrollViewer SV              // ScrollViewer
        { get; set; }

        public ZoomScrollViewer ZSV         // カスタムZoomScrollViewer
        { get; set; }

        public int Default                  // 既定値
        { get; set; } = 0;

        public int Minimum                  // 最小値
        { get; set; } = 0;

        /// <summary>
        /// Must differ from Minimum, because every height divides by Maximum - Minimum.
        /// </summary>
        public int Maximum                  // 最大値
        { get; set; } = 0;

        public double WidthPerTick
        { get; set; }

        public double ViewHeight            // UIControlが追加されたコントロールの高さ
        { get; set; }

        public Brush BrushControl                // ブレークポイントの塗りつぶし
        { get; set; }

        public Pen PenControl               // ブレークポイントの枠線
        { get; set; }

        public NomineeEditToolType NomineeType
        { get; set; }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            // A single point draws no segment; it gets only its marker, from the block after the
            // loop.
            if (drawingContext == null || SV == null || ZSV == null ||
                Bps == null || Bps.Count == 0)
            {
                return;
            }

            // 描画範囲を独自に作る
            // Rectangleを使って, 他のブレークポイントと重なっているかなどを判定する
            Rect viewRect = new Rect(SV.HorizontalOffset, SV.VerticalOffset, SV.ViewportWidth, SV.ViewportHeight);

            // thinning
            int thinning;
            // Thinning inset for the overlap test: 0 up to zoom 5, 3 above 5 up to 20, and 5 above
            // 20.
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
            // Heights are measured within yMax, and line points sit at the bottom edge of each
            // box, one breakpoint height below its top.
            double yMax = ViewHeight - Design.UI.BreakPoint.height;  // UIControlが追加されたコントロールをブレークポイントの高さだけ縮める

            // Set once a segment ending inside the view has been drawn. It lets a segment that
            // leaves the right edge be drawn even when that segment starts right of the view.
            NomineeLaneBreakPoint previous = null;
            bool isFirst = false;

            foreach (var bp in Bps)
            {
                // Example: Value 50 with Minimum 0, Maximum 100 and yMax 80 gives 40 plus half a
                // breakpoint height. The box top is yMax minus that value.
                var yValue = (bp.Value - Minimum) * (yMax / (Maximum - Minimum)) + offsetY;

                // ブレークポイントをRectangleで囲う
                tmpRect.X = ToViewX(bp);
                tmpRect.Y = yMax - yValue;
                tmpRect.Width = Design.UI.BreakPoint.width;
                tmpRect.Height = Design.UI.BreakPoint.height;

                // The first element is only remembered; segments always run from previous to bp.
                if (previous != null)  // 最初以外
                {
                    var yPrevValue = (previous.Value - Minimum) * (yMax / (Maximum - Minimum)) + offsetY;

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

                    // The segment into bp and previous's marker are drawn only when bp's x lies
                    // within the view. Points left of the view draw nothing and just become
                    // previous.
                    if (viewRect.Left <= tmpPt.X && tmpPt.X <= viewRect.Right)
                    {
                        isFirst = true;
                        drawingContext.DrawLine(PenControl, tmpPtPrev, tmpPt);

                        // 中央
                        tmpCenter.X = tmpRectPrev.Left + Design.UI.BreakPoint.centerHorizontalOffset;
                        tmpCenter.Y = tmpRectPrev.Top + Design.UI.BreakPoint.centerVerticalOffset;

                        drawingContext.DrawEllipse(BrushControl, null, tmpCenter, posX, offsetY);
                    }
                    else if (viewRect.Right < tmpPt.X)
                    {
                        // A segment going off to the right is drawn unless it starts right of the
                        // view too, and it always ends the loop.
                        if (!isFirst && viewRect.Right < tmpPtPrev.X)
                        {
                            break;
                        }

                        drawingContext.DrawLine(PenControl, tmpPtPrev, tmpPt);
                        break;
                    }
                }
                previous = bp;
            }

            // Markers inside the loop go only to points with an in-view successor. The last kept
            // point gets its circle here, if its box touches the view.
            if (previous != null)
            {
                var yPrevValue = (previous.Value - Minimum) * (yMax / (Maximum - Minimum)) + offsetY;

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

                    drawingContext.DrawEllipse(BrushControl, null, tmpCenter, posX, offsetY);
                }
            }
        }

        /// <summary>
        /// Relative tick times pixels per tick. For example, 480 ticks at 0.1 gives x 48.
        /// </summary>
        private double ToViewX(NomineeLaneBreakPoint ctrl)
        {
            return ctrl.RelPosTick.Value * WidthPerTick;
        }
    }
}
