/*
 * Draws the wave editor's vertical grid of measure, beat and quantize lines across the visible
 * part of the scroll viewer. It converts the viewport edges to ticks through WaveEditorVM and asks
 * VSMSequence for the range of bars they cover. For each bar it turns the bar start ticks into
 * pixels with WidthPerTick and takes the time signature in force from MainVM, falling back to
 * DefaultTimeSig. Narrow bars are thinned by skipping whole bars until enough width builds up.
 * Beat and quantize lines are dropped when their spacing is below the design minimums.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using Ralleria.VOCALOID.VSM;
using Point = System.Windows.Point;

namespace Ralleria.VOCALOID.WaveEditor
{
    public class UIWaveGridLine : Control
    {
        private Rect tmpViewRect;
        private Rect tmpRect;
        private Rect tmpRectBeat;
        private Rect tmpRectQuantize;
        /// <summary>
        /// Read-only and set to Off, so the branch below puts the quantize position at the bar end
        /// and only measure and beat lines result.
        /// </summary>
        private readonly QuantizeTypeEnum QuantizeType = QuantizeTypeEnum.Off;

        public ZoomScrollViewer ZSV { get; set; }
        public WIVSMSequence VSMSequence { get; set; }
        /// <summary>
        /// Bars that start after this tick are not drawn; with the default of zero, only a bar
        /// starting at tick zero passes.
        /// </summary>
        public VSMAbsTick SongEnd { get; set; } = VSMAbsTick.Zero;

        public MainViewModel MainVM { get; set; }
        public WaveEditorViewModel WaveEditorVM { get; set; }
        public Brush BrushMeasure { get; set; }
        public Brush BrushBeat { get; set; }
        public Brush BrushQuantize { get; set; }
        public double CanvasHeight { get; set; }
        public double WidthPerTick { get; set; }
        public double WidthPerQuantize { get; set; }

        public VSMTimeSigEvent DefaultTimeSig { get; set; }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            if ((drawingContext == null)
                || (VSMSequence == null)
                || (ZSV == null)
                || (MainVM == null)
                || (WaveEditorVM == null)
                || (CanvasHeight == 0)) return;

            // The viewport in content coordinates; its Right edge stops the line walk and its Left
            // edge decides whether a line is actually drawn.
            tmpViewRect.X = ZSV.HorizontalOffset;
            tmpViewRect.Y = ZSV.VerticalOffset;
            tmpViewRect.Width = ZSV.ViewportWidth;
            tmpViewRect.Height = ZSV.ViewportHeight;

            (int offsetBarIndexByViewLeft, int offsetBarIndexByViewRight) = VSMSequence.GetBarIndex(
                    WaveEditorVM.CalcViewPositionToTick(tmpViewRect.X, QuantizeStrategy.None),
                    WaveEditorVM.CalcViewPositionToTick(tmpViewRect.X + tmpViewRect.Width, QuantizeStrategy.None));

            // A -1 from GetBarIndex for either edge aborts the whole render.
            if ((offsetBarIndexByViewLeft == -1) || (offsetBarIndexByViewRight == -1))
            {
                return;
            }

            // Carried across bars, so a bar for which GetTimeSigBeforePosBar returns null reuses
            // the signature of the previous bar.
            VSMTimeSigEvent nowTimeSigEvent = DefaultTimeSig;

            // These two implement measure thinning: while the flag is set, bar widths are summed
            // and whole bars are skipped until the sum reaches the minimum measure-line width.
            bool isMeasureFlag = false;
            double nextPosPixel = 0;

            for (int barIndex = offsetBarIndexByViewLeft; barIndex <= offsetBarIndexByViewRight; barIndex++)
            {
                // The next bar's start gives this bar's extent and is also the exclusive end of
                // the line walk inside the bar.
                long nowStartViewPosTick = VSMSequence.GetTickFromBar(barIndex).Value;
                long nextStartViewPosTick = VSMSequence.GetTickFromBar(barIndex + 1).Value;

                if (SongEnd.Value < nowStartViewPosTick) break;

                double nowStartViewPosPixel = nowStartViewPosTick * WidthPerTick;
                double nextStartPosPixel = nextStartViewPosTick * WidthPerTick;

                WIVSMTimeSig nowTimeSig = MainVM.GetTimeSigBeforePosBar(barIndex);
                nowTimeSigEvent = nowTimeSig != null ? nowTimeSig.Value : nowTimeSigEvent;

                double barWithPixel = nextStartPosPixel - nowStartViewPosPixel;
                // Beats divide the bar by the numerator alone; for example, a 400-pixel bar in 4/4
                // gives beat lines every 100 pixels.
                double barBeatWidth = barWithPixel / nowTimeSigEvent.Numer;

                // Worked case with 10-pixel bars and a minimum of 30: bar 0 draws and sets the sum
                // to 10, bar 1 reaches 20 and is skipped, bar 2 reaches 30 and clears the flag but
                // is itself skipped, and bar 3 draws.
                if (isMeasureFlag)
                {
                    nextPosPixel += barWithPixel;
                    if (Design.UI.Wave.MinWidthToDisplayMeasureLine <= nextPosPixel)
                    {
                        isMeasureFlag = false;
                        nextPosPixel = 0;
                    }
                }
                else
                {
                    if (barWithPixel < Design.UI.Wave.MinWidthToDisplayMeasureLine)
                    {
                        // 小節線を表示する最小幅に満たないなら小節線を通常幅で描画した上で、その後、表示する最小幅以上になるまではスキップする
                        nextPosPixel = barWithPixel;
                        isMeasureFlag = true;
                    }

                    // Positions are walked in rising pixel order from the bar line, each step
                    // moving to the nearer of the next beat and the next quantize position.
                    double nextLinePosPixel = nowStartViewPosPixel;

                    double nextLinePosPixelBeat;
                    double nextLinePosPixelQuantize;

                    // Setting both next positions to the bar end makes the walk stop right after
                    // the measure line.
                    if (barBeatWidth < Design.UI.Wave.MinWidthToDisplayBeatLine)
                    {
                        // 拍線を表示する最小幅に満たないなら、拍線と音符線の描画を行わない
                        nextLinePosPixelBeat = nextStartPosPixel;
                        nextLinePosPixelQuantize = nextStartPosPixel;
                    }
                    else
                    {
                        nextLinePosPixelBeat = nowStartViewPosPixel + barBeatWidth;
                        if (QuantizeType == QuantizeTypeEnum.Off
                            || WidthPerQuantize < Design.UI.Wave.MinWidthToDisplayQuantizeLine)
                        {
                            // 音符線なしが選択されている、または音符線を表示する最小幅に満たないなら、音符線の描画を行わない
                            nextLinePosPixelQuantize = nextStartPosPixel;
                        }
                        else
                        {
                            nextLinePosPixelQuantize = nowStartViewPosPixel + WidthPerQuantize;
                        }
                    }

                    // The exact equality tests below hold because nextLinePosPixel is always
                    // copied from one of the tracked positions, never computed on its own.
                    while (nextLinePosPixel < nextStartPosPixel)
                    {
                        // Lines past the right edge end this bar; lines left of the view still
                        // advance their positions but are not drawn.
                        if (tmpViewRect.Right < nextLinePosPixel) break;
                        bool isVisibleViewArea = tmpViewRect.Left <= nextLinePosPixel;

                        // Tested in the order measure, beat, quantize, so when a beat and a
                        // quantize position coincide only the beat line is drawn.
                        if (nextLinePosPixel == nowStartViewPosPixel)
                        {
                            // 小節線描画
                            if (isVisibleViewArea)
                            {
                                tmpRect.X = nowStartViewPosTick * WidthPerTick;
                                tmpRect.Y = tmpViewRect.Top;
                                tmpRect.Width = 2;
                                tmpRect.Height = tmpViewRect.Height;
                                RenderUtilites.AddGuidelines(drawingContext, tmpRect);
                                drawingContext.DrawRectangle(BrushMeasure, null, tmpRect);
                            }

                            // In thinned mode the walk ends at the measure line, so that bar gets
                            // no beat lines.
                            if (isMeasureFlag) break;
                        }
                        else if (nextLinePosPixel == nextLinePosPixelBeat)
                        {
                            // 拍線描画
                            if (isVisibleViewArea)
                            {
                                tmpRectBeat.X = nextLinePosPixelBeat;
                                tmpRectBeat.Y = tmpViewRect.Top;
                                tmpRectBeat.Width = 2;
                                tmpRectBeat.Height = tmpViewRect.Height;
                                RenderUtilites.AddGuidelines(drawingContext, tmpRectBeat);
                                drawingContext.DrawRectangle(BrushBeat, null, tmpRectBeat);

                                // 音符線と拍線が重なるようなら、拍線の次の音符線を表示する
                                if ((nextLinePosPixelBeat - 1) < nextLinePosPixelQuantize
                                    && nextLinePosPixelQuantize < (nextLinePosPixelBeat + 1))
                                {
                                    nextLinePosPixelQuantize += WidthPerQuantize;
                                }
                            }

                            nextLinePosPixelBeat += barBeatWidth;
                        }
                        else if (nextLinePosPixel == nextLinePosPixelQuantize)
                        {
                            // 音符線描画
                            if (isVisibleViewArea)
                            {
                                tmpRectQuantize.X = nextLinePosPixelQuantize;
                                tmpRectQuantize.Y = tmpViewRect.Top;
                                tmpRectQuantize.Width = 1;
                                tmpRectQuantize.Height = tmpViewRect.Height;

                                RenderUtilites.AddGuidelines(drawingContext, tmpRectQuantize);
                                drawingContext.DrawRectangle(BrushQuantize, null, tmpRectQuantize);
                            }

                            nextLinePosPixelQuantize += WidthPerQuantize;
                        }

                        // Picks whichever of the next beat or quantize position comes first; a
                        // position parked at the bar end lets the other one lead.
                        nextLinePosPixel
                            = Math.Min(nextLinePosPixelBeat, nextLinePosPixelQuantize);
                    }
                }
            }
        }
    }
}
