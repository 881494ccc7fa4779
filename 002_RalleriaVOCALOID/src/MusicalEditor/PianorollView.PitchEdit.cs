/*
 * Lets the user drag a pitch handle on a note to change one AI note expression parameter of every
 * selected note in the active part, or reset that parameter with a Ctrl-click. Mouse-down
 * snapshots each selected note's expression into aiNoteExpressionDic and begins a score edit. Each
 * mouse-move adds the vertical drag offset to the snapshot values, writes the results to the notes
 * and redraws the pitch curve. Mouse-up ends or cancels the edit inside a Transaction and returns
 * Mode to Idle, while losing capture rolls back a staged sequence. The editEnabled and
 * errorRaisedInMouseMoving fields carry state from one handler to the next.
 */
using Microsoft.Xaml.Behaviors;
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Windows;
using Ralleria.VOCALOID.VSM;
using System.Windows.Input;

// ReSharper disable once CheckNamespace

namespace Ralleria.VOCALOID.MusicalEditor;

public class PitchEditBehavior : PianorollViewBehaviorBase
{
    /// <summary>
    /// Subscribes four mouse handlers, and OnDetaching removes the same four, so no handler stays
    /// attached after detaching.
    /// </summary>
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

    /// <summary>
    /// Acts only in PitchEdit mode and only when the grabbed HandleNote belongs to the active part.
    /// Snapshots are taken before the Ctrl check because both the drag path and
    /// ResetHandleParameter read them.
    /// </summary>
    private void OnMouseLeftButtonDown(object sender, MouseEventArgs e)
    {
        if (Mode != BehaviorMode.PitchEdit)
        {
            return;
        }

        if (AssociatedObject.DataContext is not MusicalEditorViewModel vm ||
            vm.ActivePart is not WIVSMMidiPart part)
        {
            return;
        }

        if (HandleNote?.Parent is not WIVSMMidiPart parent ||
            !parent.Equals(part))
        {
            return;
        }

        // The indexer replaces any entry already held for the same native pointer, so each
        // selected note has one snapshot, taken before any change in this gesture.
        foreach (var note in part.SelectedNotes)
        {
            aiNoteExpressionDic[note.CppObjPtr] = note.GetAiNoteExpression();
        }

        // A Ctrl-click resets instead of starting a drag. ResetHandleParameter completes the whole
        // edit and returns Mode to Idle itself, so the later mouse-up finds the mode changed and
        // does nothing.
        if ((Keyboard.Modifiers & ModifierKeys.Control) != 0)
        {
            ResetHandleParameter(part);
            return;
        }

        // Cleared here so that a write failure from an earlier drag cannot fail this one.
        errorRaisedInMouseMoving = false;
        // When BeginScoreEdit returns false, moves still write note expressions but skip
        // UpdateScoreEdit, and mouse-up skips EndScoreEdit.
        editEnabled = part.BeginScoreEdit();
        if (editEnabled)
        {
            vm.AppendEditingScoreList(part);
        }
    }

    /// <summary>
    /// True while a score edit begun by mouse-down or ResetHandleParameter is open. The move,
    /// button-up and lost-capture handlers read it.
    /// </summary>
    private bool editEnabled;
    /// <summary>
    /// Set when SetAiNoteExpression fails during a drag. Mouse-up turns it into a false transaction
    /// result and an error message.
    /// </summary>
    private bool errorRaisedInMouseMoving;

    private void OnMouseMove(object sender, MouseEventArgs e)
    {
        if (Mode != BehaviorMode.PitchEdit)
        {
            return;
        }

        if (AssociatedObject.DataContext is not MusicalEditorViewModel vm ||
            vm.ActivePart is not WIVSMMidiPart part)
        {
            return;
        }

        if (HandleNote?.Parent is not WIVSMMidiPart parent ||
            !parent.Equals(part))
        {
            return;
        }

        Point p = e.GetPosition(AssociatedObject);
        AssociatedObject.UpdateMovePitchHandle(p);

        // The speech bubble shows the grabbed note's value computed from its mouse-down snapshot,
        // so it reads the dictionary and not the note's current expression.
        var aiNoteExpression = aiNoteExpressionDic[HandleNote.CppObjPtr];
        // The offset is measured from the mouse-down position, not from the previous move, so each
        // move recomputes every value from the snapshots instead of adding to the last result.
        var offset = AssociatedObject.CalcPitchHandleOffsetY(p.Y);
        AssociatedObject.UpdateSpeechBubblePitchHandleValue(
            HitPitchHandleType,
            aiNoteExpression,
            offset);

        bool needsUpdate = false;
        // Notes without a snapshot are skipped by CalcAiNoteExpression. The first failing
        // SetAiNoteExpression stops the loop and leaves the notes after it unchanged.
        foreach (var note in part.SelectedNotes)
        {
            if (CalcAiNoteExpression(
                note,
                offset,
                out VSMAiNoteExpression newAiNoteExpression))
            {
                if (note.SetAiNoteExpression(newAiNoteExpression))
                {
                    needsUpdate = true;
                }
                else
                {
                    errorRaisedInMouseMoving = true;
                    break;
                }
                
            }
        }

        // The curve is redrawn only when an edit is open, some note changed and UpdateScoreEdit
        // succeeded.
        if (editEnabled && needsUpdate &&
            part.UpdateScoreEdit(true, 0, 0))
        {
            AssociatedObject.UpdatePitchCurve();
        }
    }

    private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
        if (Mode != BehaviorMode.PitchEdit)
        {
            return;
        }

        // Shared cleanup that ends the handle move, hides the value display, returns to Idle,
        // restores the cursor and releases capture. Every path past the mode check runs it exactly
        // once, directly or through error().
        void finish()
        {
            AssociatedObject.EndMovePitchHandle();
            AssociatedObject.xHandleValue.Visibility = Visibility.Hidden;
            Mode = BehaviorMode.Idle;
            AssociatedObject.Cursor = null;
            AssociatedObject.ReleaseMouseCapture();
        }

        void error()
        {
            MessageBoxDeliverer.GeneralError(
                Properties.Resources.MsgBox_Edit_Pitch_Error);
            finish();
        }

        var vm = MusicalEditorVM;
        if (vm?.VSMSequence is not WIVSMSequence sequence)
        {
            finish();
            return;
        }

        using (Transaction tx = new Transaction(sequence))
        {
            if (HandleNote?.Parent is WIVSMMidiPart part)
            {
                Point p = e.GetPosition(AssociatedObject);
                var offset = AssociatedObject.CalcPitchHandleOffsetY(p.Y);

                // True when the clamped drop value equals the grabbed note's snapshot. That
                // happens with no vertical movement, or when the snapshot already sits at the
                // clamp limit in the drag direction. In that case the edit is cancelled, the
                // snapshots are dropped and the result stays false.
                if (CompareInitialPitchHandleValue(HandleNote,
                    HitPitchHandleType, offset))
                {
                    part.CancelScoreEdit();
                    vm.ClearEditingScoreList();
                    aiNoteExpressionDic.Clear();
                    tx.Result = false;
                }
                else
                {
                    if (editEnabled)
                    {
                        part.EndScoreEdit();
                        vm.ClearEditingScoreList();
                    }

                    aiNoteExpressionDic.Clear();
                    // A write failure during the drag makes the result false. error() shows the
                    // message and already runs finish(), so the method returns to avoid a second
                    // finish().
                    tx.Result = !errorRaisedInMouseMoving;
                    if (!tx.Result)
                    {
                        error();
                        return;
                    }
                }
            }
            else
            {
                // The handle note has no MIDI part parent, so there is nothing to commit.
                tx.Result = false;
            }
        }

        finish();

    }

    /// <summary>
    /// On losing capture mid-drag, a staged sequence is rolled back, any open score edit is
    /// cancelled and the curve is redrawn. The UI is then reset as finish() does, except for
    /// ReleaseMouseCapture, since capture is already gone.
    /// </summary>
    private void OnLostMouseCapture(object sender, MouseEventArgs e)
    {
        if (Mode != BehaviorMode.PitchEdit)
        {
            return;
        }

        if (AssociatedObject.DataContext is MusicalEditorViewModel vm &&
            vm.Sequence is Sequence s &&
            s.VSMSequence is WIVSMSequence sequence &&
            sequence.IsStaged)
        {
            sequence.Rollback();

            if (editEnabled &&
                vm.ActivePart is WIVSMMidiPart part)
            {
                part.CancelScoreEdit();
                vm.ClearEditingScoreList();
            }

            AssociatedObject.UpdatePitchCurve();
        }
        AssociatedObject.EndMovePitchHandle();
        AssociatedObject.xHandleValue.Hide();
        Mode = BehaviorMode.Idle;
        AssociatedObject.Cursor = null;
    }

    /// <summary>
    /// Starts from the note's current expression and overwrites only the field picked by
    /// HitPitchHandleType with the snapshot value plus offset, clamped to
    /// MinAiNoteExpression..MaxAiNoteExpression. For example, a snapshot PitchFine of 0.2 and an
    /// offset of 0.3 give 0.5 if that lies in range. Returns false, with a default output, for a
    /// null note, a note not snapshotted at mouse-down, or handle type None.
    /// </summary>
    private bool CalcAiNoteExpression(WIVSMNote note, float offset,
        out VSMAiNoteExpression aiNoteExpression)
    {
        if (note is null || !aiNoteExpressionDic.ContainsKey(note.CppObjPtr))
        {
            aiNoteExpression = default;
            return false;
        }
        
        var defaultValue = aiNoteExpressionDic[note.CppObjPtr];

        aiNoteExpression = note.GetAiNoteExpression();
        float newValue;
        switch (HitPitchHandleType)
        {
        case PitchHandleType.Fine:
            newValue = Math.Clamp(defaultValue.PitchFine + offset,
                WIVSMNote.MinAiNoteExpression,
                WIVSMNote.MaxAiNoteExpression);
            aiNoteExpression.PitchFine = newValue;
            break;
        case PitchHandleType.DriftStart:
            newValue = Math.Clamp(defaultValue.PitchDriftStart + offset,
                WIVSMNote.MinAiNoteExpression,
                WIVSMNote.MaxAiNoteExpression);
            aiNoteExpression.PitchDriftStart = newValue;
            break;
        case PitchHandleType.DriftEnd:
            newValue = Math.Clamp(defaultValue.PitchDriftEnd + offset,
                WIVSMNote.MinAiNoteExpression,
                WIVSMNote.MaxAiNoteExpression);
            aiNoteExpression.PitchDriftEnd = newValue;
            break;
        case PitchHandleType.ScalingOrigin:
            newValue = Math.Clamp(defaultValue.PitchScalingOrigin + offset,
                WIVSMNote.MinAiNoteExpression,
                WIVSMNote.MaxAiNoteExpression);
            aiNoteExpression.PitchScalingOrigin = newValue;
            break;
        case PitchHandleType.TransitionStart:
            newValue = Math.Clamp(defaultValue.PitchTransitionStart + offset,
                WIVSMNote.MinAiNoteExpression,
                WIVSMNote.MaxAiNoteExpression);
            aiNoteExpression.PitchTransitionStart = newValue;
            break;
        case PitchHandleType.TransitionEnd:
            newValue = Math.Clamp(defaultValue.PitchTransitionEnd + offset,
                WIVSMNote.MinAiNoteExpression,
                WIVSMNote.MaxAiNoteExpression);
            aiNoteExpression.PitchTransitionEnd = newValue;
            break;
        case PitchHandleType.None:
        default:
            return false;
        }

        return true;
    }

    /// <summary>
    /// Tells whether the drop leaves the grabbed note's parameter where it started. It reads the
    /// snapshot field for pitchHandleType, applies the offset and clamp the same way
    /// CalcAiNoteExpression does, and compares. A missing note or snapshot gives false, so the
    /// caller goes on to commit. For None the starting value is 0.0f.
    /// </summary>
    private bool CompareInitialPitchHandleValue(WIVSMNote note,
        PitchHandleType pitchHandleType, float offset)
    {
        if (note is null || !aiNoteExpressionDic.ContainsKey(note.CppObjPtr))
        {
            return false;
        }

        var aiNoteExpression = aiNoteExpressionDic[note.CppObjPtr];
        float value = 0.0f;
        switch (pitchHandleType)
        {
        case PitchHandleType.Fine:
            value = aiNoteExpression.PitchFine;
            break;
        case PitchHandleType.DriftStart:
            value = aiNoteExpression.PitchDriftStart;
            break;
        case PitchHandleType.DriftEnd:
            value = aiNoteExpression.PitchDriftEnd;
            break;
        case PitchHandleType.ScalingOrigin:
            value = aiNoteExpression.PitchScalingOrigin;
            break;
        case PitchHandleType.TransitionStart:
            value = aiNoteExpression.PitchTransitionStart;
            break;
        case PitchHandleType.TransitionEnd:
            value = aiNoteExpression.PitchTransitionEnd;
            break;
        case PitchHandleType.None:
            break;
        }

        var newValue = Math.Clamp(value + offset,
            WIVSMNote.MinAiNoteExpression,
            WIVSMNote.MaxAiNoteExpression);

        return value == newValue;
    }

    /// <summary>
    /// Sets the hit parameter of every selected note that has a snapshot to the part's default,
    /// inside a score edit of its own. It clears the snapshots and reports write failure through a
    /// Transaction, ending in Idle as mouse-up does.
    /// </summary>
    private void ResetHandleParameter(WIVSMMidiPart part)
    {
        void finish()
        {
            AssociatedObject.EndMovePitchHandle();
            AssociatedObject.xHandleValue.Visibility = Visibility.Hidden;
            Mode = BehaviorMode.Idle;
            AssociatedObject.Cursor = null;
            AssociatedObject.ReleaseMouseCapture();
        }

        void error()
        {
            MessageBoxDeliverer.GeneralError(
                Properties.Resources.MsgBox_Edit_Pitch_Error);
            finish();
        }

        // Without a view model, sequence or part there is nothing to reset, so only the UI is
        // reset.
        if (AssociatedObject.DataContext is not MusicalEditorViewModel vm ||
            vm.VSMSequence is not WIVSMSequence sequence ||
            part is null)
        {
            finish();
            return;
        }

        editEnabled = part.BeginScoreEdit();
        if (editEnabled)
        {
            vm.AppendEditingScoreList(part);
        }

        bool error_raised = false;
        bool needs_update = false;
        
        foreach (var note in part.SelectedNotes)
        {
            // Notes whose snapshot already holds the default return false and are not written.
            if (GetAiNoteExpressionOfPitchHandleParameterChangedtoDefault(note,
                out VSMAiNoteExpression newAiNoteExpression))
            {
                if (note.SetAiNoteExpression(newAiNoteExpression))
                {
                    needs_update = true;
                }
                else
                {
                    error_raised = true;
                    break;
                }
            }
        }

        if (editEnabled)
        {
            if (needs_update)
            {
                if (part.UpdateScoreEdit(true, 0, 0))
                {
                    AssociatedObject.UpdatePitchCurve();
                }

                // EndScoreEdit is called only when something changed. When nothing did, the begun
                // edit is cancelled.
                part.EndScoreEdit();
            }
            else
            {
                part.CancelScoreEdit();
            }
            vm.ClearEditingScoreList();
        }

        // Cleared here because Mode becomes Idle, so the following mouse-up returns early and
        // never clears them.
        aiNoteExpressionDic.Clear();

        // The result records whether every write succeeded. On failure error() shows the message
        // and runs finish(), so the final finish() is skipped.
        using (Transaction tx = new Transaction(sequence))
        {
            tx.Result = !error_raised;
            if (!tx.Result)
            {
                error();
                return;
            }
        }

        finish();
    }

    /// <summary>
    /// Gives the note's expression with the hit parameter replaced by the default from
    /// DefaultHandleParameterValue. Returns false when the note or its snapshot is missing, the
    /// handle type is None, or the snapshot value already equals the default. The comparison uses
    /// the mouse-down snapshot, not the note's live value.
    /// </summary>
    private bool GetAiNoteExpressionOfPitchHandleParameterChangedtoDefault(
        WIVSMNote note,
        out VSMAiNoteExpression aiNoteExpression)
    {
        if (note is null || !aiNoteExpressionDic.ContainsKey(note.CppObjPtr))
        {
            aiNoteExpression = default;
            return false;
        }

        // Fetched per call, so GetDefaultAiNoteExpression runs once for each selected note.
        var defaultValue = DefaultHandleParameterValue();
        aiNoteExpression = note.GetAiNoteExpression();
        var aiNoteExpressionByBeginEditing =
            aiNoteExpressionDic[note.CppObjPtr];

        float aiNoteExpressionValue;
        float defaultHandleParameterValue;
        switch (HitPitchHandleType)
        {
        case PitchHandleType.Fine:
            aiNoteExpressionValue = aiNoteExpressionByBeginEditing.PitchFine;
            defaultHandleParameterValue = defaultValue;
            aiNoteExpression.PitchFine = defaultHandleParameterValue;
            break;
        case PitchHandleType.DriftStart:
            aiNoteExpressionValue =
                aiNoteExpressionByBeginEditing.PitchDriftStart;
            defaultHandleParameterValue = defaultValue;
            aiNoteExpression.PitchDriftStart = defaultHandleParameterValue;
            break;
        case PitchHandleType.DriftEnd:
            aiNoteExpressionValue =
                aiNoteExpressionByBeginEditing.PitchDriftEnd;
            defaultHandleParameterValue = defaultValue;
            aiNoteExpression.PitchDriftEnd = defaultHandleParameterValue;
            break;
        case PitchHandleType.ScalingOrigin:
            aiNoteExpressionValue =
                aiNoteExpressionByBeginEditing.PitchScalingOrigin;
            defaultHandleParameterValue = defaultValue;
            aiNoteExpression.PitchScalingOrigin = defaultHandleParameterValue;
            break;
        case PitchHandleType.TransitionStart:
            aiNoteExpressionValue =
                aiNoteExpressionByBeginEditing.PitchTransitionStart;
            defaultHandleParameterValue = defaultValue;
            aiNoteExpression.PitchTransitionStart =
                defaultHandleParameterValue;
            break;
        case PitchHandleType.TransitionEnd:
            aiNoteExpressionValue =
                aiNoteExpressionByBeginEditing.PitchTransitionEnd;
            defaultHandleParameterValue = defaultValue;
            aiNoteExpression.PitchTransitionEnd = defaultHandleParameterValue;
            break;
        case PitchHandleType.None:
        default:
            return false;
        }

        if (aiNoteExpressionValue == defaultHandleParameterValue)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Reads the hit parameter from the active part's default expression. Returns 0.0f when there
    /// is no view model or active MIDI part, or when the handle type is None.
    /// </summary>
    private float DefaultHandleParameterValue()
    {
        if (AssociatedObject.DataContext is not
                MusicalEditorViewModel vm ||
            vm.ActivePart is not WIVSMMidiPart part)
        {
            return 0.0f;
        }

        float defaultHandleParameterValue;
        var aiNoteExpression = part.GetDefaultAiNoteExpression();
        switch (HitPitchHandleType)
        {
        case PitchHandleType.Fine:
            defaultHandleParameterValue = aiNoteExpression.PitchFine;
            break;
        case PitchHandleType.DriftStart:
            defaultHandleParameterValue = aiNoteExpression.PitchDriftStart;
            break;
        case PitchHandleType.DriftEnd:
            defaultHandleParameterValue = aiNoteExpression.PitchDriftEnd;
            break;
        case PitchHandleType.ScalingOrigin:
            defaultHandleParameterValue =
                aiNoteExpression.PitchScalingOrigin;
            break;
        case PitchHandleType.TransitionStart:
            defaultHandleParameterValue =
                aiNoteExpression.PitchTransitionStart;
            break;
        case PitchHandleType.TransitionEnd:
            defaultHandleParameterValue =
                aiNoteExpression.PitchTransitionEnd;
            break;
        case PitchHandleType.None:
        default:
            defaultHandleParameterValue = 0.0f;
            break;
        }

        return defaultHandleParameterValue;
    }

    /// <summary>
    /// Mouse-down snapshots keyed by each note's CppObjPtr. Drag and reset leave any note without
    /// an entry untouched. Button-up and ResetHandleParameter clear it.
    /// </summary>
    private readonly Dictionary<nint, VSMAiNoteExpression>
        aiNoteExpressionDic = [];
}
