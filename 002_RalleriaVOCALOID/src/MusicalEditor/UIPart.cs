/*
 * Provides the WPF controls that draw a part's track area. UIPart draws one part block and
 * UIRepeatBar shades the repeat range. UIRepeatMarker draws the repeat start and end flags, and
 * UIRulerGridLine draws the ruler's bar numbers, measure lines and beat lines. UIPart and
 * UIRepeatMarker hit-test by mapping their tick positions to view pixels through
 * MusicalEditorViewModel.CalcTickToViewPosition, not by using their own layout bounds. Each
 * control keeps private scratch Rect and Point fields that every render or hit-test call fully
 * overwrites before use. ViewBase is a focusable base user control that takes keyboard focus on
 * mouse down.
 */
using System;
using System.Windows;
using System.Windows.Media;
using Ralleria.VOCALOID.VSM;
using System.Linq;
using Ralleria.VOCALOID.Design.UI;
using System.Windows.Input;
using System.Windows.Controls;
using Ralleria.VOCALOID.Design;
using RectangleD = System.Windows.Rect;

namespace Ralleria.VOCALOID.MusicalEditor
{
    /// <summary>
    /// 合唱パートの表示領域のGUI表示を担当するクラスです。
    /// </summary>
    public class UIPart : System.Windows.Controls.Control
    {
        /// <summary>
        /// Width in pixels of the grab zone centred on either edge of a part; IsHitEdge halves it
        /// with integer division, giving 5 pixels on each side.
        /// </summary>
        static int HitMargin => 10;
        public Ralleria.VOCALOID.VSM.WIVSMMidiPart Part { get; set; }

        public VSMAbsTick AbsPosTick { get; set; }
        public VSMRelTick DurationTick { get; set; }

        /// <summary>
        /// Scratch rectangle shared by OnRender, IsHit and IsHitEdge; each call sets all four
        /// fields first, so call order does not matter.
        /// </summary>
        RectangleD tmpRect;
        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            if (drawingContext == null)
                return;

            tmpRect.X = 0.0;
            tmpRect.Y = 0.0;
            tmpRect.Width = this.ActualWidth;
            tmpRect.Height = this.ActualHeight;
            // Fills the whole control with Background, using corner radii of 1 and no outline pen.
            drawingContext.DrawRoundedRectangle(Background, null, tmpRect, 1, 1);
        }

        public bool IsHit(MusicalEditorViewModel vm, Point pt)
        {
            if (vm == null)
                return false;

            // The hit box is built in view coordinates from the ticks, independent of where the
            // control is actually laid out.
            tmpRect.X = vm.CalcTickToViewPosition(AbsPosTick);
            tmpRect.Y = 0f;
            // The width is the view position computed for DurationTick cast to an absolute tick,
            // and it is not added to the start position.
            tmpRect.Width = vm.CalcTickToViewPosition((VSMAbsTick)DurationTick.Value);
            tmpRect.Height = this.ActualHeight;
            return tmpRect.Contains(pt);
        }

        public bool IsHitEdge(MusicalEditorViewModel vm, Point pt, bool isLeft)
        {
            if (vm == null)
                return false;

            // Example: if the left edge maps to 200 px, the box spans 195 to 205 px; with isLeft
            // false the centre is the view position of AbsPosTick + DurationTick.
            tmpRect.X = isLeft ? vm.CalcTickToViewPosition(AbsPosTick) - (HitMargin / 2) : vm.CalcTickToViewPosition(AbsPosTick + DurationTick) - (HitMargin / 2);
            tmpRect.Y = 0f;
            tmpRect.Width = HitMargin;
            tmpRect.Height = this.ActualHeight;
            return tmpRect.Contains(pt);
        }
    }

    /// <summary>
    /// リピートステージの効果範囲の表示を担当するクラスです。
    /// </summary>
    public class UIRepeatBar : System.Windows.Controls.Control
    {
        /// <summary>
        /// リピートステージの範囲内かどうか
        /// </summary>
        public bool IsRepeatPlayback { get; set; }

        public VSMAbsTick AbsPosTick { get; set; }
        public VSMRelTick DurationTick { get; set; }

        RectangleD tmpRect;
        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            if (drawingContext == null)
                return;

            // Nothing is drawn unless the flag is set, so the control stays transparent outside
            // repeat playback.
            if (IsRepeatPlayback)
			{
                tmpRect.X = 0;
                tmpRect.Y = 0;
                tmpRect.Width = ActualWidth;
                tmpRect.Height = ActualHeight;
                drawingContext.DrawRectangle(Background, null, tmpRect);
            }
        }
    }

    public class UIRepeatMarker : System.Windows.Controls.Control
    {
        /// <summary>
        /// Vertical size in pixels of the drawn flag triangle.
        /// </summary>
        static double FlagHeight => 6.0;
        /// <summary>
        /// Pixel shift applied to the hit box so it lines up with the drawn flag.
        /// </summary>
        static int HitOffset => 2;

        public bool IsStartMarker { get; set; }

		public VSMAbsTick AbsPosTick { get; set; }

        Point tmpPt;
		/// <summary>
		/// Holds the three polyline points that follow tmpPt; the start point plus these three make
		/// up the closed outline.
		/// </summary>
		readonly Point[] tmpPt4 = new Point[3];
        RectangleD tmpRect;
        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            if (drawingContext == null)
                return;

            StreamGeometry sg = new StreamGeometry();
            using (StreamGeometryContext sgx = sg.Open())
            {
                // A start marker's flag begins at the left side and runs to the right across
                // Width; an end marker mirrors it from the right side toward the left.
                if (IsStartMarker)
                {
                    tmpPt.X = 0;
                    tmpPt.Y = FlagHeight;
                    
                    tmpPt4[0].X = 0;
                    tmpPt4[0].Y = 0;
                    tmpPt4[1].X = Width;
                    tmpPt4[1].Y = 0;
                    tmpPt4[2].X = 1;
                    tmpPt4[2].Y = FlagHeight;
                }
                else
                {
                    tmpPt.X = Width;
                    tmpPt.Y = FlagHeight;

                    tmpPt4[0].X = Width;
                    tmpPt4[0].Y = 0;
                    tmpPt4[1].X = 0;
                    tmpPt4[1].Y = 0;
                    tmpPt4[2].X = Width - 1;
                    tmpPt4[2].Y = FlagHeight;
                }

                // The figure is filled and closed, so the final point links back to tmpPt and the
                // shape is filled with Background.
                sgx.BeginFigure(tmpPt, true, true);
                sgx.PolyLineTo(tmpPt4, false, true);
            }
            // Freezing makes the geometry unmodifiable, so WPF can render it without tracking
            // changes.
            sg.Freeze();
            drawingContext.DrawGeometry(Background, null, sg);
        }

        public bool IsHit(MusicalEditorViewModel vm, Point pt)
        {
            if (vm == null)
                return false;

            var tick = vm.CalcTickToViewPosition(AbsPosTick);
            // Example: with the tick at 100 px and Width 8, a start marker's box begins at 102 and
            // an end marker's box begins at 100 - 8 + 2 = 94.
            tmpRect.X = IsStartMarker ? (tick + HitOffset) : (tick - Width + HitOffset);
            tmpRect.Y = 0f;
            tmpRect.Width = Width;
            tmpRect.Height = Height;
            return tmpRect.Contains(pt);
        }
    }

    public class UIRulerGridLine : System.Windows.Controls.Control
    {
        /// <summary>
        /// 合唱パートの表示領域を持つ大親のViewです。
        /// </summary>
        public System.Windows.Controls.ScrollViewer SV { get; set; }

        /// <summary>
        /// VSMのPhraseTrackを持つVSMSequenceです。
        /// </summary>
        public Ralleria.VOCALOID.VSM.WIVSMSequence VSMSequence { get; set; }

        /// <summary>
        /// ビジネスロジックのViewModelです。メインウィンドウのために作られました。
        /// </summary>
        public MainViewModel MainVM { get; set; }

        /// <summary>
        /// ビジネスロジックのViewModelです。合唱エディタのために作られました。
        /// </summary>
        public MusicalEditorViewModel MusicalEditorVM { get; set; }

        /// <summary>
        /// 小節番号表示に使う色
        /// </summary>
        public System.Windows.Media.Brush BrushMeasureNumber { get; set; }

        /// <summary>
        /// 小節線表示に使う色
        /// </summary>
        public System.Windows.Media.Brush BrushMeasure { get; set; }

        /// <summary>
        /// 拍線表示に使う色
        /// </summary>
        public System.Windows.Media.Brush BrushBeat { get; set; }

        /// <summary>
        /// 表示長さ、楽曲の長さを表示するために使う
        /// </summary>
        public Ralleria.VOCALOID.VSM.VSMAbsTick SongEndTick { get; set; } = Ralleria.VOCALOID.VSM.VSMAbsTick.Zero;

        /// <summary>
        /// 描画する縦幅です。
        /// </summary>
        public double CanvasHeight { get; set; }

        /// <summary>
        /// 一Tickあたり何ピクセルかです。実際に表示する横幅でTickのピクセル数を算出するために使います。
        /// </summary>
        public double WidthPerTick { get; set; }

        /// <summary>
        /// １小節開始より前は、デフォルトで使われるTimeSignatureです。
        /// </summary>
        public Ralleria.VOCALOID.VSM.VSMTimeSigEvent DefaultTimeSig { get; set; }

        /// <summary>
        /// シーケンスの小節数は0ベースです。ただ表示する時１小節目を1に置くように+1することが基本です。
        /// VSMSongで保存されるモデルが基本的に1ベースなので、それと互換させるためにこのプロパティを追加しました。
        /// </summary>
        public int MeasureOffset { get; set; }

        RectangleD tmpViewRect;
        RectangleD tmpRect;
        RectangleD tmpRectBeat;
		Point tmpPt;
        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            if (drawingContext == null)
                return;

            var sv = SV;
            var vsmSequence = VSMSequence;
            var mainVM = MainVM;
            var musicalEditorVM = MusicalEditorVM;
            if (sv == null || vsmSequence == null || mainVM == null || musicalEditorVM == null || CanvasHeight == 0.0)
                return;

            // Copies the scrolled viewport in content coordinates, so Bottom is the visible lower
            // edge and the ruler is drawn there.
            tmpViewRect.X = sv.HorizontalOffset;
            tmpViewRect.Y = sv.VerticalOffset;
            tmpViewRect.Width = sv.ViewportWidth;
            tmpViewRect.Height = sv.ViewportHeight;
            // Converts the viewport's left and right pixel edges to ticks without quantizing, then
            // asks the sequence for the bars those ticks fall in.
            var (firstBarIndex, lastBarIndex) = vsmSequence.GetBarIndex(musicalEditorVM.CalcViewPositionToTick(tmpViewRect.X, QuantizeStrategy.None),
                musicalEditorVM.CalcViewPositionToTick(tmpViewRect.X + tmpViewRect.Width, QuantizeStrategy.None));

            // A result of -1 means no bar could be found for an edge, and nothing is drawn.
            if (firstBarIndex == -1 || lastBarIndex == -1)
                return;

            const double measureHeight = 13.0;
            const double beatHeight = 6.0;

            // Starts from DefaultTimeSig and carries the latest signature forward, so a bar with
            // no new signature reuses the previous one.
            VSMTimeSigEvent currentTimeSig = DefaultTimeSig;

            bool isEnabledLineMeasure = false;
            double accumWidthMeasure = 0;
            for (int barIndex = firstBarIndex; barIndex <= lastBarIndex; barIndex++)
            {
                VSMAbsTick startBarTick = vsmSequence.GetTickFromBar(barIndex);
                VSMAbsTick endBarTick = vsmSequence.GetTickFromBar(barIndex + 1);

                // Stops at the first bar that starts after the song end; a bar that starts exactly
                // at SongEndTick is still drawn.
                if (SongEndTick < startBarTick)
                    break;

                double startBarPos = startBarTick.Value * WidthPerTick;
                double endBarPos = endBarTick.Value * WidthPerTick;

                var toApplyTimeSig = mainVM.GetTimeSigBeforePosBar(barIndex);
                if (toApplyTimeSig != null)
                    currentTimeSig = toApplyTimeSig.Value;

                double widthPerMeasure = (endBarPos - startBarPos);

                // Example: a 120 px measure in 4/x time gives 30 px per beat; beat lines are drawn
                // only when this span reaches MinWidthToDisplayBeatLine.
                double spanPerBeat = widthPerMeasure / currentTimeSig.Numer;

                bool drawBeatLine = Design.UI.Musical.MinWidthToDisplayBeatLine <= spanPerBeat;

                // Bar index 0 with a MeasureOffset of 0 is shown as "1".
                string measureNumberText = (barIndex + MeasureOffset + 1).ToString(System.Globalization.CultureInfo.InvariantCulture);

                int fontSize = 10;
                Typeface typeface = new Typeface(FontFamily, FontStyle, FontWeight, FontStretch);
                FormattedText formattedText = new FormattedText(
                        measureNumberText,
                        System.Globalization.CultureInfo.CurrentCulture,
                        FlowDirection.LeftToRight,
                        typeface,
                        fontSize,
                        BrushMeasureNumber,
                        VisualTreeHelper.GetDpi(this).PixelsPerDip);

                // Thins out bars that are too narrow. A narrow bar is drawn, then the following
                // bars are skipped until their summed widths reach MinWidthToDisplayMeasureLine.
                // The bar that reaches that limit is also skipped, and drawing resumes after it.
                // Example with a limit of 40 and 15 px bars: bar 0 is drawn, bars 1 and 2 are
                // skipped (running totals 30 and 45), and bar 3 is drawn.
                if (isEnabledLineMeasure)
                {
                    accumWidthMeasure += widthPerMeasure;
                    if (Design.UI.Musical.MinWidthToDisplayMeasureLine <= accumWidthMeasure)
                    {
                        isEnabledLineMeasure = false;
                        accumWidthMeasure = 0;
                    }
                }
                else
                {
                    if (widthPerMeasure < Design.UI.Musical.MinWidthToDisplayMeasureLine)
                    {
                        accumWidthMeasure = widthPerMeasure;
                        isEnabledLineMeasure = true;
                    }

                    // Places the bar number 3 px right of the bar start, at the top of the 13 px
                    // ruler strip.
                    tmpPt.X = startBarTick.Value * WidthPerTick + 3;
                    tmpPt.Y = tmpViewRect.Bottom - measureHeight;
                    drawingContext.DrawText(formattedText, tmpPt);

                    // Steps from the bar start in beat-sized increments; the first step lands
                    // exactly on startBarPos and draws the measure line.
                    for (double drawPosition = startBarPos; drawPosition < endBarPos; drawPosition += spanPerBeat)
                    {
                        // Only positions inside the viewport's horizontal range are drawn.
                        if (tmpViewRect.Left <= drawPosition && drawPosition <= tmpViewRect.Right)
                        {
                            if (drawPosition == startBarPos)
                            {
                                // A measure line is 2 px wide and the full 13 px ruler height,
                                // sitting on the viewport's bottom edge.
                                tmpRect.X = drawPosition;
                                tmpRect.Y = tmpViewRect.Bottom - measureHeight;
                                tmpRect.Width = 2;
                                tmpRect.Height = measureHeight;
                                RenderUtilites.AddGuidelines(drawingContext, tmpRect, 0);
                                drawingContext.DrawRectangle(BrushMeasure, null, tmpRect);
                                if (isEnabledLineMeasure)
                                    break;  // 拍を描く必要は無い。次の小節線の位置に移る。
                            }
                            else if (drawBeatLine)
                            {
                                // A beat line is 2 px wide and only 6 px tall, so it is shorter
                                // than a measure line.
                                tmpRectBeat.X = drawPosition;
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

            return;
        }
    }

    public abstract class ViewBase : System.Windows.Controls.UserControl
    {
        protected ViewBase()
        {
            // Makes the control focusable so that the Focus call in the mouse handler can succeed.
            Focusable = true;
            MouseDown += OnMusicalViewMouseDown;
        }

        private void OnMusicalViewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Marks the click handled only when focus was actually taken; otherwise the event
            // keeps routing to the parent elements.
            if (Focus())
            {
                e.Handled = true;
            }
        }
    }
}
