/*
 * Draws a sine curve showing chorus modulation across the control's full width. Changing the
 * depth, the rate in hertz, the tempo-based rate or the tempo switch invalidates the visual, so
 * OnRender rebuilds the curve from the current values. OnRender picks a cycle count, fills 240
 * normalized samples, then scales them into one polyline that starts at the left edge at mid
 * height.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Ralleria.VOCALOID.AudioEffect
{
	public class ChorusGraph : Border
	{
		/// <summary>
		/// Number of samples across the width; the buffers below are sized from it and reused on
		/// every render instead of reallocated.
		/// </summary>
		private const int count = 240;

		public static readonly DependencyProperty LineBrushProperty = DependencyProperty.Register("LineBrush",
			typeof(SolidColorBrush), typeof(ChorusGraph),
			new PropertyMetadata(new SolidColorBrush((Color)ColorConverter.ConvertFromString("#6c6e6f"))));

		public SolidColorBrush LineBrush
		{
			get => (SolidColorBrush)GetValue(LineBrushProperty);
			set => SetValue(LineBrushProperty, value);
		}

		public static readonly DependencyProperty GphDepthProperty = DependencyProperty.Register("GphDepth",
			typeof(double), typeof(ChorusGraph), new PropertyMetadata(0.0, delegate(DependencyObject d, DependencyPropertyChangedEventArgs e)
			{
				(d as ChorusGraph)?.InvalidateVisual();
			}));

		public double GphDepth
		{
			get => (double)GetValue(GphDepthProperty);
			set => SetValue(GphDepthProperty, value);
		}

		public static readonly DependencyProperty GphRateHzProperty = DependencyProperty.Register("GphRateHz",
			typeof(double), typeof(ChorusGraph), new PropertyMetadata(0.0, delegate(DependencyObject d, DependencyPropertyChangedEventArgs e)
			{
				(d as ChorusGraph)?.InvalidateVisual();
			}));

		public double GphRateHz
		{
			get => (double)GetValue(GphRateHzProperty);
			set => SetValue(GphRateHzProperty, value);
		}

		public static readonly DependencyProperty GphRateTempoProperty = DependencyProperty.Register("GphRateTempo",
			typeof(double), typeof(ChorusGraph), new PropertyMetadata(0.0, delegate(DependencyObject d, DependencyPropertyChangedEventArgs e)
			{
				(d as ChorusGraph)?.InvalidateVisual();
			}));

		public double GphRateTempo
		{
			get => (double)GetValue(GphRateTempoProperty);
			set => SetValue(GphRateTempoProperty, value);
		}

		public static readonly DependencyProperty GphIsTempoProperty = DependencyProperty.Register("GphIsTempo",
			typeof(bool), typeof(ChorusGraph), new PropertyMetadata(true, delegate(DependencyObject d, DependencyPropertyChangedEventArgs e)
			{
				(d as ChorusGraph)?.InvalidateVisual();
			}));

		public bool GphIsTempo
		{
			get => (bool)GetValue(GphIsTempoProperty);
			set => SetValue(GphIsTempoProperty, value);
		}

		private readonly double[] graphDataX = new double[count];

		private readonly double[] graphDataY = new double[count];

		/// <summary>
		/// One fewer than the samples because sample 0 becomes the figure's start point rather than
		/// a polyline vertex.
		/// </summary>
		private readonly Point[] points = new Point[count - 1];

		private readonly SolidColorBrush sbrush = new SolidColorBrush(Color.FromArgb(255, 41, 171, 226));

		public ChorusGraph()
		{
		}

		protected override void OnRender(DrawingContext dc)
		{
			base.OnRender(dc);
			if (dc == null)
			{
				return;
			}
			double num = 0.0;
			if (GphIsTempo)
			{
				double gphRateTempo = GphRateTempo;
				// A zero tempo rate would divide by zero, so nothing is drawn at all.
				if (gphRateTempo == 0.0)
				{
					return;
				}
				// Number of cycles shown across the width; for example a tempo rate of 480 gives
				// 960 / 480 = 2 full cycles.
				num = 960.0 / gphRateTempo;
			}
			else
			{
				num = GphRateHz;
			}
			for (int i = 0; i < 240; i++)
			{
				double num2 = (double)i / 240.0;
				double num3 = 0.0;
				// Dividing by 127 means a depth of 127 swings the curve to the top and bottom
				// edges; x runs from 0 to 239/240, never reaching 1.
				num3 = GphDepth * Math.Sin(2.0 * Math.PI * num2 * num) / 127.0;
				graphDataX[i] = num2;
				graphDataY[i] = num3;
			}
			Pen pen = new Pen
			{
				Thickness = 2.0,
				Brush = sbrush
			};
			pen.Freeze();
			// Starts at x 0 and mid height, which matches sin(0) = 0 for every setting.
			Point point = new Point(graphDataX[0], base.ActualHeight / 2.0);
			StreamGeometry streamGeometry = new StreamGeometry();
			using (StreamGeometryContext streamGeometryContext = streamGeometry.Open())
			{
				streamGeometryContext.BeginFigure(point, isFilled: false, isClosed: false);
				for (int j = 0; j < 239; j++)
				{
					points[j].X = graphDataX[j + 1] * base.ActualWidth;
					// Subtracting flips the axis so positive values rise; with height 100 a sample
					// of 0.5 lands at y 50 - 25 = 25.
					points[j].Y = base.ActualHeight / 2.0 - base.ActualHeight / 2.0 * graphDataY[j + 1];
				}
				streamGeometryContext.PolyLineTo(points, isStroked: true, isSmoothJoin: true);
			}
			streamGeometry.Freeze();
			dc.DrawGeometry(null, pen, streamGeometry);
		}
	}
}
