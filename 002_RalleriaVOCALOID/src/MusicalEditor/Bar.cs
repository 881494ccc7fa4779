/*
 * Hit-tests the value bar drawn for a note in the control-parameter lane, and declares a companion
 * type that keeps a note's pre-drag value. IsHit maps both the bar and the pointer into one space,
 * with X in ticks and Y in pixels, and then intersects them.
 */
using System;
using System.Windows;
using Ralleria.VOCALOID.VSM;
using BarBase = Ralleria.VOCALOID.Design.UI.Bar;
using ControlParamterBase = Ralleria.VOCALOID.Design.UI.ControlParamter;

namespace Ralleria.VOCALOID.MusicalEditor
{
    public class Bar : ControlParameter
    {
        /// <summary>
        /// 表示するノート
        /// </summary>
        public WIVSMNote Note { get; set; } = null;

        /// <summary>
        /// Scratch rectangles that every IsHit call overwrites; X and Width are in ticks, Y and
        /// Height in pixels.
        /// </summary>
        private Rect tmpRect = new Rect();
        private Rect tmpRectHit = new Rect();

        /// <summary>
        /// ヒット判定をする
        /// </summary>
        public bool IsHit(MusicalEditorViewModel vm, Point targetPt, double viewHeight)
        {
            if (vm == null)
            {
                return false;
            }
            if (viewHeight <= 0)
            {
                return false;
            }

            // X座標ヒット判定はちっちゃいので、すべて時刻に変換しておく
            // タッチ座標

            VSMAbsTick w = vm.CalcViewPositionToTick(BarBase.width, QuantizeStrategy.None);
            // Drawable height between the top and bottom offsets; minHeightPosition is its bottom
            // edge, where every bar starts.
            double pixelHeightRange = viewHeight - (ControlParamterBase.minLineBottomOffset + ControlParamterBase.maxLineTopOffset);
            double minHeightPosition = ControlParamterBase.maxLineTopOffset + pixelHeightRange;

            double pixelHeight = ((Value - Minimum) * (pixelHeightRange / (Maximum - Minimum)));
            // Clamped to at least 1 so that a bar at Minimum still has a hittable pixel. Example:
            // range 100, Minimum 0, Maximum 127 and Value 127 give 127 * (100 / 127) = 100.
            pixelHeight = Math.Min(pixelHeightRange, Math.Max(1, pixelHeight));

            tmpRect.X = RelPosTick.Value;
            tmpRect.Y = minHeightPosition - pixelHeight;
            tmpRect.Width = w.Value;
            tmpRect.Height = pixelHeight;
            // The pointer becomes a 1x1 box at its tick, so only a point inside the bar counts as
            // a hit.
            tmpRectHit.X = vm.CalcViewPositionToTick(targetPt.X, QuantizeStrategy.None).Value;
            tmpRectHit.Y = targetPt.Y;
            tmpRectHit.Width = 1;
            tmpRectHit.Height = 1;
            return tmpRectHit.IntersectsWith(tmpRect);
        }
    }

    public class NomineeBar : ControlParameter
    {
        /// <summary>
        /// 表示するノート
        /// </summary>
        public WIVSMNote Note { get; set; } = null;


        /// <summary>
        /// ドラッグ前の高さ値
        /// </summary>
        public int OriginalValue { get; set; } = 0;
    }
}
