/*
 * Single-axis emotion pad that converts a vertical position between local space, a logical value
 * (0 to 127 by default) and a pad offset from -139 to 139, keeping the pad horizontally centered
 * on the given point. OnApplyTemplate finds the Viewbox parts by name, and the methods that need
 * the display return 0 or do nothing until it has run. SetLogicalRange sets the limits all
 * conversions read, and CalcLogicalY and CalcPadY invert the value so the top edge means the
 * maximum.
 */
using System.Windows;
using System.Windows.Controls;

namespace Ralleria.VOCALOID.MusicalEditor.UI;

[TemplatePart(Name = nameDisplay, Type = typeof(Viewbox))]
[TemplatePart(Name = nameValueController, Type = typeof(Viewbox))]
[TemplatePart(Name = nameDragController, Type = typeof(Viewbox))]
public class EmotionTwoDirectionsPad : UserControl
{
	// パッド座標可動域
	private const int minPadY = -139;
	private const int maxPadY = 139;

	// 論理値座標可動域
	private int maxLogicalY = 127;
	private int minLogicalY;

	private const string nameDisplay = "xDisplay";
	private const string nameValueController = "xValueController";
	private const string nameDragController = "xDragController";

	private Viewbox vbDisplay;
	private Viewbox vbValueController;
	private Viewbox vbDragController;

	static EmotionTwoDirectionsPad()
	{
		DefaultStyleKeyProperty.OverrideMetadata(typeof(EmotionTwoDirectionsPad), new FrameworkPropertyMetadata(typeof(EmotionTwoDirectionsPad)));
	}

	public override void OnApplyTemplate()
	{
		base.OnApplyTemplate();
		vbDisplay = GetTemplateChild(nameDisplay) as Viewbox;
		vbValueController = GetTemplateChild(nameValueController) as Viewbox;
		vbDragController = GetTemplateChild(nameDragController) as Viewbox;
	}

	public void SetLogicalRange(int min, int max)
	{
		minLogicalY = min;
		maxLogicalY = max;
	}

	public void SetBeginMargin(Thickness thickness, double logicalY)
	{
		if (vbDisplay is null)
			return;

		// Only half the width is subtracted, which centers the pad on the incoming Left instead of
		// offsetting it by a logical X.
		thickness.Left -= ActualWidth / 2;

		// Vertical placement: subtract the full height, add the value's offset in the display,
		// then add half the unfilled height.
		thickness.Top -= ActualHeight;
		thickness.Top += CalcLocalY(logicalY);
		thickness.Top += (ActualHeight - vbDisplay.ActualHeight) / 2;

		Margin = thickness;
	}

	public void SetBeginControllerMargin(Thickness thickness)
	{
		// Only Top is converted from a logical value to a pad offset; the other sides reach both
		// controllers unchanged.
		thickness.Top = CalcPadY(thickness.Top);
		if (vbValueController is not null)
			vbValueController.Margin = thickness;
		if (vbDragController is not null)
			vbDragController.Margin = thickness;
	}

	public void SetDragControllerMargin(Thickness thickness)
	{
		// Going through a truncated int snaps the drag controller to whole logical steps.
		double y = CalcLogicalY(thickness.Top);
		thickness.Top = CalcPadY(y);
		if (vbDragController is not null)
			vbDragController.Margin = thickness;
	}

	public int CalcLogicalY(double localY)
	{
		if (vbDisplay is null)
			return 0;

		// Example: Margin.Top 0, height 300, display 200 and localY 100 give 50, then 1 - 0.25 =
		// 0.75, then 95 after scaling 0..127 and truncating.
		double normalized = localY - (Margin.Top + (ActualHeight - vbDisplay.ActualHeight) / 2.0);
		normalized = 1.0 - normalized / vbDisplay.ActualHeight;
		if (normalized < 0)
			normalized = 0;
		if (1 < normalized)
			normalized = 1;
		normalized = (maxLogicalY - minLogicalY) * normalized + minLogicalY;
		return (int)normalized;
	}

	private double CalcPadY(double logicalY)
	{
		double source = logicalY;
		// The maximum logical value maps to -139 and the minimum to 139; out-of-range input is
		// clamped.
		double normalized = 1.0 - (source - minLogicalY) / (maxLogicalY - minLogicalY);
		if (normalized < 0)
			normalized = 0;
		if (1 < normalized)
			normalized = 1;
		normalized = (maxPadY - minPadY) * normalized + minPadY;
		return normalized;
	}

	private double CalcLocalY(double logicalY)
	{
		if (vbDisplay is null)
			return 0;

		// Unlike CalcLogicalY this is not inverted: the minimum gives 0 and the maximum the
		// display height.
		double normalized = (logicalY - minLogicalY) / (maxLogicalY - minLogicalY);
		if (normalized < 0.0)
			normalized = 0.0;
		if (1 < normalized)
			normalized = 1;
		return vbDisplay.ActualHeight * normalized;
	}
}
