/*
 * Draws the waveform of one audio part as a single stroked geometry. The constructor keeps the
 * part, its track's brush, a sample enumerator, the part's start time and a converter from view x
 * to quarter position. OnRender walks the view rectangle in columns PixelResolution wide and turns
 * each column into a sample range. It then asks the enumerator for per-channel min/max thumbs and
 * strokes a vertical line for each column, joined to the neighbouring column.
 */
using System.Windows;
using System.Windows.Media;
using Ralleria.VOCALOID.Design;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID
{
    public class UIWave : UIControl
    {
        /// <summary>
        /// The one stroke used for every figure. Its thickness is always PixelResolution, because
        /// both setters that rebuild it use that width.
        /// </summary>
        private Pen? mainPen;
        private Brush? mainBrush;
        /// <summary>
        /// The area in view coordinates this control draws into. The constructor copies Left and
        /// Top but pads the right edge, and SetViewPositionHeight can change Height later.
        /// </summary>
        private Rect viewPositionRect;
        private readonly Brush? channelCenterLineBrush;
        private readonly bool channelCenterLineEnabled;
        private readonly IVSMSampleEnumerator sampleEnumerator;
        private readonly double sampleBeginAbsTime;
        private readonly IQuarterViewPositionConverter quarterViewPositionConverter;
        private readonly WIVSMSequence vsmSequence;
        private readonly double audioPartBeginX;

        public WIVSMAudioPart AudioPart { get; }

        public Size ViewPositionSize
        {
            get => viewPositionRect.Size;
        }

        public Brush? MainBrush
        {
            get => mainBrush;
            set
            {
                mainBrush = value;
                // In the constructor this runs before PixelResolution is assigned, so the pen
                // first gets width 1 from the field initializer and is then rebuilt by the
                // PixelResolution setter.
                mainPen = new Pen(mainBrush, PixelResolution).SafeFreeze();
            }
        }

        public int PixelResolution
        {
            get => pixelResolution;
            private set
            {
                pixelResolution = value;
                mainPen = new Pen(mainBrush, pixelResolution).SafeFreeze();
            }
        }

        static UIWave()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(UIWave), new FrameworkPropertyMetadata(typeof(UIWave)));
        }

        #region private memvar
        private int pixelResolution = 1;
        #endregion

        #region constructor
        public UIWave(
            WIVSMAudioPart audioPart, Rect viewPositionRect, double audioPartBeginX,
            Sequence sequence, 
            IQuarterViewPositionConverter quarterViewPositionConverter,
            int pixelResolution,
            Brush? channelCenterLineBrush)
        {
            // Returning here leaves sampleEnumerator, vsmSequence and quarterViewPositionConverter
            // null, which the guards at the start of OnRender test for, so nothing is drawn.
            if (audioPart is null || audioPart.Parent is not { } track || sequence is null || sequence.VSMSequence is not { } vsmSequence || quarterViewPositionConverter is null)
            {
                return;
            }
            AudioPart = audioPart;
            MainBrush = track.GetBrush();
            this.audioPartBeginX = audioPartBeginX;
            this.sampleEnumerator = sequence.GetSampleEnumerator(audioPart);
            this.vsmSequence = vsmSequence;
            sampleBeginAbsTime = vsmSequence.GetTimeFromTick(audioPart.AbsPosTick);
            this.quarterViewPositionConverter = quarterViewPositionConverter;
            PixelResolution = pixelResolution;
            if (channelCenterLineBrush is not null)
            {
                this.channelCenterLineBrush = channelCenterLineBrush;
                channelCenterLineEnabled = true;
            }
            this.viewPositionRect.X = viewPositionRect.Left;
            this.viewPositionRect.Y = viewPositionRect.Top;
            // バックグラウンド描画時の端数対応
            // バウンディングボックスを端数で指定すると横幅が1pxに丸められてしまう(左側に1pxの隙間ができる)問題の対処
            double right = Math.Round(viewPositionRect.Right, 1, MidpointRounding.AwayFromZero) + PixelResolution;
            // E.g. Left 20, Right 120.34 and PixelResolution 2: 120.34 rounds to 120.3, adding 2
            // gives 122.3, so Width is 102.3, one column wider than the caller's rect.
            this.viewPositionRect.Width = right - viewPositionRect.Left;
            this.viewPositionRect.Height = viewPositionRect.Height;
        }
        #endregion

        #region public method
        public void SetViewPositionHeight(double height)
        {
            if (viewPositionRect.Height != height)
            {
                // This sets Height to height. The comparison above is against the stored Height,
                // so the two match on the next call with the same height.
                viewPositionRect.Height = height;
                InvalidateVisual();
            }
        }

        protected override void OnRender(DrawingContext? drawingContext)
        {
            base.OnRender(drawingContext);
            if (drawingContext is null)
            {
                return;
            }
            if (vsmSequence is null)
            {
                return;
            }
            if (quarterViewPositionConverter is null)
            {
                return;
            }
            if (sampleEnumerator is null)
            {
                return;
            }

            var samplingRate = vsmSequence.GetSamplingRate();
            // The band between the margins is split evenly by channel count; the L centre serves
            // channel 0 and the R centre channel 1. E.g. an 80-pixel band with two channels puts
            // the centres 20 and 60 below its top.
            int channelCount = sampleEnumerator.ChannelCount;
            // 上余白と下余白を加味して、表示できる色んな幅を計算しておく。これは、上下余白を除いた表示エリア内で描画できる範囲
            double viewPositionTop = viewPositionRect.Top
                + Design.UI.Part.guideLineWidth
                + Design.UI.Part.frameOuterMargin;
            double viewPositionHeight = viewPositionRect.Bottom
                - Design.UI.Part.guideLineWidth
                - Design.UI.Part.frameOuterMargin
                - viewPositionTop;
            // 1チャンネルあたりの表示領域の高さ
            double channelHeight = viewPositionHeight / channelCount;
            // 1チャンネルあたりの表示領域の垂直方向中央（L）
            double channelPositionL = viewPositionTop + channelHeight * 0.5;
            // 1チャンネルあたりの表示領域の垂直方向中央（R）
            double channelPositionR = viewPositionTop + channelHeight * 1.5;
            // 1チャンネルあたりの表示領域の左端
            double left = viewPositionRect.Left;
            // 1チャンネルあたりの表示領域の右端
            double right = viewPositionRect.Right;
            // The centre line is drawn only when a brush was given and there are exactly two
            // channels. Its x starts at 0 because every stroke below is offset by -left.
            if (channelCenterLineEnabled && channelCount == 2)
            {
                // 2ch情報表示の場合は左右のchの間にチャンネルの中央ラインを書く.
                Rect rect = default;
                rect.X = 0.0;
                rect.Y = viewPositionHeight / 2;
                rect.Width = right - left;
                rect.Height = 2.0;
                drawingContext.DrawRectangle(channelCenterLineBrush, null, rect);
            }
            double pixelResolution = PixelResolution;
            var geometry = new StreamGeometry();
            using (var gCtx = geometry.Open())
            {
                // Starts at 0, so on the first column the join test holds only when left equals
                // pixelResolution. After that it holds the previous column's x, updated even when
                // that column drew nothing.
                double lastIncrement = 0;
                // 配列は用意するチャンネル数はとりあえず2固定で.
                double[] yL = new double[2] { 0.0, 0.0 };
                // yL[c] keeps channel c's previous upper y and yR[c] its previous lower y, for
                // joining to the next column.
                double[] yR = new double[2] { 0.0, 0.0 };
                // double.MinValue means "not yet computed". After the first column, each column
                // starts at the previous quarterEnd, so the ranges tile with one conversion per
                // column.
                double quarterBegin = double.MinValue;
                double quarterEnd;
                // Columns run from left to right inclusive, in steps of pixelResolution; e.g. left
                // 20, right 30 and step 2 give x 20, 22, ..., 30, which is six columns.
                for (double increment = left; increment <= right; increment += pixelResolution)
                {
                    //1ピクセルあたりに表示したい範囲
                    if (quarterBegin == double.MinValue)
                    {
                        quarterBegin = quarterViewPositionConverter.GetQuarterFromViewPosition(increment);
                    }
                    quarterEnd = quarterViewPositionConverter.GetQuarterFromViewPosition(increment + pixelResolution);
                    double timeBegin = vsmSequence.GetTimeFromQuarter(quarterBegin);
                    // Subtracting the part's start time makes sampleBegin an index into the part's
                    // own samples rather than into the whole sequence.
                    long sampleBegin = vsmSequence.GetSampleFromTime(timeBegin - sampleBeginAbsTime, samplingRate);
                    long sampleCountInPixel = vsmSequence.GetSampleFromTime(vsmSequence.GetTimeFromQuarter(quarterBegin, quarterEnd), samplingRate);
                    // ズームアウト時(1ピクセル=数秒となるようなレベル)は1ピクセルの間にsampleが0になることがあるのでチェック.
                    if (sampleCountInPixel != 0)
                    {
                        // Thumbs are indexed by channel. An empty list skips the column and a null
                        // entry skips that channel, but lastIncrement and quarterBegin still
                        // advance.
                        IList<VSMAudioThumb?> thumbs = sampleEnumerator.ThumbWithRange(sampleBegin, sampleBegin + sampleCountInPixel);
                        if (thumbs.Count != 0)
                        {
                            for (int channelIndex = 0; channelIndex < channelCount; channelIndex++)
                            {
                                if (thumbs[channelIndex] is not { } thumb)
                                {
                                    continue;
                                }
                                thumb.Join(0, 0);
                                float f1 = thumb.Min.ShortToFloat();
                                float f2 = thumb.Max.ShortToFloat();
                                double centerY = channelIndex == 0 ? channelPositionL : channelPositionR;
                                // Screen y grows downward, so the max gives the upper y. E.g. with
                                // centre 50 and channelHeight 40, f2 0.5 gives y1 40 and f1 -0.5
                                // gives y2 60.
                                double y1 = centerY - channelHeight / 2 * f2;
                                double y2 = centerY - channelHeight / 2 * f1;
                                DrawLine(gCtx, increment - left, y1, increment - left, y2);
                                // When the previous column is the adjacent one, its upper and
                                // lower ends are joined to this column's, so the outline runs
                                // continuously instead of showing separate bars.
                                if (lastIncrement == increment - pixelResolution)
                                {
                                    DrawLine(gCtx, increment - pixelResolution - left, yL[channelIndex], increment - left, y1);
                                    DrawLine(gCtx, increment - pixelResolution - left, yR[channelIndex], increment - left, y2);
                                }
                                else if (Math.Round(y1) == Math.Round(y2))
                                {
                                    // Otherwise, a column whose two ends round to the same pixel
                                    // and that lies right of audioPartBeginX gets a one-step
                                    // segment ending at lastIncrement.
                                    if (audioPartBeginX < increment)
                                    {
                                        DrawLine(gCtx, lastIncrement - pixelResolution, y1, lastIncrement, y2);
                                    }
                                }
                                yL[channelIndex] = y1;
                                yR[channelIndex] = y2;
                            }
                        }
                    }
                    lastIncrement = increment;
                    quarterBegin = quarterEnd;
                }
            }
            // Every figure was begun unfilled, so the MainBrush fill paints nothing and the shape
            // comes from mainPen.
            geometry.Freeze();
            drawingContext.DrawGeometry(MainBrush, mainPen, geometry);
        }

        /// <summary>
        /// Each call starts a new open figure with one stroked segment, so separate lines never
        /// connect to each other.
        /// </summary>
        private static void DrawLine(StreamGeometryContext ctx, double x0, double y0, double x1, double y1)
        {
            var p1 = default(Point);
            p1.X = x0;
            p1.Y = y0;
            var p2 = default(Point);
            p2.X = x1;
            p2.Y = y1;
            ctx.BeginFigure(p1, false, false);
            ctx.LineTo(p2, true, false);
        }
        #endregion
    }
}
