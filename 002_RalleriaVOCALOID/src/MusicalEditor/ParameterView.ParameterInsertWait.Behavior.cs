/*
 * Handles the moment after a pencil press in a parameter row, before the pointer moves. Moving
 * seeds the preview and switches the mode, which hands the gesture to ParameterInsert. Releasing
 * without a move writes a single break point at the pressed tick. Its value comes from the press
 * height or, with Ctrl held, from the row's default. On velocity and mouth rows a plain click
 * writes nothing.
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
    /// パターン表示ペインでパラメータ挿入待ち時の振る舞いを定義します。
    /// </summary>
    public class ParameterViewParameterInsertWaitBehavior : ParameterViewBehaviorBase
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
        /// マウスが移動したときに発生します。
        /// </summary>
        /// <param name="sender">イベントの発生源</param>
        /// <param name="e">イベントデータ</param>
        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (Mode != BehaviorMode.ParameterInsertWait)
            {
                return;
            }

            var vm = MusicalEditorVM;
            // Without an active track the behavior keeps waiting instead of starting a drag.
            if (vm?.ActiveTrack == null)
            {
                return;
            }

            var mousePos = e.GetPosition(AssociatedObject);

            // Unlike the drag itself, this first point is always snapped to the nearest quantize
            // step, even on velocity and mouth rows.
            mousePos.X = vm.CalcViewPositionToTick(mousePos.X, QuantizeStrategy.Nearest).Value;

            if (TargetPart != null)
            {
                AssociatedObject.UpdateDragPencilNominee(TargetPart, mousePos);
            }

            AssociatedObject.Cursor = VocCursors.Pencil;

            // From here on, ParameterViewParameterInsertBehavior handles the moves and the
            // release.
            Mode = BehaviorMode.ParameterInsert;
        }

        /// <summary>
        /// マウスボタンが離されたときに発生します。
        /// </summary>
        /// <param name="sender">イベントの発生源</param>
        /// <param name="e">イベントデータ</param>
        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (Mode != BehaviorMode.ParameterInsertWait)
            {
                return;
            }

            var part = TargetPart;
            var vm = MusicalEditorVM;
            var vsmSeq = vm?.VSMSequence;
            var m_seq = vm?.Sequence;

            // finish()
            if (part == null || vm == null || vsmSeq == null || m_seq == null)
            {
                AssociatedObject.ClearNominees();
                AssociatedObject.DragPoints.Clear();
                TargetPart = null;

                Mode = BehaviorMode.Idle;

                AssociatedObject.Cursor = null;

                AssociatedObject.ReleaseMouseCapture();

                return;
            }

            using (var selNotifier = new SelectionNotifier(m_seq))
            {
                using (var transaction = new Transaction(vsmSeq))
                {
                    // Only break point rows are edited; velocity and mouth rows just make the part
                    // active and finish.
                    if (AssociatedObject.ControlParameterType != ControlParameterTypeEnum.Velocity && AssociatedObject.ControlParameterType != ControlParameterTypeEnum.Mouth)
                    {
                        vm.SelectAllInActiveTrack(false);
                        var absoluteTick = part.AbsPosTick;
                        // The press tick made relative to the part. Start and end are equal, so
                        // only a controller at that one tick is removed.
                        var removeStart = MouseDownPosTick - absoluteTick;
                        var removeEnd = removeStart;

                        transaction.Result = vm.RemoveControlParameter(part, removeStart, removeEnd);
                        if (transaction.Result == false)
                        {
                            ShowErrorMessageInternal(Ralleria.VOCALOID.Properties.Resources.MsgBox_Delete_ControlParameter_Error);
                            return;
                        }

                        double value = 0.0;
                        // Ctrl sets the point to the type's default value instead of the height
                        // that was clicked.
                        if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
                        {
                            value = MusicalEditorViewModel.GetDefaultControllerValue(AssociatedObject.ControlParameterType);
                        }
                        else
                        {
                            value = AssociatedObject.ConvertViewPointToControlParameterValue(MouseDownPoint.Y);
                        }

                        var ctrlType = MusicalEditorViewModel.CtrlParamTypeToVSMControllerType(AssociatedObject.ControlParameterType);
                        // The value is truncated to int before insertion.
                        if (part.InsertController(removeStart, ctrlType, (int)value) == null)
                        {
                            ShowErrorMessageInternal(Ralleria.VOCALOID.Properties.Resources.MsgBox_Add_ControlParameter_Error);

                            transaction.Result = false;
                            return;
                        }
                    }
                }

                // After the transaction, the part becomes active if it is not already.
                if (vm.ActivePart == null)
                {
                    vm.ChangeActivePart(part);
                }
                else if (!vm.ActivePart.Equals(part))
                {
                    vm.ChangeActivePart(part);
                }
            }

            // Reached only on success; failures have already finished through
            // ShowErrorMessageInternal.
            OnFinished();

            void ShowErrorMessageInternal(string message)
            {
                MessageBoxDeliverer.GeneralError(message);
                OnFinished();
            }

            void OnFinished()
            {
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
            if (Mode != BehaviorMode.ParameterInsertWait)
            {
                return;
            }

            // Unlike the drag behavior, this clears only TargetPart and the mode; the preview and
            // DragPoints are left as they are.
            TargetPart = null;
            Mode = BehaviorMode.Idle;
        }

        #endregion
    }
}
