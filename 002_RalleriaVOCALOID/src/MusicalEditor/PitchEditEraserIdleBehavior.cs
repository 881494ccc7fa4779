/*
 * Idle-state handler for the pitch eraser tool on the piano-roll view. While Mode is Idle it shows
 * the eraser cursor. A left press captures the mouse, starts erasing the pitch curve at the press
 * point and switches Mode to PitchEditEraser; after that, every handler here returns early. Escape
 * releases the capture while it is held.
 */
namespace Ralleria.VOCALOID.MusicalEditor {
	public class PitchEditEraserIdleBehavior : PianorollViewIdleBehaviorBase {
		protected override void OnAttached() {
			base.OnAttached();
			AssociatedObject.MouseMove += this.OnMouseMove;
			AssociatedObject.MouseLeftButtonDown += this.OnMouseLeftButtonDown;
			AssociatedObject.KeyDown += this.OnKeyDown;

			AssociatedObject.MouseLeave += OnMouseLeave;

			// Runs the move handler once at attach time, so the eraser cursor appears without
			// waiting for the pointer to move.
			this.InvokeMouseMove();
		}

		protected override void OnDetaching() {
			base.OnDetaching();
			AssociatedObject.MouseMove -= this.OnMouseMove;
			AssociatedObject.MouseLeftButtonDown -= this.OnMouseLeftButtonDown;
			AssociatedObject.KeyDown -= this.OnKeyDown;

			AssociatedObject.MouseLeave -= OnMouseLeave;
		}

		private void OnMouseMove(object sender, System.Windows.Input.MouseEventArgs e) {
			if (this.Mode != BehaviorMode.Idle) {
				return;
			}

			AssociatedObject.Cursor = VocCursors.Eraser;
		}

		private void OnMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e) {
			if (this.Mode != BehaviorMode.Idle) {
				return;
			}

			var vm = MusicalEditorVM;
			var sequence = vm?.Sequence;
			if (sequence == null) {
				return;
			}

			// Without capture the drag could not be followed, so nothing is started and Mode stays
			// Idle.
			if (!AssociatedObject.CaptureMouse()) {
				return;
			}

			using var _1 = new SelectionNotifier(sequence);
			MouseDownPoint = e.GetPosition(AssociatedObject);
			AssociatedObject.ClearNominees();
			AssociatedObject.BeginErasePitchCurve(MouseDownPoint);
			vm.ChangeActivePart(MouseDownPoint);
			Mode = BehaviorMode.PitchEditEraser;
		}

		/// <summary>
		/// While capture is held, every key is marked handled, and only Escape also ends the
		/// capture.
		/// </summary>
		private void OnKeyDown(object sender, System.Windows.Input.KeyEventArgs e) {
			if (AssociatedObject.IsMouseCaptured) {
				if (e.Key == System.Windows.Input.Key.Escape) {
					AssociatedObject.ReleaseMouseCapture();
				}
				e.Handled = true;
			}
		}

		private void OnMouseLeave(object sender, System.Windows.Input.MouseEventArgs e) {
			AssociatedObject.xMouseCursorNoteNumber.Visibility = System.Windows.Visibility.Hidden;
		}
	}
}
