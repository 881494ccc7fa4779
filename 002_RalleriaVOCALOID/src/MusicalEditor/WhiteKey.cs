/*
 * A key whose outline is a rectangle with rounded right corners, built by GetWhiteKeyPathGeometry.
 * The segments, figure and collections are created once per key and reused. Each call rewrites
 * their points and refills the collections, so every geometry returned for one key shares these
 * objects.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Ralleria.VOCALOID.MusicalEditor
{
	public class WhiteKey : KeyBase
	{
		#region Private Field
		private const int CornerRadius = 5;
		private readonly ArcSegment topRightCorner;
		private readonly ArcSegment bottomRightCorner;
		private readonly LineSegment upperLine;
		private readonly LineSegment lowerLine;
		private readonly LineSegment leftLine;
		private readonly LineSegment rightLine;
		private readonly PathSegmentCollection segments;
		private readonly PathFigure pathFigure;
		private readonly PathFigureCollection pathFigureCollection;
		private Point tmpPoint;
		#endregion

		#region Property
		public FormattedText NoteNumberFormattedText { get; set; } = null;
		#endregion

		#region Constructor
		public WhiteKey()
		{
			// Both corners are quarter arcs of radius 5 swept clockwise. The second arc and the
			// other lines are clones, so each segment keeps its own end point.
			topRightCorner    = new ArcSegment(new Point(), new System.Windows.Size(CornerRadius, CornerRadius), 90, false, SweepDirection.Clockwise, true);
			bottomRightCorner = topRightCorner.Clone();
			upperLine = new LineSegment(new Point(), true);
			lowerLine = upperLine.Clone();
			leftLine  = upperLine.Clone();
			rightLine = upperLine.Clone();
			segments              = new PathSegmentCollection();
			pathFigure            = new PathFigure();
			pathFigureCollection  = new PathFigureCollection();
		}
		#endregion
		
		#region Public Method
		/// <summary>
		/// The path goes clockwise from the top-left. For rect (0, 100, 60, 20), it runs to
		/// (55,100), arcs to (60,105), goes down to (60,115), arcs to (55,120), then goes to
		/// (0,120) and back up to (0,100). The right side uses rect.Width as X, which matches
		/// UIKeyboard passing X = 0.
		/// </summary>
		public PathGeometry GetWhiteKeyPathGeometry(Rect rect)
		{
			tmpPoint.X = rect.Width;
			tmpPoint.Y = rect.Y + CornerRadius;
			topRightCorner.Point = tmpPoint;
			tmpPoint.X = rect.Width - CornerRadius;
			tmpPoint.Y = rect.Bottom;
			bottomRightCorner.Point = tmpPoint;
			tmpPoint.X = rect.Width - CornerRadius;
			tmpPoint.Y = rect.Top;
			upperLine.Point = tmpPoint;
			tmpPoint.X = rect.Width;
			tmpPoint.Y = rect.Bottom - CornerRadius;
			rightLine.Point = tmpPoint;
			lowerLine.Point = rect.BottomLeft;
			leftLine.Point  = rect.TopLeft;

			segments.Clear();
			segments.Add(upperLine);
			segments.Add(topRightCorner);
			segments.Add(rightLine);
			segments.Add(bottomRightCorner);
			segments.Add(lowerLine);
			segments.Add(leftLine);

			pathFigure.StartPoint = rect.TopLeft;
			pathFigure.Segments   = segments;

			pathFigureCollection.Clear();
			pathFigureCollection.Add(pathFigure);

			return new PathGeometry(pathFigureCollection);
		}
		#endregion
	}
}
