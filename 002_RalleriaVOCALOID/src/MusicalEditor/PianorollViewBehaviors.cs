/*
 * Implements the piano roll's mouse gestures as separate behaviors on one PianorollView,
 * coordinated through one static Mode that every instance shares. Each behavior subscribes to the
 * view's mouse events but acts only while Mode equals its own state, so a gesture passes between
 * behaviors by reassigning Mode: NoteInsertWait becomes NoteInsert on the first move, and
 * NoteCtrlSelect becomes a move or resize wait state. Gesture data such as the mouse-down point,
 * tick and note sits in static properties, so every behavior reads the same values. Each gesture
 * ends by setting Mode back to Idle and releasing mouse capture.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Microsoft.Xaml.Behaviors;

using Ralleria.VOCALOID.TrackEditor;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.MusicalEditor
{
    #region PianorollViewBehaviorBase
    /// <summary>
    /// Shared base for every piano roll behavior: view-model lookups, the shared Mode state
    /// machine, the static gesture data and a helper that replays a mouse move.
    /// </summary>
    public class PianorollViewBehaviorBase : Behavior<PianorollView>
    {
        #region Utilities

        /// <summary>
        /// Each lookup chains null-conditional casts, so it yields null when there is no
        /// application, the main window is another type, or a view model is absent; callers must
        /// check for null.
        /// </summary>
        protected static MainWindow MainWin => Application.Current?.MainWindow as MainWindow;
        protected static MainViewModel MainVM => MainWin?.DataContext as MainViewModel;
        protected static MusicalEditorViewModel MusicalEditorVM => MainVM?.MusicalEditorVM;
        protected static TrackEditorViewModel TrackEditorVM => MainVM?.TrackEditorVM;

        #endregion

        #region Mode

        /// <summary>
        /// Static, so a single value is shared by every behavior instance and every attached view;
        /// a mode set by one behavior is what the others test in their handlers.
        /// </summary>
        static private BehaviorMode mode = BehaviorMode.Idle;
        /// <summary>
        /// The setter always stores the new mode first, then mirrors "is Idle" into the editor view
        /// model's IsIdleMouseOperation flag, but only when the view's DataContext is a
        /// MusicalEditorViewModel.
        /// </summary>
        protected BehaviorMode Mode
        {
            get { return mode; }
            set
            {
                mode = value;
                if (mode == BehaviorMode.Idle)
                {
                    if (AssociatedObject?.DataContext is MusicalEditorViewModel vm)
                    {
                        vm.EditorMode.IsIdleMouseOperation = true;
                    }
                }
                else
                {
                    if (AssociatedObject?.DataContext is MusicalEditorViewModel vm)
                    {
                        vm.EditorMode.IsIdleMouseOperation = false;
                    }
                }
            }
        }
        /// <summary>
        /// The *Wait states are entered on mouse-down and hold until the pointer moves or the
        /// button is released. The drag state that follows, such as NoteInsert after
        /// NoteInsertWait, does the actual editing.
        /// </summary>
        protected enum BehaviorMode
        {
            Idle,
            IsDoubleClick,
            NoteSingleSelect, NoteShiftSelect, NoteCtrlSelect, RectangleSelect,
            NoteInsertWait, NoteInsert,
            NoteMoveWait, NoteMove,
            NoteResizeLeftWait, NoteResizeLeft, NoteResizeRightWait, NoteResizeRight,
            NoteDivide,
            SongPositionJump,
            PitchEdit, PitchEditPencil, PitchEditEraser,
            VibratoEdit, AmplitudeEdit, PhonemeTimingEdit
        }

        #endregion
        #region Dependency Properties

        // None

        #endregion
        #region Internal Properties

        protected static readonly Point zeroPoint = new Point(0.0, 0.0);
        /// <summary>
        /// These gesture values are static like the mode, so whichever behavior starts a gesture
        /// and whichever finishes it see the same mouse-down point, tick and note.
        /// </summary>
        protected static Point MouseDownPoint { get; set; }
        protected static VSMAbsTick MouseDownPosTick { get; set; }
        protected static WIVSMNote MouseDownNote { get; set; }
        protected static WIVSMNote HandleNote { get; set; }
        protected static WIVSMNote PhonemePositionNote { get; set; }
        protected static int PhonemePositionIndex { get; set; }
        /// <summary>
        /// The setter is private, but the list itself stays mutable through the getter.
        /// </summary>
        protected static List<Point> PitchEditingPoints { get; private set; } = new List<Point>();
        protected static PianorollView.HitObjectTypeEnum HitObjectType { get; set; } = PianorollView.HitObjectTypeEnum.None;
        protected static PitchHandleType HitPitchHandleType { get; set; } = PitchHandleType.None;
        protected static VibratoHandleType HitVibratoHandleType { get; set; } = VibratoHandleType.None;
        protected static AmplitudeHandleType HitAmplitudeHandleType { get; set; } = AmplitudeHandleType.None;
        protected new static Point PitchEditPreviousPoint { get; set; }
        protected static bool IsNoteEdgeLeft { get; set; }
        protected static bool IsNoteEdgeRight { get; set; }
        protected static bool OrgIsSelected { get; set; }
        /// <summary>
        /// Passed to both BeginInsertNote and GetCreatingNoteRange, so the preview and the created
        /// note use the same minimum length.
        /// </summary>
        protected static VSMRelTick MinInsertNoteDurationTick { get; set; }

        #endregion
        #region Override

        protected override void OnAttached()
        {
            base.OnAttached();
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
        }

        #endregion
        #region Function

        /// <summary>
        /// Raises a synthetic MouseMove with timestamp 0 on the view, so the MouseMove handlers run
        /// again for the current pointer position without real movement.
        /// </summary>
        protected void InvokeMouseMove()
        {
            var args = new MouseEventArgs(Mouse.PrimaryDevice, 0)
            {
                RoutedEvent = Mouse.MouseMoveEvent
            };
            AssociatedObject.RaiseEvent(args);
        }

        #endregion
    }
    #endregion

    #region PianoRollViewIsDoubleClickBehavior
    /// <summary>
    /// Finishes a double-click gesture: on the second press over a note it opens the lyric or
    /// phoneme editor.
    /// </summary>
    public class PianorollViewIsDoubleClickBehavior : PianorollViewBehaviorBase
    {
        #region Override

        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.MouseLeftButtonDown += OnMouseLeftButtonDown;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.MouseLeftButtonDown -= OnMouseLeftButtonDown;
        }

        #endregion
        #region Behavior

        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Acts only after another handler has put the shared mode into IsDoubleClick.
            if (Mode != BehaviorMode.IsDoubleClick)
            {
                return;
            }

            var vm = MusicalEditorVM;
            if (vm?.ActivePart == null)
            {
                Mode = BehaviorMode.Idle;
                AssociatedObject.ReleaseMouseCapture();
                return;
            }

            // Editing needs all three: a second click, a remembered note, and a hit test that
            // found a note body. A single click, or a double click on empty space, falls through
            // and only ends the gesture.
            if (e.ClickCount == 2 && MouseDownNote != null && HitObjectType == PianorollView.HitObjectTypeEnum.Note)
            {
                // Letter mode edits the lyric text; every other lyric input mode edits phonemes.
                if (vm.LyricInputMode == LyricInputModeEnum.Letter)
                {
                    AssociatedObject.BeginLyricEdit(MouseDownNote);
                }
                else
                {
                    AssociatedObject.BeginPhonemeEdit(MouseDownNote);
                }
            }

            // Every path through this handler leaves the mode Idle and releases capture.
            Mode = BehaviorMode.Idle;
            AssociatedObject.ReleaseMouseCapture();
        }

        #endregion
    }
    #endregion

    #region PianoRollViewNoteCtrlSelectBehavior
    /// <summary>
    /// Handles a Ctrl-click on a note: the press adds the note to the selection, and a release
    /// without dragging removes a note that was already selected, so the click toggles it.
    /// </summary>
    public class PianorollViewNoteCtrlSelectBehavior : PianorollViewBehaviorBase
    {
        #region Override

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

        #endregion
        #region OnMouseMove

        /// <summary>
        /// The first move after the Ctrl press turns the gesture into a move or resize wait. After
        /// that, Mode is no longer NoteCtrlSelect, so the release handler below does not run and
        /// the selection made on press stays.
        /// </summary>
        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (Mode != BehaviorMode.NoteCtrlSelect)
            {
                return;
            }

            var vm = MusicalEditorVM;
            if (vm == null)
            {
                return;
            }

            switch (vm.EditorMode.Mode)
            {
                case EditModeME.Arrow:
                case EditModeME.Pencil:
                case EditModeME.Line:
                case EditModeME.Pitch:
                    // The right edge is tested first, so when both edge flags are set the gesture
                    // becomes a right resize.
                    if (IsNoteEdgeRight)
                    {
                        Mode = BehaviorMode.NoteResizeRightWait;
                    }
                    else if (IsNoteEdgeLeft)
                    {
                        Mode = BehaviorMode.NoteResizeLeftWait;
                    }
                    else
                    {
                        Mode = BehaviorMode.NoteMoveWait;
                    }

                    // do nothing unless the cursor is moved out of threshold size
                    break;

                default:
                    // do nothing unless the cursor is moved out of threshold size
                    break;
            }
        }

        #endregion
        #region OnMouseLeftButtonDown

        /// <summary>
        /// Runs only when Mode is already NoteCtrlSelect. The mode is kept, so the move and release
        /// handlers can still follow up.
        /// </summary>
        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (Mode != BehaviorMode.NoteCtrlSelect)
            {
                return;
            }

            var vm = MusicalEditorVM;
            Sequence seq;
            if (vm?.ActivePart == null || (seq = vm?.Sequence) == null)
            {
                Mode = BehaviorMode.Idle;
                AssociatedObject.ReleaseMouseCapture();
                return;
            }

            if (MouseDownNote != null)
            {
                // Only an unselected note is added here (SelectNote with true). A note that was
                // already selected is handled on release, using OrgIsSelected.
                if (MouseDownNote.IsSelected == false)
                {
                    using (new SelectionNotifier(seq))
                    {
                        seq.SetPreferableNote(MouseDownNote);
                        seq.SelectNote(MouseDownNote, true);
                        vm.DoUpdateView(this, UpdateViewTypeFlag.NoteSelectionChanged);
                        // LastFocusedNote is updated only when the note belongs to the active
                        // part.
                        if (vm.ActivePart.Equals(MouseDownNote.Parent))
                        {
                            vm.LastFocusedNote = MouseDownNote;
                        }
                    }
                }
            }
        }

        #endregion
        #region OnMouseLeftButtonUp

        /// <summary>
        /// Reached only when the pointer did not move after the press. OrgIsSelected then means the
        /// note was already selected before the click, so the click deselects it. Example: a
        /// selected note pressed and released in place is deselected; an unselected one stays
        /// selected from the press.
        /// </summary>
        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (Mode != BehaviorMode.NoteCtrlSelect)
            {
                return;
            }

            var vm = MusicalEditorVM;
            Sequence seq;
            if (vm?.ActivePart == null || (seq = vm?.Sequence) == null)
            {
                Mode = BehaviorMode.Idle;
                AssociatedObject.Cursor = null;
                AssociatedObject.ReleaseMouseCapture();
                return;
            }

            if (MouseDownNote != null)
            {
                if (OrgIsSelected)
                {
                    using (new SelectionNotifier(seq))
                    {
                        seq.SelectNote(MouseDownNote, false);
                        vm.DoUpdateView(this, UpdateViewTypeFlag.NoteSelectionChanged);
                    }
                }
            }

            Mode = BehaviorMode.Idle;
            AssociatedObject.Cursor = null;
            AssociatedObject.ReleaseMouseCapture();
        }

        #endregion
        #region OnLostMouseCapture

        /// <summary>
        /// Losing capture mid-gesture only returns to Idle; a selection made on press is not
        /// undone.
        /// </summary>
        private void OnLostMouseCapture(object sender, MouseEventArgs e)
        {
            if (Mode != BehaviorMode.NoteCtrlSelect)
            {
                return;
            }
            Mode = BehaviorMode.Idle;
        }

        #endregion
    }
    #endregion

    #region PianorollViewNoteDivideBehavior
    /// <summary>
    /// Splits the note under the click into two at the clicked position.
    /// </summary>
    public class PianorollViewNoteDivideBehavior : PianorollViewBehaviorBase
    {
        #region Override

        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.MouseLeftButtonDown += OnMouseLeftButtonDown;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.MouseLeftButtonDown -= OnMouseLeftButtonDown;
        }

        #endregion
        #region Behavior

        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (Mode != BehaviorMode.NoteDivide)
            {
                return;
            }

            var vm = MusicalEditorVM;
            MusicalEditor me;
            WIVSMNote note;
            WIVSMMidiPart part;
            // Any missing piece (view model, editor, clicked note or active part) ends the gesture
            // quietly, without a message.
            if (vm == null || (me = vm.MusicalEditor) == null || (note = MouseDownNote) == null || (part = vm.ActivePart) == null)
            {
                finish(); return;
            }

            // Converts the click's X to an absolute tick, rounded to the nearest grid line, then
            // makes it relative to the part. Example: a part starting at tick 1920 and a click
            // snapping to 2400 gives a split position of 480.
            var pos = vm.CalcViewPositionToTick(MouseDownPoint.X, QuantizeStrategy.Nearest) - part.AbsPosTick;
            // A false result from DivideNoteAt shows a general edit error and still ends the
            // gesture.
            if (!me.DivideNoteAt(note, pos))
            {
                error(); return;
            }

            finish();

            // Local functions so every exit path resets the mode and releases capture in the same
            // way.
            void finish()
            {
                Mode = BehaviorMode.Idle;
                AssociatedObject.ReleaseMouseCapture();
            }

            void error()
            {
                MessageBoxDeliverer.GeneralError(Properties.Resources.MsgBox_Edit_Note_Error);
                finish();
            }
        }

        #endregion
    }
    #endregion

    #region PianoRollViewNoteInsertBehavior
    /// <summary>
    /// Drives a pencil drag that creates a note: it updates the preview while the pointer moves and
    /// inserts the note on release.
    /// </summary>
    public class PianorollViewNoteInsertBehavior : PianorollViewBehaviorBase
    {
        #region Override

        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.MouseMove += OnMouseMove;
            AssociatedObject.MouseLeftButtonUp += OnMouseLeftButtonUp;
            AssociatedObject.PreviewMouseRightButtonDown += OnPreviewMouseRightButtonDown;
            AssociatedObject.LostMouseCapture += OnLostMouseCapture;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.MouseMove -= OnMouseMove;
            AssociatedObject.MouseLeftButtonUp -= OnMouseLeftButtonUp;
            AssociatedObject.PreviewMouseRightButtonDown -= OnPreviewMouseRightButtonDown;
            AssociatedObject.LostMouseCapture -= OnLostMouseCapture;
        }

        #endregion
        #region Behavior

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (Mode != BehaviorMode.NoteInsert)
            {
                return;
            }

            var vm = MusicalEditorVM;
            if (vm == null)
            {
                return;
            }

            var currentPoint = e.GetPosition(AssociatedObject);
            var height = AssociatedObject.ActualHeight;
            // Refreshes the pitch readout for the pointer and stretches the insert preview to the
            // current point.
            AssociatedObject.UpdateMouseCursorNoteNumber(height, currentPoint, false, false);
            AssociatedObject.UpdateInsertNote(currentPoint);

            AssociatedObject.Cursor = VocCursors.Pencil;
            // Stores the pointer position as the drag-scroll coordinates on the view model during
            // the drag.
            vm.HorizontalDragScroll = currentPoint.X;
            vm.VerticalDragScroll = currentPoint.Y;
        }

        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (Mode != BehaviorMode.NoteInsert)
            {
                return;
            }

            var vm = MusicalEditorVM;
            WIVSMSequence vseq;
            Sequence seq;
            if (vm == null || (vseq = vm.VSMSequence) == null || (seq = vm.Sequence) == null)
            {
                finish(); return;
            }

            using (new SelectionNotifier(seq))
            {
                // The note always starts at the mouse-down tick; the release point affects only
                // the length.
                var downPosTick = MouseDownPosTick;
                var part = vm.DeterminePartForCreatingNote(downPosTick);
                if (part == null)
                {
                    finish(); return;
                }

                // Pitch comes from the Y of the mouse-down point, not the release point, so
                // dragging vertically does not change the note number.
                var noteNumber = vm.GetNoteNumber(AssociatedObject.ActualHeight, MouseDownPoint.Y);
                var point = e.GetPosition(AssociatedObject);
                // Only endTick minus startTick is used, as the duration; the start stays at
                // downPosTick.
                var (startTick, endTick) = vm.GetCreatingNoteRange(MouseDownPosTick, point.X, MinInsertNoteDurationTick);
                var duration = endTick - startTick;

                var absStart = downPosTick;
                // Grows the part bar by bar so it covers the new note's range. If that fails, the
                // gesture ends without a note and without a message.
                if (part.AdjustDurationForRange(new VSMAbsTickRange(absStart, absStart + duration), PartStretchType.Bar, 0L) is false)
                {
                    finish(); return;
                }

                string lyric = string.Empty;
                string phoneme = string.Empty;
                int langID;
                vm.GetLyrics(part, out lyric, out phoneme, out langID);
                // Here an empty default lyric or phoneme ends the drag without a note; the wait
                // behavior's click path has no such check.
                if (string.IsNullOrEmpty(lyric) || string.IsNullOrEmpty(phoneme))
                {
                    finish(); return;
                }

                // All note edits below run inside one transaction on the VSM sequence. Each
                // failure path sets Result to false.
                using (var _ = new Transaction(vseq))
                {
                    var relPos = absStart - part.AbsPosTick;
                    var noteExpression = part.GetDefaultNoteExpression();
                    var aiNoteExpression = part.GetDefaultAiNoteExpression();
                    var note = part.InsertNote(relPos, new VSMNoteEvent((int)duration.Value, noteNumber, 64), noteExpression, aiNoteExpression, lyric, phoneme, true, langID);
                    if (note == null)
                    {
                        error(); _.Result = false; return;
                    }

                    // Walks back from the new note over earlier notes. It stops at the first note
                    // with invalid phonemes or a LangID other than 1 or 3, and skips melisma
                    // notes. At the first non-melisma note it stops; if that note is a chain note,
                    // the new lyric becomes "-" with that note's LangID. Example: notes A (chain),
                    // B and C (both melisma) before the new note give lyric "-".
                    for (var n = note.Prev; n != null; n = n.Prev)
                    {
                        bool isValidPhonemes = n.IsValidPhonemes;
                        int n_langID = n.LangID;
                        if (isValidPhonemes is false || n_langID is not(1 or 3))
                        {
                            break;
                        }
                        else
                        {
                            if (n.IsMelismaNote is false)
                            {
                                if (n.IsChainNote)
                                {
                                    lyric = "-";
                                    langID = n.LangID;
                                }

                                break;
                            }
                        }
                    }
                    // Applies the lyric chosen above and rebuilds the phonemes from it; a false
                    // result aborts with the add-note error.
                    if (note.SetLyricsAndResetPhonemes(lyric, langID) is false)
                    {
                        error(); _.Result = false; return;
                    }

                    // Each reset result is stored in the transaction's Result, so the first
                    // failure leaves it false when the transaction is disposed.
                    _.Result = note.ResetHmmWeightDefault();
                    if (_.Result is false)
                    {
                        error(); return;
                    }
                    _.Result = note.ResetAiVibratoDefault();
                    if (_.Result is false)
                    {
                        error(); return;
                    }

                    // The new note becomes the only selected note in the active track.
                    seq.SelectNoteAndDeselectOtherNotesInActiveTrack(note);
                    vm.DoUpdateView(this, UpdateViewTypeFlag.NoteSelectionChanged);
                }

                // Runs after the transaction closes. It switches the active part to the part that
                // received the note, when there was none or it was a different part.
                if (vm.ActivePart == null)
                {
                    vm.ChangeActivePart(part);
                }
                else
                {
                    if (vm.ActivePart.Equals(part) is false)
                    {
                        vm.ChangeActivePart(part);
                    }
                }
            }

            finish();

            void finish()
            {
                AssociatedObject.EndInsertNote();
                Mode = BehaviorMode.Idle;
                AssociatedObject.Cursor = null;
                AssociatedObject.ReleaseMouseCapture();
            }

            void error()
            {
                MessageBoxDeliverer.GeneralError(Properties.Resources.MsgBox_Add_Note_Error);
                finish();
            }
        }

        [SuppressMessage("Style", "IDE0060:未使用のパラメーターを削除", Justification = "<保留中>")]
        private void OnPreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A right-click during the drag cancels the insert without creating a note, resets the
            // cursor and releases the capture; the LostMouseCapture handler then sees Idle.
            if (Mode == BehaviorMode.NoteInsert)
            {
                AssociatedObject.EndInsertNote();
                Mode = BehaviorMode.Idle;
                AssociatedObject.Cursor = null;
                AssociatedObject.ReleaseMouseCapture();
            }
        }

        [SuppressMessage("Style", "IDE0060:未使用のパラメーターを削除", Justification = "<保留中>")]
        private void OnLostMouseCapture(object sender, MouseEventArgs e)
        {
            if (Mode != BehaviorMode.NoteInsert)
            {
                return;
            }
            // Capture was lost rather than released, so this removes the preview and resets the
            // mode and cursor, but creates no note and does not call ReleaseMouseCapture.
            AssociatedObject.EndInsertNote();
            Mode = BehaviorMode.Idle;
            AssociatedObject.Cursor = null;
        }

        #endregion
    }
    #endregion

    #region PianoRollViewNoteInsertWaitBehavior
    /// <summary>
    /// Handles the state between a pencil press and the first move: moving starts a preview drag,
    /// and releasing in place inserts a note straight away.
    /// </summary>
    public class PianorollViewNoteInsertWaitBehavior : PianorollViewBehaviorBase
    {
        #region Override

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

        #endregion
        #region Behavior

        /// <summary>
        /// Any movement while waiting switches to a drag, since this handler has no distance test.
        /// </summary>
        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (Mode != BehaviorMode.NoteInsertWait)
            {
                return;
            }

            var vm = MusicalEditorVM;
            if (vm == null || vm.ActiveTrack == null)
            {
                return;
            }

            var currentPoint = e.GetPosition(AssociatedObject);
            // X is replaced by a tick value, rounded down to the grid, while Y stays in view
            // pixels. The mixed point is what BeginInsertNote receives.
            currentPoint.X = (double)vm.CalcViewPositionToTick(currentPoint.X, QuantizeStrategy.Down).Value;
            AssociatedObject.BeginInsertNote(vm.ActiveTrack, currentPoint, MouseDownPosTick, MinInsertNoteDurationTick);
            AssociatedObject.Cursor = VocCursors.Pencil;
            // From here on the NoteInsert behavior handles moves and the release.
            Mode = BehaviorMode.NoteInsert;
        }

        /// <summary>
        /// A click without a drag inserts a note at the mouse-down tick. Its length comes from
        /// GetCreatingNoteRange with the release X and the minimum duration.
        /// </summary>
        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (Mode != BehaviorMode.NoteInsertWait)
            {
                return;
            }

            var vm = MusicalEditorVM;
            WIVSMSequence vseq;
            Sequence seq;
            if (vm == null || (vseq = vm.VSMSequence) == null || (seq = vm.Sequence) == null)
            {
                finish(); return;
            }

            using (new SelectionNotifier(seq))
            {
                var part = vm.DeterminePartForCreatingNote(MouseDownPosTick);
                if (part == null)
                {
                    finish(); return;
                }

                int noteNumber = vm.GetNoteNumber(AssociatedObject.ActualHeight, MouseDownPoint.Y);
                var point = e.GetPosition(AssociatedObject);
                var (startTick, endTick) = vm.GetCreatingNoteRange(MouseDownPosTick, point.X, MinInsertNoteDurationTick);
                var duration = endTick - startTick;

                var absStart = MouseDownPosTick;
                if (part.AdjustDurationForRange(new VSMAbsTickRange(absStart, absStart + duration), PartStretchType.Bar, 0L) is false)
                {
                    finish(); return;
                }

                using (var _ = new Transaction(vseq))
                {
                    string lyric = string.Empty;
                    string phoneme = string.Empty;
                    int langID;
                    // Unlike the drag path, the default lyric and phoneme are used even when
                    // empty, and insertion is left to report any failure.
                    vm.GetLyrics(part, out lyric, out phoneme, out langID);

                    var relPos = absStart - part.AbsPosTick;
                    var noteExpression = part.GetDefaultNoteExpression();
                    var aiNoteExpression = part.GetDefaultAiNoteExpression();
                    var note = part.InsertNote(relPos, new VSMNoteEvent((int)duration.Value, noteNumber, 64), noteExpression, aiNoteExpression, lyric, phoneme, true, langID);
                    if (note == null)
                    {
                        error(); _.Result = false; return;
                    }

                    for (var n = note.Prev; n != null; n = n.Prev)
                    {
                        bool isValidPhonemes = n.IsValidPhonemes;
                        int n_langID = n.LangID;
                        if (isValidPhonemes is false || n_langID is not(1 or 3))
                        {
                            break;
                        }
                        else
                        {
                            if (n.IsMelismaNote is false)
                            {
                                if (n.IsChainNote)
                                {
                                    lyric = "-";
                                    langID = n.LangID;
                                }

                                break;
                            }
                        }
                    }
                    if (note.SetLyricsAndResetPhonemes(lyric, langID) is false)
                    {
                        error(); _.Result = false; return;
                    }

                    _.Result = note.ResetHmmWeightDefault();
                    if (_.Result is false)
                    {
                        error(); return;
                    }
                    _.Result = note.ResetAiVibratoDefault();
                    if (_.Result is false)
                    {
                        error(); return;
                    }

                    // Selects only the new note; no view update is raised here, unlike the drag
                    // path.
                    seq.SelectNoteAndDeselectOtherNotesInActiveTrack(note);

                }

                if (vm.ActivePart == null)
                {
                    vm.ChangeActivePart(part);
                }
                else
                {
                    if (vm.ActivePart.Equals(part) is false)
                    {
                        vm.ChangeActivePart(part);
                    }
                }
            }

            finish();

            void finish()
            {
                // EndInsertNote is called even though this click path never started a preview.
                AssociatedObject.EndInsertNote();
                Mode = BehaviorMode.Idle;
                AssociatedObject.Cursor = null;
                AssociatedObject.ReleaseMouseCapture();
            }

            void error()
            {
                MessageBoxDeliverer.GeneralError(Properties.Resources.MsgBox_Add_Note_Error);
                finish();
            }
        }

        [SuppressMessage("Style", "IDE0060:未使用のパラメーターを削除", Justification = "<保留中>")]
        private void OnLostMouseCapture(object sender, MouseEventArgs e)
        {
            if (Mode != BehaviorMode.NoteInsertWait)
            {
                return;
            }
            // Losing capture while waiting only resets the mode and clears any preview; the cursor
            // is left as it is.
            Mode = BehaviorMode.Idle;
            AssociatedObject.EndInsertNote();
        }

        #endregion
    }
    #endregion
}
