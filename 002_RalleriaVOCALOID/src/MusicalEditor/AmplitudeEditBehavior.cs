/*
 * Drives the drag of an amplitude handle on the piano roll. A left press snapshots each selected
 * note's AI note expression, keyed by its native pointer, and opens a score-edit session on the
 * active part. Each mouse move sets the grabbed amplitude value (whole, start or end) to the
 * snapshot value plus the vertical offset, clamped to the note limits, on every selected note. The
 * release commits or discards the change inside a Transaction on the sequence, while Ctrl+press
 * resets the grabbed value to the part default instead of dragging. The snapshot dictionary,
 * editEnabled and errorRaisedInMouseMoving carry state from press to release, and every handler
 * does nothing unless Mode is AmplitudeEdit.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Ralleria.VOCALOID.VSM;
using Ralleria.VOCALOID.Properties;

namespace Ralleria.VOCALOID.MusicalEditor
{
    /// <summary>
    /// ピアノロール振幅編集時の処理を行うビヘイビアです。
    /// </summary>
    public class AmplitudeEditBehavior : PianorollViewBehaviorBase
    {
        /// <summary>楽曲の編集が有効かどうか</summary>
        private bool editEnabled = false;
        /// <summary>マウス移動中にエラーが発生したかどうか</summary>
        private bool errorRaisedInMouseMoving = false;
        /// <summary>(key) NotePointer (value) WIVSMNote.AiNoteExpression</summary>
        private readonly Dictionary<nint, VSMAiNoteExpression> aiNoteExpressionDic = [];

        // ------------------------------------------------------------
        //  Constructors
        // ------------------------------------------------------------
        #region Constructors

        #endregion Constructors

        // ------------------------------------------------------------
        //  Event handlers and overrides
        // ------------------------------------------------------------
        #region Event handlers and overrides

        /// <summary>
        /// アタッチ時の処理
        /// </summary>
        protected override void OnAttached()
        {
            base.OnAttached();
            // Subscribes the press, move, release and capture-loss handlers that make up one drag;
            // OnDetaching removes the same four.
            AssociatedObject.MouseMove += OnMouseMove;
            AssociatedObject.MouseLeftButtonDown += OnMouseLeftButtonDown;
            AssociatedObject.MouseLeftButtonUp += OnMouseLeftButtonUp;
            AssociatedObject.LostMouseCapture += OnLostMouseCapture;
        }

        /// <summary>
        /// デタッチ時の処理
        /// </summary>
        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.MouseMove -= OnMouseMove;
            AssociatedObject.MouseLeftButtonDown -= OnMouseLeftButtonDown;
            AssociatedObject.MouseLeftButtonUp -= OnMouseLeftButtonUp;
            AssociatedObject.LostMouseCapture -= OnLostMouseCapture;
        }

        /// <summary>
        /// マウス左ボタン押下時の処理
        /// </summary>
        private void OnMouseLeftButtonDown(object sender, MouseEventArgs e)
        {
            // 編集中でない場合は無視
            if (Mode != BehaviorMode.AmplitudeEdit) return;

            // 各種情報の取得
            if (!(AssociatedObject.DataContext is MusicalEditorViewModel mvm)) return;
            // The press is ignored unless the handle note belongs to the active part, because the
            // snapshot below is taken only from that part's selected notes.
            if (mvm.ActivePart is not WIVSMMidiPart part) return;
            if (HandleNote?.Parent is not WIVSMMidiPart handlePart || !handlePart.Equals(part)) return;

            // Save current aiNoteExpression for cancel
            foreach (WIVSMNote note in part.SelectedNotes)
            {
                // Moves add their offset to these snapshot values rather than to the current ones,
                // so the offset is measured from the press; the release also compares against them
                // to detect a drag that changed nothing. A note whose pointer is already a key
                // overwrites the older entry.
                aiNoteExpressionDic[note.CppObjPtr] = note.GetAiNoteExpression();
            }

            // Ctrl+左クリックによるデフォルトへのリセット
            if ((Keyboard.Modifiers & ModifierKeys.Control) != 0)
            {
                // Ctrl+press resets instead of dragging; the snapshot is taken first because
                // ResetHandleParameter compares each note's snapshot value with the default.
                ResetHandleParameter(part);
                return;
            }

            // マウスイベントがキャプチャされていないときのマウス移動中にエラーが発生したかどうか
            errorRaisedInMouseMoving = false;

            // 振幅情報の取り扱いのため、WIVSMMidiPartの編集を開始する
            editEnabled = part.BeginScoreEdit();
            // editEnabled records whether BeginScoreEdit succeeded; UpdateScoreEdit and
            // EndScoreEdit are later called only when it is true, and only then is the part added
            // to the view model's editing list.
            if (editEnabled)
            {
                mvm.AppendEditingScoreList(part);
            }
        }

        /// <summary>
        /// マウス移動時の処理
        /// </summary>
        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            // 編集中でない場合は無視
            if (Mode != BehaviorMode.AmplitudeEdit) return;

            // 各種情報の取得
            if (!(AssociatedObject.DataContext is MusicalEditorViewModel mvm)) return;
            if (mvm.ActivePart is not WIVSMMidiPart part) return;
            if (HandleNote is not WIVSMNote note) return;
            // Moves are ignored unless the handle note lies in the active part.
            if (note.Parent is not WIVSMMidiPart notepart || !notepart.Equals(part)) return;

            // マウスのX,Y位置変数
            Point mousePosition = e.GetPosition(AssociatedObject);

            // ハンドルの表示位置を逐次更新する
            AssociatedObject.UpdateMoveAmplitudeHandle(mousePosition);

            // 振幅ハンドルのY方向の移動オフセットを算出
            (VSMAiNoteExpression initialAiNoteExpression, float offset) = (aiNoteExpressionDic[note.CppObjPtr], AssociatedObject.CalcAmplitudeHandleOffsetY(mousePosition.Y));

            // 吹き出しの位置を逐次更新する
            AssociatedObject.UpdateSpeechBubbleAmplitudeHandleValue(HitAmplitudeHandleType, initialAiNoteExpression, offset);

            // 各選択ノートの演算結果を記録、反映
            bool changed = false;
            // Each selected note gets the same offset applied to its own snapshot, and each result
            // is clamped on its own. Example: with the maximum at M, snapshots M−0.5 and M−0.1
            // with offset 0.3 become M−0.2 and M.
            foreach (WIVSMNote selectedNote in part.SelectedNotes)
            {
                // 振幅情報の算出
                if (PrepareAiNoteExpression(selectedNote, offset, out VSMAiNoteExpression aiNoteExpression))
                {
                    // 振幅情報の更新
                    if (selectedNote.SetAiNoteExpression(aiNoteExpression))
                    {
                        changed = true;
                    }
                    else
                    {
                        // A failed write marks the drag as failed and stops updating the remaining
                        // notes; the release then gives the transaction a false result and shows
                        // the error message.
                        errorRaisedInMouseMoving = true;
                        break;
                    }
                }
            }

            // 振幅情報のスコアへの反映
            if (editEnabled && changed)
            {
                // Changed expressions are pushed into the score edit only when the session opened
                // at press actually began.
                part.UpdateScoreEdit(true, 0, 0);
            }

            // 振幅曲線の再描画
            if (changed)
            {
                // The curve is redrawn only when at least one note accepted a new expression.
                AssociatedObject.UpdateAmplitudeCurve();
            }
        }

        /// <summary>
        /// マウス左ボタン解放時の処理
        /// </summary>
        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // 編集終了の処理
            void finish()
            {
                // EndEditAmplitude sets Mode to Idle before capture is released, so the
                // LostMouseCapture raised by ReleaseMouseCapture finds Idle and does not roll back
                // what was just committed.
                EndEditAmplitude();
                AssociatedObject.ReleaseMouseCapture();  // マウス操作のキャプチャを解除
            }

            // エラー発生時の処理
            void error()
            {
                // Shows the amplitude-edit error, then ends the drag the same way as a normal
                // release.
                MessageBoxDeliverer.GeneralError(Resources.MsgBox_Edit_Amplitude_Error);
                finish();
            }

            // 編集中でない場合は無視
            if (Mode != BehaviorMode.AmplitudeEdit) return;

            // 編集環境の取得
            if (MusicalEditorVM?.VSMSequence is not WIVSMSequence sequence) { finish(); return; }

            // 変更の確定
            using (Transaction tr = new(sequence))
            {
                // Every path in this block assigns tr.Result: false when there is no handle note
                // or the value did not change, otherwise true unless a move failed.
                if (HandleNote?.Parent is WIVSMMidiPart part)
                {
                    // 振幅ハンドルのYオフセット位置
                    float offset = AssociatedObject.CalcAmplitudeHandleOffsetY(e.GetPosition(AssociatedObject).Y);

                    // 振幅ハンドル位置に変化がなければキャンセルで終了
                    if (CompareInitialAmplitudeHandleValue(HandleNote, HitAmplitudeHandleType, offset))
                    {
                        // A drag counts as no edit when the clamped value equals the snapshot,
                        // e.g. offset 0, or a snapshot already at the maximum dragged further up;
                        // the score edit is then cancelled rather than ended.
                        part.CancelScoreEdit();
                        MusicalEditorVM.ClearEditingScoreList();
                        aiNoteExpressionDic.Clear();
                        tr.Result = false;
                    }
                    else
                    {
                        // WIVSMMidiPartの編集を終了する
                        if (editEnabled)
                        {
                            // The session is ended only if BeginScoreEdit succeeded at press.
                            part.EndScoreEdit();
                            MusicalEditorVM.ClearEditingScoreList();
                        }
                        // The snapshots are cleared on both the cancel and the commit branch, so
                        // the next press starts from fresh values.
                        aiNoteExpressionDic.Clear();

                        // 変更の確定処理または取り消し処理
                        tr.Result = !errorRaisedInMouseMoving;
                        // The error path returns after error(), which already calls finish, so
                        // finish is not run a second time below.
                        if (!tr.Result)
                        {
                            error();
                            return;
                        }
                    }
                }
                else
                {
                    // Without a handle note in a MIDI part there is nothing to commit.
                    tr.Result = false;
                }
            }

            // Reached on the cancel path and on a successful commit.
            finish();
        }

        /// <summary>
        /// マウスキャプチャ解除時の処理
        /// </summary>
        private void OnLostMouseCapture(object sender, MouseEventArgs e)
        {
            // 編集中でない場合は無視
            if (Mode != BehaviorMode.AmplitudeEdit) return;

            // 各種情報の取得
            if (AssociatedObject.DataContext is MusicalEditorViewModel mvm
                && mvm.Sequence is Sequence sequence
                && sequence.VSMSequence is WIVSMSequence vsm
                // 編集の取り消し
                && vsm.IsStaged)
            {
                // Capture can be lost without a release, for example by Escape in the idle
                // behavior; when the sequence reports IsStaged it is rolled back and any open
                // score edit on the active part is cancelled.
                vsm.Rollback();

                if (editEnabled && mvm.ActivePart is WIVSMMidiPart part)
                {
                    part.CancelScoreEdit();
                    mvm.ClearEditingScoreList();
                }

                AssociatedObject.UpdateAmplitudeCurve();
            }

            // Runs whether or not anything was rolled back, returning Mode to Idle.
            EndEditAmplitude();
        }

        /// <summary>
        /// 振幅編集モード終了時の処理
        /// </summary>
        private void EndEditAmplitude()
        {
            // 振幅ハンドルにnullを設定することによって振幅ハンドルのドラッグを終了する
            AssociatedObject.EndMoveAmplitudeHandle();

            // 吹き出しを非表示にする
            AssociatedObject.xHandleValue.Visibility = Visibility.Hidden;

            // 編集終了
            Mode = BehaviorMode.Idle;

            // ハイライトノートにnullを設定することによってハイライトを解除する
            AssociatedObject.Cursor = null;
            // The highlight is cleared before the redraw below, so the curve shows both the
            // cleared highlight and the committed or rolled-back values.
            if (AssociatedObject.DataContext is MusicalEditorViewModel mvm)
            {
                mvm.HighlightedNote = null;
            }

            // 振幅曲線の再描画
            AssociatedObject.UpdateAmplitudeCurve();
        }
        #endregion

        // ------------------------------------------------------------
        //  Private methods
        // ------------------------------------------------------------
        #region Private methods

        /// <summary>
        /// 振幅情報の算出
        /// </summary>
        private bool PrepareAiNoteExpression(WIVSMNote? note, float offset, out VSMAiNoteExpression aiNoteExpression)
        {
            // A null note yields false, which the move loop treats as no change rather than an
            // error.
            if (note == null)
            {
                aiNoteExpression = default;
                return false;
            }

            // A note with no snapshot, for example one selected after the press, is skipped the
            // same way.
            if (!aiNoteExpressionDic.ContainsKey(note.CppObjPtr))
            {
                aiNoteExpression = default;
                return false;
            }
            VSMAiNoteExpression initialAiNoteExpression = aiNoteExpressionDic[note.CppObjPtr];

            // Starts from the note's current expression, so only the field of the grabbed handle
            // changes and the other fields keep their present values.
            var variableNoteExpression = note.GetAiNoteExpression();

            switch(HitAmplitudeHandleType)
            {
                case AmplitudeHandleType.Whole:
                    // Example: snapshot 0.4 with offset −0.1 gives 0.3 when inside the Min/Max
                    // range; a sum beyond either limit is pinned to that limit.
                    float wholeValue = Math.Clamp(
                        initialAiNoteExpression.AmplitudeWhole + offset,
                        WIVSMNote.MinAiNoteExpression,
                        WIVSMNote.MaxAiNoteExpression);
                    variableNoteExpression.AmplitudeWhole = wholeValue;
                    break;
                case AmplitudeHandleType.Start:
                    float startValue = Math.Clamp(
                        initialAiNoteExpression.AmplitudeStart + offset,
                        WIVSMNote.MinAiNoteExpression,
                        WIVSMNote.MaxAiNoteExpression);
                    variableNoteExpression.AmplitudeStart = startValue;
                    break;
                case AmplitudeHandleType.End:
                    float endValue = Math.Clamp(
                        initialAiNoteExpression.AmplitudeEnd + offset,
                        WIVSMNote.MinAiNoteExpression,
                        WIVSMNote.MaxAiNoteExpression);
                    variableNoteExpression.AmplitudeEnd = endValue;
                    break;
                // For any other handle type nothing is modified and false is returned, so moves
                // write nothing.
                default:
                    aiNoteExpression = variableNoteExpression;
                    return false;
            }

            aiNoteExpression = variableNoteExpression;
            return true;
        }

        /// <summary>
        /// 振幅ハンドルのY方向の移動オフセットが 0 or [最小値/最大値外] かどうかの確認
        /// </summary>
        private bool CompareInitialAmplitudeHandleValue(WIVSMNote? note, AmplitudeHandleType amplitudeHandleType, float offset)
        {
            // Without a snapshot this returns false, so the release treats the drag as a change
            // and ends the edit.
            if (note == null || !aiNoteExpressionDic.ContainsKey(note.CppObjPtr)) return false;

            VSMAiNoteExpression initialAiNoteExpression = aiNoteExpressionDic[note.CppObjPtr];

            // For an unrecognised handle type the comparison uses 0 as the start value.
            float initiVal = 0;
            switch (amplitudeHandleType)
            {
                case AmplitudeHandleType.Whole:
                    initiVal = initialAiNoteExpression.AmplitudeWhole;
                    break;
                case AmplitudeHandleType.Start:
                    initiVal = initialAiNoteExpression.AmplitudeStart;
                    break;
                case AmplitudeHandleType.End:
                    initiVal = initialAiNoteExpression.AmplitudeEnd;
                    break;
            }

            // True when clamping brings the result back to the snapshot: offset 0, or a value
            // already at a limit pushed further past it. Exact float equality is used.
            float clampVal = Math.Clamp(initiVal + offset, WIVSMNote.MinAiNoteExpression, WIVSMNote.MaxAiNoteExpression);
            return (initiVal == clampVal);
        }

        // 操作対象のノートの振幅パラメータをリセットする
        private void ResetHandleParameter(WIVSMMidiPart? part)
        {
            // 編集終了の処理
            void finish()
            {
                // Setting Mode to Idle here makes this behavior ignore the remaining moves and the
                // button release of the same click.
                EndEditAmplitude();
                AssociatedObject.ReleaseMouseCapture();  // マウス操作のキャプチャを解除
            }

            // エラー発生時の処理
            void error()
            {
                // Shows the message and ends the drag like a normal finish.
                MessageBoxDeliverer.GeneralError(Resources.MsgBox_Edit_Pitch_Error);
                finish();
            }

            // 編集環境の取得
            if (AssociatedObject.DataContext is not MusicalEditorViewModel mvm || mvm.VSMSequence is not WIVSMSequence sequence || part == null) { finish(); return; }

            // WIVSMMidiPartの編集を開始する
            editEnabled = part.BeginScoreEdit();
            if (editEnabled)
            {
                mvm.AppendEditingScoreList(part);
            }
            bool error_occured = false;
            bool value_changed = false;

            // 各ノート個別で振幅値に変更がないか確認し、変更がない場合は振幅値をデフォルト値に更新する
            foreach (WIVSMNote note in part.SelectedNotes)
            {
                // 更新された振幅値取得
                if (GetAiNoteExpressionOfAmplitudeParameterChangedToDefault(note, out VSMAiNoteExpression aiNoteExpression))
                {
                    // 振幅情報の更新
                    if (note.SetAiNoteExpression(aiNoteExpression))
                    {
                        value_changed = true;
                    }
                    else
                    {
                        // A failed write stops the loop; error_occured then gives the transaction
                        // a false result below.
                        error_occured = true;
                        break;
                    }
                }
            }

            // 振幅情報の更新が完了した後、振幅情報の編集を終了する
            if (editEnabled)
            {
                // The editing list is cleared whether the session was ended or cancelled.
                if (value_changed)
                {
                    part.UpdateScoreEdit(true, 0, 0);
                    // The session is ended only when something changed; when nothing changed it is
                    // cancelled instead.
                    part.EndScoreEdit();
                }
                else
                {
                    part.CancelScoreEdit();
                }

                mvm.ClearEditingScoreList();
            }

            // The curve is redrawn only when at least one note took its default value.
            if (value_changed)
            {
                // 振幅曲線の再描画
                AssociatedObject.UpdateAmplitudeCurve();
            }

            // The snapshots are no longer needed once the reset has been applied.
            aiNoteExpressionDic.Clear();

            // 変更の確定処理または取り消し処理
            using (Transaction tr = new(sequence))
            {
                // The transaction gets true unless a write failed; on failure error() shows the
                // message and already calls finish.
                tr.Result = !error_occured;
                if (!tr.Result)
                {
                    error();
                    return;
                }
            }

            finish();
        }

        /// <summary>
        /// 選択中の振幅ハンドルのY方向の移動オフセットが 0 の場合はデフォルトに変更された振幅値、0 以外の場合は初期の振幅値を取得
        /// </summary>
        private bool GetAiNoteExpressionOfAmplitudeParameterChangedToDefault(WIVSMNote? note, out VSMAiNoteExpression aiNoteExpression)
        {
            // Returns true with a copy of the current expression whose grabbed field is set to the
            // part default, but only when the snapshot value differs from that default.
            if (note == null || !aiNoteExpressionDic.ContainsKey(note.CppObjPtr))
            {
                aiNoteExpression = default;
                return false;
            }

            // 既定の振幅値
            float defaultVal = DefaultHandleParameterValue();

            // DefaultHandleParameterValue is called once per note and each time reads the active
            // part's default again.
            aiNoteExpression = note.GetAiNoteExpression();
            VSMAiNoteExpression initialAiNoteExpression = aiNoteExpressionDic[note.CppObjPtr];

            float initiVal = 0;
            switch (HitAmplitudeHandleType)
            {
                case AmplitudeHandleType.Whole:
                    initiVal = initialAiNoteExpression.AmplitudeWhole;
                    aiNoteExpression.AmplitudeWhole = defaultVal;
                    break;
                case AmplitudeHandleType.Start:
                    initiVal = initialAiNoteExpression.AmplitudeStart;
                    aiNoteExpression.AmplitudeStart = defaultVal;
                    break;
                case AmplitudeHandleType.End:
                    initiVal = initialAiNoteExpression.AmplitudeEnd;
                    aiNoteExpression.AmplitudeEnd = defaultVal;
                    break;
                default:
                    return false;
            }

            // 変化がなければ無視
            if (initiVal == defaultVal)
            {
                // Example: with default d, a snapshot of d+0.2 returns true with the field set to
                // d, while a snapshot already equal to d returns false and the note is not
                // written.
                return false;
            }

            return true;
        }

        /// <summary>
        /// ハンドルのパラメータの既定値を取得
        /// </summary>
        private float DefaultHandleParameterValue()
        {
            // Returns 0 when there is no view model or active part, and also for an unrecognised
            // handle type; otherwise the field of the active part's default expression that
            // matches the grabbed handle.
            if (AssociatedObject.DataContext is not MusicalEditorViewModel mvm || mvm.ActivePart is not WIVSMMidiPart part) return 0;

            float frVal;
            VSMAiNoteExpression defaultAiNoteExpression = part.GetDefaultAiNoteExpression();

            switch (HitAmplitudeHandleType)
            {
                case AmplitudeHandleType.Whole:
                    frVal = defaultAiNoteExpression.AmplitudeWhole;
                    break;
                case AmplitudeHandleType.Start:
                    frVal = defaultAiNoteExpression.AmplitudeStart;
                    break;
                case AmplitudeHandleType.End:
                    frVal = defaultAiNoteExpression.AmplitudeEnd;
                    break;
                default:
                    frVal = 0f;
                    break;
            }

            return frVal;
        }
        #endregion
    }
}
