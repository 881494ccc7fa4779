/*
 * Draws an audio part as a rounded rectangle filling the control and tests whether a view point
 * falls on the part or near one of its edges. The hit tests convert AbsPosTick and DurationTick to
 * view positions through the view model passed in. Every method overwrites the same scratch
 * rectangle before using it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.WaveEditor
{
	public class UIPart : Control
	{
		private Rect tmpRect;

		private static int HitMargin => 10;

		public WIVSMAudioPart AudioPart { get; set; }

		public VSMAbsTick AbsPosTick { get; set; }

		public VSMRelTick DurationTick { get; set; }

		protected override void OnRender(DrawingContext drawingContext)
		{
			base.OnRender(drawingContext);
			if (drawingContext == null)
			{
				return;
			}
			tmpRect.X = 0.0;
			tmpRect.Y = 0.0;
			tmpRect.Width = base.ActualWidth;
			tmpRect.Height = base.ActualHeight;
			drawingContext.DrawRoundedRectangle(base.Background, null, tmpRect, 1.0, 1.0);
		}

		public bool IsHit(WaveEditorViewModel vm, Point pt)
		{
			if (vm == null)
			{
				return false;
			}
			tmpRect.X = vm.CalcTickToViewPosition(AbsPosTick);
			tmpRect.Y = 0.0;
			// The width is the duration value converted as if it were an absolute tick.
			tmpRect.Width = vm.CalcTickToViewPosition((VSMAbsTick)DurationTick.Value);
			tmpRect.Height = base.ActualHeight;
			return tmpRect.Contains(pt);
		}

		public bool IsHitEdge(WaveEditorViewModel vm, Point pt, bool isLeft)
		{
			if (vm == null)
			{
				return false;
			}
			// With HitMargin 10, the strip starts 5 units before the edge's view position and is
			// 10 wide, so a point within 5 units on either side is a hit.
			tmpRect.X = (isLeft ? (vm.CalcTickToViewPosition(AbsPosTick) - (double)(HitMargin / 2)) : (vm.CalcTickToViewPosition(AbsPosTick + DurationTick) - (double)(HitMargin / 2)));
			tmpRect.Y = 0.0;
			tmpRect.Width = HitMargin;
			tmpRect.Height = base.ActualHeight;
			return tmpRect.Contains(pt);
		}
	}
}
