/*
 * This is the idle state of the note-editing pencil tool. On hover it shows a pencil over empty
 * space, a resize cursor on a note edge or a hand on a note body, and updates the pitch indicator
 * inside the viewport. A left click records the press point, the press tick rounded down and the
 * minimum duration of a new note, then picks the next Mode. Empty space leads to insertion, and a
 * note leads to move, resize, Shift-select, Ctrl-select or double-click handling. Other behaviors
 * attached for those modes read the recorded fields; the pitch indicator is hidden when the
 * pointer leaves.
 */
using System.Windows;
using System.Windows.Input;

namespace Ralleria.VOCALOID.MusicalEditor
{
    /// <summary>
    /// 音符編集モード・鉛筆ツール・アイドル状態の動作を実装するクラスです。
    /// </summary>
    public class PianorollViewPencilIdleBehavior : PianorollViewIdleBehaviorBase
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
            AssociatedObject.MouseLeave += new MouseEventHandler(OnMouseLeave);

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
            AssociatedObject.MouseLeave -= new MouseEventHandler(OnMouseLeave);
        }

        /// <summary>
        /// MouseMove イベントの処理です。
        /// </summary>
        /// <param name="sender">イベント送信元です。</param>
        /// <param name="e">イベント引数です。</param>
        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (Mode != BehaviorMode.Idle)
                return;

            Point point = e.GetPosition(AssociatedObject);
            // Passing true to SearchObject here is the same argument used on mouse down, so hover
            // feedback matches what a click would hit.
            var results = AssociatedObject.SearchObject(point, true);

            // If the view is not hosted directly in a ZoomScrollViewer, the handler returns before
            // the cursor is updated.
            if (AssociatedObject.Parent is not ZoomScrollViewer viewer)
                return;
            // The pitch indicator only follows the pointer while the point lies inside the visible
            // viewport rectangle.
            if (viewer.ViewportRect().Contains(point))
                AssociatedObject.UpdateMouseCursorNoteNumber(AssociatedObject.ActualHeight, point, false, true);

            if (results.Note == null)
                AssociatedObject.Cursor = VocCursors.Pencil;
            else if (results.IsEdgeLeft || results.IsEdgeRight)
                AssociatedObject.Cursor = Cursors.SizeWE;
            else
                AssociatedObject.Cursor = Cursors.Hand;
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

            if (!AssociatedObject.CaptureMouse())
                return;

            using (new SelectionNotifier(sequence))
            {
                MouseDownPoint = e.GetPosition(AssociatedObject);
                // The tick is rounded down to the grid, so a note drawn from here starts at or
                // before the click.
                MouseDownPosTick = vm.CalcViewPositionToTick(MouseDownPoint.X, QuantizeStrategy.Down);
                // While a temporary quantize is active, the previous quantize type is used to work
                // out the minimum note length instead of the current one.
                var quantize = vm.IsTemporaryQuantize ? vm.PrevQuantizeType : vm.Quantize;
                MinInsertNoteDurationTick = vm.GetMinCreatingNoteDuration(MouseDownPosTick, quantize);

                var results = AssociatedObject.SearchObject(MouseDownPoint, true);
                if (results.Note == null)
                {
                    // An empty-space click clears every per-note field, so the insert behavior
                    // starts with no note or edge state left from the last gesture.
                    MouseDownNote = null;
                    HitObjectType = PianorollView.HitObjectTypeEnum.None;
                    IsNoteEdgeLeft = false;
                    IsNoteEdgeRight = false;
                    vm.LastFocusedNote = null;
                    // The guide sound plays only when a part can be determined for the tick. Its
                    // pitch comes from the vertical click position and its lyric from that part.
                    if ((vm.DeterminePartForCreatingNote(MouseDownPosTick, false)) is Ralleria.VOCALOID.VSM.WIVSMMidiPart parent)
                    {
                        int noteNumber = vm.GetNoteNumber(AssociatedObject.ActualHeight, MouseDownPoint.Y);
                        vm.GetLyrics(parent, out _, out string guideLyric, out int guideLangId);
                        vm.PlaybackGuideSound(parent, noteNumber, guideLyric, guideLangId);
                    }
                    Mode = BehaviorMode.NoteInsertWait;
                    return;
                }

                MouseDownNote = results.Note;
                IsNoteEdgeLeft = results.IsEdgeLeft;
                IsNoteEdgeRight = results.IsEdgeRight;
                OrgIsSelected = MouseDownNote.IsSelected;
                sequence.SetPreferableNote(MouseDownNote);

                // Only a Note hit type changes the mode. For any other hit type the fields above
                // are set but Mode stays Idle.
                switch (results.HitObjectType)
                {
                    case PianorollView.HitObjectTypeEnum.Note:
                        HitObjectType = PianorollView.HitObjectTypeEnum.Note;
                        // A double-click is checked before the modifier keys, so Shift or Ctrl on
                        // the second click still gives IsDoubleClick.
                        if (e.ClickCount == 2)
                        {
                            Mode = BehaviorMode.IsDoubleClick;
                        }
                        else if ((Keyboard.Modifiers & ModifierKeys.Shift) != 0)
                        {
                            vm.PlaybackGuideSound(MouseDownNote.Parent, MouseDownNote.NoteNumber, MouseDownNote.Phonemes, MouseDownNote.LangID);
                            // Shift on an edge makes sure the note is selected and starts a
                            // resize, with the right edge winning. Shift on the body hands over to
                            // Shift-range selection.
                            if (results.IsEdgeLeft || results.IsEdgeRight)
                            {
                                if (!MouseDownNote.IsSelected)
                                    sequence.SelectNoteAndDeselectOtherNotesInActiveTrack(MouseDownNote);
                                vm.DoUpdateView(this, UpdateViewTypeFlag.NoteSelectionChanged, null, null);
                                if (IsNoteEdgeRight)
                                    Mode = BehaviorMode.NoteResizeRightWait;
                                else
                                    Mode = BehaviorMode.NoteResizeLeftWait;
                            }
                            else
                            {
                                Mode = BehaviorMode.NoteShiftSelect;
                                AssociatedObject.Cursor = null;
                            }
                        }
                        else if ((Keyboard.Modifiers & ModifierKeys.Control) != 0)
                        {
                            vm.PlaybackGuideSound(MouseDownNote.Parent, MouseDownNote.NoteNumber, MouseDownNote.Phonemes, MouseDownNote.LangID);
                            Mode = BehaviorMode.NoteCtrlSelect;
                            AssociatedObject.Cursor = null;
                        }
                        else
                        {
                            // A plain click always switches the active part to the note's part,
                            // even if it is already active.
                            vm.ChangeActivePart(MouseDownNote.Parent);
                            if (!MouseDownNote.IsSelected)
                            {
                                sequence.SelectNoteAndDeselectOtherNotesInActiveTrack(MouseDownNote);
                                vm.DoUpdateView(this, UpdateViewTypeFlag.NoteSelectionChanged, null, null);
                                // The focused note is recorded only when the click newly selected
                                // the note and its part really became active.
                                if (vm.ActivePart is Ralleria.VOCALOID.VSM.WIVSMMidiPart activePart && activePart.Equals(MouseDownNote.Parent))
                                    vm.LastFocusedNote = MouseDownNote;
                            }
                            vm.PlaybackGuideSound(MouseDownNote.Parent, MouseDownNote.NoteNumber, MouseDownNote.Phonemes, MouseDownNote.LangID);
                            // The right edge is checked first. A note hit on both edges, as can
                            // happen for a very short note, becomes a right-edge resize.
                            if (IsNoteEdgeRight)
                                Mode = BehaviorMode.NoteResizeRightWait;
                            else if (IsNoteEdgeLeft)
                                Mode = BehaviorMode.NoteResizeLeftWait;
                            else
                                Mode = BehaviorMode.NoteMoveWait;
                        }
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

            Mode = BehaviorMode.NoteSingleSelect;
        }

        /// <summary>
        /// KeyDown イベントの処理です。
        /// </summary>
        /// <param name="sender">イベント送信元です。</param>
        /// <param name="e">イベント引数です。</param>
        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            if (AssociatedObject.IsMouseCaptured)
            {
                // Escape releases the capture. Unlike the phoneme-timing idle state, it does not
                // clear a highlighted note.
                if (e.Key == Key.Escape)
                    AssociatedObject.ReleaseMouseCapture();
                e.Handled = true;
            }
        }

        /// <summary>
        /// MouseLeave イベントの処理です。
        /// </summary>
        /// <param name="sender">イベント送信元です。</param>
        /// <param name="e">イベント引数です。</param>
        private void OnMouseLeave(object sender, MouseEventArgs e)
        {
            // The pitch indicator is hidden when the pointer leaves; the next hover inside the
            // viewport updates it again.
            AssociatedObject.xMouseCursorNoteNumber.Visibility = Visibility.Hidden;
        }
    }
}
