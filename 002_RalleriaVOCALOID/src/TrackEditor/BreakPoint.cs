/*
 * Holds the state of one break point marker: its tick position, an integer value in a
 * Minimum..Maximum range and a selection flag. GetY turns the value into a vertical pixel
 * position. Both hit tests build from it a marker rectangle whose horizontal extent is in ticks
 * and whose vertical extent is in view pixels.
 */
using System.Windows;
using System.Windows.Controls;
using Ralleria.VOCALOID.VSM;
using UIBreakPoint = Ralleria.VOCALOID.Design.UI.BreakPoint;

#nullable enable
namespace Ralleria.VOCALOID.TrackEditor
{
    public class BreakPoint : Control
    {
        public GetPanpotY? GetPanpotYHandler { get; set; } = null;
        public VSMRelTick RelPosTick { get; set; }
        public double ViewHeight { get; set; }
        public int Value { get; set; }
        public int Minimum { get; set; }
        public int Maximum { get; set; }
        public bool IsSelected { get; set; }
        
        /// <summary>
        /// Tests a selection rectangle against the marker. targetRect is used as given, so its X
        /// and Width must already be in ticks and its Y and Height in view pixels, to match the
        /// marker rectangle built below.
        /// </summary>
        public bool IsHitInside(TrackEditorViewModel vm, Rect targetRect, double viewHeight)
        {
            if (vm is null) return false;
            var resize = vm.CalcViewPositionToTick(UIBreakPoint.width, QuantizeStrategy.None);
            // The marker is centred on its tick: the marker width is converted to ticks and half
            // of it is taken off on the left.
            tmpRect.X = RelPosTick.Value - (resize.Value / 2);
            tmpRect.Y = GetY(viewHeight) - UIBreakPoint.height / 2;
            tmpRect.Width = resize.Value;
            tmpRect.Height = UIBreakPoint.height;
            return targetRect.IntersectsWith(tmpRect);
        }

        /// <summary>
        /// Scratch rectangle that both hit tests overwrite on each call.
        /// </summary>
        private Rect tmpRect;
        public bool IsHit(TrackEditorViewModel vm, Point targetPt, double viewHeight)
        {
            if (vm is null) return false;
            var resize = vm.CalcViewPositionToTick(UIBreakPoint.width, QuantizeStrategy.None);
            tmpRect.X = RelPosTick.Value - (resize.Value / 2);
            tmpRect.Y = GetY(viewHeight) - UIBreakPoint.height / 2;
            tmpRect.Width = resize.Value;
            tmpRect.Height = UIBreakPoint.height;
            // The point's X is converted to ticks the same way as the marker width, so both
            // rectangles share units; the point becomes a 1 by 1 rectangle.
            tmpRectHit.X = vm.CalcViewPositionToTick(targetPt.X, QuantizeStrategy.None).Value;
            tmpRectHit.Y = targetPt.Y;
            tmpRectHit.Width = 1;
            tmpRectHit.Height = 1;
            return tmpRectHit.IntersectsWith(tmpRect);
        }

        private Rect tmpRectHit;
        /// <summary>
        /// Maps Value to Y with Maximum at the top. Without a handler, Minimum gives viewHeight and
        /// Maximum gives 0; with viewHeight 100, Minimum 0, Maximum 100 and Value 25, the result is
        /// 100 - 1 * 25 = 75.
        /// </summary>
        private double GetY(double viewHeight)
        {
            if (GetPanpotYHandler is not null)
                return GetPanpotYHandler(Value, viewHeight, Minimum, Maximum);
            else
                return viewHeight - (viewHeight / (Maximum - Minimum) * (Value - Minimum));
        }
    }
}
