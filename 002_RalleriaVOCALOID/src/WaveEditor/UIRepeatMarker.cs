/*
 * Draws a repeat marker as a small filled triangular flag along the top of the control and tests
 * whether a view point falls on it. The start marker has its upright side at the left, and the end
 * marker mirrors it at the right. The hit box is the control's size, placed on the side of the
 * tick's view position that the flag extends toward.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.WaveEditor
{
	public class UIRepeatMarker : Control
	{
		private Point tmpPt;

		/// <summary>
		/// These three corners follow tmpPt as the figure's start point, giving four outline points
		/// in all.
		/// </summary>
		private readonly Point[] tmpPt4 = new Point[3];

		private Rect tmpRect;

		private static double FlagHeight => 6.0;

		private static int HitOffset => 2;

		public bool IsStartMarker { get; set; }

		public VSMAbsTick AbsPosTick { get; set; }

		protected override void OnRender(DrawingContext drawingContext)
		{
			base.OnRender(drawingContext);
			if (drawingContext == null)
			{
				return;
			}
			StreamGeometry streamGeometry = new StreamGeometry();
			using (StreamGeometryContext streamGeometryContext = streamGeometry.Open())
			{
				if (IsStartMarker)
				{
					tmpPt.X = 0.0;
					tmpPt.Y = FlagHeight;
					tmpPt4[0].X = 0.0;
					tmpPt4[0].Y = 0.0;
					tmpPt4[1].X = base.Width;
					tmpPt4[1].Y = 0.0;
					tmpPt4[2].X = 1.0;
					tmpPt4[2].Y = FlagHeight;
				}
				else
				{
					tmpPt.X = base.Width;
					tmpPt.Y = FlagHeight;
					tmpPt4[0].X = base.Width;
					tmpPt4[0].Y = 0.0;
					tmpPt4[1].X = 0.0;
					tmpPt4[1].Y = 0.0;
					tmpPt4[2].X = base.Width - 1.0;
					tmpPt4[2].Y = FlagHeight;
				}
				// The figure is closed and filled but its edges are not stroked, and no pen is
				// passed, so only the Background fill shows.
				streamGeometryContext.BeginFigure(tmpPt, isFilled: true, isClosed: true);
				streamGeometryContext.PolyLineTo(tmpPt4, isStroked: false, isSmoothJoin: true);
			}
			streamGeometry.Freeze();
			drawingContext.DrawGeometry(base.Background, null, streamGeometry);
		}

		public bool IsHit(WaveEditorViewModel vm, Point pt)
		{
			if (vm == null)
			{
				return false;
			}
			double viewPosition = vm.CalcTickToViewPosition(AbsPosTick);
			// Example: with Width 8 at view position 100, a start marker's box spans 102 to 110
			// and an end marker's spans 94 to 102.
			tmpRect.X = (IsStartMarker ? (viewPosition + (double)HitOffset) : (viewPosition - base.Width + (double)HitOffset));
			tmpRect.Y = 0.0;
			tmpRect.Width = base.Width;
			tmpRect.Height = base.Height;
			return tmpRect.Contains(pt);
		}
	}
}
