/*
 * Finishes a drag of the left edge of the selected notes in the piano roll. While Mode is
 * NoteResizeLeft, each mouse move updates the nominee previews on xNomineeCanvas and passes the
 * cursor position to the view model's drag-scroll properties. Releasing the left button writes
 * each moved nominee's new start back to its note inside one Transaction, then resets phonemes
 * around the edited range. Losing mouse capture drops the previews without editing. The
 * NoteResizeLeftWait behavior creates the nominees and sets this mode, and every exit path clears
 * them and returns Mode to Idle.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace Ralleria.VOCALOID.MusicalEditor
{
    public class PianorollViewNoteResizeLeftBehavior : PianorollViewBehaviorBase
    {
        /// <summary>
        /// Subscribes three handlers to the view, and OnDetaching removes the same three, so the
        /// two lists must change together.
        /// </summary>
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

        private void OnMouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // For safe we return if the mode is different
            if (Mode != BehaviorMode.NoteResizeLeft)
            {
                return;
            }

            // Without the view model there is nowhere to send the drag-scroll position, so the
            // preview is not updated either.
            var vm = PianorollViewBehaviorBase.MusicalEditorVM;
            if (vm == null)
            {
                return;
            }

            // Continue treatment
            Point position = e.GetPosition(AssociatedObject);
            // Only the on-screen nominees move here, and the notes themselves are not changed
            // until the button is released.
            AssociatedObject.UpdateResizeNote(position);

            // Passing both coordinates on every move keeps the view model's drag-scroll state in
            // step with the cursor during the drag.
            vm.HorizontalDragScroll = position.X;
            vm.VerticalDragScroll = position.Y;
        }

        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Shared exit for both the early return and the normal path: it removes the previews,
            // returns to Idle, restores the default cursor and releases mouse capture.
            void finish()
            {
                AssociatedObject.EndResizeNote();
                AssociatedObject.ClearNominees();
                Mode = BehaviorMode.Idle;
                AssociatedObject.Cursor = null;
                AssociatedObject.ReleaseMouseCapture();
            }

            // Mode must be matched
            if (Mode != BehaviorMode.NoteResizeLeft)
            {
                return;
            }

            var vm = PianorollViewBehaviorBase.MusicalEditorVM;
            // With no sequence or active part nothing can be edited, but the drag state is still
            // torn down so the view does not stay in resize mode.
            if (vm is null || vm.VSMSequence is not { } vsmSeq || vm.ActivePart is null)
            {
                finish();
                return;
            }

            // Every edit below stores its success in t.Result, and the first false stops further
            // edits and leads to the error message.
            using (Transaction t = new Transaction(vsmSeq))
            {
                // f_prev and l_next bound the notes whose phonemes are reset afterwards. f_prev
                // keeps the smallest RelPosTick among each resized note's Prev and the resized
                // notes, and l_next keeps the latest Next seen. The not_found flags latch once a
                // resized note has no Prev or Next, and after that the bound stays null.
                VSM.WIVSMNote f_prev = null;
                VSM.WIVSMNote l_next = null;
                bool prev_not_found = false;
                bool next_not_found = false;
                // Distinct parts that own a resized note; their count decides how phonemes are
                // reset after the loop.
                List<VSM.WIVSMMidiPart> parts = new List<VSM.WIVSMMidiPart>();
                // Only nominees whose start tick differs from their note's are edited, so selected
                // notes that were not moved are skipped.
                foreach (var child in AssociatedObject.xNomineeCanvas.Children)
                {
                    // Changes the length of the nominee note
                    if (child is UINomineeNote nominee && nominee.Note is { } note && note.Parent is { } part && note.RelPosTick != nominee.RelPosTick)
                    {
                        if (f_prev is not null && note.Prev is not null)
                        {
                            if (note.Prev.RelPosTick < f_prev.RelPosTick)
                            {
                                f_prev = nominee.Note.Prev;
                            }
                        }
                        else if (!prev_not_found)
                        {
                            f_prev = note.Prev;
                            if (f_prev is null)
                            {
                                prev_not_found = true;
                            }
                        }
                        if (l_next is not null && note.Next is not null)
                        {
                            if (l_next.RelPosTick <= note.Next.RelPosTick)
                            {
                                l_next = note.Next;
                            }
                        }
                        else if (!next_not_found)
                        {
                            l_next = note.Next;
                            if (l_next is null)
                            {
                                next_not_found = true;
                            }
                        }

                        // ResizeLeft moves the start to the nominee's tick, and the clamps below
                        // read the note's DurationTick as it is after this call.
                        t.Result = note.ResizeLeft(nominee.RelPosTick);
                        if (!t.Result)
                            break;

                        t.Result = note.ClearOutsideDirectPitches();
                        if (!t.Result)
                            break;

                        // A shortened note can be left with an HMM weight or vibrato duration
                        // longer than itself, so each is clamped to the new DurationTick; a
                        // 240-tick vibrato on a note cut to 120 ticks becomes 120.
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

                        // The resized note itself may now be the earliest touched note, so it is
                        // compared with f_prev as well.
                        if (f_prev is not null)
                        {
                            if (note.RelPosTick < f_prev.RelPosTick)
                            {
                                f_prev = note;
                            }
                        }
                        else if (!prev_not_found)
                        {
                            f_prev = note;
                            if (f_prev is null)
                            {
                                prev_not_found = true;
                            }
                        }
                        if (l_next is not null && note.Next is not null)
                        {
                            if (l_next.RelPosTick <= note.Next.RelPosTick)
                            {
                                l_next = note.Next;
                            }
                        }
                        else if (!next_not_found)
                        {
                            l_next = note.Next;
                            if (l_next is null)
                            {
                                next_not_found = true;
                            }
                        }

                        // The Contains check keeps each part once even when several of its notes
                        // were resized.
                        if (!parts.Contains(part))
                        {
                            parts.Add(part);
                        }
                    }
                }
                // With exactly one part, phonemes are reset only from f_prev to l_next, and when
                // no Prev bound was kept the part's first note becomes the start.
                if (t.Result && parts.Count == 1)
                {
                    if (f_prev is null && 0 < parts[0].Notes.Count)
                    {
                        f_prev = parts[0].Notes[0];
                    }
                    if (f_prev is not null)
                    {
                        // When the start and end bounds are the same note, the end bound is moved
                        // one note further, to its Next.
                        if (f_prev.Equals(l_next))
                        {
                            l_next = f_prev.Next;
                        }
                        t.Result = f_prev.ResetPhonemes(l_next);
                    }
                }
                else if (t.Result)
                {
                    // With several parts, or none, each listed part's phonemes are reset as a
                    // whole; with no parts this loop does nothing.
                    for (int i = 0; i < parts.Count; i++)
                    {
                        if (parts[i] is { } part)
                        {
                            t.Result = part.ResetPhonemes();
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
        /// Capture can be lost without a button release; the previews are dropped and no note is
        /// changed, and ReleaseMouseCapture is not called because capture is already gone.
        /// </summary>
        private void OnLostMouseCapture(object sender, MouseEventArgs e)
        {
            // For safe we return if the mode is different
            if (Mode != BehaviorMode.NoteResizeLeft)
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
