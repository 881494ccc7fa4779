/*
 * Draws the ruler's measure numbers, measure ticks and beat ticks along the bottom of the visible
 * scroll area. The viewport's horizontal span is turned into ticks by WaveEditorVM and then into a
 * bar range by VSMSequence. Each bar up to SongEnd is placed at its tick times WidthPerTick. Each
 * bar's time signature comes from MainVM, and when none is returned the previous bar's value is
 * kept, starting from DefaultTimeSig. Nothing is drawn unless all collaborators are set and
 * CanvasHeight is nonzero.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Ralleria.VOCALOID.VSM;
using static Ralleria.VOCALOID.Design.UI.Musical;

namespace Ralleria.VOCALOID.WaveEditor
{
	public class UIRulerGridLine : Control
	{
		private const double measureHeight = 13.0;

		private const double beatHeight = 6.0;

		private Rect tmpViewRect;

		private Rect tmpRect;

		private Rect tmpRectBeat;

		private Point tmpPt;

		public ScrollViewer SV { get; set; }

		public WIVSMSequence VSMSequence { get; set; }

		public MainViewModel MainVM { get; set; }

		public WaveEditorViewModel WaveEditorVM { get; set; }

		public VSMAbsTick SongEnd { get; set; } = VSMAbsTick.Zero;


		public Brush BrushMeasureNumber { get; set; }

		public Brush BrushMeasure { get; set; }

		public Brush BrushBeat { get; set; }

		public double CanvasHeight { get; set; }

		public double WidthPerTick { get; set; }

		public VSMTimeSigEvent DefaultTimeSig { get; set; }

		public int MeasureOffset { get; set; }

		protected override void OnRender(DrawingContext drawingContext)
		{
			base.OnRender(drawingContext);
			if (drawingContext == null || VSMSequence == null || SV == null || MainVM == null || WaveEditorVM == null || CanvasHeight == 0.0)
			{
				return;
			}
			tmpViewRect.X = SV.HorizontalOffset;
			tmpViewRect.Y = SV.VerticalOffset;
			tmpViewRect.Width = SV.ViewportWidth;
			tmpViewRect.Height = SV.ViewportHeight;
			(int, int) barRange = VSMSequence.GetBarIndex(WaveEditorVM.CalcViewPositionToTick(tmpViewRect.X, QuantizeStrategy.None), WaveEditorVM.CalcViewPositionToTick(tmpViewRect.X + tmpViewRect.Width, QuantizeStrategy.None));
			int startBar = barRange.Item1;
			int endBar = barRange.Item2;
			// A -1 for either end of the bar range means there is nothing to draw.
			if (startBar == -1 || endBar == -1)
			{
				return;
			}
			VSMTimeSigEvent timeSig = DefaultTimeSig;
			bool isSkipping = false;
			double skippedWidth = 0.0;
			for (int i = startBar; i <= endBar; i++)
			{
				long barStartTick = VSMSequence.GetTickFromBar(i).Value;
				long barEndTick = VSMSequence.GetTickFromBar(i + 1).Value;
				// The first bar starting past SongEnd ends the loop, while a bar starting exactly
				// at SongEnd is still drawn.
				if (SongEnd.Value >= barStartTick)
				{
					double barStartX = (double)barStartTick * WidthPerTick;
					double barEndX = (double)barEndTick * WidthPerTick;
					WIVSMTimeSig timeSigBeforeBar = MainVM.GetTimeSigBeforePosBar(i);
					timeSig = ((timeSigBeforeBar != null) ? timeSigBeforeBar.Value : timeSig);
					double barWidth = barEndX - barStartX;
					// Example: a 4/4 bar 400 wide gives a beatWidth of 100, and its beat ticks
					// appear only if 100 reaches MinWidthToDisplayBeatLine.
					double beatWidth = barWidth / (double)(int)timeSig.Numer;
					bool showBeatLine = MinWidthToDisplayBeatLine <= beatWidth;
					// Bar numbers are 1-based and shifted by MeasureOffset, so index 0 with offset
					// 0 reads 1.
					string text = (i + MeasureOffset + 1).ToString(CultureInfo.InvariantCulture);
					int fontSize = 10;
					Typeface typeface = new Typeface(base.FontFamily, base.FontStyle, base.FontWeight, base.FontStretch);
					FormattedText formattedText = new FormattedText(text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, fontSize, BrushMeasureNumber, VisualTreeHelper.GetDpi(this).PixelsPerDip);
					// While skipping, narrow bars get no number or ticks. Their widths add up, and
					// drawing resumes with the bar after the one where the total reaches
					// MinWidthToDisplayMeasureLine.
					if (isSkipping)
					{
						skippedWidth += barWidth;
						if (Design.UI.Wave.MinWidthToDisplayMeasureLine <= skippedWidth)
						{
							isSkipping = false;
							skippedWidth = 0.0;
						}
						continue;
					}
					// A bar narrower than the threshold is still drawn, but it starts skipping and
					// its own width counts toward the gap.
					if (barWidth < Design.UI.Wave.MinWidthToDisplayMeasureLine)
					{
						skippedWidth = barWidth;
						isSkipping = true;
					}
					// The number sits 3 units right of the bar start, in the same 13-high band at
					// the viewport bottom as the measure tick.
					tmpPt.X = (double)barStartTick * WidthPerTick + 3.0;
					tmpPt.Y = tmpViewRect.Bottom - 13.0;
					drawingContext.DrawText(formattedText, tmpPt);
					// Positions step from the bar start by beatWidth, and those outside the
					// viewport are passed over. The first position gets the tall measure tick and
					// later ones get short beat ticks.
					for (double x = barStartX; x < barEndX; x += beatWidth)
					{
						if (tmpViewRect.Left > x || x > tmpViewRect.Right)
						{
							continue;
						}
						if (x == barStartX)
						{
							tmpRect.X = x;
							tmpRect.Y = tmpViewRect.Bottom - 13.0;
							tmpRect.Width = 2.0;
							tmpRect.Height = 13.0;
							RenderUtilites.AddGuidelines(drawingContext, tmpRect, 0.0);
							drawingContext.DrawRectangle(BrushMeasure, null, tmpRect);
							// Once skipping has begun, the loop stops after the measure tick, so a
							// narrow bar whose start is in view gets no beat ticks.
							if (isSkipping)
							{
								break;
							}
						}
						else if (showBeatLine)
						{
							tmpRectBeat.X = x;
							tmpRectBeat.Y = tmpViewRect.Bottom - 6.0;
							tmpRectBeat.Width = 2.0;
							tmpRectBeat.Height = 6.0;
							RenderUtilites.AddGuidelines(drawingContext, tmpRectBeat, 0.0);
							drawingContext.DrawRectangle(BrushBeat, null, tmpRectBeat);
						}
					}
				}
				else
				{
					break;
				}
			}
		}
	}
}
