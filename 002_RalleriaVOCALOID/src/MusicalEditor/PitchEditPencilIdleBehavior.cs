/*
 * Idle-state handler for the freehand pitch pencil. While Mode is Idle it shows the pencil cursor.
 * A left press captures the mouse, seeds the shared drag state and switches Mode to
 * PitchEditPencil, which is the state PitchEditPencilBehavior acts on to collect and commit the
 * stroke. Escape releases the capture while it is held.
 */
namespace Ralleria.VOCALOID.MusicalEditor {
	public class PitchEditPencilIdleBehavior : PianorollViewIdleBehaviorBase {
		protected override void OnAttached() {
			base.OnAttached();
			AssociatedObject.MouseMove += this.OnMouseMove;
			AssociatedObject.MouseLeftButtonDown += this.OnMouseLeftButtonDown;
			AssociatedObject.KeyDown += this.OnKeyDown;

			AssociatedObject.MouseLeave += OnMouseLeave;

			// Sets the pencil cursor at once instead of waiting for the first move.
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

			AssociatedObject.Cursor = VocCursors.FreeLinePencil;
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

			if (!AssociatedObject.CaptureMouse()) {
				return;
			}

			using var _1 = new SelectionNotifier(sequence);
			MouseDownPoint = e.GetPosition(AssociatedObject);
			AssociatedObject.ClearNominees();
			// Starting the previous point at the press point makes the first move's sweep range
			// begin there, and clearing the list drops any points left from an earlier stroke.
			PitchEditPreviousPoint = MouseDownPoint;
			PitchEditingPoints.Clear();
			vm.ChangeActivePart(MouseDownPoint);
			Mode = BehaviorMode.PitchEditPencil;
		}

		/// <summary>
		/// Keys are swallowed while capture is held. Escape also releases the capture, and
		/// PitchEditPencilBehavior's lost-capture handler then discards a stroke in progress.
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
