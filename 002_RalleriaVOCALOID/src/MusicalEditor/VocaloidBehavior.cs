/*
 * Four WPF ruler behaviors share a Mode state machine: each handler acts only when Mode holds its
 * own state and hands over control by setting Mode. A pending marker press in
 * StartEndMarkerMoveWait becomes a drag on the first movement (StartEndMarkerMove) or a
 * song-position jump on release (SongPositionJump). Pixel X positions are turned into ticks by
 * CalcViewPositionToTick with nearest quantizing. Loop changes go through MainViewModel:
 * SetLoopRange updates the range and SetLoopOn keeps looping on exactly when the range is
 * non-empty.
 */
using System.Windows;
using System.Windows.Input;
using Microsoft.Xaml.Behaviors;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.MusicalEditor;

/// <summary>
/// In SongPositionJump mode, a left or right press on the ruler moves the current song position to
/// the clicked tick and ends the mode on the press itself.
/// </summary>
public class RulerViewSongPositionJumpBehavior : RulerViewBehaviorBase
{
	protected override void OnAttached()
	{
		base.OnAttached();
		((UIElement)base.AssociatedObject).MouseLeftButtonDown += OnMouseLeftButtonDown;
		((UIElement)base.AssociatedObject).MouseRightButtonDown += OnMouseRightButtonDown;
		((UIElement)base.AssociatedObject).MouseLeftButtonUp += OnMouseLeftButtonUp;
		((UIElement)base.AssociatedObject).LostMouseCapture += OnLostMouseCapture;
	}

	/// <summary>
	/// Removes the same four handlers that OnAttached added, so a detached element keeps none of
	/// them.
	/// </summary>
	protected override void OnDetaching()
	{
		base.OnDetaching();
		((UIElement)base.AssociatedObject).MouseLeftButtonDown -= OnMouseLeftButtonDown;
		((UIElement)base.AssociatedObject).MouseRightButtonDown -= OnMouseRightButtonDown;
		((UIElement)base.AssociatedObject).MouseLeftButtonUp -= OnMouseLeftButtonUp;
		((UIElement)base.AssociatedObject).LostMouseCapture -= OnLostMouseCapture;
	}

	private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
	{
		if (Mode != BehaviorMode.SongPositionJump)
		{
			return;
		}
		// The view model is read from the element's DataContext here, while the other behaviors
		// use the MusicalEditorVM property.
		MusicalEditorViewModel musicalEditorViewModel = ((FrameworkElement)base.AssociatedObject).DataContext as MusicalEditorViewModel;
		// With no view model or sequence the click is dropped, but the mode still returns to Idle
		// and capture is released, so the behavior does not stay armed.
		if (musicalEditorViewModel == null || musicalEditorViewModel.VSMSequence == null)
		{
			((FrameworkElement)base.AssociatedObject).Cursor = null;
			Mode = BehaviorMode.Idle;
			((UIElement)base.AssociatedObject).ReleaseMouseCapture();
			return;
		}
		// No jump happens while recording; the mode is cancelled the same way as for a missing
		// sequence.
		if (musicalEditorViewModel.IsRecording)
		{
			((FrameworkElement)base.AssociatedObject).Cursor = null;
			Mode = BehaviorMode.Idle;
			((UIElement)base.AssociatedObject).ReleaseMouseCapture();
			return;
		}
		Point position = e.GetPosition((IInputElement)(object)base.AssociatedObject);
		// The pointer X is mapped to a tick snapped to the nearest grid point, so a click between
		// grid lines lands on the closer one.
		VSMAbsTick newPosition = musicalEditorViewModel.CalcViewPositionToTick(position.X, QuantizeStrategy.Nearest);
		MainVM?.SetCurrentPosition(newPosition);
		// The auto-scroll mode is reset only while audio is playing; a stopped player leaves it as
		// it is.
		if (App.AudioPlayer?.IsPlaying ?? false)
		{
			MainVM?.ResetAutoScrollMode();
		}
		((FrameworkElement)base.AssociatedObject).Cursor = null;
		Mode = BehaviorMode.Idle;
		((UIElement)base.AssociatedObject).ReleaseMouseCapture();
	}

	/// <summary>
	/// Uses the same jump logic as the left button, but its early-exit branches leave the cursor
	/// unchanged.
	/// </summary>
	private void OnMouseRightButtonDown(object sender, MouseButtonEventArgs e)
	{
		if (Mode != BehaviorMode.SongPositionJump)
		{
			return;
		}
		MusicalEditorViewModel musicalEditorViewModel = ((FrameworkElement)base.AssociatedObject).DataContext as MusicalEditorViewModel;
		if (musicalEditorViewModel == null || musicalEditorViewModel.VSMSequence == null)
		{
			Mode = BehaviorMode.Idle;
			((UIElement)base.AssociatedObject).ReleaseMouseCapture();
			return;
		}
		if (musicalEditorViewModel.IsRecording)
		{
			Mode = BehaviorMode.Idle;
			((UIElement)base.AssociatedObject).ReleaseMouseCapture();
			return;
		}
		Point position = e.GetPosition((IInputElement)(object)base.AssociatedObject);
		VSMAbsTick newPosition = musicalEditorViewModel.CalcViewPositionToTick(position.X, QuantizeStrategy.Nearest);
		MainVM?.SetCurrentPosition(newPosition);
		if (App.AudioPlayer?.IsPlaying ?? false)
		{
			MainVM?.ResetAutoScrollMode();
		}
		((FrameworkElement)base.AssociatedObject).Cursor = null;
		Mode = BehaviorMode.Idle;
		((UIElement)base.AssociatedObject).ReleaseMouseCapture();
	}

	/// <summary>
	/// Covers a release that arrives while still in jump mode; it only cancels the mode and never
	/// moves the position.
	/// </summary>
	private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
	{
		if (Mode == BehaviorMode.SongPositionJump)
		{
			((FrameworkElement)base.AssociatedObject).Cursor = null;
			Mode = BehaviorMode.Idle;
			((UIElement)base.AssociatedObject).ReleaseMouseCapture();
		}
	}

	/// <summary>
	/// Only the mode is reset here; the cursor is left unchanged.
	/// </summary>
	private void OnLostMouseCapture(object sender, MouseEventArgs e)
	{
		if (Mode == BehaviorMode.SongPositionJump)
		{
			Mode = BehaviorMode.Idle;
		}
	}
}
/// <summary>
/// In StartEndMarkerJump mode, one left click moves the start or end loop marker, chosen by
/// IsStartMarker, to the clicked tick.
/// </summary>
public class RulerViewStartEndMarkerJumpBehavior : RulerViewBehaviorBase
{
	protected override void OnAttached()
	{
		base.OnAttached();
		((UIElement)base.AssociatedObject).MouseLeftButtonDown += OnMouseLeftButtonDown;
		((UIElement)base.AssociatedObject).LostMouseCapture += OnLostMouseCapture;
	}

	protected override void OnDetaching()
	{
		base.OnDetaching();
		((UIElement)base.AssociatedObject).MouseLeftButtonDown -= OnMouseLeftButtonDown;
		((UIElement)base.AssociatedObject).LostMouseCapture -= OnLostMouseCapture;
	}

	private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
	{
		if (Mode != BehaviorMode.StartEndMarkerJump)
		{
			return;
		}
		MainViewModel? mainVM;
		MusicalEditorViewModel? vM;
		WIVSMSequence? vSMSequence;
		// The assignments run inside the condition and are short-circuited, so each variable is
		// set only after the ones before it are non-null. MainWin must also be non-null, although
		// it is not used afterwards.
		if (MainWin == null || (mainVM = MainVM) == null || (vM = MusicalEditorVM) == null || (vSMSequence = mainVM.VSMSequence) == null)
		{
			Mode = BehaviorMode.Idle;
			((UIElement)base.AssociatedObject).ReleaseMouseCapture();
			return;
		}
		Point position = e.GetPosition((IInputElement)(object)base.AssociatedObject);
		VSMAbsTick value = vM.CalcViewPositionToTick(position.X, QuantizeStrategy.Nearest);
		// allowReverse true lets a click past the opposite marker still produce a valid range.
		VSMTickRange vSMTickRange = vSMSequence.CalcLoopRange(IsStartMarker, value.Value, true);
		// The range is sent to the host only when it actually differs, so an unchanged click sends
		// no update.
		if (vSMSequence.LoopRange.Begin != vSMTickRange.Begin || vSMSequence.LoopRange.End != vSMTickRange.End)
		{
			mainVM.SetLoopRange(vSMTickRange, LoopUpdateTypeEnum.SendToHost);
		}
		// Loop is on exactly when the range is non-empty. For example, Begin 1920 and End 1920
		// gives false and turns looping off. This reads the sequence's range after SetLoopRange.
		bool flag = vSMSequence.LoopRange.Begin != vSMSequence.LoopRange.End;
		if (vSMSequence.IsLoopOn != flag)
		{
			mainVM.SetLoopOn(flag);
		}
		Mode = BehaviorMode.Idle;
		((UIElement)base.AssociatedObject).ReleaseMouseCapture();
	}

	private void OnLostMouseCapture(object sender, MouseEventArgs e)
	{
		if (Mode == BehaviorMode.StartEndMarkerJump)
		{
			Mode = BehaviorMode.Idle;
		}
	}
}
/// <summary>
/// In StartEndMarkerMove mode, mouse moves drag a loop marker locally, and the left-button release
/// commits the final range to the host.
/// </summary>
public class RulerViewStartEndMarkerMoveBehavior : RulerViewBehaviorBase
{
	protected override void OnAttached()
	{
		base.OnAttached();
		((UIElement)base.AssociatedObject).MouseMove += OnMouseMove;
		((UIElement)base.AssociatedObject).MouseLeftButtonUp += OnMouseLeftButtonUp;
		((UIElement)base.AssociatedObject).LostMouseCapture += OnLostMouseCapture;
	}

	protected override void OnDetaching()
	{
		base.OnDetaching();
		((UIElement)base.AssociatedObject).MouseMove -= OnMouseMove;
		((UIElement)base.AssociatedObject).MouseLeftButtonUp -= OnMouseLeftButtonUp;
		((UIElement)base.AssociatedObject).LostMouseCapture -= OnLostMouseCapture;
	}

	private void OnMouseMove(object sender, MouseEventArgs e)
	{
		if (Mode != BehaviorMode.StartEndMarkerMove)
		{
			return;
		}
		MusicalEditorViewModel? vM;
		MainViewModel? mainVM;
		WIVSMSequence? vSMSequence;
		if ((vM = MusicalEditorVM) == null || (mainVM = MainVM) == null || (vSMSequence = mainVM.VSMSequence) == null)
		{
			Mode = BehaviorMode.Idle;
			((FrameworkElement)base.AssociatedObject).Cursor = null;
			((UIElement)base.AssociatedObject).ReleaseMouseCapture();
			return;
		}
		Point position = e.GetPosition((IInputElement)(object)base.AssociatedObject);
		VSMAbsTick value = vM.CalcViewPositionToTick(position.X, QuantizeStrategy.Nearest);
		// allowReverse is false during a drag, unlike the click and first-move paths.
		VSMTickRange vSMTickRange = vSMSequence.CalcLoopRange(IsStartMarker, value.Value, false);
		if (vSMSequence.LoopRange.Begin != vSMTickRange.Begin || vSMSequence.LoopRange.End != vSMTickRange.End)
		{
			var oldBegin = vSMSequence.LoopRange.Begin;
			var oldEnd = vSMSequence.LoopRange.End;
			// Local updates the range without sending it; only the release handler sends it to the
			// host.
			mainVM.SetLoopRange(vSMTickRange, LoopUpdateTypeEnum.Local);
			// The new range is compared with the sequence's range before the update, and the edge
			// that differs decides which marker later moves act on.
			if (vSMTickRange.Begin != oldBegin)
			{
				// Example: the old range is 480–1920 and a drag yields 960–1920. Begin differs, so
				// the start marker stays the one being moved.
				IsStartMarker = true;
			}
			else if (vSMTickRange.End != oldEnd)
			{
				IsStartMarker = false;
			}
		}
		// Set on every move, even when the range did not change.
		vM.HorizontalDragScroll = position.X;
	}

	/// <summary>
	/// The release recomputes the range from the release point and always sends it to the host,
	/// with no equality check as in the move handler. It then syncs the loop-on flag.
	/// </summary>
	private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
	{
		if (Mode != BehaviorMode.StartEndMarkerMove)
		{
			return;
		}
		MusicalEditorViewModel? vM;
		MainViewModel? mainVM;
		WIVSMSequence? vSMSequence;
		if ((vM = MusicalEditorVM) == null || (mainVM = MainVM) == null || (vSMSequence = mainVM.VSMSequence) == null)
		{
			return;
		}
		Point position = e.GetPosition((IInputElement)(object)base.AssociatedObject);
		VSMAbsTick value = vM.CalcViewPositionToTick(position.X, QuantizeStrategy.Nearest);
		VSMTickRange range = vSMSequence.CalcLoopRange(IsStartMarker, value.Value, false);
		mainVM.SetLoopRange(range, LoopUpdateTypeEnum.SendToHost);
		bool flag = vSMSequence.LoopRange.Begin != vSMSequence.LoopRange.End;
		if (vSMSequence.IsLoopOn != flag)
		{
			mainVM.SetLoopOn(flag);
		}
		Mode = BehaviorMode.Idle;
		((FrameworkElement)base.AssociatedObject).Cursor = null;
		((UIElement)base.AssociatedObject).ReleaseMouseCapture();
	}

	/// <summary>
	/// The last range applied with Local stays in place; no SendToHost happens on this path.
	/// </summary>
	private void OnLostMouseCapture(object sender, MouseEventArgs e)
	{
		if (Mode == BehaviorMode.StartEndMarkerMove)
		{
			Mode = BehaviorMode.Idle;
			((FrameworkElement)base.AssociatedObject).Cursor = null;
		}
	}
}
/// <summary>
/// In StartEndMarkerMoveWait mode, the first mouse move turns a pending marker press into a drag. A
/// release without any movement turns it into a song-position jump instead.
/// </summary>
public class RulerViewStartEndMarkerMoveWaitBehavior : RulerViewBehaviorBase
{
	protected override void OnAttached()
	{
		base.OnAttached();
		((UIElement)base.AssociatedObject).MouseMove += OnMouseMove;
		((UIElement)base.AssociatedObject).MouseLeftButtonUp += OnMouseLeftButtonUp;
		((UIElement)base.AssociatedObject).LostMouseCapture += OnLostMouseCapture;
	}

	protected override void OnDetaching()
	{
		base.OnDetaching();
		((UIElement)base.AssociatedObject).MouseMove -= OnMouseMove;
		((UIElement)base.AssociatedObject).MouseLeftButtonUp -= OnMouseLeftButtonUp;
		((UIElement)base.AssociatedObject).LostMouseCapture -= OnLostMouseCapture;
	}

	private void OnMouseMove(object sender, MouseEventArgs e)
	{
		if (Mode != BehaviorMode.StartEndMarkerMoveWait)
		{
			return;
		}
		MusicalEditorViewModel? vM;
		MainViewModel? mainVM;
		WIVSMSequence? vSMSequence;
		// As in the drag handler, missing view models or a missing sequence cancel the mode, clear
		// the cursor and release capture.
		if ((vM = MusicalEditorVM) == null || (mainVM = MainVM) == null || (vSMSequence = mainVM.VSMSequence) == null)
		{
			Mode = BehaviorMode.Idle;
			((FrameworkElement)base.AssociatedObject).Cursor = null;
			((UIElement)base.AssociatedObject).ReleaseMouseCapture();
			return;
		}
		Point position = e.GetPosition((IInputElement)(object)base.AssociatedObject);
		VSMAbsTick value = vM.CalcViewPositionToTick(position.X, QuantizeStrategy.Nearest);
		VSMTickRange vSMTickRange = vSMSequence.CalcLoopRange(IsStartMarker, value.Value, true);
		// Unlike the drag handler, the first movement sends the range to the host right away, and
		// allowReverse is true, as it is for a plain marker click.
		var oldBegin = vSMSequence.LoopRange.Begin;
		var oldEnd = vSMSequence.LoopRange.End;
		// Sent every time, with no comparison against the current range first.
		mainVM.SetLoopRange(vSMTickRange, LoopUpdateTypeEnum.SendToHost);
		if (vSMTickRange.Begin != oldBegin)
		{
			IsStartMarker = true;
		}
		else if (vSMTickRange.End != oldEnd)
		{
			IsStartMarker = false;
		}
		((FrameworkElement)base.AssociatedObject).Cursor = Cursors.Hand;
		// From here on, movement is handled by the move behavior, which calls CalcLoopRange with
		// allowReverse false.
		Mode = BehaviorMode.StartEndMarkerMove;
	}

	private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
	{
		if (Mode == BehaviorMode.StartEndMarkerMoveWait)
		{
			// Mode becomes SongPositionJump rather than Idle, so the next press on the ruler is
			// handled by the jump behavior.
			Mode = BehaviorMode.SongPositionJump;
		}
	}

	/// <summary>
	/// Only the pending state is cancelled; the loop range is left unchanged because nothing was
	/// sent yet.
	/// </summary>
	private void OnLostMouseCapture(object sender, MouseEventArgs e)
	{
		if (Mode == BehaviorMode.StartEndMarkerMoveWait)
		{
			Mode = BehaviorMode.Idle;
		}
	}
}
