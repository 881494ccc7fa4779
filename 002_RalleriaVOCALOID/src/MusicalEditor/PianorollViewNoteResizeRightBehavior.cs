/*
 * Finishes a drag of the right edge of the selected notes. In NoteResizeRight mode each mouse move
 * updates the nominee previews and the view model's drag-scroll position. Releasing the left
 * button applies each changed nominee length to its note inside one Transaction, first adjusting
 * the owning part to the note's new range, and then clears the previews. Losing capture discards
 * the previews without editing. Unlike the left-edge drag, no phoneme reset follows.
 */
using System.Windows;
using System.Windows.Input;

namespace Ralleria.VOCALOID.MusicalEditor
{
    public class PianorollViewNoteResizeRightBehavior : PianorollViewBehaviorBase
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
            if (Mode != BehaviorMode.NoteResizeRight)
            {
                return;
            }

            var vm = PianorollViewBehaviorBase.MusicalEditorVM;
            if (vm == null)
            {
                return;
            }

            // Continue resizing the note
            Point position = e.GetPosition(AssociatedObject);
            // Only the nominees move here, and the notes change on release.
            AssociatedObject.UpdateResizeNote(position);

            vm.HorizontalDragScroll = position.X;
            vm.VerticalDragScroll = position.Y;
        }

        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Shared exit for the early return and the normal path: it removes the previews,
            // returns to Idle, restores the cursor and releases mouse capture.
            void finish()
            {
                AssociatedObject.EndResizeNote();
                AssociatedObject.ClearNominees();
                Mode = BehaviorMode.Idle;
                AssociatedObject.Cursor = null;
                AssociatedObject.ReleaseMouseCapture();
            }

            // Mode must be matched
            if (Mode != BehaviorMode.NoteResizeRight)
            {
                return;
            }

            var vm = PianorollViewBehaviorBase.MusicalEditorVM;
            // Nothing can be edited without a sequence and active part, but the drag state is
            // still torn down.
            if (vm is null || vm.VSMSequence is not { } vsmSeq || vm.ActivePart is null)
            {
                finish();
                return;
            }

            // Each edit stores its success in t.Result, and the first false stops the loop and
            // leads to the error message.
            using (Transaction t = new Transaction(vsmSeq))
            {
                // Every nominee whose note has a parent part is visited, and the clamps below run
                // even when its length did not change.
                foreach (var child in AssociatedObject.xNomineeCanvas.Children)
                {
                    // Changes the length of the nominee note
                    if (child is UINomineeNote nominee && nominee.Note is { Parent: { } } note)
                    {
                        // If the duration changed, adjust the part to the new range, set the duration and clear direct pitches outside the note
                        // Then clamp the hmm weight and vibrato durations to the note duration
                        if (note.DurationTick != nominee.DurationTick)
                        {
                            // The part is adjusted before the duration is set. The range runs from
                            // the note's absolute start to that start plus the new length, so a
                            // note at 1920 dragged to 960 ticks gives 1920 to 2880, stretched by
                            // PartStretchType.Bar.
                            VSM.VSMAbsTick time = note.AbsPosTick;
                            t.Result = note.Parent.AdjustDurationForRange(new VSM.VSMAbsTickRange(time, time + nominee.DurationTick), PartStretchType.Bar, 0);
                            if (!t.Result)
                                break;
                            t.Result = note.SetDuration(nominee.DurationTick);
                            if (!t.Result)
                                break;
                            t.Result = note.ClearOutsideDirectPitches();
                            if (!t.Result)
                                break;
                        }
                        // A shortened note can keep an HMM weight or vibrato duration longer than
                        // itself, so each is clamped to the current DurationTick.
                        if (note.DurationTick.Value < note.HmmWeightDuration)
                        {
                            t.Result = note.SetHmmWeightDuration(note.DurationTick);
                            if (!t.Result)
                                break;
                        }
                        if (note.DurationTick.Value < note.VibratoDurationTick)
                        {
                            t.Result = note.SetVibratoDuration(note.DurationTick);
                            if (!t.Result)
                                break;
                        }
                    }
                }

                if (!t.Result)
                {
                    MessageBoxDeliverer.GeneralError(Ralleria.VOCALOID.Properties.Resources.MsgBox_Edit_Note_Error);
                }
            }

            // Runs after the transaction block has been disposed, whether or not the edits
            // succeeded.
            finish();
        }


        /// <summary>
        /// Capture can go without a release; the previews are dropped with no edit, and capture is
        /// not released again.
        /// </summary>
        private void OnLostMouseCapture(object sender, MouseEventArgs e)
        {
            // Mode must be matched
            if (Mode != BehaviorMode.NoteResizeRight)
            {
                return;
            }

            // Reset
            AssociatedObject.EndResizeNote();
            AssociatedObject.ClearNominees();
            Mode = BehaviorMode.Idle;
            AssociatedObject.Cursor = null;
        }

    }
}
