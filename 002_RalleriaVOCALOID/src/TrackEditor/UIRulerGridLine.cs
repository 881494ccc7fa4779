/*
 * Draws the ruler band along the bottom of the visible area: a bar number and a bar line at each
 * bar start, and short beat lines inside bars wide enough for them. OnRender converts the viewport
 * edges to ticks through TrackEditorVM and asks VSMSequence which bars those ticks fall in. It
 * then walks the bars from the first one, so that a thinning state can carry across bars too
 * narrow to show. Time signatures come from MainVM for each bar, fall back to the last one seen,
 * and start from DefaultTimeSig.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Ralleria.VOCALOID.VSM;
using Track = Ralleria.VOCALOID.Design.UI.Track;

namespace Ralleria.VOCALOID.TrackEditor;

public class UIRulerGridLine : Control
{
    public ScrollViewer SV { get; set; }
    public WIVSMSequence VSMSequence { get; set; }
    public MainViewModel MainVM { get; set; }
    public TrackEditorViewModel TrackEditorVM { get; set; }

    /// <summary>
    /// Bars starting after this tick are not drawn; left at zero, the walk stops at the first bar
    /// whose start is past tick zero.
    /// </summary>
    public VSMAbsTick SongEnd { get; set; } = VSMAbsTick.Zero;
    public Brush BrushMeasureNumber { get; set; }
    public Brush BrushMeasure { get; set; }
    public Brush BrushBeat { get; set; }
    public double CanvasHeight { get; set; }
    public double WidthPerTick { get; set; }

    public VSMTimeSigEvent DefaultTimeSig { get; set; }
    /// <summary>
    /// Added, together with 1, to the zero-based bar index before display, so bar 0 shows as 1 when
    /// this is 0.
    /// </summary>
    public int MeasureOffset { get; set; }

    // 描画で使用するRect・Pointは使いまわす
    const double measureHeight = 15;
    const double beatHeight = 6;
    /// <summary>
    /// Scratch geometry overwritten on each render.
    /// </summary>
    private Rect tmpViewRect = new();
    private Rect tmpRect = new();
    private Rect tmpRectBeat = new();
    private Point tmpPt = new();

    protected override void OnRender(DrawingContext drawingContext)
    {
        base.OnRender(drawingContext);

        // メソッドの先頭で、すべての前提条件チェックを完了
        if (drawingContext == null || VSMSequence == null
            || SV == null || MainVM == null || TrackEditorVM == null
            || CanvasHeight == 0)
        {
            return;
        }

        tmpViewRect.X = SV.HorizontalOffset;
        tmpViewRect.Y = SV.VerticalOffset;
        tmpViewRect.Width = SV.ViewportWidth;
        tmpViewRect.Height = SV.ViewportHeight;

        var (barStart, barEnd) = VSMSequence.GetBarIndex(
            TrackEditorVM.CalcViewPositionToTick(tmpViewRect.X, QuantizeStrategy.None),
            TrackEditorVM.CalcViewPositionToTick(tmpViewRect.X + tmpViewRect.Width, QuantizeStrategy.None));
        // どちらかのbarが負数のとき
        if (barStart == -1 || barEnd == -1)
        {
            return;
        }

        var curTimeSig = DefaultTimeSig;
        var isThinningMeasureLine = false;
        double width = 0;

        // Starts at bar 0 rather than barStart so that the running thinning state, and therefore
        // which bars are skipped, does not depend on the scroll position.
        for (var bar = 0; bar <= barEnd; bar++)
        {
            // barの始点と終点を取得
            long barPosStart = VSMSequence.GetTickFromBar(bar).Value;
            long barPosEnd = VSMSequence.GetTickFromBar(bar + 1).Value;
            // 楽曲の終わりが開始位置より小さいとき
            if (SongEnd.Value < barPosStart)
            {
                break;
            }

            double startPos = barPosStart * WidthPerTick;
            double endPos = barPosEnd * WidthPerTick;
            double deltaWidth = endPos - startPos;

            // 小節線を間引き中なら
            if (isThinningMeasureLine)
            {
                // Bars skipped while thinning draw nothing, not even their number. The bar that
                // pushes the sum to the threshold is skipped too, and drawing resumes with the
                // next bar. With a threshold of 20 and 8 px bars, bar 0 is drawn (sum 8), bars 1
                // (16) and 2 (24, reset) are skipped, and bar 3 is drawn and starts thinning
                // again.
                width += deltaWidth;
                // しきい値以上になったら間引きを終了する
                if (Track.MinWidthToDisplayMeasureLine <= width)
                {
                    isThinningMeasureLine = false;
                    width = 0;
                }
            }
            else
            {
                // 1小節の幅が指定しきい値より短かったら、間引きを開始する
                if (deltaWidth < Track.MinWidthToDisplayMeasureLine)
                {
                    // The bar that starts thinning is still drawn, but only its number and bar
                    // line: the beat loop exits right after the bar line.
                    width = deltaWidth;
                    isThinningMeasureLine = true;
                }
                // 処理するbarが指定範囲の中にあるか
                if (bar >= barStart && bar <= barEnd)
                {
                    // 拍子を取得
                    var tempTimeSig = MainVM.GetTimeSigBeforePosBar(bar);
                    // A null result keeps the previous signature, which starts as DefaultTimeSig.
                    curTimeSig = tempTimeSig != null ? tempTimeSig.Value : curTimeSig;

                    // 拍の幅を算出
                    double beatWidth = deltaWidth / curTimeSig.Numer;
                    // 分割線を描画しきい値以上ならTrueにする。
                    bool canDrawBeatLine = Track.MinWidthToDisplayBeatLine <= beatWidth;
                    // 小節数を描画
                    string measureShow = (bar + MeasureOffset + 1).ToString(CultureInfo.InvariantCulture);
                    int fontSize = 10;
                    Typeface typeface = new Typeface(FontFamily, FontStyle, FontWeight, FontStretch);
                    FormattedText textMeasure = new FormattedText(
                        measureShow, CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                        typeface, fontSize, BrushMeasureNumber, VisualTreeHelper.GetDpi(this).PixelsPerDip);
                    // The number sits 3 px right of the bar start, in the same band as the bar
                    // line.
                    tmpPt.X = barPosStart * WidthPerTick + 3;
                    tmpPt.Y = tmpViewRect.Bottom - measureHeight;
                    drawingContext.DrawText(textMeasure, tmpPt);

                    // 小節の分割線を描画
                    for (double pos = startPos; pos < endPos; pos += beatWidth)
                    {
                        // 表示範囲外なら処理しない
                        if (!(tmpViewRect.Left <= pos && pos <= tmpViewRect.Right))
                            continue;

                        // 小節線
                        if (pos == startPos)
                        {
                            // Only the first step, where pos still equals startPos exactly, draws
                            // the bar line: 2 px wide and measureHeight tall. Later steps at
                            // startPos plus multiples of beatWidth draw beat lines, for example at
                            // 24, 48 and 72 px into a 96 px bar in 4/4.
                            tmpRect.X = barPosStart * WidthPerTick;
                            tmpRect.Y = tmpViewRect.Bottom - measureHeight;
                            tmpRect.Width = 2;
                            tmpRect.Height = measureHeight;
                            RenderUtilites.AddGuidelines(drawingContext, tmpRect, 0);
                            drawingContext.DrawRectangle(BrushMeasure, null, tmpRect);

                            if(isThinningMeasureLine)
                            {
                                break;
                            }
                        }
                        else // 拍線
                        {
                            // Whether beat lines are drawn is decided once per bar: the beats must
                            // be at least MinWidthToDisplayBeatLine wide.
                            if (!canDrawBeatLine)
                                continue;
                            tmpRectBeat.X = pos;
                            tmpRectBeat.Y = tmpViewRect.Bottom - beatHeight;
                            tmpRectBeat.Width = 2;
                            tmpRectBeat.Height = beatHeight;
                            RenderUtilites.AddGuidelines(drawingContext, tmpRectBeat, 0);
                            drawingContext.DrawRectangle(BrushBeat, null, tmpRectBeat);
                        }

                    }
                }
            }
        }
    }
}
