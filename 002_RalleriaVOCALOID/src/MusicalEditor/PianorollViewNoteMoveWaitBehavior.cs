/*
 * Handles the stage after a left press on a note, before it is clear whether the user is dragging.
 * The first mouse move starts move tracking and switches to NoteMove, where
 * PianorollViewNoteMoveBehavior takes over. A release without any movement switches to
 * NoteSingleSelect, and losing capture returns to Idle.
 */
using System.Windows;
using System.Windows.Input;

namespace Ralleria.VOCALOID.MusicalEditor
{
    public class PianorollViewNoteMoveWaitBehavior : PianorollViewBehaviorBase
    {
        #region Public Methods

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

        #endregion

        #region Private Methods

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (this.Mode != BehaviorMode.NoteMoveWait) {
                return;
            }

            var vm = MusicalEditorVM;
            if (vm == null || MouseDownNote == null) {
                return;
            }

            // Uses the press point and note stored at mouse-down as the drag origin; without a
            // pressed note, no drag starts.
            vm.BeginMoveNote(MouseDownPoint, MouseDownNote);

            this.AssociatedObject.Cursor = Cursors.Hand;
            // After the mode switch, this behavior's handlers ignore later events and the NoteMove
            // handlers act on them.
            Mode = BehaviorMode.NoteMove;
        }

        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (this.Mode != BehaviorMode.NoteMoveWait) {
                return;
            }

            // Note single selection

            if (MouseDownNote != null) {
                // With no pressed note the mode stays NoteMoveWait. Move tracking is ended in
                // either case.
                Mode = BehaviorMode.NoteSingleSelect;
            }

            MusicalEditorVM?.EndMoveNote();
        }

        private void OnLostMouseCapture(object sender, MouseEventArgs e)
        {
            if (this.Mode != BehaviorMode.NoteMoveWait) {
                return;
            }

            Mode = BehaviorMode.Idle;
            MusicalEditorVM?.EndMoveNote();
        }

        #endregion
    }
}
