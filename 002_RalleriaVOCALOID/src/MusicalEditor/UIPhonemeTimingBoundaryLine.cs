using System;
using System.Windows;
using System.Windows.Media;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.MusicalEditor
{
    /// <summary>
    /// 音素タイミングモードで、音素ひとつ分の区間の境界線を描きます。
    /// 左端（開始）の線は常に、右端（終了）の線は HasEndLine のときだけ描きます。
    /// </summary>
    public class UIPhonemeTimingBoundaryLine : UIControl
    {
        /// <summary>
        /// 線の当たり判定の左右の幅 [px]
        /// </summary>
        private const double HitMargin = 3.0;

        public MusicalEditorViewModel VM { get; set; }
        public VSMAbsTick AbsPosTick { get; set; }
        public VSMAbsTick EndPosTick { get; set; }
        public int NoteNumber { get; set; }
        public WIVSMNote Note { get; set; }
        /// <summary>
        /// The begin line reports this index. The end line reports this index plus one.
        /// </summary>
        public int PhonemePositionIndex { get; set; }

        public bool HasEndLine { get; set; }
        /// <summary>
        /// A negative value extends the begin line upward and a positive value extends it downward.
        /// </summary>
        public double BeginLineExpansionHeight { get; set; }
        public Pen NormalLinePen { get; set; }
        public Pen HighlightLinePen { get; set; }
        public Pen DisabledLinePen { get; set; }
        public bool IsBeginEdited { get; set; }
        public bool IsEndEdited { get; set; }
        public bool IsBeginOverEdge { get; set; }
        public bool IsEndOverEdge { get; set; }
        public Brush HighlightFillBrush { get; set; }
        public UIPhonemeTimingPhonemes BuddyPhonemes { get; set; }

        /// <summary>
        /// 開始線から終了線までの幅。前後が入れ替わっていると負になる。
        /// </summary>
        public double SignedWidth { get; set; }

        /// <summary>
        /// 編集前の開始位置までの横のずれ [px]。編集前の位置が無いときは null。
        /// </summary>
        public double? OriginalBeginOffsetX { get; set; }

        /// <summary>
        /// 編集前の終了位置までの横のずれ [px]。編集前の位置が無いときは null。
        /// </summary>
        public double? OriginalEndOffsetX { get; set; }

        public bool IsHighlight { get; set; }

        /// <summary>
        /// All three positions fall back to 0 while no view model is bound.
        /// </summary>
        private double BeginX => VM?.CalcTickToViewPosition(AbsPosTick) ?? 0.0;
        private double EndX => VM?.CalcTickToViewPosition(EndPosTick) ?? 0.0;
        private double Top => VM?.CalcNoteNumberTopPosition(NoteNumber) ?? 0.0;

        /// <summary>
        /// 指定位置（ピアノロールビューの座標）が開始線か終了線に当たっていれば、その音素位置を返します。
        /// </summary>
        public PianorollView.PhonemeTimingModeSearchResult GetHitResult(Point pt)
        {
            var ret = new PianorollView.PhonemeTimingModeSearchResult();
            if (VM == null || Note == null)
            {
                return ret;
            }

            // The band is widened on the side of the expansion. With Top 100, key height 12 and
            // expansion −24, it covers 76 to 112, bounds included.
            double top = Top + Math.Min(0.0, BeginLineExpansionHeight);
            double bottom = Top + VM.OneKeyHeight + Math.Max(0.0, BeginLineExpansionHeight);
            if (pt.Y < top || bottom < pt.Y)
            {
                return ret;
            }
            // When both lines are within 3 px, the begin line wins.
            if (Math.Abs(pt.X - BeginX) <= HitMargin)
            {
                ret.HitObjectType = PianorollView.HitObjectTypeEnum.PhonemeTiming;
                ret.Note = Note;
                ret.PhonemePositionIndex = PhonemePositionIndex;
            }
            else if (HasEndLine && Top <= pt.Y && pt.Y <= Top + VM.OneKeyHeight && Math.Abs(pt.X - EndX) <= HitMargin)
            {
                ret.HitObjectType = PianorollView.HitObjectTypeEnum.PhonemeTiming;
                ret.Note = Note;
                ret.PhonemePositionIndex = PhonemePositionIndex + 1;
            }
            return ret;
        }

        /// <summary>
        /// カーソルがこの区間の線に当たっているときだけ強調します。対応する音素ラベルも合わせて強調します。
        /// </summary>
        public void SetHighlight(Point mouseCursorPosition)
        {
            bool isHit = GetHitResult(mouseCursorPosition).HitObjectType != PianorollView.HitObjectTypeEnum.None;
            // The control redraws only when the hit state changes, and its label is updated along
            // with it.
            if (IsHighlight == isHit)
            {
                return;
            }
            IsHighlight = isHit;
            InvalidateVisual();
            if (BuddyPhonemes != null)
            {
                BuddyPhonemes.IsHighlight = isHit;
                BuddyPhonemes.InvalidateVisual();
            }
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            if (drawingContext == null) return;

            double height = ActualHeight;
            // A reversed pair with width ≤ 0 gets no fill.
            if (IsHighlight && HighlightFillBrush != null && SignedWidth > 0)
            {
                drawingContext.DrawRectangle(HighlightFillBrush, null, new Rect(0, 0, SignedWidth, height));
            }

            // The begin line reaches up or down to the previous note that shares this position.
            Pen beginPen = IsBeginOverEdge ? DisabledLinePen : (IsHighlight ? HighlightLinePen : NormalLinePen);
            // The control's left edge is the begin position. The expansion stretches the line
            // above 0 or below the bottom.
            drawingContext.DrawLine(beginPen, new Point(0, Math.Min(0.0, BeginLineExpansionHeight)), new Point(0, height + Math.Max(0.0, BeginLineExpansionHeight)));
            if (IsBeginEdited && OriginalBeginOffsetX is double beginOffset)
            {
                // The original position is a pixel offset from the current begin line.
                drawingContext.DrawLine(DisabledLinePen, new Point(beginOffset, 0), new Point(beginOffset, height));
            }

            if (HasEndLine)
            {
                Pen endPen = IsEndOverEdge ? DisabledLinePen : (IsHighlight ? HighlightLinePen : NormalLinePen);
                // SignedWidth may be negative, which puts the end line left of the begin line.
                drawingContext.DrawLine(endPen, new Point(SignedWidth, 0), new Point(SignedWidth, height));
                if (IsEndEdited && OriginalEndOffsetX is double endOffset)
                {
                    // The original end is measured from the current end line.
                    drawingContext.DrawLine(DisabledLinePen, new Point(SignedWidth + endOffset, 0), new Point(SignedWidth + endOffset, height));
                }
            }
        }
    }

    /// <summary>
    /// 音素タイミングのドラッグ中に表示する境界線です。許される範囲に制限しながらカーソルに付いて動きます。
    /// </summary>
    public class UINomineePhonemeTimingBoundaryLine : UIControl
    {
        private VSMAbsTick currentAbsTick;
        private VSMAbsTickRange minMaxRange;
        private double deltaX;
        private double? originalPositionOffset;
        private WIVSMNote note;
        private Thickness tmpMargin;
        private double startLeft;

        public MusicalEditorViewModel VM { get; set; }
        public Pen DraggingPen { get; set; }
        public Pen NormalPen { get; set; }

        /// <summary>
        /// 同じ位置を共有する前のノートまで線を伸ばす高さ
        /// </summary>
        public double LineExpansionHeight { get; set; }

        public UINomineePhonemeTimingBoundaryLine()
        {
            // The line starts hidden and never takes hit tests, so it cannot intercept mouse input
            // under the drag.
            Visibility = Visibility.Collapsed;
            IsHitTestVisible = false;
        }

        /// <summary>
        /// ドラッグを開始します。deltaX はつかんだ点と境界線の横のずれです。
        /// </summary>
        public void ShowControl(VSMAbsTick phonemeAbsTick, double? phonemeOriginalPositionOffset, VSMAbsTickRange range, double deltaX, WIVSMNote note)
        {
            this.currentAbsTick = phonemeAbsTick;
            this.originalPositionOffset = phonemeOriginalPositionOffset;
            this.minMaxRange = range;
            this.deltaX = deltaX;
            this.note = note;
            // The caller has placed the line at the boundary before this call.
            this.startLeft = Margin.Left;
            Visibility = Visibility.Visible;
        }

        /// <summary>
        /// カーソル位置に合わせて境界線を動かします。位置は許される範囲に収めます。
        /// </summary>
        public void Redraw(double x)
        {
            if (VM == null || Visibility != Visibility.Visible)
            {
                return;
            }
            // Subtracting deltaX keeps the grab offset. For example, grabbed 3 px right of the
            // line, a cursor at 203 puts the line at 200. No quantizing is applied.
            VSMAbsTick tick = VM.CalcViewPositionToTick(x - deltaX, QuantizeStrategy.None);
            // The tick is clamped to the range with both ends inclusive.
            if (tick < minMaxRange.Begin)
            {
                tick = minMaxRange.Begin;
            }
            else if (minMaxRange.End < tick)
            {
                tick = minMaxRange.End;
            }
            currentAbsTick = tick;

            // Thickness is a struct, so it is copied, edited and assigned back for the change to
            // take effect.
            tmpMargin = Margin;
            tmpMargin.Left = VM.CalcTickToViewPosition(currentAbsTick);
            Margin = tmpMargin;
            InvalidateVisual();
        }

        public void HideControl()
        {
            Visibility = Visibility.Collapsed;
            note = null;
        }

        /// <summary>
        /// 現在の境界位置をノート先頭からの tick で返します。
        /// </summary>
        public VSMRelTick GetPhonemePosition()
        {
            // Returns 0 when no drag is in progress, including after HideControl.
            if (note == null)
            {
                return VSMRelTick.Zero;
            }
            // For example, a boundary at 1000 on a note starting at 960 gives 40.
            return currentAbsTick - note.AbsPosTick;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            if (drawingContext == null || Visibility != Visibility.Visible) return;

            double height = ActualHeight;
            drawingContext.DrawLine(DraggingPen, new Point(0, Math.Min(0.0, LineExpansionHeight)), new Point(0, height + Math.Max(0.0, LineExpansionHeight)));
            if (originalPositionOffset is double offset)
            {
                // The original boundary stays where it was while the line moves.
                double originalX = startLeft + offset - Margin.Left;
                // X is measured from the current left. With startLeft 200, offset −10 and
                // Margin.Left 230, the original line is drawn at −40.
                drawingContext.DrawLine(NormalPen, new Point(originalX, 0), new Point(originalX, height));
            }
        }
    }
}
