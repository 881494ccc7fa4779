/*
 * In BreakPointIsDoubleClick mode, treats the next left press as the second click on a break
 * point. For a volume or panpot lane, it passes the stored break point and the first press
 * position to the track view for direct value editing. It then returns to Idle and releases
 * capture; any other target only returns to Idle.
 */
using System.Windows;
using System.Windows.Input;

namespace Ralleria.VOCALOID.TrackEditor;

public class TrackViewBreakPointIsDoubleClickBehavior : TrackViewBehaviorBase
{
	protected override void OnAttached()
	{
		base.OnAttached();
		AssociatedObject.MouseLeftButtonDown += new MouseButtonEventHandler(OnMouseLeftButtonDown);
	}

	protected override void OnDetaching()
	{
		base.OnDetaching();
		AssociatedObject.MouseLeftButtonDown -= new MouseButtonEventHandler(OnMouseLeftButtonDown);
	}

	private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
	{
		if (Mode != TrackViewBehaviorBase.BehaviorMode.BreakPointIsDoubleClick)
		{
			return;
		}
		VolumeLaneControl volumeLaneControl = TrackViewBehaviorBase.TargetTrackControl as VolumeLaneControl;
		if (volumeLaneControl != null)
		{
			// TargetBreakPoint and PtDownTrackView come from the earlier press, not from this one.
			AssociatedObject.SetEditableVolume(volumeLaneControl, TrackViewBehaviorBase.TargetBreakPoint, TrackViewBehaviorBase.PtDownTrackView);
			Mode = TrackViewBehaviorBase.BehaviorMode.Idle;
			AssociatedObject.ReleaseMouseCapture();
			return;
		}
		PanpotLaneControl panpotLaneControl = TrackViewBehaviorBase.TargetTrackControl as PanpotLaneControl;
		if (panpotLaneControl != null)
		{
			AssociatedObject.SetEditablePanpot(panpotLaneControl, TrackViewBehaviorBase.TargetBreakPoint, TrackViewBehaviorBase.PtDownTrackView);
			Mode = TrackViewBehaviorBase.BehaviorMode.Idle;
			AssociatedObject.ReleaseMouseCapture();
		}
		else
		{
			Mode = TrackViewBehaviorBase.BehaviorMode.Idle;
		}
	}
}
