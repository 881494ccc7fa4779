using System;
using System.Windows;
using System.Windows.Media;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.MusicalEditor
{
    /// <summary>
    /// ピアノロール上に描くノートの共通部分です。
    /// 位置と長さはノートから写した値を持ち、描画のたびにノートを読みには行きません。
    /// </summary>
    public class UINoteBase : UIControl
    {
        #region Properties
        /// <summary>
        /// ViewModel of MusicalEditor
        /// </summary>
        public MusicalEditorViewModel VM { get; set; }

        /// <summary>
        /// 描画対象のノート
        /// </summary>
        public WIVSMNote Note { get; set; }

        /// <summary>
        /// ノート位置 [tick]
        /// </summary>
        public VSMRelTick RelPosTick { get; set; }

        /// <summary>
        /// ノート長 [tick]
        /// </summary>
        public VSMRelTick DurationTick { get; set; }

        /// <summary>
        /// ノートナンバー
        /// </summary>
        public int Number { get; set; }

        /// <summary>
        /// 枠線のペン。null のときは枠を描かない。
        /// </summary>
        public Pen FramePen { get; set; }
        #endregion

        /// <summary>
        /// 指定位置（ピアノロールビューの座標）がノートの矩形の中にあるか。
        /// </summary>
        public bool IsHitNote(Point pt)
        {
            // An unbound control is never hit.
            if (VM == null || Note == null)
            {
                return false;
            }
            // Hit testing reads the note's current ticks and number, not the copied RelPosTick,
            // DurationTick and Number.
            double left = VM.CalcTickToViewPosition(Note.AbsPosTick);
            double right = VM.CalcTickToViewPosition(Note.AbsEndTick);
            double top = VM.CalcNoteNumberTopPosition(Note.NoteNumber);
            // Left and top are inclusive, while right and bottom are exclusive. A point on a
            // shared boundary tick hits only the later note.
            return left <= pt.X && pt.X < right && top <= pt.Y && pt.Y < top + VM.OneKeyHeight;
        }

        /// <summary>
        /// 矩形選択の範囲とノートが重なるか。範囲の X と幅は tick、Y と高さはビューの座標です。
        /// </summary>
        public bool IsHitInside(Rect rect)
        {
            if (VM == null || Note == null)
            {
                return false;
            }
            double top = VM.CalcNoteNumberTopPosition(Note.NoteNumber);
            // Units are mixed here: X and width are in ticks, while Y and height are view pixels.
            // The comparisons are strict, so for a note at 480–960 ticks, a range starting at 960
            // does not overlap.
            bool overlapsTick = Note.AbsPosTick.Value < rect.Right && rect.Left < Note.AbsEndTick.Value;
            bool overlapsKey = top < rect.Bottom && rect.Top < top + VM.OneKeyHeight;
            return overlapsTick && overlapsKey;
        }
    }

    /// <summary>
    /// アクティブトラックのノートです。塗りと枠を描き、発音記号が無効なノートは破線の枠で描きます。
    /// </summary>
    public class UINote : UINoteBase
    {
        private Rect tmpRect;

        /// <summary>
        /// 発音記号が無効なノートの枠（非選択時）
        /// </summary>
        public Pen BrokenPen { get; set; }

        /// <summary>
        /// 発音記号が無効なノートの枠（選択時）
        /// </summary>
        public Pen BrokenSelectedPen { get; set; }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            if (drawingContext == null) return;

            tmpRect.X = 0;
            tmpRect.Y = 0;
            tmpRect.Width = ActualWidth;
            tmpRect.Height = ActualHeight;

            Pen pen = FramePen;
            if (Note != null && !Note.IsValidPhonemes)
            {
                // A note with invalid phonemes always uses a broken pen in place of FramePen. If
                // that pen is null, no frame is drawn.
                pen = Note.IsSelected ? BrokenSelectedPen : BrokenPen;
            }
            drawingContext.DrawRectangle(Background, pen, tmpRect);
        }
    }

    /// <summary>
    /// エモーションモードのノートです。ノートの行と、その上の行と左側に編集できる領域を持ちます。
    /// </summary>
    public class UIEmotionNote : UINoteBase
    {
        private Rect tmpRect;

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            if (drawingContext == null) return;

            tmpRect.X = 0;
            tmpRect.Y = 0;
            tmpRect.Width = ActualWidth;
            tmpRect.Height = ActualHeight;
            drawingContext.DrawRectangle(Background, FramePen, tmpRect);

            // The dividing line between the attack half and the release half.
            if (FramePen != null && ActualWidth > 0)
            {
                // The line sits at half the width, which is the same split IsHit uses between the
                // attack and release zones.
                drawingContext.DrawLine(FramePen, new Point(ActualWidth / 2, 0), new Point(ActualWidth / 2, ActualHeight));
            }
        }

        /// <summary>
        /// 指定位置（ピアノロールビューの座標）にあるエモーションの編集対象を返します。
        /// ノートの行の左半分は立ち上がり、右半分は余韻で、上から主張強さ・前後子音の重み・速さの3段です。
        /// ノートの上の行はビブラート区間より前が長さ、ビブラート区間の左端が区間の長さ、その右がビブラートです。
        /// ノートの左隣の一鍵幅は音の立ち上がり（ベロシティ）です。
        /// </summary>
        public PianorollView.EmotionModeSearchResults IsHit(Point pt)
        {
            // The NaN bounds mark a miss that has no zone.
            var none = new PianorollView.EmotionModeSearchResults(null, PianorollView.HitObjectTypeEnum.None, double.NaN, double.NaN, false);
            if (VM == null || Note == null)
            {
                return none;
            }

            double keyHeight = VM.OneKeyHeight;
            double left = VM.CalcTickToViewPosition(Note.AbsPosTick);
            double right = VM.CalcTickToViewPosition(Note.AbsEndTick);
            double middle = (left + right) / 2;
            double top = VM.CalcNoteNumberTopPosition(Note.NoteNumber);
            double bottom = top + keyHeight;

            // Velocity: one key height wide, just left of the note, on the note's row.
            if (top <= pt.Y && pt.Y < bottom && left - keyHeight <= pt.X && pt.X < left)
            {
                return new PianorollView.EmotionModeSearchResults(this, PianorollView.HitObjectTypeEnum.Velocity, left - keyHeight, left, true);
            }

            // The row above the note: length and vibrato.
            if (top - keyHeight <= pt.Y && pt.Y < top && left <= pt.X && pt.X < right)
            {
                // With right 400, 240 vibrato ticks and WidthPerTick 0.5, vibratoLeft is 280.
                double vibratoLeft = right - (Note.VibratoDurationTick.Value * VM.WidthPerTick);
                if (Note.VibratoDurationTick.Value > 0 && vibratoLeft <= pt.X)
                {
                    // The first third of a key height of the vibrato span is its resize edge.
                    if (pt.X < vibratoLeft + (keyHeight / 3))
                    {
                        return new PianorollView.EmotionModeSearchResults(this, PianorollView.HitObjectTypeEnum.VibratoLength, vibratoLeft, right, true);
                    }
                    return new PianorollView.EmotionModeSearchResults(this, PianorollView.HitObjectTypeEnum.Vibrato, vibratoLeft, right, false);
                }
                // The span ends at vibratoLeft, but never before left. With no vibrato,
                // vibratoLeft equals right.
                return new PianorollView.EmotionModeSearchResults(this, PianorollView.HitObjectTypeEnum.HmmWeightDuration, left, Math.Max(left, vibratoLeft), true);
            }

            if (top <= pt.Y && pt.Y < bottom && left <= pt.X && pt.X < right)
            {
                // The note row is split into three bands. With keyHeight 12, offsets 0–3.99 give
                // row 0, 4–7.99 give row 1 and 8–11.99 give row 2. The clamp absorbs rounding at
                // the bottom edge.
                int row = Math.Clamp((int)((pt.Y - top) / (keyHeight / 3)), 0, 2);
                // A point exactly at the middle counts as release.
                bool isAttack = pt.X < middle;
                double zoneLeft = isAttack ? left : middle;
                double zoneRight = isAttack ? middle : right;
                switch (row)
                {
                    case 0:
                        return new PianorollView.EmotionModeSearchResults(this, isAttack ? PianorollView.HitObjectTypeEnum.AttackDvqmTopFactor : PianorollView.HitObjectTypeEnum.ReleaseDvqmTopFactor, zoneLeft, zoneRight, false);
                    case 1:
                        return new PianorollView.EmotionModeSearchResults(this, isAttack ? PianorollView.HitObjectTypeEnum.AttackHmmWeight : PianorollView.HitObjectTypeEnum.ReleaseHmmWeight, zoneLeft, zoneRight, !isAttack);
                    default:
                        return new PianorollView.EmotionModeSearchResults(this, isAttack ? PianorollView.HitObjectTypeEnum.AttackDvqmSpeed : PianorollView.HitObjectTypeEnum.ReleaseDvqmSpeed, zoneLeft, zoneRight, true);
                }
            }
            return none;
        }
    }

    /// <summary>
    /// ドラッグ中のノートのプレビューです。ノートキャンバスを使わず、自分で位置を計算して描きます。
    /// RelPosTick はパート先頭からの位置です。
    /// </summary>
    public class UINomineeNote : UINoteBase
    {
        private Rect tmpRect;

        /// <summary>
        /// ドラッグ開始時のノート位置 [tick]
        /// </summary>
        public VSMRelTick OriginalRelPosTick { get; set; }

        /// <summary>
        /// ドラッグ開始時のノート長 [tick]
        /// </summary>
        public VSMRelTick OriginalDurationTick { get; set; }

        /// <summary>
        /// ドラッグ開始時のノートナンバー
        /// </summary>
        public int OriginalNumber { get; set; }

        /// <summary>
        /// ドラッグ開始時のノート終了位置 [tick]
        /// </summary>
        public VSMRelTick OriginalEndPosTick => OriginalRelPosTick + OriginalDurationTick;

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            if (drawingContext == null || VM == null) return;

            // Without a parent part, the position is counted from tick 0.
            long partBegin = Note?.Parent?.AbsBeginTick.Value ?? 0;
            // X uses the control's own WidthPerTick, not the view model's. With part begin 1920,
            // RelPosTick 480 and WidthPerTick 0.1, X is 240.
            tmpRect.X = (partBegin + RelPosTick.Value) * WidthPerTick;
            tmpRect.Y = VM.CalcNoteNumberTopPosition(Number);
            // The width is at least 1 px, so a zero-length preview still shows.
            tmpRect.Width = Math.Max(DurationTick.Value * WidthPerTick, 1.0);
            tmpRect.Height = VM.OneKeyHeight;

            drawingContext.DrawRectangle(Background, FramePen, tmpRect);
        }
    }
}
