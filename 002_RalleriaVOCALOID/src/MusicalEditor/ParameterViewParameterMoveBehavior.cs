/*
 * Handles the drag phase of moving control parameters in the parameter view once Mode is
 * ParameterMove. Each mouse move updates the move preview, the numeric guide, the cursor and
 * horizontal drag scrolling. UpdateMoveNominee keeps horizontalOffset and verticalOffset current.
 * Releasing the left button commits the edit inside a Transaction on the sequence. Velocity and
 * Mouth bars are shifted by the vertical distance between press and release. Other types collect
 * selected controllers per part, then either copy them (Alt held at release) or move them by the
 * stored offsets. Losing capture cancels without editing.
 */
namespace Ralleria.VOCALOID.MusicalEditor
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Input;

    using Ralleria.VOCALOID.VSM;

    //==========================================================================
    //
    // 演奏画面のパラメータビュー用振る舞い (移動処理)
    //
    //==========================================================================
    public class ParameterViewParameterMoveBehavior : ParameterViewBehaviorBase
    {
        //----------------------------------------------------------------------
        // OnAttached
        // OnDetaching
        //----------------------------------------------------------------------

        protected override void OnAttached()
        {
            base.OnAttached();
            // The same method groups are removed in OnDetaching, so each += here needs its
            // matching -= there or the handler stays on the element.
            this.AssociatedObject.MouseMove += this.OnMouseMove;
            this.AssociatedObject.MouseLeftButtonUp += this.OnMouseLeftButtonUp;
            this.AssociatedObject.LostMouseCapture += this.OnLostMouseCapture;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            this.AssociatedObject.MouseMove -= this.OnMouseMove;
            this.AssociatedObject.MouseLeftButtonUp -= this.OnMouseLeftButtonUp;
            this.AssociatedObject.LostMouseCapture -= this.OnLostMouseCapture;
        }

        //----------------------------------------------------------------------
        // ParameterMove モード時のイベントハンドラ
        // マウスを移動した。
        //----------------------------------------------------------------------
        private void OnMouseMove(object? sender, MouseEventArgs e)
        {
            // The sibling behaviors listen to the same element events, and Mode decides which one
            // acts, so every handler here returns unless the drag is in ParameterMove.
            if (this.Mode != BehaviorMode.ParameterMove)
                return;

            MusicalEditorViewModel? vm = this.AssociatedObject.DataContext as MusicalEditorViewModel;
            if (vm == null)
                return;

            // Same coordinate space as MouseDownPoint, so the difference between the two is the
            // drag distance in view pixels.
            Point p = e.GetPosition(this.AssociatedObject);

            // UpdateMoveNominee takes the offsets by ref. The values it leaves there are the ones
            // OnMouseLeftButtonUp later adds to ticks and values, so the preview and the committed
            // edit always agree.
            if (MouseDownControlParameter != null)
            {
                // 移動元のコントロールパラメータ、UIControlParameter を移動先に反映
                this.AssociatedObject.UpdateMoveNominee(p, MouseDownPoint, MouseDownControlParameter, ref horizontalOffset, ref verticalOffset);
            }

            // MouseDownNomineeControlParameter is filled by CreateMoveNominee in the wait
            // behavior. If it stays null, no guide is shown.
            if (MouseDownNomineeControlParameter != null)
            {
                // マウスカーソルの現在位置を数値でガイドバーに表示
                this.AssociatedObject.UpdateMouseCursorGuide(p, MouseDownPoint, MouseDownNomineeControlParameter);
            }

            // 重複コピーであることを示すカーソル形状に変更
            if ((Keyboard.Modifiers & ModifierKeys.Alt) != 0)
            {
                // Cursor is only assigned when it differs, so repeated moves do not reset it. Alt
                // is read again at release, and that reading, not this cursor, decides copy versus
                // move.
                if (this.AssociatedObject.Cursor != VocCursors.Duplicate)
                {
                    this.AssociatedObject.Cursor = VocCursors.Duplicate;
                }
            }
            else
            {
                if (this.AssociatedObject.Cursor != Cursors.Hand)
                {
                    this.AssociatedObject.Cursor = Cursors.Hand;
                }
            }

            // Fed the raw X on every move so the view model can scroll while the pointer drags
            // near an edge.
            vm.HorizontalDragScroll = p.X;
        }

        //----------------------------------------------------------------------
        // ParameterMove モード時のイベントハンドラ
        //
        // マウスのボタンをリリースした。
        //----------------------------------------------------------------------
        private void OnMouseLeftButtonUp(object? sender, MouseButtonEventArgs e)
        {
            // Common exit for every release path. Mode becomes Idle before ReleaseMouseCapture, so
            // the LostMouseCapture this raises finds Idle and OnLostMouseCapture returns early
            // instead of clearing a second time.
            void finish()
            {
                this.AssociatedObject.ClearNominees();
                this.Mode = BehaviorMode.Idle;
                this.AssociatedObject.Cursor = null;
                this.AssociatedObject.ReleaseMouseCapture();
            }
            // Shows the message, then ends the drag. Callers also set t.Result to false before
            // returning out of the transaction's using block.
            void error(string message)
            {
                MessageBoxDeliverer.GeneralError(message);
                finish();
            }

            if (this.Mode != BehaviorMode.ParameterMove)
                return;

            MusicalEditorViewModel? vm = this.AssociatedObject.DataContext as MusicalEditorViewModel;
            // Even without a view model the drag is ended, so Mode does not stay stuck in
            // ParameterMove.
            if (vm == null)
            {
                finish();
                return;
            }

            // In Pencil mode the guide bar stays visible; in every other editor mode it is hidden
            // when the drag ends.
            if (vm.EditorMode.Mode != EditModeME.Pencil)
            {
                // ガイドバーを隠す
                this.AssociatedObject.xMouseCursorGuide.Visibility = Visibility.Hidden;
            }

            Point p = e.GetPosition(this.AssociatedObject);

            // ControlParameter 編集
            ControlParameterTypeEnum cpt = this.AssociatedObject.ControlParameterType;
            // minV and maxV bound every value written below: each new value is clamped into [minV,
            // maxV].
            int minV = MusicalEditorViewModel.GetMinControllerValue(cpt);
            int maxV = MusicalEditorViewModel.GetMaxControllerValue(cpt);

            // ベロシティ (共通の線グループ型)
            if (cpt == ControlParameterTypeEnum.Velocity || cpt == ControlParameterTypeEnum.Mouth)
            {
                // The using block disposes the transaction on every exit, including the early
                // returns from error.
                using (Transaction t = new Transaction(vm.VSMSequence))
                {
                    Point orgPoint = MouseDownPoint;
                    // Pixel Y becomes a value as maxV - (int)(Y / DrawHeight * maxV), so the top
                    // maps to maxV and the bottom to 0. With maxV 127 and DrawHeight 200, a press
                    // at Y 100 gives 127 - 63 = 64.
                    orgPoint.Y = maxV - (int)((orgPoint.Y / vm.DrawHeight) * maxV);
                    p.Y = maxV - (int)((p.Y / vm.DrawHeight) * maxV);

                    // ドラッグ開始時と終了時の差分だけ上下移動する
                    int deltaY = (int)(p.Y - orgPoint.Y);

                    // A release at the same value height changes nothing, and control falls
                    // through to finish. Continuing the example, a release at Y 50 gives 127 - 31
                    // = 96, so deltaY is 32.
                    if (deltaY != 0)
                    {
                        // One UIControlParameter per part. The null-conditional tolerates a
                        // missing xUIControlParameters.
                        List<UIControlParameter>? uicpgs = this.AssociatedObject.xUIControlParameters?.ControlParameters;
                        if (uicpgs != null && uicpgs.Any())
                        {
                            // パートループ
                            for (int k = 0; k < uicpgs.Count; ++k)
                            {
                                // 選んであるコントロールパラメータに
                                // 移動移動量を反映する
                                List<ControlParameter>? cps = uicpgs[k]?.Ctrls;
                                if (cps != null && cps.Count > 0)
                                {
                                    for (int i = 0; i < cps.Count; ++i)
                                    {
                                        // 選んであるコントロールパラメータ
                                        Bar? bar = cps[i] as Bar;
                                        // Only selected bars that carry a note are edited. Each
                                        // gets the same delta, so their differences are kept
                                        // unless clamping cuts one off.
                                        if (bar != null && bar.Note != null && bar.IsSelected)
                                        {
                                            if (cpt == ControlParameterTypeEnum.Velocity)
                                            {
                                                int val = bar.Note.NoteVelocity + deltaY;
                                                // Clamp, e.g. NoteVelocity 120 + 32 = 152 becomes
                                                // maxV, and a result below minV becomes minV.
                                                val = (maxV < val) ? maxV : ((val < minV) ? minV : val);
                                                bar.Note.NoteVelocity = val;
                                                // Tooltip shows the clamped value actually stored.
                                                bar.ToolTip = $"{val}";
                                            }
                                            else
                                            {
                                                // Opening takes effect only when the expression is
                                                // written back through SetNoteExpression. A false
                                                // result aborts the whole release, leaving earlier
                                                // bars in this pass already changed within the
                                                // transaction.
                                                VSMNoteExpression expression = bar.Note.GetNoteExpression();
                                                int val = expression.Opening + deltaY;
                                                val = (maxV < val) ? maxV : ((val < minV) ? minV : val);
                                                expression.Opening = val;
                                                if (bar.Note.SetNoteExpression(expression) == false)
                                                {
                                                    error(Properties.Resources.MsgBox_Edit_Note_Error);
                                                    t.Result = false;
                                                    return;
                                                }
                                                bar.ToolTip = $"{val}";
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // ピッチベンド、ダイナミクス (1つの線型)
            else
            {
                VSMControllerType vsmct = MusicalEditorViewModel.CtrlParamTypeToVSMControllerType(this.AssociatedObject.ControlParameterType);

                // An invalid type (-1) produces no edit; the drag simply ends at finish.
                if (vsmct != (VSMControllerType)(-1))
                {
                    // 移動対象のコントローラを抜き出す
                    //   Removeは遅いので移動対象を一覧化
                    //
                    List<NomineeController> nomineeControllers = new List<NomineeController>();
                    List<UIControlParameter>? uicpgs = this.AssociatedObject.xUIControlParameters?.ControlParameters;
                    if (uicpgs != null && uicpgs.Any())
                    {
                        // パートループ
                        for (int k = 0; k < uicpgs.Count; ++k)
                        {
                            // A NomineeController is added for every part that has a Part, even
                            // when none of its controllers is selected. Entries with empty
                            // Controllers lists are skipped later by the Count > 0 checks.
                            NomineeController nomineeController = new NomineeController();
                            WIVSMMidiPart? part = uicpgs[k]?.Part;
                            if (part != null)
                            {
                                if (nomineeController.Part == null)
                                {
                                    nomineeController.Part = part;
                                }
                                // パート内のコントローラループ
                                ulong numController = part.GetNumController(vsmct);
                                // Controllers are collected in index order. The first and last
                                // entries are later used as the left and right ends of the range
                                // to clear.
                                for (ulong j = 0; j < numController; ++j)
                                {
                                    WIVSMMidiController? controller = part.GetController(vsmct, j);
                                    if (controller != null && controller.Selected)
                                    {
                                        nomineeController.Controllers.Add(controller);
                                    }
                                }
                                nomineeControllers.Add(nomineeController);
                            }
                        }
                    }
                    // Only true when no group had a part. A selection that is empty in existing
                    // parts still enters the transaction and does nothing.
                    if (nomineeControllers.Count == 0)
                    {
                        finish();
                        return;
                    }

                    // コントローラを移動する
                    //
                    using (Transaction t = new Transaction(vm.VSMSequence))
                    {
                        // Alt held at release means duplicate: the originals stay where they are
                        // and new controllers are inserted at the offset positions.
                        if ((Keyboard.Modifiers & ModifierKeys.Alt) != 0)
                        {
                            // 並び順を維持するため、右から移動する
                            for (int i = 0; i < nomineeControllers.Count; ++i)
                            {
                                WIVSMMidiPart? part = nomineeControllers[i]?.Part;
                                List<WIVSMMidiController>? controllers = nomineeControllers[i]?.Controllers;
                                // part controllers に集合に if 付けてもいいけれど、
                                // 次行 if でまとめてチェックしている
                                if (part != null && controllers != null && controllers.Count > 0)
                                {
                                    // 移動元のコントロールパラメータを削除
                                    VSMRelTick left = (controllers[0].RelPosTick) + horizontalOffset;
                                    // Both ends are shifted into the destination. With selected
                                    // ticks 480 and 960 and horizontalOffset +240, the range
                                    // cleared is 720 to 1200.
                                    VSMRelTick right = (controllers[controllers.Count - 1].RelPosTick) + horizontalOffset;
                                    // Copies are inserted only when clearing the destination range
                                    // succeeds. If it fails, that part is left as it was and the
                                    // loop goes on to the next part.
                                    if (vm.RemoveControlParameter(part, left, right, true))
                                    {
                                        // 選択をクリアすると重いので、選択状態でコピーする
                                        vm.SelectAllControlParameters(part, this.AssociatedObject.ControlParameterType, false);

                                        // Positive offsets insert from the rightmost controller
                                        // down, otherwise from the leftmost up. Zero offset takes
                                        // the second branch.
                                        if (0 < horizontalOffset)
                                        {
                                            // 移動先に再度コントロールパラメータを挿入
                                            for (int j = controllers.Count - 1; 0 <= j; --j)
                                            {
                                                WIVSMMidiController? controller = controllers[j];
                                                if (controller != null)
                                                {
                                                    // Value shift uses the same clamp as the bars, e.g.
                                                    // 50 + verticalOffset 20 gives 70 if within [minV,
                                                    // maxV].
                                                    int val = (controller.Value) + verticalOffset;
                                                    val = (maxV < val) ? maxV : ((val < minV) ? minV : val);
                                                    // A null insert aborts the release. Copies inserted
                                                    // before it remain within the transaction, which is
                                                    // marked false.
                                                    WIVSMMidiController? newController = part.InsertController((controller.RelPosTick) + horizontalOffset, vsmct, val);
                                                    if (newController == null)
                                                    {
                                                        error(Properties.Resources.MsgBox_Add_ControlParameter_Error);
                                                        t.Result = false;
                                                        return;
                                                    }
                                                    // Every other controller in the part was deselected
                                                    // above, so after the loop the copies are the new
                                                    // selection.
                                                    newController.Selected = true;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // 移動先に再度コントロールパラメータを挿入
                                            for (int j = 0; j < controllers.Count; ++j)
                                            {
                                                WIVSMMidiController? controller = controllers[j];
                                                if (controller != null)
                                                {
                                                    int val = (controller.Value) + verticalOffset;
                                                    val = (maxV < val) ? maxV : ((val < minV) ? minV : val);
                                                    WIVSMMidiController? newController = part.InsertController((controller.RelPosTick) + horizontalOffset, vsmct, val);
                                                    if (newController == null)
                                                    {
                                                        error(Properties.Resources.MsgBox_Add_ControlParameter_Error);
                                                        t.Result = false;
                                                        return;
                                                    }
                                                    newController.Selected = true;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // 並び順を維持するため、右から移動する
                            for (int i = 0; i < nomineeControllers.Count; ++i)
                            {
                                WIVSMMidiPart? part = nomineeControllers[i]?.Part;
                                List<WIVSMMidiController>? controllers = nomineeControllers[i]?.Controllers;
                                // part controllers に集合に if 付けてもいいけれど、
                                // 次行 if でまとめてチェックしている
                                if (part != null && controllers != null && controllers.Count > 0)
                                {
                                    // 移動元のコントロールパラメータを削除
                                    VSMRelTick left = (controllers[0].RelPosTick) + horizontalOffset;
                                    VSMRelTick right = (controllers[controllers.Count - 1].RelPosTick) + horizontalOffset;
                                    // Without Alt, whatever lies in the destination range is
                                    // removed first, then the original controllers themselves are
                                    // moved onto it.
                                    if (vm.RemoveControlParameter(part, left, right, false))
                                    {
                                        // When shifting right, the rightmost controller moves
                                        // first, so no controller is moved past a neighbour that
                                        // has not moved yet. The left branch uses the opposite
                                        // order for the same reason.
                                        if (0 < horizontalOffset)
                                        {
                                            for (int j = controllers.Count - 1; 0 <= j; --j)
                                            {
                                                WIVSMMidiController? controller = controllers[j];
                                                if (controller != null)
                                                {
                                                    if (horizontalOffset != 0)
                                                    {
                                                        // t.Result carries MoveController's outcome. On
                                                        // false the release stops after showing the message.
                                                        t.Result = part.MoveController((controller.RelPosTick) + horizontalOffset, controller);
                                                        if (!t.Result)
                                                        {
                                                            error(Properties.Resources.MsgBox_Edit_ControlParameter_Error);
                                                            return;
                                                        }
                                                    }
                                                    int val = (controller.Value) + verticalOffset;
                                                    // Value is shifted in place after the tick move and
                                                    // clamped to [minV, maxV].
                                                    controller.Value = ((maxV < val) ? maxV : ((val < minV) ? minV : val));
                                                }
                                            }
                                        }
                                        else if (horizontalOffset < 0)
                                        {
                                            for (int j = 0; j < controllers.Count; ++j)
                                            {
                                                WIVSMMidiController? controller = controllers[j];
                                                if (controller != null)
                                                {
                                                    if (horizontalOffset != 0)
                                                    {
                                                        t.Result = part.MoveController((controller.RelPosTick) + horizontalOffset, controller);
                                                        if (!t.Result)
                                                        {
                                                            error(Properties.Resources.MsgBox_Edit_ControlParameter_Error);
                                                            return;
                                                        }
                                                    }
                                                    int val = (controller.Value) + verticalOffset;
                                                    controller.Value = ((maxV < val) ? maxV : ((val < minV) ? minV : val));
                                                }
                                            }
                                        }
                                        else if (verticalOffset != 0)
                                        {
                                            // Only a vertical shift: ticks are kept and values
                                            // change. When both offsets are zero, none of the
                                            // branches edits anything.
                                            for (int j = 0; j < controllers.Count; ++j)
                                            {
                                                WIVSMMidiController? controller = controllers[j];
                                                if (controller != null)
                                                {
                                                    int val = (controller.Value) + verticalOffset;
                                                    controller.Value = ((maxV < val) ? maxV : ((val < minV) ? minV : val));
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Reached by every path that did not return early, including no-change drags.
            finish();
        }

        //----------------------------------------------------------------------
        // ParameterMove モード時のイベントハンドラ
        //
        // 移動操作中にキャンセルされた場合
        //----------------------------------------------------------------------
        private void OnLostMouseCapture(object? sender, MouseEventArgs e)
        {
            // Capture lost mid-drag, e.g. to another element, cancels the move. Nothing is written
            // to the sequence, and the preview and cursor are reset.
            if (this.Mode != BehaviorMode.ParameterMove)
                return;
            this.AssociatedObject.ClearNominees();

            MusicalEditorViewModel? vm = this.AssociatedObject.DataContext as MusicalEditorViewModel;
            // Same Pencil rule as on release: the guide stays visible only in Pencil mode.
            if (vm != null && vm.EditorMode.Mode != EditModeME.Pencil)
            {
                // ガイドバーを隠す
                this.AssociatedObject.xMouseCursorGuide.Visibility = Visibility.Hidden;
            }

            this.AssociatedObject.Cursor = null;
            this.Mode = BehaviorMode.Idle;
        }

        //----------------------------------------------------------------------
        // NomineeController
        // パートごとの移動対象のコントローラ
        //----------------------------------------------------------------------
        private class NomineeController
        {
            /// <summary>
            /// The part the collected controllers belong to, set once per entry.
            /// </summary>
            public WIVSMMidiPart? Part;
            /// <summary>
            /// Selected controllers of Part in index order. It starts non-null, so only Count needs
            /// checking.
            /// </summary>
            public List<WIVSMMidiController> Controllers = new List<WIVSMMidiController>();
        }
    }
}
