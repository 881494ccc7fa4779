/*
 * Decides what a left press on the track view becomes while the shared mode is ArrowDragWait.
 * Moving outside the small slack rectangle around the press starts rectangle selection. Releasing
 * first switches to SongPositionJump, and losing capture returns to Idle. Each handler acts only
 * in that mode, so it can coexist with the other behaviors that share the static mode.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace Ralleria.VOCALOID.TrackEditor;

public class TrackViewArrowDragWaitBehavior : TrackViewBehaviorBase
{
	protected override void OnAttached()
	{
		base.OnAttached();
		AssociatedObject.MouseMove += new MouseEventHandler(OnMouseMove);
		AssociatedObject.MouseLeftButtonUp += new MouseButtonEventHandler(OnMouseLeftButtonUp);
		AssociatedObject.LostMouseCapture += new MouseEventHandler(OnLostMouseCapture);
	}

	protected override void OnDetaching()
	{
		base.OnDetaching();
		AssociatedObject.MouseMove -= new MouseEventHandler(OnMouseMove);
		AssociatedObject.MouseLeftButtonUp -= new MouseButtonEventHandler(OnMouseLeftButtonUp);
		AssociatedObject.LostMouseCapture -= new MouseEventHandler(OnLostMouseCapture);
	}

	private void OnMouseMove(object sender, MouseEventArgs args)
	{
		if (Mode == TrackViewBehaviorBase.BehaviorMode.ArrowDragWait)
		{
			Point position = args.GetPosition((IInputElement)AssociatedObject);
			// RectAsobiTrackView is in track view coordinates, but the selection must start from
			// the guide canvas position, so the point is read again relative to xGuideCanvas.
			if (!TrackViewBehaviorBase.RectAsobiTrackView.Contains(position))
			{
				position = args.GetPosition((IInputElement)AssociatedObject.xGuideCanvas);
				AssociatedObject.BeginRectangleSelection(position);
				Mode = TrackViewBehaviorBase.BehaviorMode.RectangleSelect;
			}
		}
	}

	private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs args)
	{
		if (Mode == TrackViewBehaviorBase.BehaviorMode.ArrowDragWait)
		{
			Mode = TrackViewBehaviorBase.BehaviorMode.SongPositionJump;
		}
	}

	private void OnLostMouseCapture(object sender, MouseEventArgs args)
	{
		if (Mode == TrackViewBehaviorBase.BehaviorMode.ArrowDragWait)
		{
			Mode = TrackViewBehaviorBase.BehaviorMode.Idle;
		}
	}
}
