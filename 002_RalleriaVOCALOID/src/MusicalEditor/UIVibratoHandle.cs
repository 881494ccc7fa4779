/*
 * Draws and hit-tests one editing handle attached to a note's vibrato, with Type choosing its
 * parameter and place. RenderHandleRect puts a handle-sized square relative to the note in view
 * units: above the note's left or right end for rate and depth, a further row up for leading and
 * following depth, and below the note at CalcHandlePosition for duration. OnRender draws a circle
 * there, or for Duration a closed triangle whose base is pulled inside the note near its ends.
 * HitTestHandleRect reuses that square but converts its horizontal extent to ticks.
 */
namespace Ralleria.VOCALOID.MusicalEditor;

public class UIVibratoHandle : UIEditHandleBase
{
	public UIVibratoHandle()
	{
	}

	public static readonly double DurationHandleVisibleLimitH = Design.UI.Note.editHandleDiameter * 3.0;
	public static readonly double DurationHandleVisibleLimitV = Design.UI.Note.editHandleDiameter * 3.0;
	public static readonly double RateHandleVisibleLimitH = Design.UI.Note.editHandleDiameter * 2.0;
	public static readonly double RateHandleVisibleLimitV = Design.UI.Note.editHandleDiameter * 2.0;

	/// <summary>
	/// None makes OnRender draw nothing.
	/// </summary>
	public VibratoHandleType Type { get; set; }

	/// <summary>
	/// Returns the localized display name for a handle kind; None and any unlisted value give an
	/// empty string.
	/// </summary>
	public static string HandleTypeName(VibratoHandleType type) =>
		type switch
		{
			VibratoHandleType.Rate => Properties.Resources.EditHandle_VibratoRate_DisplayName,
			VibratoHandleType.Duration => Properties.Resources.EditHandle_VibratoDuration_DisplayName,
			VibratoHandleType.Depth => Properties.Resources.EditHandle_VibratoDepth_DisplayName,
			VibratoHandleType.LeadingDepth => Properties.Resources.EditHandle_VibratoLeadingDepth_DisplayName,
			VibratoHandleType.FollowingDepth => Properties.Resources.EditHandle_VibratoFollowingDepth_DisplayName,
			_ => string.Empty
		};

	/// <summary>
	/// Scratch values reused across OnRender calls instead of being allocated each time; tmpPoints
	/// holds the two base corners of the duration triangle.
	/// </summary>
	private System.Windows.Rect tmpRect;
	private System.Windows.Point tmpPoint;
	private readonly System.Windows.Point[] tmpPoints = new System.Windows.Point[2];

	protected override void OnRender(System.Windows.Media.DrawingContext drawingContext)
	{
		if (drawingContext is null)
			return;

		if (Type == VibratoHandleType.None)
			return;

		if (Visibility != System.Windows.Visibility.Visible)
			return;

		tmpRect = RenderHandleRect();

		switch (Type)
		{
			case VibratoHandleType.Rate:
			case VibratoHandleType.Depth:
			case VibratoHandleType.LeadingDepth:
			case VibratoHandleType.FollowingDepth:

				// The circle's center is the square's top-left plus the radius.
				tmpPoint.X = tmpRect.Left + Design.UI.Note.editHandleRadius;
				tmpPoint.Y = tmpRect.Top + Design.UI.Note.editHandleRadius;

				// Dragging takes precedence over mouse over, and the idle state draws fill only,
				// with no frame pen.
				if (this.IsDraggingHandle)
					//PenFrameで占める分も描画したいので、タッチ位置を中心に描画
						drawingContext.DrawEllipse(this.DraggingHandleFillBrush, this.DraggingHandleFramePen, tmpPoint, Design.UI.Note.editHandleDrawRadius, Design.UI.Note.editHandleDrawRadius);
				else if (this.IsMouseOverHandle)
					drawingContext.DrawEllipse(this.MouseOverHandleFillBrush, this.MouseOverHandleFramePen, tmpPoint, Design.UI.Note.editHandleDrawRadius, Design.UI.Note.editHandleDrawRadius);
				else
					drawingContext.DrawEllipse(this.HandleFillBrush, null, tmpPoint, Design.UI.Note.editHandleDrawRadius, Design.UI.Note.editHandleDrawRadius);
				break;

			case VibratoHandleType.Duration:

				// Without a view model or a note the duration handle is not drawn.
				var vm = MusicalEditorVM;
				if (vm != null && Note != null)
				{
					// startX and endX are the note's ends in view position, used only to test
					// whether the handle square would stick out past the note.
					double startX = vm.CalcTickToViewPosition(Note.AbsPosTick);
					double endX = vm.CalcTickToViewPosition(Note.AbsEndTick);
					int handlePos = CalcHandlePosition();
					double handleX = startX + handlePos - Design.UI.Note.editHandleRadius;
					double handleX2 = startX + handlePos + Design.UI.Note.editHandleRadius;
					var geo = new System.Windows.Media.StreamGeometry();
					using (var ctx = geo.Open())
					{
						// The apex stays at handlePos on the square's top edge even when the base
						// is moved.
						tmpPoint.X = handlePos;
						tmpPoint.Y = tmpRect.Top;
						ctx.BeginFigure(tmpPoint, true, true);

						// Past the start, the base spans 0 to one diameter; past the end, the last
						// diameter of NoteWidth; otherwise the square's bottom edge. Example:
						// handlePos 3 with radius 5 gives handleX = startX - 2, so the base is
						// pinned to the left end.
						if (handleX < startX)
						{
							tmpPoint.X = 0;
							tmpPoint.Y = tmpRect.Bottom;
							tmpPoints[0] = tmpPoint;
							tmpPoint.X = Design.UI.Note.editHandleDiameter;
							tmpPoints[1] = tmpPoint;
						}
						else if (endX < handleX2)
						{
							tmpPoint.X = (int)NoteWidth - Design.UI.Note.editHandleDiameter;
							tmpPoint.Y = tmpRect.Bottom;
							tmpPoints[0] = tmpPoint;
							tmpPoint.X = (int)NoteWidth;
							tmpPoints[1] = tmpPoint;
						}
						else
						{
							tmpPoints[0] = tmpRect.BottomLeft;
							tmpPoints[1] = tmpRect.BottomRight;
						}

						// The closed flag given to BeginFigure joins the last base corner back to
						// the apex.
						ctx.PolyLineTo(tmpPoints, true, true);
					}
					// Freezing makes the geometry read-only before it goes to the drawing context.
					geo.Freeze();

					if (this.IsDraggingHandle)
						drawingContext.DrawGeometry(this.DraggingHandleFillBrush, this.DraggingHandleFramePen, geo);
					else if (this.IsMouseOverHandle)
						drawingContext.DrawGeometry(this.MouseOverHandleFillBrush, this.MouseOverHandleFramePen, geo);
					else
						drawingContext.DrawGeometry(this.HandleFillBrush, null, geo);
				}
				break;
		}
	}

	protected override System.Windows.Rect RenderHandleRect()
	{
		// Every kind uses a square one diameter wide; only its offset from the note's top-left
		// differs.
		System.Windows.Rect rect = new System.Windows.Rect()
		{
			Width = Design.UI.Note.editHandleDiameter,
			Height = Design.UI.Note.editHandleDiameter
		};
		switch (Type)
		{
			case VibratoHandleType.Rate:
				rect.X = 0;
				// Negative Y places the handle above the note, separated by the handle margin.
				rect.Y = -(Design.UI.Note.editHandleDiameter + Design.UI.Note.editHandleHorizontalMargin);
				break;

			case VibratoHandleType.Duration:
				rect.X = CalcHandlePosition() - Design.UI.Note.editHandleRadius;
				// Duration sits below the note, horizontally centered on CalcHandlePosition.
				rect.Y = NoteHeight + Design.UI.Note.editHandleHorizontalMargin;
				break;

			case VibratoHandleType.Depth:
				rect.X = NoteWidth - Design.UI.Note.editHandleDiameter;
				rect.Y = -(Design.UI.Note.editHandleDiameter + Design.UI.Note.editHandleHorizontalMargin);
				break;

			case VibratoHandleType.LeadingDepth:
				rect.X = 0;
				// The second-row offset stacks this handle above the rate or depth handle on the
				// same side.
				rect.Y = -(Design.UI.Note.editHandleDiameter + Design.UI.Note.editHandleHorizontalMargin + Design.UI.Note.editHandleSecondLowVerticalOffset);
				break;

			case VibratoHandleType.FollowingDepth:
				rect.X = NoteWidth - Design.UI.Note.editHandleDiameter;
				rect.Y = -(Design.UI.Note.editHandleDiameter + Design.UI.Note.editHandleHorizontalMargin + Design.UI.Note.editHandleSecondLowVerticalOffset);
				break;
		}
		return rect;
	}

	protected override System.Windows.Rect HitTestHandleRect()
	{
		System.Windows.Rect rect = RenderHandleRect();
		// The square's left and right edges, shifted by Margin.Left, become ticks without
		// quantizing, and their difference is the width in ticks.
		var viewRect = CalcViewPositionToTick(rect.X + Margin.Left, QuantizeStrategy.None);
		var viewRectW = CalcViewPositionToTick(rect.X + Margin.Left + rect.Width, QuantizeStrategy.None) - viewRect;
		switch (Type)
		{
			case VibratoHandleType.Rate:
			case VibratoHandleType.Depth:
			case VibratoHandleType.LeadingDepth:
			case VibratoHandleType.FollowingDepth:
				// The result mixes tick values on X and Width with view units on Y.
				rect.X = viewRect.Value;
				rect.Width = viewRectW.Value;
				rect.Y += Margin.Top;
				break;

			case VibratoHandleType.Duration:

				var vm = MusicalEditorVM;
				// Without a view model or note, the duration rectangle keeps its view-unit values
				// from RenderHandleRect.
				if (vm != null && Note != null)
				{
					// Same edge tests as OnRender; a handle that would stick out gets X pinned to
					// the note's start tick, or to its end tick minus the width in ticks.
					double startX = vm.CalcTickToViewPosition(Note.AbsPosTick);
					double endX = vm.CalcTickToViewPosition(Note.AbsEndTick);
					int handlePos = CalcHandlePosition();
					double handleX = startX + handlePos - Design.UI.Note.editHandleRadius;
					double handleX2 = startX + handlePos + Design.UI.Note.editHandleRadius;

					// tickで計算しないと、丸めによる誤差が出るので、ヒットテスト可能範囲がノートからはみ出ることがある
					if (handleX < startX)
						rect.X = Note.AbsPosTick.Value;
					else if (endX < handleX2)
						rect.X = Note.AbsEndTick.Value - viewRectW.Value;
					else
						rect.X = viewRect.Value;
					rect.Width = viewRectW.Value;
					rect.Y += Margin.Top;
				}
				break;
		}
		return rect;
	}

	public int CalcHandlePosition()
	{
		// With no note the handle sits at offset 0.
		if (Note == null)
			return 0;

		// UINomineeVibratoHandle turns the duration ratio into a start ratio, and the offset is
		// that share of NoteWidth, truncated. Example: NoteWidth 200 and a ratio of 0.75 give 150.
		double durRate = UINomineeVibratoHandle.GetDurationStartRatioFromDurationRatio(Note.VibratoDurationRatio);
		return (int)(NoteWidth * durRate);
	}
}
