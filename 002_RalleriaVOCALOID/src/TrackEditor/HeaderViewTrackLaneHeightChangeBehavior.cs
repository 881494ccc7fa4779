/*
 * Resizes the track lanes of every selected track while the shared header-view mode is
 * TrackLaneHeightChange, following the vertical mouse offset from the press point. Each mouse move
 * recomputes the heights and asks the view model to redraw each changed track. Button up or loss
 * of capture returns the mode to Idle. Entering the mode, the press point and the start height
 * come from base-class state, so this class only continues and ends the gesture.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Xaml.Behaviors;
using Ralleria.VOCALOID.VSM;
using static Ralleria.VOCALOID.TrackEditor.HeaderViewBehaviorBase;

namespace Ralleria.VOCALOID.TrackEditor;

/// <summary>
/// GUI behavior associated to variable height of track lane on header view.
/// </summary>
public class HeaderViewTrackLaneHeightChangeBehavior:HeaderViewBehaviorBase {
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
		if(_s_Mode != BehaviorMode.TrackLaneHeightChange) { return; }
		if(
			this._vm is null ||
			VSMSequence is null
		) { return; }
		var pt = e.GetPosition(this.AssociatedObject);
		foreach(var t in VSMSequence.SelectedTracks) {
			// The new height is the start height plus the vertical offset, normalized, then
			// divided by the zoom. For example, start 100, press at Y 50 and mouse now at Y 80
			// give 130, and at zoom 2 the stored height is 65 if normalization leaves 130
			// unchanged.
			t.HeightTrackLane = TrackEditorViewModel.NormalizeTrackHeight(_s_Height + (pt.Y - _s_PtDownHeaderView.Y)) / this._vm.SliderVerticalZoom;
			this._vm.DoUpdateView(this, UpdateViewTypeFlag.TrackLaneHeightChanged, null, t);
		}
		this._vm.VerticalDragScroll = pt.Y;
	}
	private void OnMouseLeftButtonUp(object? sender, MouseButtonEventArgs e) {
		if(_s_Mode != BehaviorMode.TrackLaneHeightChange) { return; }
		this.AssociatedObject.Cursor = null;
		_s_Mode = BehaviorMode.Idle;
		// ReleaseMouseCapture raises LostMouseCapture, whose handler then returns at once because
		// the mode is already Idle.
		this.AssociatedObject.ReleaseMouseCapture();
	}
	private void OnLostMouseCapture(object? sender, MouseEventArgs e) {
		if(_s_Mode != BehaviorMode.TrackLaneHeightChange) { return; }
		this.AssociatedObject.Cursor = null;
		_s_Mode = BehaviorMode.Idle;
	}
}
