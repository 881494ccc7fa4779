/*
 * Draws measure lines and beat lines down the track canvas for the bars visible in SV. The visible
 * x range is turned into ticks and then into a bar range by VSMSequence. Bar boundaries come back
 * as ticks and become x through WidthPerTick, and each bar's beat count comes from MainVM's time
 * signature. Runs of bars narrower than a minimum width are thinned so their lines do not crowd
 * together.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Ralleria.VOCALOID.Design.UI;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.TrackEditor
{
    public class UITrackGridLine : Control
    {
        private Rect tmpViewRect;    // tmpだよ目印
        private Rect tmpRect;        // tmpだよ目印
        private Rect tmpRectBeat;    // tmpだよ目印

        public ScrollViewer SV
        { get; set; }

        public VSMAbsTick SongEndTick
        { get; set; } = VSMAbsTick.Zero;

        public WIVSMSequence VSMSequence
        { get; set; }

        public MainViewModel MainVM
        { get; set; }

        public TrackEditorViewModel TrackEditorVM
        { get; set; }

        public Brush BrushMeasure
        { get; set; }  // 小節線の色

        public Brush BrushBeat
        { get; set; }  // 拍線の色

        public double CanvasHeight
        { get; set; }  // パートが表示されるキャンバス全体の高さ

        public double WidthPerTick
        { get; set; }

        public VSMTimeSigEvent DefaultTimeSig
        { get; set; }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            // A zero CanvasHeight skips rendering, since every line's height comes from it.
            if (drawingContext == null || VSMSequence == null ||
                SV == null || MainVM == null || TrackEditorVM == null || CanvasHeight == 0)
            {
                return;
            }

            tmpViewRect.X = SV.HorizontalOffset;
            tmpViewRect.Y = SV.VerticalOffset;
            tmpViewRect.Width = SV.ViewportWidth;
            tmpViewRect.Height = CanvasHeight;

            var barIndices = VSMSequence.GetBarIndex(
                TrackEditorVM.CalcViewPositionToTick(tmpViewRect.X, QuantizeStrategy.None),
                TrackEditorVM.CalcViewPositionToTick(tmpViewRect.X + tmpViewRect.Width, QuantizeStrategy.None));
            int firstBarIndex = barIndices.Item1;
            int lastBarIndex = barIndices.Item2;
            // -1 at either end of the bar range is treated as nothing to draw.
            if (firstBarIndex == -1 || lastBarIndex == -1)
            {
                return;
            }

            VSMTimeSigEvent timeSig = DefaultTimeSig;  // 曲に登録されている拍子情報が無い場合のデフォルト値
            bool displayTimeSigErr = false;
            double preLineX = 0;

            // Starting at bar 0 rather than firstBarIndex lets the narrow-bar skipping accumulate
            // from the song start, so the same bars get lines at any scroll position.
            for (int index = 0; index <= lastBarIndex; ++index)
            {
                var tickLeft = VSMSequence.GetTickFromBar(index).Value;
                var tickRight = VSMSequence.GetTickFromBar(index + 1).Value;

                // 安全のために念の為チェック
                if (SongEndTick.Value < tickLeft)
                {
                    break;
                }

                // 描画範囲内かどうか
                double panelLeftX = tickLeft * WidthPerTick;
                double panelRightX = tickRight * WidthPerTick;
                double panelWidth = panelRightX - panelLeftX;

                // Example with a minimum of 10 pixels and 4-pixel bars: bar 0 is drawn and starts
                // the count at 4; bar 1 brings it to 8 and is skipped; bar 2 reaches 12, is
                // skipped and resets the count; bar 3 is drawn again.
                if (displayTimeSigErr)
                {
                    preLineX += panelWidth;  // 1小節分のパネル幅を加算
                    if (preLineX >= Design.UI.Track.MinWidthToDisplayMeasureLine)
                    {
                        displayTimeSigErr = false;
                        preLineX = 0;
                    }
                    continue;
                }

                // This narrow bar still gets its measure line, but its beat loop stops after that
                // line, and the following bars are skipped until their widths add up to the
                // minimum.
                if (panelWidth < Design.UI.Track.MinWidthToDisplayMeasureLine)  // Issue#224 workaround
                {
                    preLineX = panelWidth;      // 1小節分のパネル幅を加算
                    displayTimeSigErr = true;
                }

                // 表示範囲外の場合は処理しない
                if (index < firstBarIndex || lastBarIndex < index)
                {
                    continue;
                }

                // timeSig persists across bars. A bar with no time signature at or before it keeps
                // the last one found, starting from DefaultTimeSig.
                var timeSigEv = MainVM.GetTimeSigBeforePosBar(index);
                timeSig = (timeSigEv != null) ? timeSigEv.Value : timeSig;

                // 拍線の幅
                double deltaX = panelWidth / timeSig.Numer;

                // Example: a 200-pixel bar in 4/4 gives deltaX 50, with beat lines at +50, +100
                // and +150. They are drawn only when deltaX reaches MinWidthToDisplayBeatLine.
                bool displayBeat = Design.UI.Track.MinWidthToDisplayBeatLine <= deltaX;  // 拍線を表示するかどうかの真偽値

                for (double x = panelLeftX; x < panelRightX; x += deltaX)
                {
                    // 見えてない場合は処理しない
                    if (x < tmpViewRect.Left || tmpViewRect.Right < x)
                    {
                        continue;
                    }

                    // Only the first step, where x equals panelLeftX, matches, unless deltaX is
                    // under a pixel. It draws the 2-pixel measure line at the bar's start.
                    if ((int)x == (int)panelLeftX)  // 小節線(x座標が整数値に一致するもの)
                    {
                        tmpRect.X = tickLeft * WidthPerTick;
                        tmpRect.Y = tmpViewRect.Top;
                        tmpRect.Width = 2;
                        tmpRect.Height = tmpViewRect.Height;
                        RenderUtilites.AddGuidelines(drawingContext, tmpRect, 0);

                        drawingContext.DrawRectangle(BrushMeasure, null, tmpRect);
                        if (displayTimeSigErr)
                        {
                            break;
                        }
                        continue;
                    }
                    else if (displayBeat)
                    {
                        tmpRectBeat.X = x;
                        tmpRectBeat.Y = tmpViewRect.Top;
                        tmpRectBeat.Width = 2;
                        tmpRectBeat.Height = tmpViewRect.Height;
                        RenderUtilites.AddGuidelines(drawingContext, tmpRectBeat, 0);

                        drawingContext.DrawRectangle(BrushBeat, null, tmpRectBeat);  // 拍線
                    }
                }
            }
        }
    }
}
