/*
 * Carries out a breakpoint drag on the master track after the press has left its starting area.
 * While the pointer moves, the view recomputes the moved nominee points from the press point and
 * accumulates horizontalOffset and verticalOffset. On release those nominee points are written
 * back to the sequence inside one Transaction: as copies when Alt is held, otherwise as moves of
 * the original master volumes. Before writing, DeleteDestinationParameters clears the tick range
 * the nominees now cover, and the loop direction follows the sign of horizontalOffset. Losing
 * capture abandons the drag without touching the sequence.
 */
using System;
using System.Windows;
using System.Windows.Input;

using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.TrackEditor
{
    public class MasterTrackViewBreakPointMoveBehavior : MasterTrackViewBehaviorBase
    {
        protected override void OnAttached()
        {
            base.OnAttached();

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

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (Mode != BehaviorMode.BreakPointMove) return;
            if (VM == null) return;

            var ptViewNow = e.GetPosition(AssociatedObject.xCanvasGrid);

            // horizontalOffset and verticalOffset are passed by ref and updated here. The release
            // handler later reads horizontalOffset to choose its loop direction.
            AssociatedObject.UpdateMoveNominee(ptViewNow, PtDownOnViewCanvasGrid, TargetBreakPoint, ref horizontalOffset, ref verticalOffset);
            AssociatedObject.UpdateMouseCursorGuide(ptViewNow, targetNomineeBreakPoint);

            AssociatedObject.Cursor = ((Keyboard.Modifiers & ModifierKeys.Alt) != 0)
                                    ? VocCursors.Duplicate
                                    : Cursors.Hand;

            // Drag scrolling uses the position relative to the whole view, not the canvas grid
            // that the nominees use.
            ptViewNow = e.GetPosition(AssociatedObject);
            VM.HorizontalDragScroll = ptViewNow.X;
        }

        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (Mode != BehaviorMode.BreakPointMove) return;

            var mainVM = MainVM;
            if (mainVM == null) return;

            // Cleanup for every path after the view model check. error shows its message first and
            // then runs this.
            Action finish = () =>
            {
                AssociatedObject.ClearNominees();

                Mode = BehaviorMode.Idle;
                AssociatedObject.Cursor = null;

                AssociatedObject.ReleaseMouseCapture();
            };

            Action<string> error = (message) =>
            {
                MessageBoxDeliverer.GeneralError(message);
                finish();
            };

            var vmTarget = AssociatedObject.DataContext as TrackEditorViewModel;
            if (vmTarget?.Sequence is not { } seq || vmTarget.VSMSequence is not { } vsmSequence) { finish(); return; }

            // ノミネートしたブレイクポイントたち
            if (mainVM.EditorMode.Mode != EditMode.Pencil)
            {
                // Outside Pencil mode, the cursor guide shown during the drag is hidden once the
                // button is released.
                AssociatedObject.xMouseCursorGuide.Visibility = Visibility.Collapsed;
            }
            var ptNow = e.GetPosition(AssociatedObject);
            var bps = AssociatedObject?.xNomineeMasterVolume?.Bps;
            // With no nominee points there is nothing to write. This check also ensures
            // DeleteDestinationParameters never sees an empty list.
            if (bps is null || bps.Count == 0)
            {
                finish();
                return;
            }


            using (var trans = new Transaction(vsmSequence))
            {
                // An Alt release copies. The originals stay where they are, the destination range
                // is cleared, the old selection is dropped, and each nominee becomes a new
                // selected master volume at its own tick and value.
                if ((Keyboard.Modifiers & ModifierKeys.Alt) != 0)
                {
                    DeleteDestinationParameters(true);

                    seq.SelectAllMasterVolumes(false);

                    if (horizontalOffset > 0)
                    {
                        // For a rightward drag, points are handled from last to first, so each
                        // point is written before any point to its left is written over or past
                        // its old tick. Leftward or zero drags go from first to last.
                        for (int index = bps.Count - 1; 0 <= index; index--)
                        {
                            var nomBP = bps[index];
                            if (nomBP?.MasterVolume is not null)
                            {
                                var mv = vsmSequence.InsertMasterVolume((VSMRelTick)nomBP.RelPosTick, nomBP.Value);

                                if (mv == null)
                                {
                                    error(Properties.Resources.MsgBox_Add_MasterVolume_Error);
                                    trans.Result = false;
                                    return;
                                }

                                mv.IsSelected = true;
                            }
                        }
                    }
                    else
                    {
                        for (int index = 0; index < bps.Count; index++)
                        {
                            var nomBP = bps[index];
                            if (nomBP?.MasterVolume is not null)
                            {
                                var mv = vsmSequence.InsertMasterVolume((VSMRelTick)nomBP.RelPosTick, nomBP.Value);

                                if (mv == null)
                                {
                                    error(Properties.Resources.MsgBox_Add_MasterVolume_Error);
                                    trans.Result = false;
                                    return;
                                }

                                mv.IsSelected = true;
                            }
                        }
                    }
                }
                else
                {
                    // A plain release moves the original master volume objects instead of creating
                    // new ones.
                    DeleteDestinationParameters(false);

                    if (horizontalOffset > 0)
                    {
                        for (int index = bps.Count - 1; 0 <= index; index--)
                        {
                            var nomBP = bps[index];
                            if (nomBP?.MasterVolume is not null)
                            {
                                // A master volume at tick 0 is not moved. A new point is inserted
                                // at the nominee tick and the original is deselected, so the point
                                // at 0 stays and the new one takes the selection. This check
                                // exists only in the rightward loop.
                                if (nomBP.MasterVolume.RelPosTick == 0)
                                {
                                    var mv = vsmSequence.InsertMasterVolume((VSMRelTick)nomBP.RelPosTick, nomBP.Value);

                                    if (mv == null)
                                    {
                                        error(Properties.Resources.MsgBox_Move_MasterVolume_Error);
                                        trans.Result = false;
                                        return;
                                    }

                                    nomBP.MasterVolume.IsSelected = false;
                                    vmTarget.DoUpdateView(this, UpdateViewTypeFlag.MasterVolumeSelectionChanged);

                                    mv.IsSelected = true;
                                    trans.Result = true;
                                }
                                else
                                {
                                    // Position and value are applied separately, and each only
                                    // when it differs, so a purely vertical drag calls
                                    // MoveMasterVolume for no point.
                                    if (nomBP.MasterVolume.RelPosTick != nomBP.RelPosTick)
                                    {
                                        // On failure trans.Result is already false from this call,
                                        // so only the message and cleanup remain before leaving.
                                        trans.Result = vsmSequence.MoveMasterVolume((VSMRelTick)nomBP.RelPosTick, nomBP.MasterVolume);
                                        if (!trans.Result)
                                        {
                                            error(Properties.Resources.MsgBox_Move_MasterVolume_Error);
                                            return;
                                        }
                                    }
                                    if (nomBP.MasterVolume.Value != nomBP.Value)
                                    {
                                        nomBP.MasterVolume.Value = nomBP.Value;
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        for (int index = 0; index < bps.Count; index++)
                        {
                            var bp = bps[index];
                            if (bp?.MasterVolume is not null)
                            {
                                if (bp.MasterVolume.RelPosTick != bp.RelPosTick)
                                {
                                    trans.Result = vsmSequence.MoveMasterVolume((VSMRelTick)bp.RelPosTick, bp.MasterVolume);
                                    if (!trans.Result)
                                    {
                                        error(Properties.Resources.MsgBox_Move_MasterVolume_Error);
                                        return;
                                    }
                                }
                                if (bp.MasterVolume.Value != bp.Value)
                                {
                                    bp.MasterVolume.Value = bp.Value;
                                }
                            }
                        }
                    }
                }
            }

            finish();
        }

        private void OnLostMouseCapture(object sender, MouseEventArgs e)
        {
            if (Mode != BehaviorMode.BreakPointMove) return;

            var mainVM = MainVM;
            if (mainVM == null) return;

            // Capture loss abandons the drag: the nominees are discarded and the sequence is left
            // unchanged.
            AssociatedObject.ClearNominees();

            if (mainVM.EditorMode.Mode != EditMode.Pencil)
            {
                AssociatedObject.xMouseCursorGuide.Visibility = Visibility.Collapsed;
            }

            AssociatedObject.Cursor = null;
            Mode = BehaviorMode.Idle;
        }

        /// <summary>
        /// ドラッグ移動先のパラメータを削除
        /// </summary>
        /// <param name="isAllDelete">先頭位置よりも手前側にコピーするかどうか</param>
        private void DeleteDestinationParameters(bool isAllDelete)
        {
            // This runs only after the release handler has returned on an empty list, so [0] and
            // [Count - 1] exist. With one nominee both bounds are the same point.
            NomineeMasterVolumeBreakPoint? bpFromOrg = AssociatedObject.xNomineeMasterVolume.Bps[0];

            var bps = AssociatedObject.xNomineeMasterVolume.Bps;
            NomineeMasterVolumeBreakPoint? bpToOrg = bps[bps.Count - 1];

            if (bpFromOrg is not null && bpToOrg is not null)
            {
                // The removal spans from the first nominee's RelPosTick to the last one's.
                // isAllDelete is true for Alt copies and false for moves.
                AssociatedObject.RemoveMasterVolume(bpFromOrg.RelPosTick, bpToOrg.RelPosTick, isAllDelete);
            }
        }
    }
}
