/*
 * Maps a point on a two-axis emotion pad between three coordinate spaces: positions in the
 * parent's local space, logical values (0 to 127 per axis by default), and pad offsets from -139
 * to 139 used as controller margins. OnApplyTemplate finds the three Viewbox parts by name, and
 * the methods that read the display part return 0 or do nothing until it has run. SetLogicalRange
 * changes the limits every conversion reads, so it should precede the Set*Margin calls.
 * CalcLogicalY and CalcPadY invert Y so that the top edge stands for the maximum logical value.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Ralleria.VOCALOID.MusicalEditor.UI;

[TemplatePart(Name = nameDisplay, Type = typeof(Viewbox))]
[TemplatePart(Name = nameValueController, Type = typeof(Viewbox))]
[TemplatePart(Name = nameDragController, Type = typeof(Viewbox))]
public class EmotionAllDirectionsPad : UserControl
{
	// パッド座標可動域
	private const int minPadX = -139;
	/// <summary>
	/// Pad offsets span 278 units centered on 0, so a logical value at either limit lands on -139
	/// or 139.
	/// </summary>
	private const int maxPadX = 139;
	private const int minPadY = -139;
	private const int maxPadY = 139;

	// 論理値座標可動域
	private int maxLogicalX = 127;
	/// <summary>
	/// The minimum fields start at the int default of 0, giving 0..127 until SetLogicalRange
	/// overwrites them without checking their order.
	/// </summary>
	private int maxLogicalY = 127;
	private int minLogicalX;
	private int minLogicalY;

	private const string nameDisplay = "xDisplay";
	private const string nameValueController = "xValueController";
	private const string nameDragController = "xDragController";

	private Viewbox vbDisplay;
	private Viewbox vbValueController;
	private Viewbox vbDragController;

	static EmotionAllDirectionsPad()
	{
		DefaultStyleKeyProperty.OverrideMetadata(typeof(EmotionAllDirectionsPad), new FrameworkPropertyMetadata(typeof(EmotionAllDirectionsPad)));
	}

	/// <summary>
	/// A missing part, or one of another type, becomes null through the as cast, and the other
	/// methods check for that before use.
	/// </summary>
	public override void OnApplyTemplate()
	{
		base.OnApplyTemplate();
		vbDisplay = GetTemplateChild(nameDisplay) as Viewbox;
		vbValueController = GetTemplateChild(nameValueController) as Viewbox;
		vbDragController = GetTemplateChild(nameDragController) as Viewbox;
	}

	public void SetLogicalRange(int minX, int maxX, int minY, int maxY)
	{
		minLogicalX = minX;
		maxLogicalX = maxX;
		minLogicalY = minY;
		maxLogicalY = maxY;
	}

	/// <summary>
	/// Moves the whole pad so the given logical point sits at the incoming position: subtract the
	/// full control size, add the value's offset inside the display, then add half the unfilled
	/// space around the centered display. Example: width 300, display 200 and the minimum logical X
	/// give Left - 300 + 200 + 50.
	/// </summary>
	public void SetBeginMargin(Thickness thickness, double logicalX, double logicalY)
	{
		if (vbDisplay is null)
			return;

		thickness.Left -= ActualWidth;
		thickness.Left += CalcLocalX(logicalX);
		thickness.Left += (ActualWidth - vbDisplay.ActualWidth) / 2;

		thickness.Top -= ActualHeight;
		thickness.Top += CalcLocalY(logicalY);
		thickness.Top += (ActualHeight - vbDisplay.ActualHeight) / 2;

		Margin = thickness;
	}

	/// <summary>
	/// Left and Top arrive as logical values, not positions, and become pad offsets, while Right
	/// and Bottom pass through; both controllers get the same margin.
	/// </summary>
	public void SetBeginControllerMargin(Thickness thickness)
	{
		thickness.Left = CalcPadX(thickness.Left);
		thickness.Top = CalcPadY(thickness.Top);
		if (vbValueController is not null)
			vbValueController.Margin = thickness;
		if (vbDragController is not null)
			vbDragController.Margin = thickness;
	}

	/// <summary>
	/// The round trip through a truncated int snaps the drag controller to whole logical steps
	/// instead of following the pointer exactly.
	/// </summary>
	public void SetDragControllerMargin(Thickness thickness)
	{
		double x = CalcLogicalX(thickness.Left);
		double y = CalcLogicalY(thickness.Top);
		thickness.Left = CalcPadX(x);
		thickness.Top = CalcPadY(y);
		if (vbDragController is not null)
			vbDragController.Margin = thickness;
	}

	public int CalcLogicalX(double localX)
	{
		if (vbDisplay is null)
			return 0;

		// The display's left edge is Margin.Left plus half the width it leaves unfilled. Example:
		// Margin.Left 10, width 300, display 200 and localX 110 give 50, then 0.25, then 31 after
		// scaling 0..127 and truncating.
		double normalized = localX - (Margin.Left + (ActualWidth - vbDisplay.ActualWidth) / 2.0);
		normalized /= vbDisplay.ActualWidth;
		normalized = Math.Clamp(normalized, 0, 1);
		normalized = (maxLogicalX - minLogicalX) * normalized + minLogicalX;
		return (int)normalized;
	}

	public int CalcLogicalY(double localY)
	{
		if (vbDisplay is null)
			return 0;

		double normalized = localY - (Margin.Top + (ActualHeight - vbDisplay.ActualHeight) / 2.0);
		// The display's top edge yields 1 and therefore the maximum logical Y.
		normalized = 1.0 - normalized / vbDisplay.ActualHeight;
		if (normalized < 0)
			normalized = 0;
		if (1 < normalized)
			normalized = 1;
		normalized = (maxLogicalY - minLogicalY) * normalized + minLogicalY;
		return (int)normalized;
	}

	private double CalcPadX(double logicalX)
	{
		double source = logicalX;
		// With 0..127, logical 127 gives 139 and logical 0 gives -139, and values outside the
		// range clamp to these ends.
		double normalized = (source - minLogicalX) / (maxLogicalX - minLogicalX);
		if (normalized < 0)
			normalized = 0;
		if (1 < normalized)
			normalized = 1;
		normalized = (maxPadX - minPadX) * normalized + minPadX;
		return normalized;
	}

	private double CalcPadY(double logicalY)
	{
		double source = logicalY;
		// Inverted, so the maximum logical Y maps to -139 and the minimum to 139.
		double normalized = 1.0 - (source - minLogicalY) / (maxLogicalY - minLogicalY);
		if (normalized < 0)
			normalized = 0;
		if (1 < normalized)
			normalized = 1;
		normalized = (maxPadY - minPadY) * normalized + minPadY;
		return normalized;
	}

	private double CalcLocalX(double logicalX)
	{
		if (vbDisplay is null)
			return 0;

		// Here X is inverted: the minimum logical X yields the full display width and the maximum
		// yields 0.
		double normalized = 1.0 - (logicalX - minLogicalX) / (maxLogicalX - minLogicalX);
		if (normalized < 0.0)
			normalized = 0.0;
		if (1 < normalized)
			normalized = 1;
		return vbDisplay.ActualWidth * normalized;
	}

	private double CalcLocalY(double logicalY)
	{
		if (vbDisplay is null)
			return 0;

		// Not inverted: the minimum logical Y yields 0 and the maximum yields the display height.
		double normalized = (logicalY - minLogicalY) / (maxLogicalY - minLogicalY);
		if (normalized < 0.0)
			normalized = 0.0;
		if (1 < normalized)
			normalized = 1;
		return vbDisplay.ActualHeight * normalized;
	}
}
