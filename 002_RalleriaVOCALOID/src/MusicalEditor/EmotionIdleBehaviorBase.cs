/*
 * Handles pointer and keyboard input for the element it is attached to while the editor is idle.
 * The mouse wheel zooms or scrolls the piano roll, moving the pointer highlights the keyboard row
 * under it, and leaving the element clears that highlight. A left click or an arrow key during
 * playback switches auto-scroll to TemporaryOff. The arrow keys move the note selection or shift
 * the selected note's number. Every handler subscribed in OnAttached is removed in OnDetaching.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using Ralleria.VOCALOID.Design.UI;

namespace Ralleria.VOCALOID.MusicalEditor
{
	public class EmotionIdleBehaviorBase : EmotionBehaviorBase
	{
		#region overrides

		protected override void OnAttached()
		{
			AssociatedObject.Cursor     = Cursors.Arrow;
			AssociatedObject.MouseWheel += OnMouseWheel;
			AssociatedObject.MouseMove  += OnMouseMove;
			AssociatedObject.MouseLeave += OnMouseLeave;
			AssociatedObject.MouseLeftButtonDown += OnMouseLeftButtonDown;
			AssociatedObject.KeyDown += OnKeyDown;
		}

		protected override void OnDetaching()
		{
			AssociatedObject.MouseWheel -= OnMouseWheel;
			AssociatedObject.MouseMove  -= OnMouseMove;
			AssociatedObject.MouseLeave -= OnMouseLeave;
			AssociatedObject.MouseLeftButtonDown -= OnMouseLeftButtonDown;
			AssociatedObject.KeyDown -= OnKeyDown;
		}

		#endregion

		#region handlers

		private void OnMouseWheel(object sender, MouseWheelEventArgs e)
		{
			// The wheel is ignored unless the behavior is in Idle mode, so a drag in progress is
			// not disturbed by zooming.
			if (Mode != BehaviorMode.Idle)
				return;

			MusicalEditorViewModel vm = MusicalEditorVM;
			if (vm == null)
				return;

			// Ctrl+Shift must be tested before Ctrl alone, because the Ctrl-only test below would
			// also match Ctrl+Shift and zoom the wrong axis.
			if ((Keyboard.Modifiers & ModifierKeys.Control) != 0 && (Keyboard.Modifiers & ModifierKeys.Shift) != 0)
			{
				ZoomScrollViewer viewer = vm.PianorollViewer;
				if (viewer != null)
				{
					// The zoom center is in content coordinates: with a horizontal offset of 300
					// and the pointer 120 pixels into the viewer, the center is 420.
					vm.HorizontalZoomCenter            = viewer.HorizontalOffset + e.GetPosition(viewer).X;// x at horizontal zoom center
					vm.ShouldHoldViewCenterPositionOnZoom = true;
				}
				// One wheel notch moves the slider by one step and clamps it to the range, so a
				// value half a step below the maximum ends exactly at the maximum.
				vm.SliderHorizontalZoom = e.Delta > 0
					? Math.Min(vm.HorizontalZoomMaximum, vm.SliderHorizontalZoom + Musical.horizontalZoomStep)
					: Math.Max(vm.HorizontalZoomMinimum, vm.SliderHorizontalZoom - Musical.horizontalZoomStep);
				e.Handled = true;
				return;
			}

			if ((Keyboard.Modifiers & ModifierKeys.Control) != 0)
			{
				ZoomScrollViewer viewer = vm.PianorollViewer;
				if (viewer != null)
				{
					vm.VerticalZoomCenter            = viewer.VerticalOffset + e.GetPosition(viewer).Y;// y at vertical zoom center
					vm.ShouldHoldViewCenterPositionOnZoom = true;
				}
				vm.SliderVerticalZoom = e.Delta > 0
					? Math.Min(vm.VerticalZoomMaximum,   vm.SliderVerticalZoom + Musical.verticalZoomStep)
					: Math.Max(vm.VerticalZoomMinimum, vm.SliderVerticalZoom - Musical.verticalZoomStep);
				e.Handled = true;
				return;
			}

			// With no modifier the event is left unhandled and goes on to other handlers.
			if ((Keyboard.Modifiers & ModifierKeys.Shift) != 0)
			{
				ChangeAutoScrollModeToTemporaryOff();

				ScrollViewer ruler = vm.RulerViewer;
				if (ruler != null)
				{
					ScrollViewer lower = vm.PianorollViewer;
					if (lower != null)
					{
						// With Delta 120 and m = 1, the offset drops by 120 and the view scrolls
						// left. The reverse setting makes it rise by 120 instead.
						int m = UserSettings.Instance.ReverseHorizontalScrollDirectionWithMouseWheel ? -1 : 1;
						// The ruler and the piano roll get the same shift so their horizontal
						// positions stay aligned.
						ruler.ScrollToHorizontalOffset(  ruler.ContentHorizontalOffset - (e.Delta * m));
						lower.ScrollToHorizontalOffset(  lower.ContentHorizontalOffset - (e.Delta * m));
					}
				}
				e.Handled = true;
				return;
			}
		}

		private void OnMouseMove(object sender, MouseEventArgs e)
		{
			if (Mode != BehaviorMode.Idle)
				return;

			MusicalEditorViewModel vm = MusicalEditorVM;
			if (vm == null)
				return;

			Point mousePosition = e.GetPosition(AssociatedObject);
			int noteNumber      = vm.GetNoteNumber(AssociatedObject.ActualHeight, mousePosition.Y);
			vm.KeyboardHighlight(noteNumber);
		}

		private void OnMouseLeave(object sender, MouseEventArgs e)
		{
			if (Mode != BehaviorMode.Idle)
				return;

			MusicalEditorVM?.ClearKeyboardHighlight();
		}

		private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			if (Mode != BehaviorMode.Idle)
				return;
			ChangeAutoScrollModeToTemporaryOff();
		}

		private void OnKeyDown(object sender, KeyEventArgs e)
		{
			// Key handling does not check Mode. It needs a sequence, and it skips while the
			// element holds mouse capture, which is the case during a drag.
			if (MusicalEditorVM?.Sequence is not {} sequence)
				return;
			
			// A missing element counts as captured, so the handler returns.
			if (AssociatedObject?.IsMouseCaptured ?? true)
				return;

			switch (e.Key)
			{
				case Key.Left:
					// Each selection move runs inside a SelectionNotifier on the sequence. The
					// notifier is disposed when the block ends, even if the call throws.
					using (new SelectionNotifier(sequence))
					{
						MusicalEditorVM.ChangeSelectedNoteToLeft((Keyboard.Modifiers & ModifierKeys.Shift) != 0);
						ChangeAutoScrollModeToTemporaryOff();
						e.Handled = true;
					}
					break;

				case Key.Right:
					using (new SelectionNotifier(sequence))
					{
						MusicalEditorVM.ChangeSelectedNoteToRight((Keyboard.Modifiers & ModifierKeys.Shift) != 0);
						ChangeAutoScrollModeToTemporaryOff();
						e.Handled = true;
					}
					break;

				case Key.Up:
					// Shift changes the note number by 12 instead of 1. Down uses the same values,
					// negated.
					int up = (Keyboard.Modifiers & ModifierKeys.Shift) != 0 ? 12 : 1;
					MusicalEditorVM.ChangeNoteNumberOfSelectedNote(up);
					ChangeAutoScrollModeToTemporaryOff();
					e.Handled = true;
					break;

				case Key.Down:
					int down = (Keyboard.Modifiers & ModifierKeys.Shift) != 0 ? -12 : -1;
					MusicalEditorVM.ChangeNoteNumberOfSelectedNote(down);
					ChangeAutoScrollModeToTemporaryOff();
					e.Handled = true;
					break;
			}
		}
		#endregion
		
		#region methods

		/// <summary>
		/// Auto-scroll changes only when a player exists and is playing, the editor is not
		/// recording, and the editor's mode is On. Otherwise nothing changes. It is protected so
		/// subclasses can call it.
		/// </summary>
		protected void ChangeAutoScrollModeToTemporaryOff()
		{
			MainViewModel mainVm           = MainVM;
			MusicalEditorViewModel editorVm = MusicalEditorVM;
			if (mainVm == null || editorVm == null)
				return;

			AudioPlayer player = App.AudioPlayer;
			if (player is { IsPlaying: true } &&
				!editorVm.IsRecording &&
				editorVm.AutoScrollMode == AutoScrollMode.On)
			{
				mainVm.AutoScrollMode = AutoScrollMode.TemporaryOff;
			}
		}

		#endregion
	}
}
