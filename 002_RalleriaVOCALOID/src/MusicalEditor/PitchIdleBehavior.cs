/*
 * Idle-state handler for the pitch view of the piano roll. While Mode is Idle, each mouse move
 * hit-tests the pointer with SearchPitchObject to set the highlighted note, the cursor and the
 * pitch handle display. A left press hit-tests again, stores the results in shared fields and
 * picks the next Mode. Empty space leads to a song position jump, a note leads to a select, move
 * or resize state, and a pitch handle leads to PitchEdit. A right press switches Mode to
 * NoteSingleSelect.
 */
namespace Ralleria.VOCALOID.MusicalEditor {
	public class PitchIdleBehavior : PianorollViewIdleBehaviorBase {
		protected override void OnAttached() {
			base.OnAttached();
			AssociatedObject.MouseMove += this.OnMouseMove;
			AssociatedObject.MouseLeftButtonDown += this.OnMouseLeftButtonDown;
			AssociatedObject.MouseRightButtonDown += this.OnMouseRightButtonDown;
			AssociatedObject.KeyDown += this.OnKeyDown;

			this.InvokeMouseMove();
		}

		protected override void OnDetaching() {
			base.OnDetaching();
			AssociatedObject.MouseMove -= this.OnMouseMove;
			AssociatedObject.MouseLeftButtonDown -= this.OnMouseLeftButtonDown;
			AssociatedObject.MouseRightButtonDown -= this.OnMouseRightButtonDown;
			AssociatedObject.KeyDown -= this.OnKeyDown;
		}

		private void OnMouseMove(object sender, System.Windows.Input.MouseEventArgs e) {
			if (this.Mode != BehaviorMode.Idle) {
				return;
			}

			var vm = MusicalEditorVM;
			if (vm == null) {
				return;
			}

			var searchPoint = e.GetPosition(AssociatedObject);
			var result = AssociatedObject.SearchPitchObject(searchPoint);
			// updated is true only when the highlighted note changes, so the pitch curve is
			// redrawn only then; the handle display is refreshed on every move.
			bool updated;
			if (result.Note == null) {
				updated = vm.HighlightedNote != null;
				vm.HighlightedNote = null;
			}
			else {
				updated = vm.HighlightedNote == null || !vm.HighlightedNote.Equals(result.Note);
				vm.HighlightedNote = result.Note;
			}

			// Cursor choice: a hit pitch handle gives SizeNS. On a note, a left or right edge
			// gives SizeWE and the note body gives Hand. Everything else gives Arrow.
			if (result.HitPitchHandleType == PitchHandleType.None) {
				if (result.Note == null) {
					AssociatedObject.Cursor = System.Windows.Input.Cursors.Arrow;
				}
				else if (result.IsEdgeLeft || result.IsEdgeRight) {
					AssociatedObject.Cursor = System.Windows.Input.Cursors.SizeWE;
				}
				else if (result.HitObjectType == PianorollView.HitObjectTypeEnum.Note) {
					AssociatedObject.Cursor = System.Windows.Input.Cursors.Hand;
				}
				else {
					AssociatedObject.Cursor = System.Windows.Input.Cursors.Arrow;
				}
			}
			else {
				AssociatedObject.Cursor = System.Windows.Input.Cursors.SizeNS;
			}

			if (updated) {
				AssociatedObject.UpdatePitchCurve();
			}
			AssociatedObject.UpdatePitchHandle(result.HitPitchHandleType, searchPoint);
		}

		private void OnMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e) {
			if (this.Mode != BehaviorMode.Idle) {
				return;
			}

			var vm = MusicalEditorVM;
			var sequence = vm?.Sequence;
			if (sequence == null) {
				return;
			}

			if (!AssociatedObject.CaptureMouse()) {
				return;
			}

			using var _1 = new SelectionNotifier(sequence);
			MouseDownPoint = e.GetPosition(AssociatedObject);
			var result = AssociatedObject.SearchPitchObject(MouseDownPoint);
			HitObjectType = result.HitObjectType;
			HitPitchHandleType = result.HitPitchHandleType;
			// At most one of MouseDownNote and HandleNote is set, depending on whether the body of
			// a note or a handle was hit; both are null on empty space.
			MouseDownNote = result.HitObjectType == PianorollView.HitObjectTypeEnum.Note ? result.Note : null;
			HandleNote = result.HitObjectType == PianorollView.HitObjectTypeEnum.Handle ? result.Note : null;
			switch (HitObjectType) {
				case PianorollView.HitObjectTypeEnum.None:
					// Without Ctrl, a press on empty space clears the control-parameter selection
					// first; with Ctrl, that selection is kept.
					if ((System.Windows.Input.Keyboard.Modifiers & System.Windows.Input.ModifierKeys.Control) == System.Windows.Input.ModifierKeys.None) {
						vm.SelectAllControlParametersInActiveTrack(false);
						vm.DoUpdateView(this, UpdateViewTypeFlag.ControlParameterSelectionChanged);
					}
					vm.ChangeActivePart(MouseDownPoint);
					Mode = BehaviorMode.SongPositionJump;
					break;

				case PianorollView.HitObjectTypeEnum.Note:
					var notePart = MouseDownNote?.Parent;
					if (notePart == null) {
						return;
					}

					IsNoteEdgeLeft = result.IsEdgeLeft;
					IsNoteEdgeRight = result.IsEdgeRight;
					OrgIsSelected = MouseDownNote.IsSelected;

					sequence.SetPreferableNote(MouseDownNote);

					// Ctrl plays the guide sound and switches to NoteCtrlSelect without changing
					// the active part or any selection. A plain press makes the note's part
					// active, clears the control-parameter selection, and selects the note alone
					// only if it was not already selected. A plain press on a selected note
					// therefore keeps a multi-note selection.
					if ((System.Windows.Input.Keyboard.Modifiers & System.Windows.Input.ModifierKeys.Control) != System.Windows.Input.ModifierKeys.None) {
						vm.PlaybackGuideSound(notePart, MouseDownNote.NoteNumber, MouseDownNote.Phonemes, MouseDownNote.LangID);
						Mode = BehaviorMode.NoteCtrlSelect;
						AssociatedObject.Cursor = null;
					}
					else {
						if (!notePart.Equals(vm.ActivePart)) {
							vm.ChangeActivePart(notePart);
						}
						vm.SelectAllControlParametersInActiveTrack(false);
						vm.DoUpdateView(this, UpdateViewTypeFlag.ControlParameterSelectionChanged);
						if (!MouseDownNote.IsSelected) {
							sequence.SelectNoteAndDeselectOtherNotesInActiveTrack(MouseDownNote);
							vm.DoUpdateView(this, UpdateViewTypeFlag.NoteSelectionChanged);
						}

						// A double click goes to IsDoubleClick without a guide sound. A single
						// click plays the sound and picks the mode by where the note was hit, with
						// the right edge checked before the left.
						if (e.ClickCount == 2) {
							Mode = BehaviorMode.IsDoubleClick;
						}
						else {
							vm.PlaybackGuideSound(notePart, MouseDownNote.NoteNumber, MouseDownNote.Phonemes, MouseDownNote.LangID);
							if (IsNoteEdgeRight) {
								Mode = BehaviorMode.NoteResizeRightWait;
							}
							else if (IsNoteEdgeLeft) {
								Mode = BehaviorMode.NoteResizeLeftWait;
							}
							else {
								Mode = BehaviorMode.NoteMoveWait;
							}
						}
					}

					// Recorded on both the Ctrl and the plain paths, including a double click.
					AssociatedObject.LastGuideSoundNumber = MouseDownNote.NoteNumber;
					break;

				case PianorollView.HitObjectTypeEnum.Handle:
					var handlePart = HandleNote?.Parent;
					if (handlePart == null) {
						return;
					}

					// A handle press makes the handle's note part active and the note selected,
					// plays its guide sound, and then starts moving the handle from the press
					// point.
					if (!handlePart.Equals(vm.ActivePart)) {
						vm.ChangeActivePart(handlePart);
					}

					sequence.SetPreferableNote(HandleNote);

					if (!HandleNote.IsSelected) {
						sequence.SelectNoteAndDeselectOtherNotesInActiveTrack(HandleNote);
						vm.DoUpdateView(this, UpdateViewTypeFlag.NoteSelectionChanged);
					}
					vm.PlaybackGuideSound(handlePart, HandleNote.NoteNumber, HandleNote.Phonemes, HandleNote.LangID);

					AssociatedObject.BeginMovePitchHandle(HandleNote, HitPitchHandleType, MouseDownPoint);
					Mode = BehaviorMode.PitchEdit;
					break;
			}
		}

		private void OnMouseRightButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e) {
			if (this.Mode != BehaviorMode.Idle) {
				return;
			}

			Mode = BehaviorMode.NoteSingleSelect;
		}

		private void OnKeyDown(object sender, System.Windows.Input.KeyEventArgs e) {
			// Escape while captured also clears the highlighted note before releasing the capture;
			// other keys are only marked handled.
			if (AssociatedObject.IsMouseCaptured) {
				if (e.Key == System.Windows.Input.Key.Escape) {
					if (MusicalEditorVM != null) {
						MusicalEditorVM.HighlightedNote = null;
					}
					AssociatedObject.ReleaseMouseCapture();
				}
				e.Handled = true;
			}
		}
	}
}
