using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace Ralleria.VOCALOID.StyleEditor
{
	public class ExpressionNormalSliderLightImage : Control
	{
		private Pen? pen;
		private Rect canvasRect;
		private Rect lightRect;

		public static readonly DependencyProperty ThumbSizeProperty = DependencyProperty.Register("ThumbSize", typeof(Size), typeof(ExpressionNormalSliderLightImage));
		public Size ThumbSize
		{
			get { return (Size)GetValue(ThumbSizeProperty); }
			set { SetValue(ThumbSizeProperty, value); }
		}

		public static readonly DependencyProperty DivideCountProperty = DependencyProperty.Register("DivideCount", typeof(int), typeof(ExpressionNormalSliderLightImage));
		public int DivideCount
		{
			get { return (int)GetValue(DivideCountProperty); }
			set { SetValue(DivideCountProperty, value); }
		}

		public static readonly DependencyProperty MaximumProperty = RangeBase.MaximumProperty.AddOwner(typeof(ExpressionNormalSliderLightImage));
		public double Maximum
		{
			get { return (double)GetValue(MaximumProperty); }
			set { SetValue(MaximumProperty, value); }
		}

		public static readonly DependencyProperty MinimumProperty = RangeBase.MinimumProperty.AddOwner(typeof(ExpressionNormalSliderLightImage));
		public double Minimum
		{
			get { return (double)GetValue(MinimumProperty); }
			set { SetValue(MinimumProperty, value); }
		}

		/// <summary>
		/// The change callback makes the line redraw whenever Value changes.
		/// </summary>
		public static readonly DependencyProperty ValueProperty = RangeBase.ValueProperty.AddOwner(typeof(ExpressionNormalSliderLightImage), new PropertyMetadata(0.0, (d, e) =>
		{
			(d as ExpressionNormalSliderLightImage)?.InvalidateVisual();
		}));
		public double Value
		{
			get { return (double)GetValue(ValueProperty); }
			set { SetValue(ValueProperty, value); }
		}

		/// <summary>
		/// The pen is built on first use and then kept, so its brush is whichever Background the
		/// control had at that first render.
		/// </summary>
		private Pen MyPen
		{
			get
			{
				pen ??= new Pen { Thickness = 8, Brush = Background, StartLineCap = PenLineCap.Flat, EndLineCap = PenLineCap.Flat }.SafeFreeze();
				return pen;
			}
		}

		protected override void OnRender(DrawingContext drawingContext)
		{
			base.OnRender(drawingContext);

			if (drawingContext == null)
			{
				return;
			}

			double thumb_width = ThumbSize.Width;
			// Nothing is drawn when the thumb is as wide as the control or wider, because the
			// track would have no length.
			if (ActualWidth - thumb_width <= 0) return;

			// The track runs between the thumb centres at both ends: X starts half a thumb in, and
			// the width leaves out one full thumb.
			canvasRect.X = thumb_width / 2;
			canvasRect.Y = 0;
			canvasRect.Width = ActualWidth - thumb_width;
			canvasRect.Height = ActualHeight;

			lightRect.X = thumb_width / 2;
			lightRect.Y = 0;
			// Example: ActualWidth 200, thumb 20, range 0..100, Value 50: the track is 180 wide
			// starting at x=10, so the lit width is 90 and the line runs from 10 to 100.
			lightRect.Width = canvasRect.Width * (Value - Minimum) / (Maximum - Minimum);
			// Using the rect's bottom edge puts the line at half the control height, and flat caps
			// end it exactly at the computed x positions.
			lightRect.Height = ActualHeight / 2;

			var geometry = new StreamGeometry();
			using (StreamGeometryContext g = geometry.Open())
			{
				g.BeginFigure(lightRect.BottomLeft, false, false);
				g.LineTo(lightRect.BottomRight, true, false);
			}

			geometry.Freeze();

			drawingContext.DrawGeometry(null, MyPen, geometry);
		}
	}

	public class ExpressionPanSliderLightImage : Control
	{
		private Pen? pen;
		private Rect canvasRect;
		private Rect lightRect;

		public static readonly DependencyProperty ThumbSizeProperty = DependencyProperty.Register("ThumbSize", typeof(Size), typeof(ExpressionPanSliderLightImage));
		public Size ThumbSize
		{
			get { return (Size)GetValue(ThumbSizeProperty); }
			set { SetValue(ThumbSizeProperty, value); }
		}

		public static readonly DependencyProperty DivideCountProperty = DependencyProperty.Register("DivideCount", typeof(int), typeof(ExpressionPanSliderLightImage));
		public int DivideCount
		{
			get { return (int)GetValue(DivideCountProperty); }
			set { SetValue(DivideCountProperty, value); }
		}

		public static readonly DependencyProperty MaximumProperty = RangeBase.MaximumProperty.AddOwner(typeof(ExpressionPanSliderLightImage));
		public double Maximum
		{
			get { return (double)GetValue(MaximumProperty); }
			set { SetValue(MaximumProperty, value); }
		}

		public static readonly DependencyProperty MinimumProperty = RangeBase.MinimumProperty.AddOwner(typeof(ExpressionPanSliderLightImage));
		public double Minimum
		{
			get { return (double)GetValue(MinimumProperty); }
			set { SetValue(MinimumProperty, value); }
		}

		public static readonly DependencyProperty ValueProperty = RangeBase.ValueProperty.AddOwner(typeof(ExpressionPanSliderLightImage), new PropertyMetadata(0.0, (d, e) => 
		{ 
			(d as ExpressionPanSliderLightImage)?.InvalidateVisual(); 
		}));
		public double Value
		{
			get { return (double)GetValue(ValueProperty); }
			set { SetValue(ValueProperty, value); }
		}

		private Pen MyPen
		{
			get
			{
				pen ??= new Pen { Thickness = 8, Brush = Background, StartLineCap = PenLineCap.Flat, EndLineCap = PenLineCap.Flat }.SafeFreeze();
				return pen;
			}
		}

		protected override void OnRender(DrawingContext drawingContext)
		{
			base.OnRender(drawingContext);

			if (drawingContext == null)
			{
				return;
			}

			// Minimum に 0 は無い前提
			double thumb_width = Math.Min(ActualWidth / 10, ThumbSize.Width);

			canvasRect.X = thumb_width / 2;
			canvasRect.Y = 0;
			canvasRect.Width = ActualWidth - thumb_width;
			canvasRect.Height = ActualHeight;
			if (0 <= Value)
			{
				// Positive side: Value 0.5 with Maximum 1 gives width 45, so the line runs from
				// the centre at 100 to 145.
				lightRect.X = canvasRect.Width / 2 + canvasRect.X;
				lightRect.Y = 0;
				lightRect.Width = canvasRect.Width / 2 * (Value / Maximum);
				lightRect.Height = ActualHeight / 2;
			}
			else
			{
				// Negative side: Value/Minimum is positive for negative values; e.g. Value -0.5
				// with Minimum -1 gives ratio 0.5, width 45 and X = 90 - 45 + 10 = 55, so the line
				// runs from 55 to the centre at 100.
				lightRect.X = canvasRect.Width / 2 - canvasRect.Width / 2 * (Value / Minimum) + canvasRect.X;
				lightRect.Y = 0;
				lightRect.Width = canvasRect.Width / 2 * (Value / Minimum);
				lightRect.Height = ActualHeight / 2;
			}

			var geometry = new StreamGeometry();
			using (StreamGeometryContext g = geometry.Open())
			{
				g.BeginFigure(lightRect.BottomLeft, false, false);
				g.LineTo(lightRect.BottomRight, true, false);
			}

			geometry.Freeze();

			drawingContext.DrawGeometry(null, MyPen, geometry);
		}
	}
}
