/*
 * Handles a press on an existing tempo point before it is dragged. Once the pointer leaves
 * RectAsobiOnView, it creates the move nominee and switches Mode to TempoMove so the move behavior
 * takes over. A release inside that rectangle is treated as a click that changes the selection.
 * Losing capture while waiting only resets Mode.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.TrackEditor
{
	// TempoTrackView の移動処理(移動待ち)
	public class TempoTrackViewTempoMoveWaitBehavior : TempoTrackViewBehaviorBase
	{
		protected override void OnAttached()
		{
			base.OnAttached();

			this.AssociatedObject.MouseMove += OnMouseMove;
			this.AssociatedObject.MouseLeftButtonUp += OnMouseLeftButtonUp;
			this.AssociatedObject.LostMouseCapture += OnLostMouseCapture;
		}

		protected override void OnDetaching()
		{
			base.OnDetaching();

			this.AssociatedObject.MouseMove -= OnMouseMove;
			this.AssociatedObject.MouseLeftButtonUp -= OnMouseLeftButtonUp;
			this.AssociatedObject.LostMouseCapture -= OnLostMouseCapture;
		}

		private void OnMouseMove(object sender, MouseEventArgs e)
		{
			if (Mode != BehaviorMode.TempoMoveWait)
				return;

			if (TargetTempo == null)
				return;

			this.AssociatedObject.xToolTip.Visibility = Visibility.Collapsed;
			// Moves that stay within this rectangle keep waiting, so small movement during a click
			// does not start a drag.
			if (RectAsobiOnView.Contains(e.GetPosition(this.AssociatedObject)))
				return;

			this.AssociatedObject.CreateMoveNominee(TargetTempo, ref targetNomineeTempo);
			this.AssociatedObject.Cursor = (Keyboard.Modifiers & ModifierKeys.Alt) != 0 ? VocCursors.Duplicate : Cursors.Hand;
			Mode = BehaviorMode.TempoMove;
		}

		private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			if (Mode != BehaviorMode.TempoMoveWait)
				return;

			Sequence s;
			if (vm == null || ((s = vm.Sequence) == null))
				return;
			using var protectSelectionNotifier = new SelectionNotifier(s);

			// A plain click on a selected tempo makes it the only selection and, when there is an
			// active track, changes the active part and track. With Ctrl, a tempo that was
			// selected before the press (OrgIsSelected) is deselected.
			if (!IsPressedCtrlKey && TargetTempo != null && TargetTempo.IsSelected)
			{
				s.SelectAllTrackEditorEvents(false);
				if (TargetTempo.Tempo != null)
				{
					TargetTempo.Tempo.IsSelected = true;
				}
				vm.DoUpdateView(this, UpdateViewTypeFlag.AllParameterSelectionChanged, null, null);
				if (s.HasActiveTrack)
				{
					vm.ChangeActivePartAndTrack();
				}
			}
			else if (IsPressedCtrlKey)
			{
				if (OrgIsSelected && TargetTempo != null)
				{
					if (TargetTempo.Tempo != null)
					{
						TargetTempo.Tempo.IsSelected = false;
					}
				}
				vm.DoUpdateView(this, UpdateViewTypeFlag.TempoSelectionChanged, null, null);
			}

			// Capture is released while Mode is still TempoMoveWait, so OnLostMouseCapture also
			// runs and sets Idle.
			this.AssociatedObject.ReleaseMouseCapture();
			Mode = BehaviorMode.Idle;
		}

		private void OnLostMouseCapture(object sender, MouseEventArgs e)
		{
			if (Mode != BehaviorMode.TempoMoveWait)
				return;
			Mode = BehaviorMode.Idle;
		}
	}
}
