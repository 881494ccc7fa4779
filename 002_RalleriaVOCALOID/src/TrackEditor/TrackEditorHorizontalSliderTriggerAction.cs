/*
 * Trigger actions for the track editor's zoom sliders that copy slider zoom values into the view's
 * draw zoom and request a redraw. Each subclass's Invoke sets its direction bit in the static
 * ActionType, which all instances share, and then calls Update. Update applies only the directions
 * whose bit is set and whose slider value differs from the draw value. It then clears the flags.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Xaml.Behaviors;

namespace Ralleria.VOCALOID.TrackEditor
{
	public abstract class TrackEditorSliderTriggerActionBase : TriggerAction<Slider>
	{
		/// <summary>
		/// None is 0, so each zoom value works as a single bit: HorizontalZoomed is 1 and
		/// VerticalZoomed is 2.
		/// </summary>
		[Flags]
		protected enum ZoomSliderActionType
		{
			None,
			HorizontalZoomed,
			VerticalZoomed
		}
		/// <summary>
		/// Static, so every action instance shares it; constructing any action resets it to None.
		/// </summary>
		protected static ZoomSliderActionType ActionType { get; set; }
		protected TrackEditorSliderTriggerActionBase()
			: base()
		{
			ActionType = ZoomSliderActionType.None;
		}

		/// <summary>
		/// Taken from the slider's DataContext on attach; if that is not a TrackEditorViewModel,
		/// Update does nothing.
		/// </summary>
		TrackEditorViewModel vm;
		
		protected override void OnAttached()
		{
			base.OnAttached();
			if (AssociatedObject is { } slider)
			{
				vm = slider.DataContext as TrackEditorViewModel;
			}
		}

		protected void Update()
		{
			if (vm is null) return;
			bool isHorizontalZoomed = vm.ViewDrawHorizontalZoom != vm.SliderHorizontalZoom;
			bool isVerticalZoomed = vm.ViewDrawVerticalZoom != vm.SliderVerticalZoom;
			bool updateHorizontalZoom = (ActionType & ZoomSliderActionType.HorizontalZoomed) != 0 && isHorizontalZoomed;
			bool updateVerticalZoom = (ActionType & ZoomSliderActionType.VerticalZoomed) != 0 && isVerticalZoomed;

			// When both directions apply, both draw values are assigned before either update
			// request is sent.
			if (updateHorizontalZoom && updateVerticalZoom)
			{
				vm.ViewDrawHorizontalZoom = vm.SliderHorizontalZoom;
				vm.ViewDrawVerticalZoom = vm.SliderVerticalZoom;
				vm.DoUpdateView(this, UpdateViewTypeFlag.HorizontalZoomed);
				vm.DoUpdateView(this, UpdateViewTypeFlag.VerticalZoomed);
			}
			else if (updateHorizontalZoom)
			{
				vm.ViewDrawHorizontalZoom = vm.SliderHorizontalZoom;
				vm.DoUpdateView(this, UpdateViewTypeFlag.HorizontalZoomed);
			}
			else if (updateVerticalZoom)
			{
				vm.ViewDrawVerticalZoom = vm.SliderVerticalZoom;
				vm.DoUpdateView(this, UpdateViewTypeFlag.VerticalZoomed);
			}

			// The flags are cleared even when nothing changed, so a set bit is not kept for a
			// later Invoke.
			ActionType = ZoomSliderActionType.None;
		}
	}
	public class TrackEditorHorizontalSliderTriggerAction : TrackEditorSliderTriggerActionBase
	{
		protected override void Invoke(object parameter)
		{
			ActionType |= ZoomSliderActionType.HorizontalZoomed;
			Update();
		}
	}

	public class TrackEditorVerticalSliderTriggerAction : TrackEditorSliderTriggerActionBase
	{
		protected override void Invoke(object parameter)
		{
			ActionType |= ZoomSliderActionType.VerticalZoomed;
			Update();
		}
	}
}
