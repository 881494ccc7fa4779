/*
 * Resizes the volume lanes of the selected tracks while the shared header-view mode is
 * VolumeLaneHeightChange, driven by the vertical mouse offset from the press point. Each mouse
 * move recomputes the heights and asks the view model to redraw each changed track. Button up or
 * loss of capture returns the mode to Idle. The press point, start height and mode come from
 * base-class state that is set before this gesture begins.
 */
using System.Windows;
using System.Windows.Input;
using Microsoft.Xaml.Behaviors;
using Ralleria.VOCALOID.VSM;
using static Ralleria.VOCALOID.TrackEditor.HeaderViewBehaviorBase;

namespace Ralleria.VOCALOID.TrackEditor;

/// <summary>
/// GUI behavior associated to variable height of volume lane on header view.
/// </summary>
public class HeaderViewVolumeLaneHeightChangeBehavior:HeaderViewBehaviorBase {
	protected override void OnAttached() {
		base.OnAttached();
		this.AssociatedObject.MouseMove += OnMouseMove;
		this.AssociatedObject.MouseLeftButtonUp += OnMouseLeftButtonUp;
		this.AssociatedObject.LostMouseCapture += OnLostMouseCapture;
	}
	protected override void OnDetaching() {
		base.OnDetaching();
		this.AssociatedObject.MouseMove -= OnMouseMove;
		this.AssociatedObject.MouseLeftButtonUp -= OnMouseLeftButtonUp;
		this.AssociatedObject.LostMouseCapture -= OnLostMouseCapture;
	}

	private void OnMouseMove(object? sender, MouseEventArgs e) {
		if(_s_Mode != BehaviorMode.VolumeLaneHeightChange) { return; }
		if(
			this._vm is null ||
			VSMSequence is null
		) { return; }
		var pt = e.GetPosition(this.AssociatedObject);
		foreach(var t in VSMSequence.SelectedTracks) {
			// Folded volume lanes keep their stored height; only unfolded lanes of selected tracks
			// are resized.
			if(!t.IsFoldedVolumeLane) {
				// The height is the start height plus the vertical offset, normalized, then
				// divided by the zoom. For example, start 60 and a drag of 20 up give 40, stored
				// as 40 at zoom 1 if normalization leaves it unchanged.
				t.HeightVolumeLane = TrackEditorViewModel.NormalizeTrackHeight(_s_Height + (pt.Y - _s_PtDownHeaderView.Y)) / this._vm.SliderVerticalZoom;
				this._vm.DoUpdateView(this, UpdateViewTypeFlag.VolumeLaneHeightChanged, null, t);
			}
		}
		this._vm.VerticalDragScroll = pt.Y;
	}
	private void OnMouseLeftButtonUp(object? sender, MouseButtonEventArgs e) {
		if(_s_Mode != BehaviorMode.VolumeLaneHeightChange) { return; }
		this.AssociatedObject.Cursor = null;
		_s_Mode = BehaviorMode.Idle;
		// ReleaseMouseCapture raises LostMouseCapture, whose handler then returns at once because
		// the mode is already Idle.
		this.AssociatedObject.ReleaseMouseCapture();
	}
	private void OnLostMouseCapture(object? sender, MouseEventArgs e) {
		if(_s_Mode != BehaviorMode.VolumeLaneHeightChange) { return; }
		this.AssociatedObject.Cursor = null;
		_s_Mode = BehaviorMode.Idle;
	}
}
