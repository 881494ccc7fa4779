/*
 * This is the idle state of the phoneme-timing drawing mode. It sets the cursor and highlight from
 * hit tests, and on a left click it chooses the next Mode. Empty space starts a song-position
 * jump. A note is selected and leads to Ctrl-select, double-click or move-wait. A phoneme-timing
 * handle starts a drag that PhonemeTimingEditBehavior then carries on using the stored
 * PhonemePositionNote and PhonemePositionIndex. Values such as MouseDownPoint, MouseDownNote,
 * HitObjectType and OrgIsSelected are written into shared base-class state for whichever behavior
 * handles the chosen Mode.
 */
using Ralleria.VOCALOID.VSM;
using System.Windows;
using System.Windows.Input;

namespace Ralleria.VOCALOID.MusicalEditor
{
    /// <summary>
    /// フォニーマタイミング描画モード・デフォルトのツール・アイドル状態の動作を実装するクラスです。
    /// </summary>
    public class PhonemeTimingIdleBehavior : PianorollViewIdleBehaviorBase
    {
        /// <summary>
        /// ビヘイビアが適用された後に呼び出されます。
        /// </summary>
        protected override void OnAttached()
        {
            base.OnAttached();

            AssociatedObject.MouseMove += new MouseEventHandler(OnMouseMove);
            AssociatedObject.MouseLeftButtonDown += new MouseButtonEventHandler(OnMouseLeftButtonDown);
            AssociatedObject.MouseRightButtonDown += new MouseButtonEventHandler(OnMouseRightButtonDown);
            AssociatedObject.KeyDown += new KeyEventHandler(OnKeyDown);

            // InvokeMouseMove from the base class is called once, after the handlers above are
            // attached.
            InvokeMouseMove();
        }

        /// <summary>
        /// ビヘイビアが適用されている要素から削除される際に呼び出されます。
        /// </summary>
        protected override void OnDetaching()
        {
            base.OnDetaching();

            AssociatedObject.MouseMove -= new MouseEventHandler(OnMouseMove);
            AssociatedObject.MouseLeftButtonDown -= new MouseButtonEventHandler(OnMouseLeftButtonDown);
            AssociatedObject.MouseRightButtonDown -= new MouseButtonEventHandler(OnMouseRightButtonDown);
            AssociatedObject.KeyDown -= new KeyEventHandler(OnKeyDown);
        }

        /// <summary>
        /// MouseMove イベントの処理です。
        /// </summary>
        /// <param name="sender">イベント送信元です。</param>
        /// <param name="e">イベント引数です。</param>
        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            // Hover feedback is only updated while idle, so a running drag keeps its own cursor.
            if (Mode != BehaviorMode.Idle)
                return;

            if (MusicalEditorVM == null)
                return;

            Point point = e.GetPosition(AssociatedObject);
            var results = AssociatedObject.SearchPhonemeTimingObject(point);
            
            // Cursor priority: a phoneme-timing handle shows a horizontal resize cursor, a note
            // body shows a hand, and anything else shows an arrow.
            if (results.HitObjectType == PianorollView.HitObjectTypeEnum.PhonemeTiming)
                AssociatedObject.Cursor = Cursors.SizeWE;
            else if (results.HitObjectType == PianorollView.HitObjectTypeEnum.Note)
                AssociatedObject.Cursor = Cursors.Hand;
            else
                AssociatedObject.Cursor = Cursors.Arrow;

            AssociatedObject.UpdatePhonemeTimingHighlight(point);
        }

        /// <summary>
        /// MouseLeftButtonDown イベントの処理です。
        /// </summary>
        /// <param name="sender">イベント送信元です。</param>
        /// <param name="e">イベント引数です。</param>
        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (Mode != BehaviorMode.Idle)
                return;

            var vm = MusicalEditorVM;
            if (vm?.Sequence is not Sequence sequence)
                return;

            // Capture is taken before any state changes. If it cannot be taken, the click is
            // ignored and Mode stays Idle.
            if (!AssociatedObject.CaptureMouse())
                return;

            // All selection and active-part changes for this click happen inside one
            // SelectionNotifier scope on the sequence.
            using (new SelectionNotifier(sequence))
            {
                MouseDownPoint = e.GetPosition(AssociatedObject);
                var results = AssociatedObject.SearchPhonemeTimingObject(MouseDownPoint);
                HitObjectType = results.HitObjectType;
                MouseDownNote = results.HitObjectType == PianorollView.HitObjectTypeEnum.Note ? results.Note : null;

                switch (HitObjectType)
                {
                    case PianorollView.HitObjectTypeEnum.None:
                        // Clicking empty space clears the control-parameter selection unless Ctrl
                        // is held, then switches the active part from the click point.
                        if ((Keyboard.Modifiers & ModifierKeys.Control) == 0)
                        {
                            vm.SelectAllControlParametersInActiveTrack(false);
                            vm.DoUpdateView(this, UpdateViewTypeFlag.ControlParameterSelectionChanged, null, null);
                        }
                        vm.ChangeActivePart(MouseDownPoint);
                        Mode = BehaviorMode.SongPositionJump;
                        break;

                    case PianorollView.HitObjectTypeEnum.Note:
                        if (MouseDownNote?.Parent is not WIVSMMidiPart part)
                            return;
                        if (!part.Equals(vm.ActivePart))
                            vm.ChangeActivePart(part);

                        // The note's selection state is saved before any selection change below,
                        // so later states can tell whether the note was already selected.
                        OrgIsSelected = MouseDownNote.IsSelected;
                        sequence.SetPreferableNote(MouseDownNote);

                        // Ctrl+click plays the guide sound but leaves the selection to
                        // NoteCtrlSelect, and clears the cursor.
                        if ((Keyboard.Modifiers & ModifierKeys.Control) != 0)
                        {
                            vm.PlaybackGuideSound(part, MouseDownNote.NoteNumber, MouseDownNote.Phonemes, MouseDownNote.LangID);
                            Mode = BehaviorMode.NoteCtrlSelect;
                            AssociatedObject.Cursor = null;
                        }
                        else
                        {
                            vm.SelectAllControlParametersInActiveTrack(false);
                            vm.DoUpdateView(this, UpdateViewTypeFlag.ControlParameterSelectionChanged, null, null);
                            // An unselected note becomes the only selected note in the active
                            // track. An already selected note keeps the current multi-selection,
                            // so it can be moved as part of that group.
                            if (!MouseDownNote.IsSelected)
                            {
                                sequence.SelectNoteAndDeselectOtherNotesInActiveTrack(MouseDownNote);
                                vm.DoUpdateView(this, UpdateViewTypeFlag.NoteSelectionChanged, null, null);
                            }

                            // The second click of a double-click goes to IsDoubleClick without
                            // playing the guide sound again.
                            if (e.ClickCount == 2)
                            {
                                Mode = BehaviorMode.IsDoubleClick;
                            }
                            else
                            {
                                vm.PlaybackGuideSound(part, MouseDownNote.NoteNumber, MouseDownNote.Phonemes, MouseDownNote.LangID);
                                Mode = BehaviorMode.NoteMoveWait;
                            }
                        }
                        // This records the pitch just sounded, including in the Ctrl and
                        // double-click paths.
                        AssociatedObject.LastGuideSoundNumber = MouseDownNote.NoteNumber;
                        break;

                    case PianorollView.HitObjectTypeEnum.PhonemeTiming:
                        if (results.Note is not WIVSMNote note)
                            return;
                        if (note.Parent is not WIVSMMidiPart notePart)
                            return;
                        if (!notePart.Equals(vm.ActivePart))
                            vm.ChangeActivePart(notePart);

                        // Grabbing a handle also makes its note the single selection if it was not
                        // selected, before the drag starts.
                        sequence.SetPreferableNote(note);
                        if (!note.IsSelected)
                        {
                            sequence.SelectNoteAndDeselectOtherNotesInActiveTrack(note);
                            vm.DoUpdateView(this, UpdateViewTypeFlag.NoteSelectionChanged, null, null);
                        }
                        vm.PlaybackGuideSound(notePart, note.NoteNumber, note.Phonemes, note.LangID);
                        // The view starts its drag preview first. Then Mode and the note/index
                        // pair are stored, and the edit behavior checks that pair on every event.
                        AssociatedObject.BeginMovePhonemeTiming(note, results.PhonemePositionIndex, MouseDownPoint);
                        Mode = BehaviorMode.PhonemeTimingEdit;
                        PhonemePositionNote = note;
                        PhonemePositionIndex = results.PhonemePositionIndex;
                        break;
                }
            }
        }

        /// <summary>
        /// MouseRightButtonDown イベントの処理です。
        /// </summary>
        /// <param name="sender">イベント送信元です。</param>
        /// <param name="e">イベント引数です。</param>
        private void OnMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (Mode != BehaviorMode.Idle)
                return;

            // A right click only changes the mode to NoteSingleSelect; nothing else happens here.
            Mode = BehaviorMode.NoteSingleSelect;
        }

        /// <summary>
        /// KeyDown イベントの処理です。
        /// </summary>
        /// <param name="sender">イベント送信元です。</param>
        /// <param name="e">イベント引数です。</param>
        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            // While the mouse is captured every key press is marked handled, so keys do not reach
            // other handlers during a gesture.
            if (AssociatedObject.IsMouseCaptured)
            {
                if (e.Key == Key.Escape)
                {
                    // Escape clears the highlighted note and releases the capture.
                    if (MusicalEditorVM != null)
                        MusicalEditorVM.HighlightedNote = null;
                    AssociatedObject.ReleaseMouseCapture();
                }
                e.Handled = true;
            }
        }
    }
}
