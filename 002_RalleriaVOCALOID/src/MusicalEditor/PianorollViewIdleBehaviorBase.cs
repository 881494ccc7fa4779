/*
 * Handles the piano roll's input while the editor is idle. The wheel zooms horizontally with
 * Ctrl+Shift, vertically with Ctrl, or scrolls the ruler and piano roll together with Shift. Mouse
 * movement highlights the keyboard row under the pointer, and leaving the element clears it. A
 * left click gives the element focus so the arrow keys reach it. The arrows move the note
 * selection or change the selected note's number, and during playback a click or arrow key
 * switches auto-scroll to TemporaryOff.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Ralleria.VOCALOID.Design.UI;

namespace Ralleria.VOCALOID.MusicalEditor
{
	public class PianorollViewIdleBehaviorBase : PianorollViewBehaviorBase
	{
		#region overrides

		protected override void OnAttached()
		{
			AssociatedObject.MouseWheel       += OnMouseWheel;
			AssociatedObject.MouseMove        += OnMouseMove;
			AssociatedObject.KeyDown          += OnKeyDown;
			AssociatedObject.MouseLeftButtonDown   += OnMouseLeftButtonDown;
			AssociatedObject.MouseLeave       += OnMouseLeave;
		}

		protected override void OnDetaching()
		{
			AssociatedObject.MouseWheel       -= OnMouseWheel;
			AssociatedObject.MouseMove        -= OnMouseMove;
			AssociatedObject.KeyDown          -= OnKeyDown;
			AssociatedObject.MouseLeftButtonDown   -= OnMouseLeftButtonDown;
			AssociatedObject.MouseLeave       -= OnMouseLeave;
		}

		#endregion

		#region handlers

		private void OnMouseWheel(object sender, MouseWheelEventArgs e)
		{
			if (Mode != BehaviorMode.Idle)
				return;

			MusicalEditorViewModel vm = MusicalEditorVM;
			if (vm == null)
				return;

			// Ctrl+Shift is tested before Ctrl alone, which would also match it.
			if ((Keyboard.Modifiers & ModifierKeys.Control) != 0 && (Keyboard.Modifiers & ModifierKeys.Shift) != 0)
			{
				ZoomScrollViewer viewer = vm.PianorollViewer;
				if (viewer != null)
				{
					// The center is the scroll offset plus the pointer position: an offset of 300
					// with the pointer at 120 gives 420.
					vm.HorizontalZoomCenter            = viewer.HorizontalOffset + e.GetPosition(viewer).X;// x at horizontal zoom center
					vm.ShouldHoldViewCenterPositionOnZoom = true;
				}
				// Each wheel notch adds or removes one step, clamped to the zoom range, whatever
				// the size of Delta.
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

			if ((Keyboard.Modifiers & ModifierKeys.Shift) != 0)
			{
				ChangeAutoScrollModeToTemporaryOff();

				ScrollViewer ruler = vm.RulerViewer;
				if (ruler != null)
				{
					ScrollViewer lower = vm.PianorollViewer;
					if (lower != null)
					{
						// A Delta of 120 with m = 1 lowers both offsets by 120, and the reverse
						// setting raises them by 120. Both views move together.
						int m = UserSettings.Instance.ReverseHorizontalScrollDirectionWithMouseWheel ? -1 : 1;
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
			// The note number is computed from the element's current height, so it follows zoom
			// and resizing.
			int noteNumber      = vm.GetNoteNumber(AssociatedObject.ActualHeight, mousePosition.Y);
			vm.KeyboardHighlight(noteNumber);
		}

		private void OnKeyDown(object sender, KeyEventArgs e)
		{
			if (MusicalEditorVM?.Sequence is not {} sequence)
				return;
			
			// A null element is treated as captured. Keys are ignored while a drag holds the
			// mouse.
			if (AssociatedObject?.IsMouseCaptured ?? true)
				return;

			switch (e.Key)
			{
				case Key.Left:
					// The selection move runs inside a SelectionNotifier, which is disposed after
					// the move even if it throws.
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
					// Shift makes the change 12 instead of 1. Down negates these values.
					int up = (Keyboard.Modifiers & ModifierKeys.Shift) != 0 ? 12 : 1;
					MusicalEditorVM.ChangeNoteNumberOfSelectedNote(up);
					ChangeAutoScrollModeToTemporaryOff();
					// Runs after the note number changes, so it sees the updated note.
					InvokeMouseMove();
					e.Handled = true;
					break;

				case Key.Down:
					int down = (Keyboard.Modifiers & ModifierKeys.Shift) != 0 ? -12 : -1;
					MusicalEditorVM.ChangeNoteNumberOfSelectedNote(down);
					ChangeAutoScrollModeToTemporaryOff();
					InvokeMouseMove();
					e.Handled = true;
					break;

			}
		}
		
		private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			if (Mode != BehaviorMode.Idle)
				return;

			// Focusing the element lets its KeyDown handler receive arrow keys after a click.
			AssociatedObject.Focus();
			ChangeAutoScrollModeToTemporaryOff();
		}

		private void OnMouseLeave(object sender, MouseEventArgs e)
		{
			if (Mode != BehaviorMode.Idle)
				return;

			MusicalEditorVM?.ClearKeyboardHighlight();
		}

		#endregion

		#region methods

		/// <summary>
		/// Auto-scroll switches to TemporaryOff only while playing, when not recording, and when
		/// the editor's mode is On. In every other case it is left unchanged. The method is static
		/// and reads only the static view models.
		/// </summary>
		private static void ChangeAutoScrollModeToTemporaryOff()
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
