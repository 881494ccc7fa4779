/*
 * Draws a part's name in the control's top-left corner on one line. When the name does not fit, it
 * is shortened with an ellipsis; the text is hidden if the shortened result is too narrow or if
 * the text is wider than the control. The shared FormattedName is reconfigured on every render
 * (font size, width limit, line count, trimming), so after a render its settings reflect whichever
 * branch ran last.
 */
using System;
using System.Windows;
using System.Windows.Media;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.TrackEditor
{
    /// <summary>
    /// パート名コントロール
    /// </summary>
    public class UIPartName : UIControl
    {
        // 変数
        private Point tmpPt;    // tmpだよ目印

        // 定数
        private const double partNameOffsetX = 4;
        /// <summary>
        /// Text origin inside the control. partNameEndMargin is kept free on the right, so a
        /// 100-pixel-wide control allows 100 - 4 - 5 = 91 pixels of text.
        /// </summary>
        private const double partNameOffsetY = 1;
        private const double partNameEndMargin = 5;
        /// <summary>
        /// Trimmed text this narrow or narrower is not drawn at all.
        /// </summary>
        private const double partNameDisplayLimitWidth = 12;

        /// <summary>
        /// 絶対位置[Tick]
        /// </summary>
        public VSMAbsTick AbsPosTick
        { get; set; }

        /// <summary>
        /// 長さ[Tick]
        /// </summary>
        public VSMRelTick DurationTick
        { get; set; }

        /// <summary>
        /// 対象のパート
        /// </summary>
        public WIVSMPart Part
        { get; set; }

        /// <summary>
        /// 正式な表記のパート名(translation/lookup.js参照)
        /// </summary>
        public FormattedText FormattedName
        { get; set; }

        /// <summary>
        /// パート名のフォントサイズ
        /// </summary>
        public double PartNameFontSize
        { get; set; }

        /// <summary>
        /// 描く
        /// </summary>
        /// <param name="drawingContext"></param>
        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            if (drawingContext == null || FormattedName == null)
            {
                return;
            }

            FormattedName.SetFontSize(PartNameFontSize);
            // Uses the assigned Width rather than ActualWidth. The floor of 0 keeps the limit
            // non-negative for controls narrower than 9 pixels.
            FormattedName.MaxTextWidth = Math.Max(base.Width - partNameOffsetX - partNameEndMargin, 0);
            FormattedName.MaxLineCount = 1;

            // The name is measured once without trimming and once with it. A difference between
            // the two widths is taken to mean the name does not fit.
            FormattedName.Trimming = TextTrimming.None;

            var widthA = FormattedName.Width;

            FormattedName.Trimming = TextTrimming.CharacterEllipsis;

            var widthB = FormattedName.Width;

            if (widthA != widthB)
            {
                if (partNameDisplayLimitWidth < FormattedName.Width && FormattedName.Width <= base.Width)
                {
                    tmpPt.X = partNameOffsetX;
                    tmpPt.Y = partNameOffsetY;
                    drawingContext.DrawText(FormattedName, tmpPt);
                }
            }
            else
            {
                if (widthA <= base.Width)
                {
                    // Trimming is reset so the drawn text matches the untrimmed layout that widthA
                    // measured.
                    FormattedName.Trimming = TextTrimming.None;
                    tmpPt.X = partNameOffsetX;
                    tmpPt.Y = partNameOffsetY;
                    drawingContext.DrawText(FormattedName, tmpPt);
                }
            }
        }
    }
}
