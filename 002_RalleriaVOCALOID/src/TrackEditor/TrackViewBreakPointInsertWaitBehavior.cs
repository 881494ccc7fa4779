/*
 * Handles a press on a volume or panpot lane in the BreakPointInsertWait state. Moving the mouse
 * turns the press into a pencil drag (TrackVolumeInsert or PanpotInsert) on the lane held in
 * TargetTrackControl. Releasing without moving inserts one break point at the press position
 * inside a transaction, replacing any point already on that tick. Losing capture clears the
 * nominees and returns to Idle. On a volume or panpot lane, every exit from the release handler
 * clears nominees, sets Idle and releases capture.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Ralleria.VOCALOID.Properties;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.TrackEditor;

public class TrackViewBreakPointInsertWaitBehavior : TrackViewBehaviorBase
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
		if (Mode != TrackViewBehaviorBase.BehaviorMode.BreakPointInsertWait)
		{
			return;
		}
		// The pencil drag starts from the pointer's current position in the lane's canvas grid, so
		// the nominee preview follows the first move.
		if (TrackViewBehaviorBase.TargetTrackControl is VolumeLaneControl volumeLaneControl)
		{
			Point position = args.GetPosition((IInputElement)volumeLaneControl.CanvasGrid);
			volumeLaneControl.UpdateDragPencilNominee(position);
			AssociatedObject.Cursor = VocCursors.Pencil;
			Mode = TrackViewBehaviorBase.BehaviorMode.TrackVolumeInsert;
		}
		else if (TrackViewBehaviorBase.TargetTrackControl is PanpotLaneControl panpotLaneControl)
		{
			Point position2 = args.GetPosition((IInputElement)panpotLaneControl.CanvasGrid);
			panpotLaneControl.UpdateDragPencilNominee(position2);
			AssociatedObject.Cursor = VocCursors.Pencil;
			Mode = TrackViewBehaviorBase.BehaviorMode.PanpotInsert;
		}
		else
		{
			// Targets other than volume or panpot lanes simply return to Idle without drawing.
			Mode = TrackViewBehaviorBase.BehaviorMode.Idle;
		}
	}

	private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs args)
	{
		if (Mode != TrackViewBehaviorBase.BehaviorMode.BreakPointInsertWait)
		{
			return;
		}
		if (TrackViewBehaviorBase.TargetTrackControl is VolumeLaneControl)
		{
			VolumeLaneControl lane = TrackViewBehaviorBase.TargetTrackControl as VolumeLaneControl;
			WIVSMTrack track = lane?.Track;
			if (track == null || lane == null)
			{
				lane?.ClearNominees();
				Mode = TrackViewBehaviorBase.BehaviorMode.Idle;
				AssociatedObject.ReleaseMouseCapture();
				return;
			}
			TrackEditorViewModel vm = TrackViewBehaviorBase.VM;
			WIVSMSequence vsmSequence = vm?.VSMSequence;
			// The sequence is read only when the VSM sequence exists, so this one null check
			// covers both.
			Sequence sequence = (vsmSequence != null) ? vm.Sequence : null;
			if (sequence == null)
			{
				lane.ClearNominees();
				Mode = TrackViewBehaviorBase.BehaviorMode.Idle;
				AssociatedObject.ReleaseMouseCapture();
				return;
			}
			// Removal and insertion share one Transaction on the VSM sequence. Its Result records
			// success, and the using block disposes it even on an early return.
			using (Transaction transaction2 = new Transaction(vsmSequence))
			{
				// Deselects every track editor event and refreshes the views before editing, so
				// the new point does not join an old selection.
				sequence.SelectAllTrackEditorEvents(false);
				vm.DoUpdateView(this, UpdateViewTypeFlag.AllParameterSelectionChanged);
				Point point2 = TrackViewBehaviorBase.PtDownTrackControlCanvasGrid;
				// The stored press point is in canvas grid pixels. After conversion, X holds a
				// tick relative to the track and Y holds a raw parameter value, which is why X is
				// compared with RelPosTick and both are cast to int below.
				lane.ConvertViewPointToBreakPointValue(ref point2);
				// Scans the volumes from last to first and removes the one that sits exactly on
				// the clicked tick, so the insert below replaces it instead of adding a second
				// point at the same position. The loop stops after one removal.
				for (ulong num = track.NumVolumes; num > 0; num--)
				{
					WIVSMTrackVolume volume = track.GetVolume(num - 1);
					if (volume != null && point2.X == (int)(long)volume.RelPosTick)
					{
						transaction2.Result = track.RemoveVolume(volume);
						if (!transaction2.Result)
						{
							MessageBoxDeliverer.GeneralError(Resources.MsgBox_Delete_TrackVolume_Error);
							lane.ClearNominees();
							Mode = TrackViewBehaviorBase.BehaviorMode.Idle;
							AssociatedObject.ReleaseMouseCapture();
							return;
						}
						break;
					}
				}
				int num3 = 0;
				// Ctrl forces the default volume. Otherwise Y is clamped into [MinValue,
				// MaxValue], so a converted Y above MaxValue is stored as MaxValue.
				num3 = (((Keyboard.Modifiers & ModifierKeys.Control) != 0) ? WIVSMVolume.DefaultValue : Math.Max(WIVSMVolume.MinValue, Math.Min(WIVSMVolume.MaxValue, (int)point2.Y)));
				if (track.InsertVolume(new VSMRelTick((int)point2.X), num3) == null)
				{
					MessageBoxDeliverer.GeneralError(Resources.MsgBox_Add_TrackVolume_Error);
					lane.ClearNominees();
					Mode = TrackViewBehaviorBase.BehaviorMode.Idle;
					AssociatedObject.ReleaseMouseCapture();
					// Marks the transaction failed before the using block disposes it.
					transaction2.Result = false;
					return;
				}
			}
			lane.ClearNominees();
			Mode = TrackViewBehaviorBase.BehaviorMode.Idle;
			AssociatedObject.ReleaseMouseCapture();
			return;
		}
		// Follows the same steps as the volume branch, using the panpot data, limits and messages.
		if (TrackViewBehaviorBase.TargetTrackControl is PanpotLaneControl)
		{
			PanpotLaneControl lane2 = TrackViewBehaviorBase.TargetTrackControl as PanpotLaneControl;
			WIVSMTrack track2 = lane2?.Track;
			if (track2 == null)
			{
				lane2?.ClearNominees();
				Mode = TrackViewBehaviorBase.BehaviorMode.Idle;
				AssociatedObject.ReleaseMouseCapture();
				return;
			}
			TrackEditorViewModel vm2 = TrackViewBehaviorBase.VM;
			WIVSMSequence vsmSequence2 = vm2?.VSMSequence;
			Sequence sequence2 = (vsmSequence2 != null) ? vm2.Sequence : null;
			if (sequence2 == null)
			{
				lane2?.ClearNominees();
				Mode = TrackViewBehaviorBase.BehaviorMode.Idle;
				AssociatedObject.ReleaseMouseCapture();
				return;
			}
			using (Transaction transaction = new Transaction(vsmSequence2))
			{
				sequence2.SelectAllTrackEditorEvents(false);
				vm2.DoUpdateView(this, UpdateViewTypeFlag.AllParameterSelectionChanged);
				Point point = TrackViewBehaviorBase.PtDownTrackControlCanvasGrid;
				lane2?.ConvertViewPointToBreakPointValue(ref point);
				for (ulong num2 = track2.NumPanpots; num2 > 0; num2--)
				{
					WIVSMPanpot panpot = track2.GetPanpot(num2 - 1);
					if (panpot != null && point.X == (int)(long)panpot.RelPosTick)
					{
						transaction.Result = track2.RemovePanpot(panpot);
						if (!transaction.Result)
						{
							MessageBoxDeliverer.GeneralError(Resources.MsgBox_Delete_Panpot_Error);
							lane2?.ClearNominees();
							Mode = TrackViewBehaviorBase.BehaviorMode.Idle;
							AssociatedObject.ReleaseMouseCapture();
							return;
						}
						break;
					}
				}
				int num3 = 0;
				num3 = (((Keyboard.Modifiers & ModifierKeys.Control) != 0) ? WIVSMPanpot.DefaultValue : Math.Max(WIVSMPanpot.MinValue, Math.Min(WIVSMPanpot.MaxValue, (int)point.Y)));
				if (track2.InsertPanpot(new VSMRelTick((int)point.X), num3) == null)
				{
					MessageBoxDeliverer.GeneralError(Resources.MsgBox_Add_Panpot_Error);
					lane2?.ClearNominees();
					Mode = TrackViewBehaviorBase.BehaviorMode.Idle;
					AssociatedObject.ReleaseMouseCapture();
					transaction.Result = false;
					return;
				}
			}
			lane2?.ClearNominees();
			Mode = TrackViewBehaviorBase.BehaviorMode.Idle;
			AssociatedObject.ReleaseMouseCapture();
		}
	}

	private void OnLostMouseCapture(object sender, MouseEventArgs args)
	{
		if (Mode == TrackViewBehaviorBase.BehaviorMode.BreakPointInsertWait)
		{
			// Clears the nominees through the track view as a whole, because the target lane is
			// not consulted here.
			AssociatedObject.ClearNominees();
			Mode = TrackViewBehaviorBase.BehaviorMode.Idle;
		}
	}
}
