/*
 * Draws a part's name on one line at a small offset from the control's top-left, shortening it
 * with an ellipsis when it does not fit. Each render reapplies the font size, width limit and line
 * count to FormattedName, measures it with and without trimming, and from that decides whether to
 * draw it whole, trimmed, or not at all.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Ralleria.VOCALOID.Design.UI;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.MusicalEditor
{
    public class UIPartName : UIControl
    {
        private Point tmpPt;

        private const double partNameOffsetX = 4;
        private const double partNameOffsetY = 1;
        private const double partNameEndMargin = 5;
        private const double partNameDisplayLimitWidth = 12;

        /// <summary>
        /// パートの開始位置
        /// </summary>
        public VSMAbsTick AbsPosTick { get; set; }
        /// <summary>
        /// パートの長さ
        /// </summary>
        public VSMRelTick DurationTick { get; set; }
        /// <summary>
        /// 表示するパート名
        /// </summary>
        public FormattedText FormattedName { get; set; }
        public double PartNameFontSize { get; set; }
        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            if (drawingContext is null || FormattedName is null) return;

            FormattedName.SetFontSize(PartNameFontSize);
            // Room left after the left offset and right margin; e.g. a Width of 50 gives 41, and
            // any Width below 9 clamps to 0.
            FormattedName.MaxTextWidth = Math.Max(Width - partNameOffsetX - partNameEndMargin, 0);
            FormattedName.MaxLineCount = 1;
            FormattedName.Trimming = TextTrimming.None;
            var widthNotTrimmed = FormattedName.Width;
            FormattedName.Trimming = TextTrimming.CharacterEllipsis;
            var widthTrimmed = FormattedName.Width;
            // Different widths mean the ellipsis changed the layout, so the full name does not fit
            // in the room available.
            if (widthNotTrimmed != widthTrimmed)
            {
                // 省略可能なら省略をオンにしたうえ表示
                if (partNameDisplayLimitWidth < FormattedName.Width && FormattedName.Width <= Width)
                {
                    // Trimmed text 12 units wide or less is not drawn at all, and neither is
                    // trimmed text wider than the control.
                    tmpPt.X = partNameOffsetX;
                    tmpPt.Y = partNameOffsetY;
                    drawingContext.DrawText(FormattedName, tmpPt);
                }
            }
            else
            {
                if (widthNotTrimmed <= Width)
                {
                    // 省略不要で省略なしで文字列の横幅が Width 以内なので省略なしで表示
                    FormattedName.Trimming = TextTrimming.None;
                    // Trimming is reset so the drawn text matches the untrimmed width that was
                    // just checked.
                    tmpPt.X = partNameOffsetX;
                    tmpPt.Y = partNameOffsetY;
                    drawingContext.DrawText(FormattedName, tmpPt);
                }
            }
        }
    }
}
