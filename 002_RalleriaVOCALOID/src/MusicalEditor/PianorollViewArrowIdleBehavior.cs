/*
 * Adds note hit-testing to the piano roll's idle behavior. Hovering over a note shows a hand
 * cursor, or a resize cursor over a note edge. A left click chooses the next behavior mode from
 * what was hit and which modifiers are held. A right click enters single-select mode, and Escape
 * releases mouse capture. The base class subscribes first, so its handlers for the same events run
 * before these while Mode is still Idle.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Ralleria.VOCALOID.Design.UI;

namespace Ralleria.VOCALOID.MusicalEditor
{
	public class PianorollViewArrowIdleBehavior : PianorollViewIdleBehaviorBase
	{
		#region overrides

		protected override void OnAttached()
		{
			// The base subscribes before this class does, so the base left-click handler focuses
			// the element before this handler changes Mode away from Idle.
			base.OnAttached();
			AssociatedObject.MouseMove             += OnMouseMove;
			AssociatedObject.MouseLeftButtonDown   += OnMouseLeftButtonDown;
			AssociatedObject.MouseRightButtonDown  += OnMouseRightButtonDown;
			AssociatedObject.KeyDown               += OnKeyDown;
			// Called once after all handlers are subscribed.
			InvokeMouseMove();
		}

		protected override void OnDetaching()
		{
			base.OnDetaching();
			AssociatedObject.MouseMove        -= OnMouseMove;
			AssociatedObject.MouseLeftButtonDown   -= OnMouseLeftButtonDown;
			AssociatedObject.MouseRightButtonDown  -= OnMouseRightButtonDown;
			AssociatedObject.KeyDown               -= OnKeyDown;
		}

		#endregion

		#region handlers

		private void OnMouseMove(object sender, MouseEventArgs e)
		{
			if (Mode != BehaviorMode.Idle)
				return;

			Point   mousePosition = e.GetPosition(AssociatedObject);
			// The search reports the hit note, if any, whether the point is on its left or right
			// edge, and the type of object hit.
			var searchResults     = AssociatedObject.SearchObject(mousePosition, true);
			if (searchResults.Note == null)
			{
				// A null cursor makes the element use its inherited cursor.
				AssociatedObject.Cursor = null;
				return;
			}

			if (searchResults.IsEdgeLeft || searchResults.IsEdgeRight)
				AssociatedObject.Cursor = Cursors.SizeWE;
			else
				AssociatedObject.Cursor = Cursors.Hand;
		}

		private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			if (Mode != BehaviorMode.Idle)
				return;
			if (PianorollViewBehaviorBase.MusicalEditorVM is not {} editorVm)
				return;
			if (editorVm.Sequence is not {} sequence)
				return;
			
			// If capture fails, the click is dropped and Mode stays Idle.
			if (!AssociatedObject.CaptureMouse())
				return;
			
			using (new SelectionNotifier(sequence))
			{
				MouseDownPoint  = e.GetPosition(AssociatedObject);
				var searchedObject      = AssociatedObject.SearchObject(MouseDownPoint, true);
				// A click on empty space clears every note-related field. Unless Ctrl is held, it
				// also deselects all control parameters in the active track. It then activates the
				// part under the point and switches to SongPositionJump, keeping mouse capture.
				if (searchedObject.Note == null)
				{
					MouseDownNote     = null;
					HitObjectType     = PianorollView.HitObjectTypeEnum.None;
					IsNoteEdgeLeft    = false;
					IsNoteEdgeRight   = false;
					editorVm.LastFocusedNote = null;
					if ((Keyboard.Modifiers & ModifierKeys.Control) == 0)
					{
						editorVm.SelectAllControlParametersInActiveTrack(false);
						editorVm.DoUpdateView(this, UpdateViewTypeFlag.ControlParameterSelectionChanged);
					}
					editorVm.ChangeActivePart(MouseDownPoint);
					Mode = BehaviorMode.SongPositionJump;
					return;
				}

				MouseDownNote   = searchedObject.Note;
				IsNoteEdgeLeft  = searchedObject.IsEdgeLeft;
				IsNoteEdgeRight = searchedObject.IsEdgeRight;
				// Records whether the note was selected before the click.
				OrgIsSelected   = MouseDownNote.IsSelected;

				sequence.SetPreferableNote(MouseDownNote);

				// Hits of any other type set no mode here.
				if (searchedObject.HitObjectType == PianorollView.HitObjectTypeEnum.Note)
				{
					HitObjectType = PianorollView.HitObjectTypeEnum.Note;
					// A double click is checked first, so it wins over any modifier key.
					if (e.ClickCount == 2)
					{
						Mode = BehaviorMode.IsDoubleClick;
					}
					else if ((Keyboard.Modifiers & ModifierKeys.Shift) != 0)
					{
						editorVm.PlaybackGuideSound(MouseDownNote.Parent, MouseDownNote.NoteNumber, MouseDownNote.Phonemes, MouseDownNote.LangID);
						Mode    = BehaviorMode.NoteShiftSelect;
						AssociatedObject.Cursor = null;
					}
					else if ((Keyboard.Modifiers & ModifierKeys.Control) != 0)
					{
						editorVm.PlaybackGuideSound(MouseDownNote.Parent, MouseDownNote.NoteNumber, MouseDownNote.Phonemes, MouseDownNote.LangID);
						Mode    = BehaviorMode.NoteCtrlSelect;
						AssociatedObject.Cursor = null;
					}
					else
					{
						// A plain click on an already-selected note keeps the existing selection.
						// An unselected note becomes the only selected note in the active track.
						editorVm.ChangeActivePart(MouseDownNote.Parent);
						if (!MouseDownNote.IsSelected)
						{
							sequence.SelectNoteAndDeselectOtherNotesInActiveTrack(MouseDownNote);
							editorVm.DoUpdateView(this, UpdateViewTypeFlag.NoteSelectionChanged);
							// LastFocusedNote is updated only if the note's part actually became
							// the active part.
							if (editorVm.ActivePart != null && editorVm.ActivePart.Equals(MouseDownNote.Parent))
							{
								editorVm.LastFocusedNote = MouseDownNote;
							}
						}

						editorVm.PlaybackGuideSound(MouseDownNote.Parent, MouseDownNote.NoteNumber, MouseDownNote.Phonemes, MouseDownNote.LangID);

						// The right edge is tested before the left, so if both flags are set the
						// right resize wins.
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
					}

					// Recorded for every note hit, including a double click, where no guide sound
					// is played.
					AssociatedObject.LastGuideSoundNumber = MouseDownNote.NoteNumber;
				}
			}
		}
		
		private void OnMouseRightButtonDown(object sender, MouseButtonEventArgs e)
		{
			if (Mode != BehaviorMode.Idle)
				return;

			// A right click only sets the mode. The mode's own handling does the rest.
			Mode = BehaviorMode.NoteSingleSelect;
		}

		private void OnKeyDown(object sender, KeyEventArgs e)
		{
			// While the mouse is captured, every key is marked handled, and only Escape ends the
			// capture.
			if (AssociatedObject.IsMouseCaptured)
			{
				if (e.Key == Key.Escape)
				{
					AssociatedObject.ReleaseMouseCapture();
				}
				e.Handled = true;
			}
		}

		#endregion
	}
}
