/*
 * Paints the repeat-playback bar as a plain rectangle filling the control, but only while
 * IsRepeatPlayback is set; AbsPosTick and DurationTick are not read here.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.WaveEditor
{
	public class UIRepeatBar : Control
	{
		private Rect tmpRect;

		public bool IsRepeatPlayback { get; set; }

		public VSMAbsTick AbsPosTick { get; set; }

		public VSMRelTick DurationTick { get; set; }

		protected override void OnRender(DrawingContext drawingContext)
		{
			base.OnRender(drawingContext);
			// When repeat playback is off, only the base rendering remains.
			if (drawingContext != null && IsRepeatPlayback)
			{
				tmpRect.X = 0.0;
				tmpRect.Y = 0.0;
				tmpRect.Width = base.ActualWidth;
				tmpRect.Height = base.ActualHeight;
				drawingContext.DrawRectangle(base.Background, null, tmpRect);
			}
		}
	}
}
