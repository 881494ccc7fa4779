/*
 * Drives the drag of a vibrato handle on the piano roll while Mode is VibratoEdit. On left-button
 * down it snapshots the vibrato values of every selected note in the active part, keyed by the
 * note's native pointer. It then either resets the hit parameter to its default (with Ctrl) or
 * opens a score edit. Each mouse move derives the hit parameter from the cursor and each note's
 * snapshot, writes it to every selected note and redraws the pitch curve. Button up commits or
 * cancels through a Transaction, and losing capture rolls back a staged sequence; the snapshot
 * dictionary and the two flags are shared by these handlers, so the down handler must run before
 * moves read them.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.MusicalEditor
{
  public class VibratoEditBehavior : PianorollViewBehaviorBase
  {
    /// <summary>
    /// Per-note snapshot of the six vibrato parameters; CalcVibratoValue and the reset helper fill
    /// only the field for the hit handle and leave the others at their defaults.
    /// </summary>
    public struct VibratoValue
    {
      public int Rate { get; set; }

      public int Depth { get; set; }

      public VSMRelTick DurationTick { get; set; }

      /// <summary>
      /// Read only by CompareInitialVibratoHandleValue on release; new durations are computed as
      /// ticks instead.
      /// </summary>
      public float DurationRatio { get; set; }

      public int LeadingDepth { get; set; }

      public int FollowingDepth { get; set; }
    }

    /// <summary>
    /// Filled on button down and cleared on release or reset. OnMouseMove indexes it directly with
    /// the handle note, so that note must be among the selected notes when the button goes down.
    /// </summary>
    private readonly Dictionary<IntPtr, VibratoValue> vibratoValueDic = new Dictionary<IntPtr, VibratoValue>();
    /// <summary>
    /// Result of BeginScoreEdit. While false, moves still write to the notes, but UpdateScoreEdit
    /// and the EndScoreEdit on release are skipped.
    /// </summary>
    private bool editEnabled = false;
    /// <summary>
    /// Reset when a non-Ctrl press starts a drag, set by the first failed note write, and turned
    /// into a failed Transaction plus an error box on release.
    /// </summary>
    private bool errorRaisedInMouseMoving = false;

    protected override void OnAttached()
    {
      base.OnAttached();
      AssociatedObject.MouseMove += new MouseEventHandler(this.OnMouseMove);
      AssociatedObject.MouseLeftButtonDown += new MouseButtonEventHandler(this.OnMouseLeftButtonDown);
      AssociatedObject.MouseLeftButtonUp += new MouseButtonEventHandler(this.OnMouseLeftButtonUp);
      AssociatedObject.LostMouseCapture += new MouseEventHandler(this.OnLostMouseCapture);
    }

    /// <summary>
    /// Removing a new delegate works because C# delegate equality compares target and method, so
    /// these match the handlers added in OnAttached.
    /// </summary>
    protected override void OnDetaching()
    {
      base.OnDetaching();
      AssociatedObject.MouseMove -= new MouseEventHandler(this.OnMouseMove);
      AssociatedObject.MouseLeftButtonDown -= new MouseButtonEventHandler(this.OnMouseLeftButtonDown);
      AssociatedObject.MouseLeftButtonUp -= new MouseButtonEventHandler(this.OnMouseLeftButtonUp);
      AssociatedObject.LostMouseCapture -= new MouseEventHandler(this.OnLostMouseCapture);
    }

    private void OnMouseLeftButtonDown(object sender, MouseEventArgs e)
    {
      if (Mode != BehaviorMode.VibratoEdit)
        return;

      var vm = AssociatedObject.DataContext as MusicalEditorViewModel;
      if (vm?.ActivePart is not { } part)
        return;

      // Only a handle whose note lies in the active part is edited; otherwise the press is
      // ignored.
      if (HandleNote?.Parent is not { } parent || !parent.Equals(part))
        return;

      // The snapshot is taken before the Ctrl branch, so both the reset path and the drag path
      // compare against the values at press time.
      foreach (var note in part.SelectedNotes)
      {
        VibratoValue vibratoValue = new()
        {
          Rate = note.VibratoRate,
          Depth = note.VibratoDepth,
          DurationTick = note.VibratoDurationTick,
          DurationRatio = note.VibratoDurationRatio,
          LeadingDepth = note.VibratoLeadingDepth,
          FollowingDepth = note.VibratoFollowingDepth
        };
        vibratoValueDic[note.CppObjPtr] = vibratoValue;
      }

      // Ctrl+click applies the default immediately and ends the gesture: ResetHandleParameter
      // returns Mode to Idle, so later moves are ignored.
      if ((Keyboard.Modifiers & ModifierKeys.Control) != 0)
      {
        ResetHandleParameter(part);
        return;
      }

      this.errorRaisedInMouseMoving = false;
      // Adding the part to the editing list pairs with ClearEditingScoreList on release or capture
      // loss.
      editEnabled = part.BeginScoreEdit();
      if (editEnabled)
        vm.AppendEditingScoreList(part);
    }

    private void OnMouseMove(object sender, MouseEventArgs e)
    {
      if (Mode != BehaviorMode.VibratoEdit)
        return;

      var vm = AssociatedObject.DataContext as MusicalEditorViewModel;
      if (vm?.ActivePart is not { } part)
        return;

      if (HandleNote?.Parent is not { } parent || !parent.Equals(part))
        return;

      Point pt = e.GetPosition(AssociatedObject);
      AssociatedObject.UpdateMoveVibratoHandle(HandleNote, pt);

      var vibratoValue = vibratoValueDic[HandleNote.CppObjPtr];
      // The value bubble is passed the handle note's press-time snapshot together with the cursor
      // point.
      AssociatedObject.UpdateSpeechBubbleVibratoHandleValue(HandleNote, HitVibratoHandleType, vibratoValue, pt);

      var edited = false;
      // Each note's new value comes from its own snapshot, so notes with different starting values
      // are not forced to one number. The first failed write stops the loop and marks the whole
      // drag as failed.
      foreach (var note in part.SelectedNotes)
      {
        if (!CalcVibratoValue(note, pt, out var newVibratoValue))
          continue;

        var ok = false;
        switch (HitVibratoHandleType)
        {
          case VibratoHandleType.Rate:
            // Rate and Depth are written as a vibrato event at relative tick zero, and a null
            // return counts as failure.
            ok = note.InsertVibratoEvent(VSMRelTick.Zero, VSMVibratoEventType.Rate,
                newVibratoValue.Rate) != null;
            break;
          case VibratoHandleType.Duration:
            ok = note.SetVibratoDuration(newVibratoValue.DurationTick);
            break;
          case VibratoHandleType.Depth:
            ok = note.InsertVibratoEvent(VSMRelTick.Zero, VSMVibratoEventType.Depth,
                newVibratoValue.Depth) != null;
            break;
          case VibratoHandleType.LeadingDepth:
            ok = note.SetVibratoLeadingDepth(newVibratoValue.LeadingDepth);
            break;
          case VibratoHandleType.FollowingDepth:
            ok = note.SetVibratoFollowingDepth(newVibratoValue.FollowingDepth);
            break;
        }

        if (ok)
          edited = true;
        else
        {
          this.errorRaisedInMouseMoving = true;
          break;
        }
      }

      // The score edit is refreshed only when an edit is open and at least one note was written.
      // The pitch curve is redrawn only when that refresh succeeds.
      if (editEnabled && edited)
        if (part.UpdateScoreEdit())
        {
          AssociatedObject.UpdatePitchCurve();
        }
    }

    private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
      // Hides the handle display, returns to Idle and releases capture. Every exit after the mode
      // check goes through it, either directly or via error.
      void finish()
      {
        AssociatedObject.EndMoveVibratoHandle();
        AssociatedObject.xHandleValue.Visibility = Visibility.Hidden;
        // Mode becomes Idle before capture is released. The LostMouseCapture that
        // ReleaseMouseCapture raises then fails the mode check in OnLostMouseCapture and does not
        // roll back.
        Mode = BehaviorMode.Idle;
        AssociatedObject.Cursor = null;
        AssociatedObject.ReleaseMouseCapture();
      }

      void error()
      {
        MessageBoxDeliverer.GeneralError(Properties.Resources.MsgBox_Edit_Vibrato_Error);
        finish();
      }

      if (Mode != BehaviorMode.VibratoEdit)
        return;

      var vm = MusicalEditorVM;
      // Without a sequence there is nothing to commit, so the handler only tears down.
      if (vm?.VSMSequence is not {} seq)
      {
        finish();
        return;
      }

      // Each path inside sets trans.Result before the block ends. It is false when the value is
      // unchanged, when a write failed, or when there is no handle note.
      using (var trans = new Transaction(seq))
      {
        if (HandleNote?.Parent is { } part)
        {
          var p = e.GetPosition(AssociatedObject);
          // Releasing where the handle maps back to its press-time value cancels the score edit
          // outright, even though moves may have written intermediate values.
          if (CompareInitialVibratoHandleValue(HandleNote, HitVibratoHandleType, p))
          {
            part.CancelScoreEdit();
            vm.ClearEditingScoreList();
            this.vibratoValueDic.Clear();
            trans.Result = false;
          }
          else
          {
            if (editEnabled)
            {
              part.EndScoreEdit();
              vm.ClearEditingScoreList();
            }

            this.vibratoValueDic.Clear();

            // For example, if one SetVibratoDuration call failed mid-drag, Result becomes false
            // and the error box appears. The early return avoids a second finish, since error
            // already ran it.
            trans.Result = !this.errorRaisedInMouseMoving;
            if (!trans.Result)
            {
              error();
              return;
            }
          }
        }
        else
        {
          trans.Result = false;
        }
      }

      finish();
    }

    private void OnLostMouseCapture(object sender, MouseEventArgs e)
    {
      if (Mode != BehaviorMode.VibratoEdit)
        return;

      MusicalEditorViewModel vm = AssociatedObject.DataContext as MusicalEditorViewModel;
      // Only a staged sequence is rolled back, which discards the drag's uncommitted writes. The
      // open score edit is then cancelled and the curve redrawn. Capture is already lost, so it is
      // not released here.
      if (vm?.Sequence is { VSMSequence: { IsStaged: true } seq })
      {
        seq.Rollback();

        if (editEnabled && vm.ActivePart is { } part)
        {
          part.CancelScoreEdit();
          vm.ClearEditingScoreList();
        }

        AssociatedObject.UpdatePitchCurve();
      }

      AssociatedObject.EndMoveVibratoHandle();
      AssociatedObject.xHandleValue.Hide();
      Mode = BehaviorMode.Idle;
      AssociatedObject.Cursor = null;
    }

    /// <summary>
    /// Returns false for a note without a snapshot or when no handle was hit; otherwise it fills
    /// only the field for the hit handle.
    /// </summary>
    private bool CalcVibratoValue(WIVSMNote note, Point pt, out VibratoValue vibratoValue)
    {
      vibratoValue = new VibratoValue();

      if (!vibratoValueDic.ContainsKey(note.CppObjPtr))
        return false;

      var initValue = vibratoValueDic[note.CppObjPtr];
      switch (HitVibratoHandleType)
      {
        case VibratoHandleType.Rate:
        {
          var rate = AssociatedObject.CalcVibratoRate(initValue.Rate, pt);
          vibratoValue.Rate = rate;
        }
          break;
        case VibratoHandleType.Duration:
        {
          // The ratio is taken once from the handle note's position and scaled by each note's own
          // length. With a ratio of 0.5, a 480-tick note gets 240; a 481-tick note gives 240.5,
          // which Math.Round's default to-even rounding makes 240.
          var durationRatio = AssociatedObject.CalcVibratoDurationRatio(HandleNote, pt);
          var duration = (VSMRelTick)(long)Math.Round(note.DurationTick.Value * durationRatio);
          vibratoValue.DurationTick = duration;
        }
          break;
        case VibratoHandleType.Depth:
        {
          var depth = AssociatedObject.CalcVibratoDepth(initValue.Depth, pt);
          vibratoValue.Depth = depth;
        }
          break;
        case VibratoHandleType.LeadingDepth:
        {
          var leadingDepth = AssociatedObject.CalcVibratoLeadingDepth(initValue.LeadingDepth, pt);
          vibratoValue.LeadingDepth = leadingDepth;
        }
          break;
        case VibratoHandleType.FollowingDepth:
        {
          var followingDepth = AssociatedObject.CalcVibratoFollowingDepth(initValue.FollowingDepth, pt);
          vibratoValue.FollowingDepth = followingDepth;
        }
          break;
        case VibratoHandleType.None:
        default:
          return false;
      }

      return true;
    }

    /// <summary>
    /// Reports whether the release point maps back to the handle note's press-time value. It
    /// returns false for a null note or a note without a snapshot.
    /// </summary>
    private bool CompareInitialVibratoHandleValue(WIVSMNote note, VibratoHandleType vibratoHandleType, Point pt)
    {
      if (note == null || !vibratoValueDic.ContainsKey(note.CppObjPtr))
        return false;

      var initValue = vibratoValueDic[note.CppObjPtr];
      // For None both values stay 0, so the result is "unchanged" and the caller cancels the edit.
      float initVibratoHandleValue = 0;
      float newVibratoHandleValue = 0;
      switch (vibratoHandleType)
      {
        case VibratoHandleType.Rate:
        {
          initVibratoHandleValue = initValue.Rate;
          newVibratoHandleValue = AssociatedObject.CalcVibratoRate(initValue.Rate, pt);
        }
          break;
        case VibratoHandleType.Duration:
        {
          // Duration ratios are compared at two decimals, so 0.499 and 0.504 both round to 0.50
          // and count as unchanged. The other handles compare whole numbers converted to float.
          initVibratoHandleValue = (float)Math.Round(initValue.DurationRatio, 2, MidpointRounding.AwayFromZero);
          newVibratoHandleValue = (float)Math.Round(AssociatedObject.CalcVibratoDurationRatio(note, pt), 2, MidpointRounding.AwayFromZero);
        }
          break;
        case VibratoHandleType.Depth:
        {
          initVibratoHandleValue = initValue.Depth;
          newVibratoHandleValue = AssociatedObject.CalcVibratoDepth(initValue.Depth, pt);
        }
          break;
        case VibratoHandleType.LeadingDepth:
        {
          initVibratoHandleValue = initValue.LeadingDepth;
          newVibratoHandleValue = AssociatedObject.CalcVibratoLeadingDepth(initValue.LeadingDepth, pt);
        }
          break;
        case VibratoHandleType.FollowingDepth:
        {
          initVibratoHandleValue = initValue.FollowingDepth;
          newVibratoHandleValue = AssociatedObject.CalcVibratoFollowingDepth(initValue.FollowingDepth, pt);
        }
          break;
        case VibratoHandleType.None:
          break;
      }

      return initVibratoHandleValue == newVibratoHandleValue;
    }

    /// <summary>
    /// Runs on Ctrl+click in place of a drag. It opens its own score edit, writes the default for
    /// the hit parameter into each selected note whose snapshot differs, closes the edit, clears
    /// the snapshot and reports failure through a Transaction.
    /// </summary>
    private void ResetHandleParameter(WIVSMMidiPart part)
    {
      void finish()
      {
        AssociatedObject.EndMoveVibratoHandle();
        AssociatedObject.xHandleValue.Visibility = Visibility.Hidden;
        Mode = BehaviorMode.Idle;
        AssociatedObject.Cursor = null;
        AssociatedObject.ReleaseMouseCapture();
      }

      void error()
      {
        MessageBoxDeliverer.GeneralError(Properties.Resources.MsgBox_Edit_Pitch_Error);
        finish();
      }

      var vm = AssociatedObject.DataContext as MusicalEditorViewModel;
      if (vm?.VSMSequence is not { } seq || part == null)
      {
        finish();
        return;
      }

      // BeginScoreEdit must be called here because the Ctrl path returns before the down handler
      // opens an edit.
      editEnabled = part.BeginScoreEdit();
      if (editEnabled)
        vm.AppendEditingScoreList(part);

      var error_raised = false;
      var edited = false;
      foreach (var note in part.SelectedNotes)
      {
        if (!GetVibratoValueOfVibratoHandleParameterChangedToDefault(note, out var newVibratoValue))
          continue;

        var ok = false;
        switch (HitVibratoHandleType)
        {
          case VibratoHandleType.Rate:
            ok = note.InsertVibratoEvent(VSMRelTick.Zero, VSMVibratoEventType.Rate,
                newVibratoValue.Rate) != null;
            break;
          case VibratoHandleType.Duration:
            ok = note.SetVibratoDuration(newVibratoValue.DurationTick);
            break;
          case VibratoHandleType.Depth:
            ok = note.InsertVibratoEvent(VSMRelTick.Zero, VSMVibratoEventType.Depth,
                newVibratoValue.Depth) != null;
            break;
          case VibratoHandleType.LeadingDepth:
          {
            // Leading and following depth go through the AI note expression as a fraction of
            // maxAiVibratoDepthHandleValue, rounded to one decimal. If that maximum were 100, a UI
            // value of 64 would store 0.6.
            var aiNoteExpression = note.GetAiNoteExpression();
            aiNoteExpression.VibratoLeadingDepth =
              (float)Math.Round((float)newVibratoValue.LeadingDepth / Design.UI.Note.maxAiVibratoDepthHandleValue, 1,
                MidpointRounding.AwayFromZero);
            ok = note.SetAiNoteExpression(aiNoteExpression);
          }
            break;
          case VibratoHandleType.FollowingDepth:
          {
            var aiNoteExpression = note.GetAiNoteExpression();
            aiNoteExpression.VibratoFollowingDepth =
              (float)Math.Round((float)newVibratoValue.FollowingDepth / Design.UI.Note.maxAiVibratoDepthHandleValue, 1,
                MidpointRounding.AwayFromZero);
            ok = note.SetAiNoteExpression(aiNoteExpression);
          }
            break;
        }

        if (ok)
          edited = true;
        else
        {
          error_raised = true;
          break;
        }
      }

      if (editEnabled)
      {
        if (edited)
        {
          if (part.UpdateScoreEdit())
          {
            AssociatedObject.UpdatePitchCurve();
          }

          // EndScoreEdit runs only when something was written; otherwise the edit opened above is
          // cancelled.
          part.EndScoreEdit();
        }
        else
        {
          part.CancelScoreEdit();
        }

        vm.ClearEditingScoreList();
      }

      // The snapshot is cleared before the Transaction, so a failure still leaves no stale values
      // for the next press.
      vibratoValueDic.Clear();
      using (var trans = new Transaction(seq))
      {
        trans.Result = !error_raised;
        if (!trans.Result)
        {
          error();
          return;
        }
      }

      finish();
    }

    /// <summary>
    /// Computes the default for the hit parameter and returns true only when it differs from the
    /// snapshot, so notes already at the default are skipped. Rate, depth and duration defaults
    /// come from the note; leading and following depth come from the part's default AI expression
    /// converted to the UI scale.
    /// </summary>
    private bool GetVibratoValueOfVibratoHandleParameterChangedToDefault(WIVSMNote note, out VibratoValue vibratoValue)
    {
      vibratoValue = new VibratoValue();

      if (note?.Parent is not { } part || !vibratoValueDic.ContainsKey(note.CppObjPtr))
        return false;

      var initValue = vibratoValueDic[note.CppObjPtr];
      var aiNoteExpression = part.GetDefaultAiNoteExpression();
      int prevValue;
      int newValue;
      switch (HitVibratoHandleType)
      {
        case VibratoHandleType.Rate:
          prevValue = initValue.Rate;
          newValue = note.GetDefaultAiVibratoEventValue(VSMVibratoEventType.Rate);
          vibratoValue.Rate = newValue;
          break;
        case VibratoHandleType.Duration:
          // Duration ticks are cast from long to int for the comparison.
          prevValue = (int)initValue.DurationTick.Value;
          newValue = (int)(long)note.GetDefaultAiVibratoDuration(note.DurationTick);
          vibratoValue.DurationTick = (VSMRelTick)(long)newValue;
          break;
        case VibratoHandleType.Depth:
          prevValue = initValue.Depth;
          newValue = note.GetDefaultAiVibratoEventValue(VSMVibratoEventType.Depth);
          vibratoValue.Depth = newValue;
          break;
        case VibratoHandleType.LeadingDepth:
          prevValue = initValue.LeadingDepth;
          newValue = WIVSMNote.CalcUIVibratoLeadingDepth(aiNoteExpression.VibratoLeadingDepth);
          vibratoValue.LeadingDepth = newValue;
          break;
        case VibratoHandleType.FollowingDepth:
          prevValue = initValue.FollowingDepth;
          newValue = WIVSMNote.CalcUIVibratoFollowingDepth(aiNoteExpression.VibratoFollowingDepth);
          vibratoValue.FollowingDepth = newValue;
          break;
        case VibratoHandleType.None:
        default:
          return false;
      }

      return prevValue != newValue;
    }
  }
}
