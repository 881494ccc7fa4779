using System;
using System.Windows;
using System.Windows.Media;

namespace Ralleria.VOCALOID.MusicalEditor
{
    /// <summary>
    /// ノート上に歌詞だけを描きます（エモーションモードと音素タイミングモード）。
    /// 入力モードに合わせた色の文字を FormattedTexts から選びます。
    /// </summary>
    public class UILyric : UILyricBase
    {
        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            // Nothing is drawn until the view model and the text cache are both bound.
            if (drawingContext == null || VM == null || FormattedTexts == null) return;

            // The text is picked by the current lyric input mode. A null result means there is no
            // text for that mode, and nothing is drawn.
            FormattedText text = FormattedTexts.GetLyricFormattedText(VM.LyricInputMode);
            if (text == null) return;

            // The text is centred vertically in the note and clipped to the note width.
            drawingContext.PushClip(new RectangleGeometry(new Rect(0, 0, Math.Max(ActualWidth, 0), ActualHeight)));
            // The text is inset 2 px. For example, with height 20 and text height 14, y is 3.
            // Taller text gets a negative y and is clipped.
            drawingContext.DrawText(text, new Point(2, (ActualHeight - text.Height) / 2));
            // This Pop pairs with the PushClip above and must stay after the last draw.
            drawingContext.Pop();
        }
    }

    /// <summary>
    /// ノート上に歌詞と発音記号を並べて描きます。入力モードで先に来る方が変わります。
    /// </summary>
    public class UILyricAndPhoneme : UILyricBase
    {
        public string Phoneme { get; set; } = string.Empty;

        /// <summary>
        /// 先に描く文字（文字入力モードでは歌詞）
        /// </summary>
        public FormattedText FirstFormattedTexts { get; set; }

        /// <summary>
        /// 後に描く文字（文字入力モードでは [発音記号]）
        /// </summary>
        public FormattedText SecondFormattedTexts { get; set; }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            // Only the first text is required. The second one is optional.
            if (drawingContext == null || FirstFormattedTexts == null) return;

            drawingContext.PushClip(new RectangleGeometry(new Rect(0, 0, Math.Max(ActualWidth, 0), ActualHeight)));
            var first = new Point(2, (ActualHeight - FirstFormattedTexts.Height) / 2);
            drawingContext.DrawText(FirstFormattedTexts, first);
            if (SecondFormattedTexts != null)
            {
                // The second text starts where the first ends, including its trailing whitespace.
                // For example, first at x 2 with width 30 puts the second at x 32.
                drawingContext.DrawText(SecondFormattedTexts, new Point(first.X + FirstFormattedTexts.WidthIncludingTrailingWhitespace, (ActualHeight - SecondFormattedTexts.Height) / 2));
            }
            // A single Pop, matching the single PushClip, on every path past the null check.
            drawingContext.Pop();
        }
    }

    /// <summary>
    /// エモーションモードで音素ひとつ分の区間と音素名を描きます。
    /// </summary>
    public class UIEmotionPhoneme : UILyricBase
    {
        public string Phoneme { get; set; } = string.Empty;

        public FormattedText FormattedPhoneme { get; set; }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            if (drawingContext == null || FormattedPhoneme == null) return;

            drawingContext.PushClip(new RectangleGeometry(new Rect(0, 0, Math.Max(ActualWidth, 0), ActualHeight)));
            drawingContext.DrawText(FormattedPhoneme, new Point(2, (ActualHeight - FormattedPhoneme.Height) / 2));
            drawingContext.Pop();
        }
    }

    /// <summary>
    /// 音素タイミングモードでノートの上に並べる音素名のラベルです。
    /// 幅は 0 で置かれ、文字の幅だけ右に描きます。
    /// </summary>
    public class UIPhonemeTimingPhonemes : UIControl
    {
        public string Phoneme { get; set; } = string.Empty;

        public FormattedText FormattedPhoneme { get; set; }

        /// <summary>
        /// 強調表示の塗り
        /// </summary>
        public Brush BrushHighlight { get; set; }

        /// <summary>
        /// 対応する境界線が強調されている間 true
        /// </summary>
        public bool IsHighlight { get; set; }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            if (drawingContext == null || FormattedPhoneme == null) return;

            if (IsHighlight && BrushHighlight != null)
            {
                // No clip is pushed, so the label and its highlight can extend past the control's
                // own width. The highlight spans the text width.
                drawingContext.DrawRectangle(BrushHighlight, null, new Rect(0, 0, FormattedPhoneme.Width, ActualHeight));
            }
            drawingContext.DrawText(FormattedPhoneme, new Point(0, (ActualHeight - FormattedPhoneme.Height) / 2));
        }
    }
}
