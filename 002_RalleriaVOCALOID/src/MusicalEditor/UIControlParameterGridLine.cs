/*
 * Draws the vertical grid behind a control parameter lane for the visible part of the scroll
 * viewer only. The viewport edges are converted to ticks and then to a range of bars. Each bar is
 * walked up to the song end, and its measure line is drawn followed by beat and quantize lines.
 * Beat and quantize lines are dropped when too narrow, and runs of narrow bars are thinned out.
 * Lanes other than Velocity and Mouth also get a horizontal baseline. The time signature for each
 * bar comes from the main view model, carried over from the previous bar when none is found,
 * starting from DefaultTimeSig.
 */
using System.Windows;
using System.Windows.Media;
using Ralleria.VOCALOID.Design.UI;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.MusicalEditor
{
    public class UIControlParameterGridLine : System.Windows.Controls.Control
    {
        #region Fields

        /// <summary>
        /// Scratch rectangles overwritten on every render. tmpViewRect holds the visible area in
        /// the same pixel space as tick × WidthPerTick, so line x positions compare to it directly.
        /// </summary>
        private Rect tmpViewRect;
        private Rect tmpRect;
        private Rect tmpRectBeat;
        private Rect tmpRectQuantize;

        #endregion

        #region Properties

        public ZoomScrollViewer? ZSV { get; set; }
        public WIVSMSequence? VSMSequence { get; set; }
        public MainViewModel? MainVM { get; set; }
        public MusicalEditorViewModel? MEVM { get; set; }
        public VSMAbsTick SongEndTick { get; set; } = VSMAbsTick.Zero;
        public Brush BrushMeasure { get; set; }
        public Brush BrushBeat { get; set; }
        public Brush BrushQuantize { get; set; }
        public Brush BrushBase { get; set; }
        public double ViewHeight { get; set; }
        public double WidthPerTick { get; set; }
        public double WidthPerQuantize { get; set; }
        public QuantizeTypeEnum QuantizeType { get; set; } = QuantizeTypeEnum.Off;
        public ControlParameterTypeEnum ControlParameterType { get; set; }
        public VSMTimeSigEvent DefaultTimeSig { get; set; }

        #endregion

        #region Overrides

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            // Rendering needs the sequence, viewer and both view models; a zero ViewHeight also
            // draws nothing.
            if (drawingContext == null ||
                VSMSequence == null ||
                ZSV == null ||
                MainVM == null ||
                MEVM == null ||
                ViewHeight == 0.0)
            {
                return;
            }

            tmpViewRect.X = ZSV.HorizontalOffset;
            tmpViewRect.Y = ZSV.VerticalOffset;
            tmpViewRect.Width = ZSV.ViewportWidth;
            tmpViewRect.Height = ZSV.ViewportHeight;
            (int beginBar, int endBar) =
                VSMSequence.GetBarIndex(MEVM.CalcViewPositionToTick(tmpViewRect.X, QuantizeStrategy.None), MEVM.CalcViewPositionToTick(tmpViewRect.X + tmpViewRect.Width, QuantizeStrategy.None));
            // A bar index of -1 from either edge means the viewport could not be mapped to bars,
            // so no lines are drawn.
            if (beginBar == -1 || endBar == -1)
            {
                return;
            }

            switch (ControlParameterType)
            {
                case ControlParameterTypeEnum.Velocity:
                    break;
                case ControlParameterTypeEnum.Mouth:
                    break;
                default:
                    {
                        tmpRect.X = tmpViewRect.X;
                        // The baseline sits halfway between the top and bottom line offsets. For
                        // example, a top offset of 10, a bottom offset of 10 and a height of 120
                        // give 10 + 100/2 = 60.
                        tmpRect.Y = Design.UI.ControlParamter.maxLineTopOffset + ((int)ViewHeight - (Design.UI.ControlParamter.maxLineTopOffset + Design.UI.ControlParamter.minLineBottomOffset))/2;
                        tmpRect.Width = tmpViewRect.Width;
                        tmpRect.Height = 1.0;
                        drawingContext.DrawRectangle(BrushBase, null, tmpRect);
                    }
                    break;
            }

            VSMTimeSigEvent timeSig = DefaultTimeSig;
            bool believeToBad = false;
            double differenceWidth = 0;
            for (int i = beginBar; i <= endBar; ++i)
            {
                VSMAbsTick leftTick = VSMSequence.GetTickFromBar(i);
                // A bar starting after SongEndTick ends the walk, while a bar starting exactly at
                // the song end is still drawn.
                if (SongEndTick < leftTick)
                {
                    break;
                }
                VSMAbsTick rightTick = VSMSequence.GetTickFromBar(i + 1);

                double xLeftMax = leftTick.Value * WidthPerTick;
                double xRightMax = rightTick.Value * WidthPerTick;

                WIVSMTimeSig? tmpTimeSig = MainVM.GetTimeSigBeforePosBar(i);
                timeSig = tmpTimeSig != null ? tmpTimeSig.Value : timeSig;
                // For example, a 1920-tick bar at 0.1 pixels per tick is 192 pixels wide, so a 4/4
                // signature gives 48 pixels per beat.
                double widthPerBeat = (xRightMax - xLeftMax) / timeSig.Numer;

                // After a bar narrower than MinWidthToDisplayMeasureLine, the following bars are
                // skipped while their widths add up. The bar that brings the sum to the minimum
                // resets the run, and the bar after it is drawn. With a minimum of 8 and bars 3
                // pixels wide, bar 0 is drawn, bars 1 and 2 are skipped, and bar 3 is drawn.
                if (believeToBad == true)
                {
                    differenceWidth += xRightMax - xLeftMax;
                    if (Musical.MinWidthToDisplayMeasureLine <= differenceWidth)
                    {
                        believeToBad = false;
                        differenceWidth = 0;
                    }
                }
                else
                {
                    if (xRightMax - xLeftMax < Musical.MinWidthToDisplayMeasureLine)
                    {
                        differenceWidth = xRightMax - xLeftMax;
                        believeToBad = true;
                    }

                    double x = xLeftMax;
                    double beatX;
                    double quantizeX;
                    // When beats are too narrow, both next positions are set to the bar end, so
                    // only the measure line is drawn. Quantize lines can appear only when beat
                    // lines do and WidthPerQuantize is wide enough.
                    if (widthPerBeat < Musical.MinWidthToDisplayBeatLine)
                    {
                        beatX = xRightMax;
                        quantizeX = xRightMax;
                    }
                    else
                    {
                        beatX = xLeftMax + widthPerBeat;
                        if (WidthPerQuantize < Musical.MinWidthToDisplayQuantizeLine)
                        {
                            quantizeX = xRightMax;
                        }
                        else
                        {
                            quantizeX = xLeftMax + WidthPerQuantize;
                        }
                    }

                    // Each step moves x to the nearer of the next beat and the next quantize
                    // position, capped at the bar's right edge. Each branch advances the position
                    // it just handled.
                    for (; x < xRightMax; x = Math.Min(xRightMax, Math.Min(beatX, quantizeX)))
                    {
                        // This if statement is for performance.
                        if (tmpViewRect.Right < x)
                        {
                            break;
                        }

                        // Lines left of the viewport are not drawn, but their positions still
                        // advance so later lines land in the right place.
                        bool isViewArea = tmpViewRect.Left <= x;

                        if (x == xLeftMax)
                        {
                            if (isViewArea == true)
                            {
                                tmpRect.X = leftTick.Value * WidthPerTick;
                                tmpRect.Y = tmpViewRect.Top;
                                tmpRect.Width = 2;
                                tmpRect.Height = tmpViewRect.Height;
                                RenderUtilites.AddGuidelines(drawingContext, tmpRect);
                                drawingContext.DrawRectangle(BrushMeasure, null, tmpRect);
                            }

                            // For a bar that starts a narrow run, only its measure line is drawn
                            // and its beats are skipped.
                            if (believeToBad == true)
                            {
                                break;
                            }
                        }
                        else if (x == beatX)
                        {
                            if (isViewArea == true)
                            {
                                tmpRectBeat.X = beatX;
                                tmpRectBeat.Y = tmpViewRect.Top;
                                tmpRectBeat.Width = 2;
                                tmpRectBeat.Height = tmpViewRect.Height;
                                RenderUtilites.AddGuidelines(drawingContext, tmpRectBeat);
                                drawingContext.DrawRectangle(BrushBeat, null, tmpRectBeat);

                                // A quantize position within one pixel of a beat line is moved on,
                                // so the beat line is not drawn twice.
                                if ((beatX - 1 < quantizeX && quantizeX < beatX + 1))
                                {
                                    quantizeX += WidthPerQuantize;
                                }
                            }

                            beatX += widthPerBeat;
                        }
                        else if (x == quantizeX)
                        {
                            if (isViewArea == true)
                            {
                                tmpRectQuantize.X = quantizeX;
                                tmpRectQuantize.Y = tmpViewRect.Top;
                                tmpRectQuantize.Width = 1;
                                tmpRectQuantize.Height = tmpViewRect.Height;
                                RenderUtilites.AddGuidelines(drawingContext, tmpRectQuantize);
                                drawingContext.DrawRectangle(BrushQuantize, null, tmpRectQuantize);
                            }
                            quantizeX += WidthPerQuantize;
                        }
                    }
                }
            }
        }

        #endregion
    }
}
