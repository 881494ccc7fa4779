/*
 * After a press has put the view in NoteResizeLeftWait mode, waits for the first mouse move before
 * starting a left-edge resize. That move copies every selected note in
 * xNoteInsideActiveTrackCanvas into a UINomineeNote on xNomineeCanvas and starts the resize from
 * MouseDownNote. It then sets Mode to NoteResizeLeft, so the NoteResizeLeft behavior handles the
 * rest of the drag. A release without any move hands over to NoteSingleSelect instead, and losing
 * capture returns to Idle.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Ralleria.VOCALOID.MusicalEditor
{
    public class PianorollViewNoteResizeLeftWaitBehavior : PianorollViewBehaviorBase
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
            if (Mode != BehaviorMode.NoteResizeLeftWait)
            {
                return;
            }

            // Hide the note number
            AssociatedObject.xMouseCursorNoteNumber.Visibility = Visibility.Hidden;

            // The note-number indicator is hidden before this check, so it stays hidden even when
            // the handler returns early. Both the view model and the pressed note are needed;
            // without them the mode stays NoteResizeLeftWait and the next move tries again.
            var vm = PianorollViewBehaviorBase.MusicalEditorVM;
            if (vm == null || PianorollViewBehaviorBase.MouseDownNote == null)
            {
                return;
            }

            // Append nominee to the nominee canvas
            foreach (var uiControl in AssociatedObject.xNoteInsideActiveTrackCanvas.VirtualChildren)
            {
                // Every selected note gets a nominee, not just the pressed one, so all selected
                // notes are resized together.
                if (uiControl is UINoteBase note && note.Note != null && note.Note.IsSelected)
                {
                    // Each nominee starts as a copy of its note; the Original values keep the
                    // starting position, length and number, while RelPosTick and DurationTick
                    // follow the drag.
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

                    AssociatedObject.xNomineeCanvas.Children.Add(nominee);
                }
            }

            // Start resizing left note length
            Point position = e.GetPosition(AssociatedObject);
            // The last argument is true here and false in the right-edge wait behavior.
            AssociatedObject.BeginResizeNote(position, PianorollViewBehaviorBase.MouseDownNote, true);

            AssociatedObject.Cursor = Cursors.SizeWE;
            // Changing Mode makes this handler ignore later moves, and the NoteResizeLeft behavior
            // takes them from here on.
            Mode = BehaviorMode.NoteResizeLeft;
        }

        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Mode must be matched
            if (Mode != BehaviorMode.NoteResizeLeftWait)
            {
                return;
            }

            // If MouseDownNote is not null, switch to the following mode
            if (PianorollViewBehaviorBase.MouseDownNote != null)
            {
                // A click with no drag becomes a selection, because NoteSingleSelect mode selects
                // the note under the cursor on left-button up.
                Mode = BehaviorMode.NoteSingleSelect;
            }

            AssociatedObject.EndResizeNote();
        }

        private void OnLostMouseCapture(object sender, MouseEventArgs e)
        {
            // For safe we return if the mode is different
            if (Mode != BehaviorMode.NoteResizeLeftWait)
            {
                return;
            }

            // Nominees are added only in the move step that also leaves this mode, so here only
            // the resize state needs ending.
            Mode = BehaviorMode.Idle;
            AssociatedObject.EndResizeNote();
        }
    }
}
