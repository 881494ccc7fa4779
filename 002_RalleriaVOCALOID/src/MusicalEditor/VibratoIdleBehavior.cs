/*
 * Handles pointer input in the vibrato view while Mode is Idle. Hovering highlights the note under
 * the cursor and picks a cursor shape for a handle, note edge, note body or empty space. A left
 * press captures the mouse and records what was hit in base-class state (hit types, MouseDownNote,
 * HandleNote). It then moves Mode to the next state, and VibratoEdit hands the drag to
 * VibratoEditBehavior. A right press switches to single-select, and Enter while captured clears
 * the highlight and releases capture.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace Ralleria.VOCALOID.MusicalEditor
{
  public class VibratoIdleBehavior : PianorollViewIdleBehaviorBase
  {
    protected override void OnAttached()
    {
      base.OnAttached();
      AssociatedObject.MouseMove += new MouseEventHandler(this.OnMouseMove);
      AssociatedObject.MouseLeftButtonDown += new MouseButtonEventHandler(this.OnMouseLeftButtonDown);
      AssociatedObject.MouseRightButtonDown += new MouseButtonEventHandler(this.OnMouseRightButtonDown);
      AssociatedObject.KeyDown += new KeyEventHandler(this.OnKeyDown);
      base.InvokeMouseMove();
    }

    protected override void OnDetaching()
    {
      base.OnDetaching();
      AssociatedObject.MouseMove -= new MouseEventHandler(this.OnMouseMove);
      AssociatedObject.MouseLeftButtonDown -= new MouseButtonEventHandler(this.OnMouseLeftButtonDown);
      AssociatedObject.MouseRightButtonDown -= new MouseButtonEventHandler(this.OnMouseRightButtonDown);
      AssociatedObject.KeyDown -= new KeyEventHandler(this.OnKeyDown);
    }

    private void OnMouseMove(object sender, MouseEventArgs e)
    {
      if (Mode != BehaviorMode.Idle)
        return;

      MusicalEditorViewModel vm = MusicalEditorVM;
      if (vm == null)
        return;

      var pt = e.GetPosition(AssociatedObject);
      var ret = AssociatedObject.SearchVibratoObject(pt);

      // The pitch curve is redrawn only when the highlighted note actually changes: from none to a
      // note, between notes, or from a note to none.
      var highlight_changed = false;
      if (ret.Note == null)
      {
        highlight_changed = vm.HighlightedNote != null;
        vm.HighlightedNote = null;
      }
      else
      {
        highlight_changed = vm.HighlightedNote == null || !vm.HighlightedNote.Equals(ret.Note);
        vm.HighlightedNote = ret.Note;
      }

      // Handles dragged vertically get SizeNS and the duration handle gets SizeWE. With no handle
      // hit, note edges show SizeWE, the note body shows Hand, and anything else shows Arrow.
      switch (ret.HitVibratoHandleType)
      {
        case VibratoHandleType.Rate:
        case VibratoHandleType.Depth:
        case VibratoHandleType.LeadingDepth:
        case VibratoHandleType.FollowingDepth:
          AssociatedObject.Cursor = Cursors.SizeNS;
          break;
        case VibratoHandleType.Duration:
          AssociatedObject.Cursor = Cursors.SizeWE;
          break;
        case VibratoHandleType.None:
        default:
          if (ret.Note == null)
          {
            AssociatedObject.Cursor = Cursors.Arrow;
          }
          else if (ret.IsEdgeLeft || ret.IsEdgeRight)
          {
            AssociatedObject.Cursor = Cursors.SizeWE;
          }
          else if (ret.HitObjectType == PianorollView.HitObjectTypeEnum.Note)
          {
            AssociatedObject.Cursor = Cursors.Hand;
          }
          else
          {
            AssociatedObject.Cursor = Cursors.Arrow;
          }
          break;
      }

      if (highlight_changed)
        AssociatedObject.UpdatePitchCurve();

      AssociatedObject.UpdateVibratoHandle(ret.HitVibratoHandleType, pt);
    }

    private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      if (Mode != BehaviorMode.Idle)
        return;

      MusicalEditorViewModel vm = MusicalEditorVM;
      if (vm?.Sequence is not { } seq)
        return;

      // A failed capture drops the press, so no mode change happens without capture. The later up
      // and LostMouseCapture handling depends on holding it.
      if (!AssociatedObject.CaptureMouse())
        return;

      // The using declaration keeps the notifier alive until the method returns, covering every
      // selection change below.
      using var block = new SelectionNotifier(seq);

      MouseDownPoint = e.GetPosition(AssociatedObject);

      var ret = AssociatedObject.SearchVibratoObject(MouseDownPoint);

      HitObjectType = ret.HitObjectType;
      HitVibratoHandleType = ret.HitVibratoHandleType;
      // At most one of MouseDownNote and HandleNote is set, chosen by hit type, and behaviors that
      // run after the mode change read them.
      MouseDownNote = ret.HitObjectType == PianorollView.HitObjectTypeEnum.Note ? ret.Note : null;
      HandleNote = ret.HitObjectType == PianorollView.HitObjectTypeEnum.Handle ? ret.Note : null;

      switch (HitObjectType)
      {
        case PianorollView.HitObjectTypeEnum.None:
          // Clicking empty space without Ctrl deselects the active track's control parameters. It
          // then switches the active part by position and moves into song-position jumping.
          if ((Keyboard.Modifiers & ModifierKeys.Control) == 0)
          {
            vm.SelectAllControlParametersInActiveTrack(false);
            vm.DoUpdateView(this,UpdateViewTypeFlag.ControlParameterSelectionChanged,null,null);
          }
          vm.ChangeActivePart(MouseDownPoint);
          Mode = BehaviorMode.SongPositionJump;
          break;
        case PianorollView.HitObjectTypeEnum.Note:
        {
          if (MouseDownNote?.Parent is not { } part)
            return;

          IsNoteEdgeLeft = ret.IsEdgeLeft;
          IsNoteEdgeRight = ret.IsEdgeRight;
          OrgIsSelected = MouseDownNote.IsSelected;

          seq.SetPreferableNote(MouseDownNote);

          // Ctrl+click only plays the guide sound and enters NoteCtrlSelect. It leaves the active
          // part and the selection as they are.
          if ((Keyboard.Modifiers & ModifierKeys.Control) != 0)
          {
            vm.PlaybackGuideSound(part, MouseDownNote.NoteNumber, MouseDownNote.Phonemes, MouseDownNote.LangID);
            Mode = BehaviorMode.NoteCtrlSelect;
            AssociatedObject.Cursor = null;
          }
          else
          {
            if (!part.Equals(vm.ActivePart))
              vm.ChangeActivePart(part);

            // コントロールパラメータの選択解除を先に行う
            // その後ノートの選択状態を変更しないと、ハンドルの不要な再描画を行わずに済む
            vm.SelectAllControlParametersInActiveTrack(false);
            vm.DoUpdateView(this,UpdateViewTypeFlag.ControlParameterSelectionChanged,null,null);

            if (!MouseDownNote.IsSelected)
            {
              seq.SelectNoteAndDeselectOtherNotesInActiveTrack(MouseDownNote);
              vm.DoUpdateView(this, UpdateViewTypeFlag.NoteSelectionChanged, null, null);
            }

            // On the second click of a double click no guide sound is played and Mode becomes
            // IsDoubleClick.
            if (e.ClickCount == 2)
            {
              Mode = BehaviorMode.IsDoubleClick;
            }
            else
            {
              vm.PlaybackGuideSound(part, MouseDownNote.NoteNumber, MouseDownNote.Phonemes, MouseDownNote.LangID);

              // The right edge wins when both edge flags are set.
              if (IsNoteEdgeRight)
                Mode = BehaviorMode.NoteResizeRightWait;
              else if (IsNoteEdgeLeft)
                Mode = BehaviorMode.NoteResizeLeftWait;
              else
                Mode = BehaviorMode.NoteMoveWait;
            }
          }

          // Stored on every note path, including the double click where no sound was played.
          AssociatedObject.LastGuideSoundNumber = MouseDownNote.NoteNumber;
          break;
        }
        case PianorollView.HitObjectTypeEnum.Handle:
        {
          if (HandleNote?.Parent is not { } part)
            return;

          if (!part.Equals(vm.ActivePart))
            vm.ChangeActivePart(part);

          seq.SetPreferableNote(HandleNote);

          // Selecting the handle's note ensures it is among the selected notes that
          // VibratoEditBehavior snapshots and then indexes by HandleNote.
          if (!HandleNote.IsSelected)
          {
            seq.SelectNoteAndDeselectOtherNotesInActiveTrack(HandleNote);
            vm.DoUpdateView(this, UpdateViewTypeFlag.NoteSelectionChanged, null, null);
          }

          vm.PlaybackGuideSound(part, HandleNote.NoteNumber, HandleNote.Phonemes, HandleNote.LangID);

          // Setting Mode to VibratoEdit makes this behavior's handlers stop reacting, and
          // VibratoEditBehavior's handlers start.
          AssociatedObject.BeginMoveVibratoHandle(HandleNote, HitVibratoHandleType, MouseDownPoint);
          Mode = BehaviorMode.VibratoEdit;
          break;
        }
      }
    }

    private void OnMouseRightButtonDown(object sender, MouseButtonEventArgs e)
    {
      if (Mode != BehaviorMode.Idle)
        return;

      // A right press only changes Mode; other behaviors act on it.
      Mode = BehaviorMode.NoteSingleSelect;
    }

    private void OnKeyDown(object sender, KeyEventArgs e)
    {
      // While captured, every key is marked handled so it goes no further. Enter also clears the
      // highlight and releases capture.
      if (AssociatedObject.IsMouseCaptured)
      {
        if (e.Key == Key.Enter)
        {
          if (MusicalEditorVM != null)
            MusicalEditorVM.HighlightedNote = null;
          AssociatedObject.ReleaseMouseCapture();
        }
        e.Handled = true;
      }
    }
  }
}
