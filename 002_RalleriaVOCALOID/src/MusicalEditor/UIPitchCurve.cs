using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.MusicalEditor
{
    /// <summary>
    /// レンダリング済みスコアから、LeftAbsTick から RightAbsTick までの音程線を描きます。
    /// 音程はノートナンバー単位で、キーの行の中央を通ります。
    /// </summary>
    public class UIPitchCurve : UIControl
    {
        public MusicalEditorViewModel VM { get; set; }
        public WIVSMSequence VSMSequence { get; set; }
        public WIVSMMidiPart Part { get; set; }
        public PianorollView.PenBox NormalPenBox { get; set; }
        public PianorollView.PenBox HighlightPenBox { get; set; }
        public PianorollView.PenBox EditedPenBox { get; set; }
        public PitchCurveType PitchCurveType { get; set; }

        /// <summary>
        /// ハンドルのドラッグ中は選択中のノート全体を強調し、強調色は Holding を使う
        /// </summary>
        public bool IsHandleDragging { get; set; }
        public IVSMScoreEnumerator ScoreEnumerator { get; set; }
        public VSMAbsTick LeftAbsTick { get; set; }
        public VSMAbsTick RightAbsTick { get; set; }

        /// <summary>
        /// スコアの先頭フレームの時刻 [sec]
        /// </summary>
        public double SampleBeginAbsTime { get; set; }

        /// <summary>
        /// true のときは直接描いた音程（DirectPit）だけを描く
        /// </summary>
        public bool IsDirectPointOnly { get; set; }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            if (drawingContext == null || VM == null || VSMSequence == null || Part == null || ScoreEnumerator == null) return;

            long numScores = ScoreEnumerator.NumScores;
            double frameSec = VSMSequence.NumSampleInFrame / (double)VSMSequence.GetSamplingRate();
            if (numScores <= 0 || frameSec <= 0) return;

            double left = Canvas.GetLeft(this);
            // Canvas.Left is NaN when it was never set. Points are drawn relative to this control,
            // so that case counts as 0.
            if (double.IsNaN(left)) left = 0;

            // Frame index of the left edge, counted from the first score frame and rounded down so
            // a partly visible frame is still drawn. Example: tick time 1.0 s, SampleBeginAbsTime
            // 0.5 s, frameSec 0.005 gives frame 100. Negative results clamp to 0.
            long beginIndex = Math.Max((long)Math.Floor((VSMSequence.GetTimeFromTick(LeftAbsTick) - SampleBeginAbsTime) / frameSec), 0);
            // Rounded up and clamped to the last score. If the whole range lies before the scores,
            // endIndex falls below beginIndex and nothing is drawn.
            long endIndex = Math.Min((long)Math.Ceiling((VSMSequence.GetTimeFromTick(RightAbsTick) - SampleBeginAbsTime) / frameSec), numScores - 1);

            // noteIndex only moves forward, because the frame ticks grow with i. This needs the
            // notes in tick order.
            List<WIVSMNote> notes = new List<WIVSMNote>(Part.NotesInPart);
            int noteIndex = 0;
            var points = new List<Point>();
            Pen currentPen = null;

            for (long i = beginIndex; i <= endIndex; i++)
            {
                VSMScore score = ScoreEnumerator.ScoreAtIndex(i);
                double time = SampleBeginAbsTime + i * frameSec;
                VSMAbsTick tick = VSMSequence.GetTickFromTime(time);

                double? pitch = GetPitch(score);
                if (pitch is null)
                {
                    // A frame without pitch ends the current segment, so the line shows a gap
                    // there.
                    Flush(drawingContext, points, currentPen);
                    continue;
                }

                // Notes are in tick order, so the note under the frame is found by moving forward.
                while (noteIndex < notes.Count && notes[noteIndex].AbsEndTick <= tick)
                {
                    noteIndex++;
                }
                // The note is null when the frame lies between notes or after the last one. It
                // then takes the normal pen unless the frame holds a direct pitch.
                WIVSMNote note = (noteIndex < notes.Count && notes[noteIndex].AbsPosTick <= tick) ? notes[noteIndex] : null;
                Pen pen = GetPen(note, score);
                if (pen != currentPen)
                {
                    // The new segment starts at the last point so the line has no gap.
                    Point? last = points.Count > 0 ? points[^1] : null;
                    Flush(drawingContext, points, currentPen);
                    if (last is Point p) points.Add(p);
                    currentPen = pen;
                }

                // The view position is for the whole canvas, so the control's own left offset is
                // subtracted.
                double x = VM.CalcTickToViewPosition(tick) - left;
                // Key rows run top-down from the highest key. Pitch MinKeyNumber maps to the
                // bottom row, MaxKeyCount - 1 rows down. Half a key height puts the line at the
                // row's centre, and a fractional pitch lands between rows.
                double y = (MainViewModel.MaxKeyCount - 1 - (pitch.Value - MainViewModel.MinKeyNumber)) * VM.OneKeyHeight + VM.OneKeyHeight / 2;
                points.Add(new Point(x, y));
            }
            // Draws the segment still open after the last frame.
            Flush(drawingContext, points, currentPen);
        }

        /// <summary>
        /// このカーブの種類で描く音程。使う成分のどれかが無いフレームは null。
        /// </summary>
        private double? GetPitch(VSMScore score)
        {
            if (IsDirectPointOnly)
            {
                return score.HasDirectPit ? score.DirectPit : null;
            }
            if (score.NotePit == VSMScore.UnusedPitchData || score.ExpPit == VSMScore.UnusedPitchData || score.PbPit == VSMScore.UnusedPitchData)
            {
                return null;
            }
            double pitch = score.NotePit + score.ExpPit + score.PbPit;
            if (PitchCurveType == PitchCurveType.Vibrato)
            {
                if (score.VibPit == VSMScore.UnusedPitchData)
                {
                    return null;
                }
                pitch += score.VibPit;
            }
            return pitch;
        }

        private Pen GetPen(WIVSMNote note, VSMScore score)
        {
            // Directly edited frames win over any highlight, so edits stay visible on a selected
            // note.
            if (!IsDirectPointOnly && score.HasDirectPit)
            {
                return EditedPenBox.Normal;
            }
            WIVSMNote highlighted = VM.HighlightedNote;
            // While a handle is dragged, every selected note is highlighted. Otherwise only the
            // note equal to HighlightedNote is, and only when one exists.
            if (note != null && highlighted != null && (IsHandleDragging ? note.IsSelected : note.Equals(highlighted)))
            {
                return IsHandleDragging ? HighlightPenBox.Holding : HighlightPenBox.Normal;
            }
            return NormalPenBox.Normal;
        }

        private static void Flush(DrawingContext drawingContext, List<Point> points, Pen pen)
        {
            // One point cannot make a line. The list is still cleared, so a lone point is never
            // joined to a later segment.
            if (points.Count >= 2 && pen != null)
            {
                var geometry = new StreamGeometry();
                using (var context = geometry.Open())
                {
                    context.BeginFigure(points[0], false, false);
                    context.PolyLineTo(points.GetRange(1, points.Count - 1), true, true);
                }
                geometry.Freeze();
                drawingContext.DrawGeometry(null, pen, geometry);
            }
            points.Clear();
        }
    }

    /// <summary>
    /// レンダリング済みの波形を、LeftQuarter から RightQuarter まで 1 ピクセルごとの縦線で描きます。
    /// 波形はキーボード全体の高さの中央に、RenderedWaveHeight の幅で描きます。
    /// </summary>
    public class UIRenderedWave : UIControl
    {
        public Pen MainPen { get; set; }
        public IVSMScoreEnumerator ScoreEnumerator { get; set; }
        public IVSMSampleEnumerator SampleEnumerator { get; set; }
        public MusicalEditorViewModel MusicalEditorVM { get; set; }
        public double LeftQuarter { get; set; }
        public double RightQuarter { get; set; }

        /// <summary>
        /// 波形の先頭サンプルの時刻 [sec]
        /// </summary>
        public double SampleBeginAbsTime { get; set; }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            if (drawingContext == null || MainPen == null || MusicalEditorVM?.VSMSequence is not WIVSMSequence sequence || SampleEnumerator == null) return;
            // No score means nothing was rendered for the part.
            if (ScoreEnumerator == null || ScoreEnumerator.NumScores == 0) return;

            var samplingRate = sequence.GetSamplingRate();
            double leftX = MusicalEditorVM.GetViewPositionFromQuarter(LeftQuarter);
            double rightX = MusicalEditorVM.GetViewPositionFromQuarter(RightQuarter);
            // The wave is centred on the full keyboard height, not on the visible area.
            double centerY = MainViewModel.MaxKeyCount * MusicalEditorVM.OneKeyHeight / 2;
            double halfHeight = Design.UI.Musical.RenderedWaveHeight / 2;

            var geometry = new StreamGeometry();
            using (var context = geometry.Open())
            {
                // Each column starts at the previous column's end quarter, so columns tile with no
                // gap or overlap.
                double quarterBegin = LeftQuarter;
                for (double x = leftX; x < rightX; x += 1.0)
                {
                    double quarterEnd = MusicalEditorVM.GetQuarterFromViewPosition(x + 1.0);
                    double timeBegin = sequence.GetTimeFromQuarter(quarterBegin);
                    // The sample index is relative to the wave's first sample. Columns before the
                    // wave starts give a negative index and are skipped below.
                    long sampleBegin = sequence.GetSampleFromTime(timeBegin - SampleBeginAbsTime, samplingRate);
                    // The sample count comes from the time length of the column's quarter range.
                    long sampleCount = sequence.GetSampleFromTime(sequence.GetTimeFromQuarter(quarterBegin, quarterEnd), samplingRate);
                    quarterBegin = quarterEnd;
                    // Zoomed far out, a column can hold no sample; it is skipped.
                    if (sampleCount == 0 || sampleBegin < 0) continue;

                    IList<VSMAudioThumb?> thumbs = SampleEnumerator.ThumbWithRange(sampleBegin, sampleBegin + sampleCount);
                    // Only the first thumb of the range is drawn, and a null thumb skips the
                    // column.
                    if (thumbs.Count == 0 || thumbs[0] is not { } thumb) continue;
                    double max = AudioMath.ShortToFloat(thumb.Max);
                    double min = AudioMath.ShortToFloat(thumb.Min);
                    // Each column is its own figure: a vertical line from max to min. Y grows
                    // downward, so max is negated. Example: max 0.5 with halfHeight 20 draws 10 px
                    // above the centre.
                    context.BeginFigure(new Point(x - leftX, centerY - halfHeight * max), false, false);
                    context.LineTo(new Point(x - leftX, centerY - halfHeight * min), true, false);
                }
            }
            geometry.Freeze();
            drawingContext.DrawGeometry(null, MainPen, geometry);
        }
    }
}
