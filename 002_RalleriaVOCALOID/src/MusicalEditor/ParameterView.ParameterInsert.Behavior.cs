/*
 * Carries out a pencil drag that draws control parameter values over a range of ticks. While the
 * button is held, each move converts the pointer X to a tick and passes it to the view, which
 * updates the preview and DragPoints. On release, DragPoints are read as tick and value pairs and
 * written to the part inside one transaction. Velocity and mouth rows set a value on every note
 * bar whose start lies in the dragged range; other rows replace the controllers in that range with
 * new break points. Every exit path clears the preview, TargetPart and capture and returns to
 * Idle.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Xml.Linq;

using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.MusicalEditor
{
    /// <summary>
    /// パターン表示ペインでパラメータ挿入時の振る舞いを定義します。
    /// </summary>
    public class ParameterViewParameterInsertBehavior : ParameterViewBehaviorBase
    {
        /// <summary>
        /// ビヘイビアがアタッチされたときに発生します。
        /// </summary>
        protected override void OnAttached()
        {
            base.OnAttached();

            AssociatedObject.MouseMove += OnMouseMove;
            AssociatedObject.MouseLeftButtonUp += OnMouseLeftButtonUp;
            AssociatedObject.LostMouseCapture += OnLostMouseCapture;
        }

        /// <summary>
        /// ビヘイビアがデタッチされるときに発生します。
        /// </summary>
        protected override void OnDetaching()
        {
            base.OnDetaching();

            AssociatedObject.MouseMove -= OnMouseMove;
            AssociatedObject.MouseLeftButtonUp -= OnMouseLeftButtonUp;
            AssociatedObject.LostMouseCapture -= OnLostMouseCapture;
        }

        #region イベントハンドラ

        /// <summary>
        /// マウスが移動しているときに発生します。
        /// </summary>
        /// <param name="sender">イベントの発生源</param>
        /// <param name="e">イベントデータ</param>
        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (Mode != BehaviorMode.ParameterInsert)
            {
                return;
            }

            var vm = AssociatedObject.DataContext as MusicalEditorViewModel;
            // A missing view model or target part cancels the drag with the same cleanup as a
            // finished one, and releasing capture frees the pointer.
            if (vm == null || TargetPart == null)
            {
                AssociatedObject.ClearNominees();
                AssociatedObject.DragPoints.Clear();
                TargetPart = null;

                Mode = BehaviorMode.Idle;

                AssociatedObject.Cursor = null;

                AssociatedObject.ReleaseMouseCapture();
                return;
            }

            var mousePos = e.GetPosition(AssociatedObject);

            // The guide is drawn at the raw view position, before X is replaced by a tick.
            AssociatedObject.UpdateMouseCursorGuide(mousePos);

            // Velocity and mouth rows take the exact tick; other rows snap it with
            // QuantizeStrategy.Nearest.
            if (AssociatedObject.ControlParameterType == ControlParameterTypeEnum.Velocity || AssociatedObject.ControlParameterType == ControlParameterTypeEnum.Mouth)
            {
                mousePos.X = vm.CalcViewPositionToTick(mousePos.X, QuantizeStrategy.None).Value;
            }
            else
            {
                mousePos.X = vm.CalcViewPositionToTick(mousePos.X, QuantizeStrategy.Nearest).Value;
            }

            // At this point mousePos holds a tick in X but still the view coordinate in Y.
            AssociatedObject.UpdateDragPencilNominee(TargetPart, mousePos);

            AssociatedObject.Cursor = VocCursors.Pencil;

            // The position is read again because mousePos.X now holds a tick, while drag scrolling
            // needs the view coordinate.
            vm.HorizontalDragScroll = e.GetPosition(AssociatedObject).X;
        }

        /// <summary>
        /// マウスボタンが離されたときに発生します。
        /// </summary>
        /// <param name="sender">イベントの発生源</param>
        /// <param name="e">イベントデータ</param>
        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (Mode != BehaviorMode.ParameterInsert)
            {
                return;
            }

            // Copied into locals before any cleanup sets TargetPart to null.
            var part = TargetPart;
            var vm = MusicalEditorVM;
            var m_seq = vm?.Sequence;
            var vsmSeq = vm?.VSMSequence;

            // finish()
            if (part == null || vm == null || m_seq == null || vsmSeq == null)
            {
                AssociatedObject.ClearNominees();
                AssociatedObject.DragPoints.Clear();
                TargetPart = null;

                Mode = BehaviorMode.Idle;

                AssociatedObject.Cursor = null;

                AssociatedObject.ReleaseMouseCapture();

                return;
            }

            // The selection notifier encloses the transaction, so it is disposed only after the
            // transaction has ended.
            using (var selNotifier = new SelectionNotifier(m_seq))
            {
                using (var transaction = new Transaction(vsmSeq))
                {
                    if (AssociatedObject.ControlParameterType == ControlParameterTypeEnum.Velocity || AssociatedObject.ControlParameterType == ControlParameterTypeEnum.Mouth)
                    {
                        var uiCtrlPrm_ = AssociatedObject.FindUIControlParameter(part);
                        // The edit is skipped when the part has no control parameter view or that
                        // view has no items.
                        if (uiCtrlPrm_?.Ctrls != null && 0 < uiCtrlPrm_.Ctrls.Count)
                        {
                            for (int i = 0; i < uiCtrlPrm_.Ctrls.Count; ++i)
                            {
                                if (uiCtrlPrm_.Ctrls[i] is not Bar bar || bar.Note == null)
                                {
                                    continue;
                                }

                                // The first and last drag points bound the range; only bars whose
                                // note starts inside it, inclusive, are changed.
                                if (AssociatedObject.DragPoints[0].X <= bar.Note.AbsPosTick.Value
                                    && bar.Note.AbsPosTick.Value <= AssociatedObject.DragPoints[^1].X)
                                {
                                    // The value comes from the drag points. A point exactly at the
                                    // note's tick gives its Y; otherwise the value is interpolated
                                    // linearly between the last point before the note and the
                                    // first point after it. For example, points (480, 40) and
                                    // (960, 80) give a note at 720 the value 40 + 40 × 240 / 480 =
                                    // 60.
                                    int value = 0;
                                    // (-1, -1) marks that no earlier point has been seen, so
                                    // interpolation is never attempted without a left neighbour.
                                    var prev = new Point(-1, -1);
                                    foreach (var p in AssociatedObject.DragPoints)
                                    {
                                        if (p.X == bar.Note.AbsPosTick.Value)
                                        {
                                            value = (int)p.Y;
                                            break;
                                        }

                                        if (bar.Note.AbsPosTick.Value < p.X && prev.X != -1 && prev.Y != -1)
                                        {
                                            value = (int)(prev.Y + (p.Y - prev.Y) * (bar.Note.AbsPosTick.Value - prev.X) / (p.X - prev.X));
                                            break;
                                        }

                                        prev = p;
                                    }
                                    // Clamps to 0..127, so a drag beyond the row's edges writes
                                    // the limit.
                                    value = value < 0 ? 0 : 127 < value ? 127 : value;

                                    // Reset for each bar so the check below reflects this bar's
                                    // write only.
                                    transaction.Result = false;

                                    if (AssociatedObject.ControlParameterType == ControlParameterTypeEnum.Velocity)
                                    {
                                        bar.Note.NoteVelocity = value;
                                        bar.ToolTip = $"{value}";
                                        transaction.Result = true;
                                    }
                                    else
                                    {
                                        // The mouth value lives in the note expression's Opening,
                                        // so the expression is read, changed and written back;
                                        // SetNoteExpression's result decides success.
                                        var ne = bar.Note.GetNoteExpression();
                                        ne.Opening = value;
                                        transaction.Result = bar.Note.SetNoteExpression(ne);
                                        bar.ToolTip = $"{value}";
                                    }

                                    // On failure the error is shown and the gesture ended;
                                    // returning inside the using blocks leaves the transaction
                                    // with Result false as it is disposed.
                                    if (transaction.Result == false)
                                    {
                                        ShowErrorMessageInternal(Ralleria.VOCALOID.Properties.Resources.MsgBox_Edit_Note_Error);
                                        return;
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // Break point rows: earlier selection in the active track is cleared
                        // before the range is rewritten.
                        vm.SelectAllInActiveTrack(false);

                        // Drag X values are absolute ticks, and controllers are placed relative to
                        // the part, so the part's start is subtracted. With the part at 1920 and a
                        // drag from 2400 to 2880, the range becomes 480 to 960.
                        var absoluteTick = part.AbsPosTick;
                        var removeStart = (VSMAbsTick)(long)AssociatedObject.DragPoints[0].X - absoluteTick;
                        var removeEnd = (VSMAbsTick)(long)AssociatedObject.DragPoints[^1].X - absoluteTick;

                        Nullable<int> v2CompatibilityValue = null;
                        bool v2Compatible = UserSettings.Instance.ControlParametersV2Compatible;
                        // With the V2-compatible setting on, the controller value for the range is
                        // captured before the removal below.
                        if (v2Compatible)
                        {
                            v2CompatibilityValue = vm.GetControllerValueForV2Compatibility(part, removeStart, removeEnd);
                        }

                        // Existing controllers in the range are removed first so the drawn points
                        // replace them.
                        transaction.Result = vm.RemoveControlParameter(part, removeStart, removeEnd);
                        if (transaction.Result == false)
                        {
                            ShowErrorMessageInternal(Ralleria.VOCALOID.Properties.Resources.MsgBox_Delete_ControlParameter_Error);
                            return;
                        }

                        var ctrlType = MusicalEditorViewModel.CtrlParamTypeToVSMControllerType(AssociatedObject.ControlParameterType);
                        bool isFirst = true;
                        var prevPoint = new Point();

                        // Points left of zero are skipped. The first kept point is always
                        // inserted; later points are inserted only when their value differs from
                        // the previous kept point, so values 64, 64, 70 yield controllers at the
                        // first 64 and at 70.
                        foreach (var mousePos in AssociatedObject.DragPoints)
                        {
                            if (mousePos.X < 0)
                            {
                                continue;
                            }

                            if (isFirst)
                            {
                                if (part.InsertController((VSMAbsTick)(long)mousePos.X - absoluteTick, ctrlType, (int)mousePos.Y) == null)
                                {
                                    ShowErrorMessageInternal(Ralleria.VOCALOID.Properties.Resources.MsgBox_Add_ControlParameter_Error);

                                    transaction.Result = false;
                                    return;
                                }
                                isFirst = false;
                            }
                            else
                            {
                                if (prevPoint.Y != mousePos.Y && part.InsertController((VSMAbsTick)(long)mousePos.X - absoluteTick, ctrlType, (int)mousePos.Y) == null)
                                {
                                    ShowErrorMessageInternal(Ralleria.VOCALOID.Properties.Resources.MsgBox_Add_ControlParameter_Error);

                                    transaction.Result = false;
                                    return;
                                }
                            }
                            prevPoint = mousePos;
                        }

                        // Puts the captured value one tick after the range unless a controller
                        // already sits exactly there, so the curve after the drawn segment keeps
                        // its earlier level.
                        if (v2Compatible && v2CompatibilityValue != null)
                        {
                            int movedCtrlValue = (int)v2CompatibilityValue;
                            VSMRelTick movedTick = removeEnd + 1L;
                            var movedController = part.GetController(ctrlType, movedTick, true, true);
                            if (movedController == null || movedController.RelPosTick != movedTick)
                            {
                                if (part.InsertController(movedTick, ctrlType, movedCtrlValue) == null)
                                {
                                    ShowErrorMessageInternal(Ralleria.VOCALOID.Properties.Resources.MsgBox_Add_ControlParameter_Error);

                                    transaction.Result = false;
                                    return;
                                }
                            }
                        }
                    }
                }

                // Once the transaction has closed, the edited part becomes the active part if it
                // is not already.
                if (vm.ActivePart == null)
                {
                    vm.ChangeActivePart(part);
                }
                else if (!vm.ActivePart.Equals(part))
                {
                    vm.ChangeActivePart(part);
                }
            }

            // Reached only on success; the failure paths have already finished through
            // ShowErrorMessageInternal.
            OnFinished();

            void ShowErrorMessageInternal(string message)
            {
                MessageBoxDeliverer.GeneralError(message);
                OnFinished();
            }

            void OnFinished()
            {
                // The mode is set to Idle before capture is released, so the LostMouseCapture that
                // follows is ignored by this behavior.
                AssociatedObject.ClearNominees();
                AssociatedObject.DragPoints.Clear();
                TargetPart = null;

                Mode = BehaviorMode.Idle;

                AssociatedObject.Cursor = null;

                AssociatedObject.ReleaseMouseCapture();
            }
        }

        /// <summary>
        /// マウスキャプチャが失われたときに発生します。
        /// </summary>
        /// <param name="sender">イベントの発生源</param>
        /// <param name="e">イベントデータ</param>
        private void OnLostMouseCapture(object sender, MouseEventArgs e)
        {
            if (Mode != BehaviorMode.ParameterInsert)
            {
                return;
            }

            // Capture lost mid-drag discards the preview without writing anything; capture is
            // already gone, so it is not released again.
            AssociatedObject.ClearNominees();
            AssociatedObject.DragPoints.Clear();
            TargetPart = null;

            AssociatedObject.Cursor = null;

            Mode = BehaviorMode.Idle;
        }
        #endregion
    }
}
