/*
 * Hit-tests control-change break points against either a pointer position or a selection
 * rectangle, and declares a companion type that keeps a controller's pre-drag tick and value. Both
 * tests build the point's box in mixed units, with X and width in ticks and Y and height in
 * pixels. IsHitInside uses targetRect as given, so the caller must supply its X in ticks.
 */
using System.Windows;
using Ralleria.VOCALOID.VSM;
using BreakPointBase = Ralleria.VOCALOID.Design.UI.BreakPoint;
using ControlParamterBase = Ralleria.VOCALOID.Design.UI.ControlParamter;

namespace Ralleria.VOCALOID.MusicalEditor
{
    public class BreakPoint : ControlParameter
    {
        /// <summary>
        /// 表示するコントローラ
        /// </summary>
        public WIVSMMidiController Controller { get; set; } = null;


        /// <summary>
        /// Scratch box for the break point; both hit tests rebuild it on every call.
        /// </summary>
        private Rect tmpRect = new Rect();

        private Rect tmpRectHit = new Rect();

        /// <summary>
        /// 表示エリア内にいるかどうかをしらべます。
        /// </summary>
        public bool IsHitInside(MusicalEditorViewModel vm, Rect targetRect, double viewHeight)
        {
            if (vm == null)
            {
                return false;
            }
            if (viewHeight <= 0)
            {
                return false;
            }

            // The marker's pixel width is passed through CalcViewPositionToTick so that it can
            // serve as a box width in ticks.
            VSMAbsTick w = vm.CalcViewPositionToTick(BreakPointBase.width, QuantizeStrategy.None);
            double pixelHeightRange = viewHeight - (ControlParamterBase.minLineBottomOffset + ControlParamterBase.maxLineTopOffset);
            double minHeightPosition = ControlParamterBase.maxLineTopOffset + pixelHeightRange;

            // Centred on the point's tick: a width of 40 ticks at tick 480 spans 460 to 500.
            tmpRect.X = RelPosTick.Value - w.Value / 2;
            // Y is the line for Value, with no clamping; the fixed-height box extends downward
            // from it.
            tmpRect.Y = minHeightPosition - (Value - Minimum) * (pixelHeightRange / (Maximum - Minimum));
            tmpRect.Width = w.Value;
            tmpRect.Height = BreakPointBase.height;

            return targetRect.IntersectsWith(tmpRect);
        }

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

            VSMAbsTick w = vm.CalcViewPositionToTick(BreakPointBase.width, QuantizeStrategy.None);
            double pixelHeightRange = viewHeight - (ControlParamterBase.minLineBottomOffset + ControlParamterBase.maxLineTopOffset);
            double minHeightPosition = ControlParamterBase.maxLineTopOffset + pixelHeightRange;

            tmpRect.X = RelPosTick.Value - w.Value / 2;
            tmpRect.Y = minHeightPosition - ((Value - Minimum) * (pixelHeightRange / (Maximum - Minimum)));
            tmpRect.Width = w.Value;
            tmpRect.Height = BreakPointBase.height;
            // Unlike IsHitInside, this method takes the pointer X in view pixels and converts it
            // here, then treats the pointer as a 1x1 box.
            tmpRectHit.X = vm.CalcViewPositionToTick(targetPt.X, QuantizeStrategy.None).Value;
            tmpRectHit.Y = targetPt.Y;
            tmpRectHit.Width = 1;
            tmpRectHit.Height = 1;
            return tmpRectHit.IntersectsWith(tmpRect);
        }
    }

    public class NomineeBreakPoint : ControlParameter
    {
        /// <summary>
        /// 編集対象となるブレイクポイント
        /// </summary>
        public WIVSMMidiController Controller { get; set; } = null;

        /// <summary>
        /// ドラッグ前のRelPosTickの値
        /// </summary>
        public VSMRelTick OriginalRelPosTick { get; set; }
        /// <summary>
        /// Value before the drag, kept alongside OriginalRelPosTick.
        /// </summary>
        public int OriginalValue { get; set; } = 0;
    }
}
