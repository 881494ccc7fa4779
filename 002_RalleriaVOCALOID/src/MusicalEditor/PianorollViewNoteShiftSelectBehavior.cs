/*
 * Handles a shift-click on notes in NoteShiftSelect mode. The left-button press hit-tests the
 * cursor. If a note is hit and its part has no selection, that note is selected; otherwise every
 * note in the part between the part's first selected note and the clicked note is selected and the
 * rest are deselected. The view is then told the note selection changed. Moving the mouse in this
 * mode hands over to NoteMoveWait, while a release or lost capture returns to Idle.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace Ralleria.VOCALOID.MusicalEditor
{
    public class PianorollViewNoteShiftSelectBehavior : PianorollViewBehaviorBase
    {
        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.MouseMove += OnMouseMove;
            AssociatedObject.MouseLeftButtonDown += OnMouseLeftButtonDown;
            AssociatedObject.MouseLeftButtonUp += OnMouseLeftButtonUp;
            AssociatedObject.LostMouseCapture += OnLostMouseCapture;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.MouseMove -= OnMouseMove;
            AssociatedObject.MouseLeftButtonDown -= OnMouseLeftButtonDown;
            AssociatedObject.MouseLeftButtonUp -= OnMouseLeftButtonUp;
            AssociatedObject.LostMouseCapture -= OnLostMouseCapture;
        }

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            // For safe we return if the mode is different
            if (Mode != BehaviorMode.NoteShiftSelect)
            {
                return;
            }

            // Any move while still in this mode switches to NoteMoveWait, so a drag that follows
            // the shift-click is left to the move behaviors.
            Mode = BehaviorMode.NoteMoveWait;
        }

        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // For safe we return if the mode is different
            if (Mode != BehaviorMode.NoteShiftSelect)
            {
                return;
            }

            var vm = MusicalEditorVM;
            // Without an active part or sequence no selection is possible, so the gesture goes
            // back to Idle and gives up capture.
            if (vm?.ActivePart == null || vm.Sequence is not { } seq)
            {
                Mode = BehaviorMode.Idle;
                AssociatedObject.ReleaseMouseCapture();
                return;
            }

            // All selection changes below are made inside one SelectionNotifier scope on the
            // sequence.
            using (var notifier = new SelectionNotifier(seq))
            {
                // Start selecting notes

                // Search the cursor-hit object
                Point mousePosition = e.GetPosition(AssociatedObject);
                var search_rt = AssociatedObject.SearchObject(mousePosition, false);
                // Clicks on empty space or on objects other than notes change no selection but
                // still reach the view update below.
                if (search_rt.Note != null && search_rt.HitObjectType == PianorollView.HitObjectTypeEnum.Note)
                {
                    // Select the note
                    VSM.WIVSMNote note = search_rt.Note;
                    VSM.WIVSMMidiPart part = note.Parent;
                    // A note without a parent part gives no range to select in, so the gesture
                    // ends in Idle.
                    if (part == null)
                    {
                        Mode = BehaviorMode.Idle;
                        AssociatedObject.ReleaseMouseCapture();
                        return;
                    }

                    // The part's first selected note is the range anchor. The anchor moves with
                    // the selection: with the anchor at 960, a shift-click at 480 selects 480 to
                    // 960, and a following shift-click at 1440 then measures from 480.
                    VSM.WIVSMNote note_f = part.FirstSelectedNote;
                    if (note_f == null)
                    {
                        // Select the clicked note if there is no selected notes
                        seq.SelectNote(note, true);
                        if (vm.ActivePart.Equals(part))
                        {
                            vm.LastFocusedNote = note;
                        }
                    }
                    else
                    {
                        // Select notes from the first selected note to the clicked note
                        if (note.AbsPosTick.Value < note_f.AbsPosTick.Value)
                        {
                            // When clicking before the anchor, notes whose AbsPosTick lies from
                            // the clicked note's through the anchor's, both inclusive, are
                            // selected, and all others in the part are deselected. Only this
                            // part's notes are visited, so other parts keep their selection.
                            for (ulong i = 0; i < part.NumNotes; i++)
                            {
                                VSM.WIVSMNote note_i = part.GetNote(i);
                                if (note_i != null)
                                {
                                    if (note.AbsPosTick.Value <= note_i.AbsPosTick.Value && note_i.AbsPosTick.Value <= note_f.AbsPosTick.Value)
                                    {
                                        seq.SelectNote(note_i, true);
                                    }
                                    else
                                    {
                                        seq.SelectNote(note_i, false);
                                    }
                                }
                            }
                        }
                        else
                        {
                            // When clicking at or after the anchor, notes in the range are
                            // selected and notes outside it are deselected.
                            for (ulong i = 0; i < part.NumNotes; i++)
                            {
                                VSM.WIVSMNote note_i = part.GetNote(i);
                                if (note_i != null)
                                {
                                    if (note_f.AbsPosTick.Value <= note_i.AbsPosTick.Value && note_i.AbsPosTick.Value <= note.AbsPosTick.Value)
                                    {
                                        seq.SelectNote(note_i, true);
                                    }
                                    else
                                    {
                                        seq.SelectNote(note_i, false);
                                    }
                                }
                            }
                        }
                        // LastFocusedNote follows the click only when the note's part is the view
                        // model's active part.
                        if (vm.ActivePart.Equals(part))
                        {
                            vm.LastFocusedNote = note;
                        }
                    }
                }
                // Sent inside the notifier scope, even when the click hit no note.
                vm.DoUpdateView(this, UpdateViewTypeFlag.NoteSelectionChanged, null, null);
            }
        }

        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // For safe we return if the mode is different
            if (Mode != BehaviorMode.NoteShiftSelect)
            {
                return;
            }

            // Ending the shift-click restores the default cursor and releases the mouse capture.
            Mode = BehaviorMode.Idle;
            AssociatedObject.Cursor = null;
            AssociatedObject.ReleaseMouseCapture();
        }

        private void OnLostMouseCapture(object sender, MouseEventArgs e)
        {
            // For safe we return if the mode is different
            if (Mode != BehaviorMode.NoteShiftSelect)
            {
                return;
            }

            // Only the mode is reset here; capture is already gone and the cursor is left
            // unchanged.
            Mode = BehaviorMode.Idle;
        }
    }
}
