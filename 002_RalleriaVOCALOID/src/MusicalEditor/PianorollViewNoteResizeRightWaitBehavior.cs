/*
 * After a press has put the view in NoteResizeRightWait mode, waits for the first mouse move
 * before starting a right-edge resize. That move builds a UINomineeNote copy of every selected
 * note in xNoteInsideActiveTrackCanvas on xNomineeCanvas, begins the resize from MouseDownNote and
 * sets Mode to NoteResizeRight for the NoteResizeRight behavior. A release with no move hands over
 * to NoteSingleSelect, and losing capture returns to Idle.
 */
using System.Windows;
using System.Windows.Input;

namespace Ralleria.VOCALOID.MusicalEditor
{
    public class PianorollViewNoteResizeRightWaitBehavior : PianorollViewBehaviorBase
    {
        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.MouseMove += OnMouseMove;
            AssociatedObject.MouseLeftButtonUp += OnMouseLeftButtonUp;
            AssociatedObject.LostMouseCapture += OnLostMouseCapture;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.MouseMove -= OnMouseMove;
            AssociatedObject.MouseLeftButtonUp -= OnMouseLeftButtonUp;
            AssociatedObject.LostMouseCapture -= OnLostMouseCapture;
        }

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            // Keeping pressing the mouse button will continue
            // For safe we return if the mode is different
            if (Mode != BehaviorMode.NoteResizeRightWait)
            {
                return;
            }

            // Hide the note number
            AssociatedObject.xMouseCursorNoteNumber.Visibility = Visibility.Hidden;

            // The note-number indicator was hidden just above, so it stays hidden even on this
            // early return. Without the view model or the pressed note the mode stays
            // NoteResizeRightWait, and the next move tries again.
            var vm = PianorollViewBehaviorBase.MusicalEditorVM;
            if (vm == null || PianorollViewBehaviorBase.MouseDownNote == null)
            {
                return;
            }

            // Make a nominee of the note being resized to the nominee canvas
            foreach (var uiControl in AssociatedObject.xNoteInsideActiveTrackCanvas.VirtualChildren)
            {
                // All selected notes get a nominee, so every selected note is resized together,
                // not just the pressed one.
                if (uiControl is UINoteBase note && note.Note != null && note.Note.IsSelected)
                {
                    // Create a nominee
                    var nominee = new UINomineeNote
                    {
                        // Set position and size
                        Note = note.Note,
                        RelPosTick = note.Note.RelPosTick,
                        OriginalRelPosTick = note.Note.RelPosTick,
                        DurationTick = note.Note.DurationTick,
                        OriginalDurationTick = note.Note.DurationTick,
                        Number = note.Note.NoteNumber,
                        OriginalNumber = note.Note.NoteNumber,
                        Width = note.Width,
                        Height = note.Height,
                        Background = note.Note.GetOverlayFillBrush(),
                        SnapsToDevicePixels = false,
                        ViewHeight = AssociatedObject.ActualHeight,
                        WidthPerTick = vm.WidthPerTick,
                        VM = vm
                    };

                    // The Original values set on the nominee keep each note's starting position,
                    // length and number while the drag changes the other values.
                    AssociatedObject.xNomineeCanvas.Children.Add(nominee);
                }
            }

            Point position= e.GetPosition(AssociatedObject);
            // The last argument is false here and true in the left-edge wait behavior.
            AssociatedObject.BeginResizeNote(position, PianorollViewBehaviorBase.MouseDownNote, false);

            AssociatedObject.Cursor = Cursors.SizeWE;
            // After this mode change the NoteResizeRight behavior receives the remaining moves and
            // the release.
            Mode = BehaviorMode.NoteResizeRight;
        }

        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Mode must be matched
            if (Mode != BehaviorMode.NoteResizeRightWait)
            {
                return;
            }

            // If MouseDownNote is not null, switch to the following mode
            if (PianorollViewBehaviorBase.MouseDownNote != null)
            {
                // A press with no drag becomes a click, which NoteSingleSelect mode turns into a
                // selection on left-button up.
                Mode = BehaviorMode.NoteSingleSelect;
            }

            AssociatedObject.EndResizeNote();
        }

        private void OnLostMouseCapture(object sender, MouseEventArgs e)
        {
            // For safe we return if the mode is different
            if (Mode != BehaviorMode.NoteResizeRightWait)
            {
                return;
            }

            // No nominees exist while this mode is active, so resetting the mode and ending the
            // resize state is enough.
            Mode = BehaviorMode.Idle;
            AssociatedObject.EndResizeNote();
        }
    }
}
