/*
 * Handles the drag stage of moving or Alt-duplicating piano-roll notes while Mode is NoteMove.
 * Each mouse move refreshes the keyboard highlight, the cursor note-number label, the view model's
 * move tracking, the cursor shape and the drag-scroll inputs. Releasing the left button applies
 * the edit inside a SelectionNotifier and a Transaction. Each nominee list is handled against its
 * part: the part is stretched to fit, each note is moved or copied with a clamped pitch,
 * neighbouring notes are tracked to bound a phoneme reset, and selected control parameters are
 * shifted by the same tick offset. Losing mouse capture first clears the drag state without
 * editing.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.MusicalEditor
{
    public class PianorollViewNoteMoveBehavior : PianorollViewBehaviorBase
    {
        #region Public Methods

        /// <summary>
        /// Each handler returns at once unless Mode is NoteMove, so these subscriptions do nothing
        /// while another mode is active.
        /// </summary>
        protected override void OnAttached()
        {
            base.OnAttached();

            this.AssociatedObject.MouseMove += OnMouseMove;
            this.AssociatedObject.MouseLeftButtonUp += OnMouseLeftButtonUp;
            this.AssociatedObject.LostMouseCapture += OnLostMouseCapture;
        }

        /// <summary>
        /// Removes the same three handlers that OnAttached added.
        /// </summary>
        protected override void OnDetaching()
        {
            base.OnDetaching();

            this.AssociatedObject.MouseMove -= OnMouseMove;
            this.AssociatedObject.MouseLeftButtonUp -= OnMouseLeftButtonUp;
            this.AssociatedObject.LostMouseCapture -= OnLostMouseCapture;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Runs on every pointer move during a note drag and only updates feedback and tracking
        /// state; note data is edited in OnMouseLeftButtonUp.
        /// </summary>
        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (this.Mode != BehaviorMode.NoteMove) {
                return;
            }

            var vm = MusicalEditorVM;
            if (vm == null) {
                return;
            }

            // Highlight keyboard.
            var pointerPosition = e.GetPosition(this.AssociatedObject);
            // The note number under the pointer comes from the view height and the pointer's Y
            // position, and that key is highlighted on the keyboard.
            var value = vm.GetNoteNumber(this.AssociatedObject.ActualHeight, pointerPosition.Y);
            vm.KeyboardHighlight(value);

            this.AssociatedObject.UpdateMouseCursorNoteNumber(this.AssociatedObject.ActualHeight, pointerPosition, true, true);

            // Passes the raw pointer position to the view model's move tracking, which
            // BeginMoveNote started in the wait stage.
            vm.UpdateMoveNote(pointerPosition);

            // The same Alt test is made again on button release to choose between duplicating and
            // moving, so this cursor matches what release will do as long as Alt does not change
            // in between. The cursor is only assigned when it differs, which avoids resetting it
            // on every move.
            const ModifierKeys altKey = ModifierKeys.Alt;
            if ((Keyboard.Modifiers & altKey) == altKey) {
                if (this.AssociatedObject.Cursor != VocCursors.Duplicate) {
                    this.AssociatedObject.Cursor = VocCursors.Duplicate;
                }
            }
            else {
                if (this.AssociatedObject.Cursor != Cursors.Hand) {
                    this.AssociatedObject.Cursor = Cursors.Hand;
                }
            }

            // The pointer position is fed to the drag-scroll properties on every move, in both
            // axes.
            vm.HorizontalDragScroll = pointerPosition.X;
            vm.VerticalDragScroll = pointerPosition.Y;
        }

        /// <summary>
        /// Applies the drag. After the mode check, every return path goes through finish, either
        /// directly or through error, so the behavior always leaves NoteMove and releases capture.
        /// </summary>
        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Shared cleanup: it ends move tracking, clears nominees in both the piano roll and
            // the parameter view, sets Mode to Idle, resets the cursor and releases capture.
            void finish()
            {
                MusicalEditorVM?.EndMoveNote();
                MusicalEditorVM?.PianorollView?.ClearNominees();
                MusicalEditorVM?.ParameterView?.ClearNominees();
                // Mode becomes Idle before ReleaseMouseCapture. The LostMouseCapture event raised
                // by the release therefore reaches OnLostMouseCapture after the mode has changed,
                // and that handler returns without repeating the cleanup.
                Mode = BehaviorMode.Idle;
                this.AssociatedObject.Cursor = null;
                this.AssociatedObject.ReleaseMouseCapture();
            }

            // Shows the message in a general error box and then runs finish. Callers return
            // straight after calling it and set group.Result to false themselves where the failing
            // call did not.
            void error(string message)
            {
                MessageBoxDeliverer.GeneralError(message);
                finish();
            }

            if (this.Mode != BehaviorMode.NoteMove) {
                return;
            }

            var vm = MusicalEditorVM;
            // Without a view model, editor or sequence there is nothing to edit, so the drag is
            // only cleaned up.
            if (vm == null || vm.MusicalEditor == null || vm.Sequence == null) {
                finish();
                return;
            }

            var view = this.AssociatedObject;
            var sequence = vm.Sequence;
            var editor = vm.MusicalEditor;

            // In Pencil and Line modes the cursor note-number label stays visible. In every other
            // mode it is hidden once the drag ends.
            switch (vm.EditorMode.Mode) {
                case EditModeME.Pencil:
                case EditModeME.Line:
                    break;
                default:
                    view.xMouseCursorNoteNumber.Visibility = Visibility.Collapsed;
                    break;
            }

            // The release point is compared with MouseDownPoint for MouseDownNote. This yields
            // posOffs, a tick offset, and ntOffs, a note-number offset, which are applied to every
            // nominee below.
            var mouseUpPosition = e.GetPosition(this.AssociatedObject);
            this.AssociatedObject.CalcNotePositionOffset(
                vm,
                mouseUpPosition,
                MouseDownPoint,
                MouseDownNote,
                out var posOffs,
                out var ntOffs);

            // When neither offset changes, nothing is moved or duplicated. This also covers a
            // release with Alt held, so no copies are made at the same spot.
            if (posOffs == 0 && ntOffs == 0) {
                finish();
                return;
            }

            // All edits below share one SelectionNotifier and one Transaction over vm.VSMSequence.
            // Each step stores its success in group.Result. On the error paths finish runs inside
            // these scopes; on the normal path the scopes close before the final finish call.
            using (new SelectionNotifier(sequence))
            {
                using var group = new Transaction(vm.VSMSequence);

                const ModifierKeys altKey = ModifierKeys.Alt;
                // Modifier state at release decides the branch: Alt duplicates the nominees, and
                // anything else moves them.
                if ((Keyboard.Modifiers & altKey) == altKey) {
                    // Duplication.

                    WIVSMNote? afterPreceding = null;
                    // afterPreceding and beforeFollowing bound the notes whose phonemes are reset
                    // afterwards. loopBefore and loopAfter record that a note had no neighbour on
                    // that side. Once a note has no Next, beforeFollowing becomes null with
                    // loopAfter set, and it stays null for the rest of the loop.
                    WIVSMNote? beforeFollowing = null;
                    var loopBefore = false;
                    var loopAfter = false;
                    var affectedParts = new List<WIVSMMidiPart>();

                    sequence.SelectAllNotesInActiveTrack(false);

                    // Each list is treated as belonging to the part of its first note. Empty
                    // lists, and lists whose first note has no parent, are skipped.
                    foreach (var noteList in this.AssociatedObject.GetNomineeNoteLists()) {
                        if (noteList.Count == 0) {
                            continue;
                        }

                        var part = noteList[0].Note?.Parent;
                        if (part == null) {
                            continue;
                        }

                        // The target absolute tick is the part start plus the note's original
                        // relative tick plus posOffs. For example, a part at 1920 with a note at
                        // 480 and posOffs 240 gives 2640. The relative position passed on is
                        // newPos minus part.AbsPosTick read again after AdjustDurationForRange, so
                        // it is measured from the part's start after any adjustment (720 if the
                        // start stays at 1920).
                        var pos = part.AbsPosTick;
                        foreach (var nominee in noteList) {
                            if (nominee.Note == null) {
                                continue;
                            }

                            var newPos = pos + nominee.OriginalRelPosTick + posOffs;
                            // Stretches the part, by bar, so that the range from newPos to newPos
                            // + DurationTick fits. If this fails, the drag ends without a message
                            // box.
                            group.Result = WIVSMMidiPartExtension.AdjustDurationForRange(
                                part,
                                new VSMAbsTickRange(newPos, newPos + nominee.DurationTick),
                                PartStretchType.Bar,
                                0);
                            if (!group.Result) {
                                finish();
                                return;
                            }

                            // Copies the original note to the computed relative position in the
                            // same part.
                            var createdNote = editor.DuplicateNote(part, newPos - part.AbsPosTick, nominee.Note);
                            if (createdNote == null)
                            {
                                error(Ralleria.VOCALOID.Properties.Resources.MsgBox_Edit_Note_Error);
                                group.Result = false;
                                return;
                            }

                            // The pitch is computed from the note's original number plus ntOffs,
                            // not from its current number, and clamped to the keyboard range. An
                            // offset that would pass MaxKeyNumber pins the note at MaxKeyNumber.
                            // SetNoteNumber is skipped when the copy already has that number.
                            var num = Math.Clamp(nominee.OriginalNumber + ntOffs, MainViewModel.MinKeyNumber, MainViewModel.MaxKeyNumber);
                            if (createdNote.NoteNumber != num) {
                                group.Result = createdNote.SetNoteNumber(num);
                                if (!group.Result) {
                                    error(Ralleria.VOCALOID.Properties.Resources.MsgBox_Edit_Note_Error);
                                    return;
                                }
                            }

                            sequence.SelectNote(createdNote, true);

                            // The neighbours of each new copy are tracked here. A copy earlier
                            // than the current afterPreceding moves afterPreceding to that copy's
                            // Prev.
                            if (afterPreceding != null) {
                                if (createdNote.RelPosTick < afterPreceding.RelPosTick) {
                                    // Earliest note that is located before.
                                    afterPreceding = createdNote.Prev;
                                }
                            }
                            else {
                                if (!loopBefore) {
                                    afterPreceding = createdNote.Prev;
                                    if (afterPreceding == null) {
                                        loopBefore = true;
                                    }
                                }
                            }
                            if (beforeFollowing != null && createdNote.Next != null) {
                                if (beforeFollowing.RelPosTick <= createdNote.Next.RelPosTick) {
                                    // Earliest note that is located after.
                                    beforeFollowing = createdNote.Next;
                                }
                            }
                            else {
                                if (!loopAfter) {
                                    beforeFollowing = createdNote.Next;
                                    if (beforeFollowing == null) {
                                        loopAfter = true;
                                    }
                                }
                            }

                            // Collects each distinct part in the order first seen; the count
                            // decides how phonemes are reset.
                            if (!affectedParts.Contains(part)) {
                                affectedParts.Add(part);
                            }
                        }
                    }

                    // With a single part, phonemes are reset only over the span from
                    // afterPreceding to beforeFollowing. With several parts, every affected part
                    // is reset as a whole.
                    if (affectedParts.Count == 1) {
                        // Resolve phonemes when all selected notes are in a single component.
                        if (afterPreceding == null && 0 < affectedParts[0].Notes.Count) {
                            // When no preceding neighbour was found, the reset starts from the
                            // part's first note.
                            afterPreceding = affectedParts[0].Notes[0];
                        }
                        if (afterPreceding != null) {
                            // If the start and end notes are the same, the end is moved to the
                            // following note so the span does not end on its own start.
                            if (afterPreceding.Equals(beforeFollowing)) {
                                beforeFollowing = afterPreceding.Next;
                            }
                            group.Result = afterPreceding.ResetPhonemes(beforeFollowing);
                            if (!group.Result) {
                                error(Ralleria.VOCALOID.Properties.Resources.MsgBox_Edit_Note_Error);
                                return;
                            }
                        }
                    }
                    else {
                        // Reset phonemes for each component.
                        for (var i = 0; i < affectedParts.Count; i++) {
                            var part = affectedParts[i];
                            if (part == null) {
                                continue;
                            }
                            group.Result = part.ResetPhonemes();
                            if (!group.Result) {
                                error(Ralleria.VOCALOID.Properties.Resources.MsgBox_Edit_Note_Error);
                                return;
                            }
                        }
                    }

                    // Duplicate selected control parameters.
                    if (posOffs != 0 && vm.ActivePart != null) {
                        // Runs only when posOffs is non-zero and there is an active part, so a
                        // pitch-only duplicate copies no controllers.
                        var activePart = vm.ActivePart;
                        // Walks every control-parameter type and copies the selected points of
                        // each one to the same tick offset.
                        foreach (ControlParameterTypeEnum paramType in Enum.GetValues(typeof(ControlParameterTypeEnum)))
                        {
                            // An unset type (-1) and Mouth are skipped; values that map to no controller (-1) are skipped
                            // just below.
                            if (paramType != (ControlParameterTypeEnum)(-1) &&
                                paramType != ControlParameterTypeEnum.Mouth)
                            {
                                // Converts the editor's parameter type to a VSM controller type; a
                                // result of -1 is skipped.
                                var controllerType = MusicalEditorViewModel.CtrlParamTypeToVSMControllerType(paramType);
                                if (controllerType != (VSMControllerType)(-1)) {
                                    // The first and last selected entries, shifted by posOffs,
                                    // give the target range. For example, selected points at 100
                                    // and 400 with posOffs 960 clear the range 1060–1360 before
                                    // the copies are placed there.
                                    var list = activePart.SelectedControlParameter(controllerType);
                                    if (list.Count != 0) {
                                        // Remove control parameters and move existing.
                                        var rangeBegin = list[0].RelPosTick + posOffs;
                                        var rangeEnd = list[^1].RelPosTick + posOffs;
                                        // Existing controllers in the target range are removed
                                        // first. If removal returns false, this type is skipped
                                        // without copying and without an error.
                                        if (vm.RemoveControlParameter(activePart, rangeBegin, rangeEnd, false)) {
                                            var buf = new List<WIVSMMidiController>();
                                            var listCount = list.Count;
                                            // A negative offset copies from the first entry to the
                                            // last, and a positive offset copies from the last to
                                            // the first. Zero cannot reach this point because of
                                            // the posOffs guard above.
                                            if (posOffs < 0) {
                                                for (var i = 0; i < listCount; i++)
                                                {
                                                    var cont = activePart.DuplicateController(list[i].RelPosTick + posOffs, list[i]);
                                                    if (cont == null) {
                                                        error(Ralleria.VOCALOID.Properties.Resources.MsgBox_Edit_ControlParameter_Error);
                                                        group.Result = false;
                                                        return;
                                                    }
                                                    buf.Add(cont);
                                                }
                                            }
                                            else if (0 < posOffs) {
                                                for (var i = listCount; 0 < i; i--)
                                                {
                                                    var cont = activePart.DuplicateController(list[i-1].RelPosTick + posOffs, list[i-1]);
                                                    if (cont == null) {
                                                        error(Ralleria.VOCALOID.Properties.Resources.MsgBox_Edit_ControlParameter_Error);
                                                        group.Result = false;
                                                        return;
                                                    }
                                                    buf.Add(cont);
                                                }
                                            }

                                            // Update selection states.
                                            vm.SelectAllControlParameters(activePart, paramType, false);
                                            // After the selection for this type is cleared, only
                                            // the copies collected in buf are selected, so the
                                            // source points end up deselected.
                                            foreach (var newController in buf) {
                                                newController.Selected = true;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                else {
                    // Move notes.

                    WIVSMNote? afterPreceding = null;
                    // Same neighbour tracking as in the duplicate branch. Here it runs twice for
                    // each note: once around its old position before the move, and once around its
                    // new position after.
                    WIVSMNote? beforeFollowing = null;
                    var loopBefore = false;
                    var loopAfter = false;
                    var affectedParts = new List<WIVSMMidiPart>();

                    // Each list is processed against the part of its first note, as in the
                    // duplicate branch.
                    foreach (var noteList in this.AssociatedObject.GetNomineeNoteLists()) {
                        if (noteList.Count == 0) {
                            continue;
                        }

                        var part = noteList[0].Note?.Parent;
                        if (part == null) {
                            continue;
                        }

                        var pos = part.AbsPosTick;
                        foreach (var nominee in noteList) {
                            if (nominee.Note == null) {
                                continue;
                            }

                            // Captures the neighbours of the note's old position before the note
                            // is moved.
                            if (afterPreceding != null && nominee.Note.Prev != null)
                            {
                                if (nominee.Note.Prev.RelPosTick < afterPreceding.RelPosTick)
                                {
                                    // Earliest note located before.
                                    afterPreceding = nominee.Note.Prev;
                                }
                            }
                            else
                            {
                                if (!loopBefore) {
                                    afterPreceding = nominee.Note.Prev;
                                    if (afterPreceding == null) {
                                        loopBefore = true;
                                    }
                                }
                            }

                            if (beforeFollowing != null && nominee.Note.Next != null)
                            {
                                if (beforeFollowing.RelPosTick <= nominee.Note.Next.RelPosTick)
                                {
                                    // Earliest note located after.
                                    beforeFollowing = nominee.Note.Next;
                                }
                            }
                            else
                            {
                                if (!loopAfter) {
                                    beforeFollowing = nominee.Note.Next;
                                    if (beforeFollowing == null) {
                                        loopAfter = true;
                                    }
                                }
                            }
                            
                            // Only notes whose relative tick differs from the original plus
                            // posOffs are moved. A note already at its target position keeps its
                            // place, but it can still change pitch below.
                            if (nominee.Note.RelPosTick != nominee.OriginalRelPosTick + posOffs) {
                                // Move the note position.
                                var newPos = pos + nominee.OriginalRelPosTick + posOffs;
                                // Stretches the part to fit the new range. If this fails, finish
                                // runs without a message box.
                                group.Result = WIVSMMidiPartExtension.AdjustDurationForRange(
                                    part,
                                    new VSMAbsTickRange(newPos, newPos + nominee.DurationTick),
                                    PartStretchType.Bar,
                                    0);
                                if (!group.Result) {
                                    finish();
                                    return;
                                }
                                // The relative position is measured from the part start as it
                                // stands after AdjustDurationForRange.
                                group.Result = vm.MoveNote(part, newPos - part.AbsPosTick, nominee.Note);
                                if (!group.Result) {
                                    error(Ralleria.VOCALOID.Properties.Resources.MsgBox_Edit_Note_Error);
                                    return;
                                }
                            }
                            
                            // The pitch is the original number plus ntOffs, clamped to the
                            // keyboard range, and it is only set when it differs from the current
                            // number.
                            var num = Math.Clamp(nominee.OriginalNumber + ntOffs, MainViewModel.MinKeyNumber, MainViewModel.MaxKeyNumber);
                            if (nominee.Note.NoteNumber != num) {
                                // Move the note pitch.
                                group.Result = nominee.Note.SetNoteNumber(num);
                                if (!group.Result) {
                                    error(Ralleria.VOCALOID.Properties.Resources.MsgBox_Edit_Note_Error);
                                    return;
                                }
                            }
                        
                            // Tracks again from the note's new position. If the moved note now
                            // lies earlier than afterPreceding, it becomes the start of the reset
                            // span itself.
                            if (afterPreceding != null && nominee.Note != null) {
                                if (nominee.Note.RelPosTick < afterPreceding.RelPosTick) {
                                    afterPreceding = nominee.Note;
                                }
                            }
                            else {
                                if (!loopBefore) {
                                    afterPreceding = nominee.Note;
                                    if (afterPreceding == null) {
                                        loopBefore = true;
                                    }
                                }
                            }
                            if (beforeFollowing != null && nominee.Note?.Next != null) {
                                if (beforeFollowing.RelPosTick <= nominee.Note.Next.RelPosTick) {
                                    // Earliest note located after.
                                    beforeFollowing = nominee.Note.Next;
                                }
                            }
                            else {
                                if (!loopAfter) {
                                    beforeFollowing = nominee.Note?.Next;
                                    if (beforeFollowing == null) {
                                        loopAfter = true;
                                    }
                                }
                            }

                            // Collects each distinct part in the order first seen.
                            if (!affectedParts.Contains(part)) {
                                affectedParts.Add(part);
                            }
                        }
                    }

                    // Phonemes are reset only when the notes changed in time. A pitch-only move
                    // leaves phonemes as they are.
                    if (posOffs != 0)
                    {
                        // Reset phonemes if the note was moved at least one step.
                        if (affectedParts.Count == 1) {
                            // Resolve phonemes when all selected notes are in a single component.
                            if (afterPreceding == null && 0 < affectedParts[0].Notes.Count) {
                                // When no preceding neighbour was found, the reset starts from the
                                // part's first note.
                                afterPreceding = affectedParts[0].Notes[0];
                            }
                            if (afterPreceding != null) {
                                // If start and end are the same note, the end moves on to the
                                // following note.
                                if (afterPreceding.Equals(beforeFollowing)) {
                                    beforeFollowing = afterPreceding.Next;
                                }
                                group.Result = afterPreceding.ResetPhonemes(beforeFollowing);
                                if (!group.Result) {
                                    error(Ralleria.VOCALOID.Properties.Resources.MsgBox_Edit_Note_Error);
                                    return;
                                }
                            }
                        }
                        else {
                            // Reset phonemes for each component.
                            for (var i = 0; i < affectedParts.Count; i++) {
                                var part = affectedParts[i];
                                if (part == null) {
                                    continue;
                                }
                                group.Result = part.ResetPhonemes();
                                if (!group.Result) {
                                    error(Ralleria.VOCALOID.Properties.Resources.MsgBox_Edit_Note_Error);
                                    return;
                                }
                            }
                        }
                    }

                    // Controllers follow only a time shift, and only in the active part.
                    if (posOffs != 0 && vm.ActivePart != null) {
                        var activePart = vm.ActivePart;
                        // Iterates all VSM controller types except the three Hmm types.
                        foreach (VSMControllerType controllerType in Enum.GetValues(typeof(VSMControllerType)))
                        {
                            if (controllerType != VSMControllerType.DynamicsHmm &&
                                controllerType != VSMControllerType.PitchBendHmm &&
                                controllerType != VSMControllerType.WeightHmm)
                            {
                                // Nothing to do for the HMM parameters.

                                var count = activePart.GetNumController(controllerType);
                                // Collects the selected controllers of this type by index; a null
                                // entry is skipped.
                                if (count != 0) {
                                    var buf = new List<WIVSMMidiController>();
                                    for (UInt64 j = 0; j < count; j++) {
                                        var ctrl = activePart.GetController(controllerType, j);
                                        if (ctrl?.Selected == true) {
                                            buf.Add(ctrl);
                                        }
                                    }
                                    if (buf.Count != 0) {
                                        // The first and last collected controllers, shifted by
                                        // posOffs, define the range that is cleared before the
                                        // selected controllers are moved into it. If removal
                                        // fails, this type is left unmoved without an error.
                                        var rangeBegin = buf[0].RelPosTick + posOffs;
                                        var rangeEnd = buf[^1].RelPosTick + posOffs;
                                        if (vm.RemoveControlParameter(activePart, rangeBegin, rangeEnd, false)) {
                                            var bufferCount = buf.Count;
                                            // A positive offset moves controllers from the last to
                                            // the first, and a negative offset moves them from the
                                            // first to the last. For example, with posOffs 480 and
                                            // points at 0 and 240, the point at 240 moves to 720
                                            // before the point at 0 moves to 480.
                                            if (0 < posOffs) {
                                                for (var i = bufferCount; 0 < i; i--) {
                                                    group.Result = activePart.MoveController(
                                                        buf[i-1].RelPosTick + posOffs,
                                                        buf[i-1]);
                                                    if (!group.Result) {
                                                        error(Ralleria.VOCALOID.Properties.Resources.MsgBox_Edit_ControlParameter_Error);
                                                        return;
                                                    }
                                                }
                                            }
                                            else if (posOffs < 0) {
                                                for (var i = 0; i < bufferCount; i++) {
                                                    group.Result = activePart.MoveController(
                                                        buf[i].RelPosTick + posOffs,
                                                        buf[i]);
                                                    if (!group.Result) {
                                                        error(Ralleria.VOCALOID.Properties.Resources.MsgBox_Edit_ControlParameter_Error);
                                                        return;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Normal completion: this runs after the Transaction and SelectionNotifier scopes have
            // closed.
            finish();
        }

        /// <summary>
        /// Runs when capture is lost while still in NoteMove, for example not through finish. It
        /// clears nominees and tracking and returns to Idle without applying any edit. Unlike
        /// finish, it does not release capture, because capture is already gone.
        /// </summary>
        private void OnLostMouseCapture(object sender, MouseEventArgs e)
        {
            if (this.Mode != BehaviorMode.NoteMove) {
                return;
            }

            var vm = MusicalEditorVM;
            if (vm != null) {
                vm.PianorollView?.ClearNominees();
                vm.ParameterView?.ClearNominees();
                switch (vm.EditorMode.Mode) {
                    case EditModeME.Pencil:
                    case EditModeME.Line:
                        break;
                    default:
                        this.AssociatedObject.xMouseCursorNoteNumber.Visibility = Visibility.Collapsed;
                        break;
                }
                vm.EndMoveNote();
            }
            Mode = BehaviorMode.Idle;
            this.AssociatedObject.Cursor = null;
        }

        #endregion
    }
}
