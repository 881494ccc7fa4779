/*
 * Paints the piano-roll background for the visible part of ZSV: dark rows for black keys with
 * borders at E and B, then measure, beat and quantize lines for the bars in view. The viewport is
 * turned into ticks and bar indices through MEVM and VSMSequence, bar boundaries become x
 * positions via WidthPerTick, and MainVM supplies the time signature that splits each bar into
 * beats. Bars narrower than the display minimum are thinned out.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Ralleria.VOCALOID.Design.UI;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.MusicalEditor
{
    public class UIPianorollGridLine : Control
    {
        /// <summary>
        /// Scratch rectangles reused by each render; Rect is a struct, so setting a member changes
        /// the field itself.
        /// </summary>
        private Rect tmpViewRect;
        private Rect tmpRect;
        private Rect tmpRectBeat;
        private Rect tmpRectQuantize;

        public ZoomScrollViewer ZSV { get; set; }
        public WIVSMSequence VSMSequence { get; set; }
        public MainViewModel MainVM { get; set; }
        public MusicalEditorViewModel MEVM { get; set; }

        /// <summary>
        /// 黒鍵用背景色
        /// </summary>
        public Brush BrushBlackKeyBackground { get; set; }
        /// <summary>
        /// 鍵盤境界色
        /// </summary>
        public Brush BrushKeyBorder { get; set; }
        /// <summary>
        /// 小節色
        /// </summary>
        public Brush BrushMeasure { get; set; }
        /// <summary>
        /// 拍色
        /// </summary>
        public Brush BrushBeat { get; set; }
        /// <summary>
        /// クォンタイズ色
        /// </summary>
        public Brush BrushQuantize { get; set; }

        /// <summary>
        /// DesiredSize ではなく、ピアノロールキャンバスそのものの大きさ
        /// </summary>
        public double CanvasHeight { get; set; }
        /// <summary>
        /// 1 鍵盤 (= 半音) ごとの縦幅
        /// </summary>
        public double OneKeyHeight { get; set; }
        /// <summary>
        /// 1 tick ごとの横幅
        /// </summary>
        public double WidthPerTick { get; set; }
        /// <summary>
        /// テンポ・拍子・調のマーカーの表示を行う時の曲頭のデフォルトの拍子
        /// </summary>
        public VSMTimeSigEvent DefaultTimeSig { get; set; }

        public VSMAbsTick SongEnd { get; set; } = VSMAbsTick.Zero;
        public QuantizeTypeEnum QuantizeType { get; set; } = QuantizeTypeEnum.Off;
        /// <summary>
        /// 1 クォンタイズごとの横幅
        /// </summary>
        public double WidthPerQuantize { get; set; }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            if (drawingContext is null || VSMSequence is null || ZSV is null || MainVM is null || MEVM is null || CanvasHeight == 0) return;

            tmpViewRect.X = ZSV.HorizontalOffset;
            tmpViewRect.Y = ZSV.VerticalOffset;
            tmpViewRect.Width = ZSV.ViewportWidth;
            tmpViewRect.Height = ZSV.ViewportHeight;

            // Both viewport edges are converted to ticks without quantizing, then to a start and
            // end bar index; a -1 for either ends rendering before anything is drawn.
            var (indexStart, indexEnd) = VSMSequence.GetBarIndex(MEVM.CalcViewPositionToTick(tmpViewRect.X, QuantizeStrategy.None),
                MEVM.CalcViewPositionToTick(tmpViewRect.X + tmpViewRect.Width, QuantizeStrategy.None));
            if (indexStart == -1 || indexEnd == -1) return;

            // 鍵盤描画
            {
                // Rows are laid out bottom-up: starting at the canvas bottom, each key number from
                // MinKeyNumber upward takes the next OneKeyHeight band above, and the loop stops
                // once a row's top has passed above zero.
                var yPos = CanvasHeight;
                for (int i = MainViewModel.MinKeyNumber; 0 <= yPos; ++i)
                {
                    yPos -= OneKeyHeight;

                    if (!MusicalEditorViewModel.IsWhiteKey(i))
                    {
                        // 黒鍵なら背景色を暗く
                        tmpRect.X = tmpViewRect.Left;
                        tmpRect.Y = yPos;
                        tmpRect.Width = tmpViewRect.Width;
                        tmpRect.Height = OneKeyHeight;

                        drawingContext.DrawRectangle(BrushBlackKeyBackground, null, tmpRect);
                    }

                    // The 1-unit border sits at yPos, the top edge of this key's row, and reuses
                    // the X and Width last set for a black-key row.
                    if (i % 12 == 4)
                    {
                        // E (ミ) の下に境界線
                        tmpRect.Y = yPos;
                        tmpRect.Height = 1;

                        drawingContext.DrawRectangle(BrushKeyBorder, null, tmpRect);
                    }
                    if (i % 12 == 11)
                    {
                        // B (シ) の下に境界線
                        tmpRect.Y = yPos;
                        tmpRect.Height = 1;

                        drawingContext.DrawRectangle(BrushKeyBorder, null, tmpRect);
                    }
                }
            }

            // 小節・拍線
            {
                // A bar for which GetTimeSigBeforePosBar returns null keeps the previous time
                // signature, starting from DefaultTimeSig; its numerator sets the number of beats
                // per bar.
                VSMTimeSigEvent curTimeSig = DefaultTimeSig;
                var hidingLines = false;
                // While hidingLines is set, accumulatedLinesWidth holds the distance from the last
                // drawn measure line to the end of the current bar.
                double accumulatedLinesWidth = 0;

                for (int index = indexStart; index <= indexEnd; ++index)
                {
                    var ts = VSMSequence.GetTickFromBar(index).Value;
                    var te = VSMSequence.GetTickFromBar(index + 1).Value;
                    // With the default SongEnd of zero, any bar starting after tick 0 ends the
                    // loop.
                    if (SongEnd.Value < ts) break;
                    var xs = ts * WidthPerTick;
                    var xe = te * WidthPerTick;

                    var barTimeSig = MainVM.GetTimeSigBeforePosBar(index);
                    curTimeSig = barTimeSig is not null ? barTimeSig.Value : curTimeSig;
                    var measureWidth = xe - xs;
                    // E.g. a 200-unit bar with a numerator of 4 gives beats 50 units apart.
                    var beatWidth = measureWidth / curTimeSig.Numer;

                    if (hidingLines)
                    {
                        // 隠している状態 (小節・拍線描画を始めた位置から次の小節の開始地点 (という名の直線上に来る予定の位置) までの距離を保存している)
                        accumulatedLinesWidth += measureWidth;

                        // The bar in which the total reaches the minimum is still skipped; because
                        // the total then spans to the next bar's start, that next bar's measure
                        // line is at least the minimum width from the last one drawn.
                        if (Design.UI.Musical.MinWidthToDisplayMeasureLine <= accumulatedLinesWidth)
                        {
                            // accumulatedLinesWidthが既定値を超えたので、隠している状態を解除して小節線描画
                            hidingLines = false;
                            accumulatedLinesWidth = 0;
                        }
                    }
                    else
                    {
                        // A bar narrower than the minimum still gets its measure line, but the
                        // walk below stops right after it, and the following bars are skipped
                        // until their widths add up to the minimum.
                        if (measureWidth < Design.UI.Musical.MinWidthToDisplayMeasureLine)
                        {
                            accumulatedLinesWidth = measureWidth;
                            hidingLines = true;
                        }

                        var currentPosition = xs;
                        double nextBeatPosition;
                        double nextQuantePosition;
                        // Setting a next position to xe removes that kind of line from the walk,
                        // since the walk stops at xe: narrow beats drop both beat and quantize
                        // lines, while narrow quantize steps drop only the quantize lines.
                        if (beatWidth < Design.UI.Musical.MinWidthToDisplayBeatLine)
                        {
                            // 拍の間隔が狭いので拍線・クォンタイズ線は描かない
                            nextBeatPosition = xe;
                            nextQuantePosition = xe;
                        }
                        else
                        {
                            nextBeatPosition = xs + beatWidth;

                            if (WidthPerQuantize < Design.UI.Musical.MinWidthToDisplayQuantizeLine)
                            {
                                nextQuantePosition = xe;
                            }
                            else
                            {
                                nextQuantePosition = xs + WidthPerQuantize;
                            }
                        }

                        // Walks the bar left to right, always jumping to the nearer of the next
                        // beat or quantize position. E.g. with 50-unit beats and 25-unit quantize
                        // steps: measure line at xs, quantize at +25, beat at +50 (the quantize
                        // line there is skipped), quantize at +75, beat at +100, and so on up to
                        // xe.
                        while (currentPosition < xe)
                        {
                            // Lines past the right edge of the view end this bar's walk; lines
                            // left of the view are not drawn, but their positions still advance.
                            if (tmpViewRect.Right < currentPosition)
                            {
                                break;
                            }
                            var visible = tmpViewRect.Left <= currentPosition;
                            // currentPosition is always copied from xs or one of the two next
                            // positions, so these exact comparisons match; the beat test comes
                            // before the quantize test, so where both coincide the beat line wins.
                            if (currentPosition == xs)
                            {
                                // 小節線
                                if (visible)
                                {
                                    tmpRect.X = ts * WidthPerTick;
                                    tmpRect.Y = tmpViewRect.Top;
                                    tmpRect.Width = 2;
                                    tmpRect.Height = tmpViewRect.Height;
                                    RenderUtilites.AddGuidelines(drawingContext, tmpRect, 0);
                                    drawingContext.DrawRectangle(BrushMeasure, null, tmpRect);
                                }

                                if (hidingLines)
                                {
                                    // 小節線を間引いている間は拍線・クォンタイズ線を描かない
                                    break;
                                }
                            }
                            else if (currentPosition == nextBeatPosition)
                            {
                                // 拍線
                                if (visible)
                                {
                                    tmpRectBeat.X = nextBeatPosition;
                                    tmpRectBeat.Y = tmpViewRect.Top;
                                    tmpRectBeat.Width = 2;
                                    tmpRectBeat.Height = tmpViewRect.Height;
                                    RenderUtilites.AddGuidelines(drawingContext, tmpRectBeat, 0);
                                    drawingContext.DrawRectangle(BrushBeat, null, tmpRectBeat);

                                    // A quantize position within 1 unit of the beat is pushed one
                                    // step on, so no quantize line is drawn over the beat line;
                                    // this happens only for visible beat lines.
                                    if (nextBeatPosition - 1 < nextQuantePosition && nextQuantePosition < nextBeatPosition + 1)
                                    {
                                        // クォンタイズの位置が拍線と重なっていたら
                                        nextQuantePosition += WidthPerQuantize;
                                    }

                                }
                                nextBeatPosition += beatWidth;
                            }
                            else if (currentPosition == nextQuantePosition)
                            {
                                // クォンタイズ線
                                if (visible)
                                {
                                    tmpRectQuantize.X = nextQuantePosition;
                                    tmpRectQuantize.Y = tmpViewRect.Top;
                                    tmpRectQuantize.Width = 1;
                                    tmpRectQuantize.Height = tmpViewRect.Height;
                                    RenderUtilites.AddGuidelines(drawingContext, tmpRectQuantize, 0);
                                    drawingContext.DrawRectangle(BrushQuantize, null, tmpRectQuantize);
                                }
                                nextQuantePosition += WidthPerQuantize;
                            }

                            currentPosition = Math.Min(nextBeatPosition, nextQuantePosition);
                        }


                    }
                }
            }
        }
    }
}
