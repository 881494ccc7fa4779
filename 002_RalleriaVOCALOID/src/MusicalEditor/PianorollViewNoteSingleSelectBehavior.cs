/*
 * Resolves a click on a note once the view is in NoteSingleSelect mode, the mode the resize wait
 * behaviors switch to when a press ends without a drag. Left-button up deselects the active part's
 * control parameters, selects only the hit note in the active track and reports the selection
 * change. Right-button up changes the selection only when the hit note is not already selected.
 * Both buttons return to Idle and release capture, and a lost capture only resets the mode.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace Ralleria.VOCALOID.MusicalEditor
{
    public class PianorollViewNoteSingleSelectBehavior : PianorollViewBehaviorBase
    {
        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.MouseLeftButtonUp += OnMouseLeftButtonUp;
            AssociatedObject.MouseRightButtonUp += OnMouseRightButtonUp;
            AssociatedObject.LostMouseCapture += OnLostMouseCapture;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.MouseLeftButtonUp -= OnMouseLeftButtonUp;
            AssociatedObject.MouseRightButtonUp -= OnMouseRightButtonUp;
            AssociatedObject.LostMouseCapture -= OnLostMouseCapture;
        }

        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // For safe we return if the mode is different
            if (Mode != BehaviorMode.NoteSingleSelect)
            {
                return;
            }

            // Without an active part or sequence the click cannot select anything, so the gesture
            // just ends.
            var vm = MusicalEditorVM;
            if (vm?.ActivePart == null || vm.Sequence is not { } seq)
            {
                Mode = BehaviorMode.Idle;
                AssociatedObject.ReleaseMouseCapture();
                return;
            }

            // Deselect all control parameters
            using (var notifier = new SelectionNotifier(seq))
            {
                // Control parameters are deselected and reported first, so a note click does not
                // leave a parameter selection alongside the note.
                vm.SelectAllControlParametersInActivePart(false);
                vm.DoUpdateView(this, UpdateViewTypeFlag.ControlParameterSelectionChanged, null, null);

                // Search the cursor-hit object
                Point mousePosition = e.GetPosition(AssociatedObject);
                var search_rt = AssociatedObject.SearchObject(mousePosition, false);
                if (search_rt.Note != null && search_rt.HitObjectType == PianorollView.HitObjectTypeEnum.Note)
                {
                    // Clears the other notes in the active track, so the hit note is the only
                    // selected one.
                    seq.SelectNoteAndDeselectOtherNotesInActiveTrack(search_rt.Note);
                    // Focus moves only when the active part owns MouseDownNote, the note under the
                    // original press, rather than the note just hit.
                    if (vm.ActivePart.Equals(PianorollViewBehaviorBase.MouseDownNote?.Parent))
                    {
                        vm.LastFocusedNote = search_rt.Note;
                    }
                }
            }
            // Reported after the notifier scope has closed, and also when the release hit no note.
            vm.DoUpdateView(this, UpdateViewTypeFlag.NoteSelectionChanged, null, null);

            Mode = BehaviorMode.Idle;
            AssociatedObject.ReleaseMouseCapture();
        }

        private void OnMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            // For safe we return if the mode is different
            if (Mode != BehaviorMode.NoteSingleSelect)
            {
                return;
            }

            var vm = MusicalEditorVM;
            if (vm?.ActivePart == null || vm.Sequence is not { } seq)
            {
                Mode = BehaviorMode.Idle;
                AssociatedObject.ReleaseMouseCapture();
                return;
            }

            using (var notifier = new SelectionNotifier(seq))
            {
                // Search the cursor-hit object
                Point mousePosition = e.GetPosition(AssociatedObject);
                var search_rt = AssociatedObject.SearchObject(mousePosition, false);
                if (search_rt.Note != null && search_rt.HitObjectType == PianorollView.HitObjectTypeEnum.Note)
                {
                    // Right-clicking a note that is already selected keeps the whole current
                    // selection, including control parameters.
                    if (!search_rt.Note.IsSelected)
                    {
                        seq.SelectNoteAndDeselectOtherNotesInActiveTrack(search_rt.Note);
                        vm.SelectAllControlParametersInActivePart(false);
                        if (vm.ActivePart.Equals(search_rt.Note.Parent))
                        {
                            vm.LastFocusedNote = search_rt.Note;
                        }
                    }
                    // The all-parameter update is sent whenever a note was hit, changed or not,
                    // while a miss sends no update.
                    vm.DoUpdateView(this, UpdateViewTypeFlag.AllParameterSelectionChanged, null, null);
                }
            }

            Mode = BehaviorMode.Idle;
            AssociatedObject.ReleaseMouseCapture();
        }

        private void OnLostMouseCapture(object sender, MouseEventArgs e)
        {
            // For safe we return if the mode is different
            if (Mode != BehaviorMode.NoteSingleSelect)
            {
                return;
            }

            // Capture is already gone, so only the mode is reset.
            Mode = BehaviorMode.Idle;
        }
    }
}
