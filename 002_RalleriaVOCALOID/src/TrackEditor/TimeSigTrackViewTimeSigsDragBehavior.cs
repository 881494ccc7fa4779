/*
 * Drags the time signatures held in TimeSigs by whole bars while Mode is TimeSigsDrag, showing a
 * preview on each move and applying the change on release. Both handlers turn the pressed time
 * signature's pixel position plus the pointer's travel since the press into a bar offset.
 * LimitOfMovementDragTimeSigs then clamps that offset so no dragged time signature goes below bar
 * 0 or past the song's end bar. On release the selection is cleared, and inside one Transaction
 * each time signature is either moved or duplicated. It is duplicated when Ctrl is held or when it
 * sits at bar 0. The first failure shows an error and stops. Losing capture throws the preview
 * away.
 */
#nullable enable

using Microsoft.Xaml.Behaviors;
using System;
using System.Buffers;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Input;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.TrackEditor
{
    public class TimeSigTrackViewTimeSigsDragBehavior : TimeSigTrackViewBehaviorBase
    {
        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.MouseMove += OnMouseMove;
            AssociatedObject.MouseLeftButtonUp += OnMouseLeftButtonUp;
            AssociatedObject.LostMouseCapture += OnLostMouseCapture;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.MouseMove -= OnMouseMove;
            AssociatedObject.MouseLeftButtonUp -= OnMouseLeftButtonUp;
            AssociatedObject.LostMouseCapture -= OnLostMouseCapture;
        }

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (Mode != BehaviorMode.TimeSigsDrag)
                return;
            if (_vm is not { VSMSequence: { } vmSeq } || UITimeSig?.TimeSig is null)
                return;

            Point pt = e.GetPosition(AssociatedObject.xCanvasGrid);

            // dx is the pixel x where the pressed time signature would now sit: its start tick
            // times WidthPerTick, plus how far the pointer has moved since the press. Example:
            // start tick 1920 at WidthPerTick 0.1 is 192 px; moving 48 px right gives dx 240.
            double dx = vmSeq.GetTickFromBar(UITimeSig.TimeSig.PosBar).Value * _vm.WidthPerTick + pt.X - PtDownOnViewCanvasGrid.X;
            // dx goes back to ticks (240 / 0.1 = 2400, cut to an int), GetMostRecentBarFromTick
            // gives a bar, and subtracting the pressed time signature's own bar leaves the offset
            // in bars.
            int posBarDiff = vmSeq.GetMostRecentBarFromTick(new VSMAbsTick((int)(dx / _vm.WidthPerTick))) - UITimeSig.TimeSig.PosBar;

            // 更新
            posBarDiff = LimitOfMovementDragTimeSigs(posBarDiff);
            // This is only a preview; the sequence does not change until the button is released.
            AssociatedObject.SetDragTimeSigs(new DragTimeSigs {
                State = DragTimeSigsState.Drag,
                PosBarDiff = posBarDiff,
                TimeSigs = TimeSigs,
            });
            AssociatedObject.Cursor = ((Keyboard.Modifiers & ModifierKeys.Control) != (ModifierKeys)0) ? VocCursors.Duplicate : Cursors.Hand;


            pt = e.GetPosition(AssociatedObject);
            // HorizontalDragScroll gets the pointer x relative to the whole view, not the canvas
            // grid used for the bar offset above.
            _vm.HorizontalDragScroll = pt.X;
        }

        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (Mode != BehaviorMode.TimeSigsDrag)
                return;
            if (_vm is not { Sequence: {} seq, VSMSequence: {} vmSeq } || UITimeSig?.TimeSig is null)
                return;

            // 拍子が移動できるか判定する。
            System.Action finish = () => {
                TimeSigs.Clear();
                AssociatedObject.SetDragTimeSigs(default);
                AssociatedObject.Cursor = null;
                Mode = BehaviorMode.Idle;
                AssociatedObject.ReleaseMouseCapture();
            };
            System.Action<string> finishWithAlert = (message) => {
                MessageBoxDeliverer.GeneralError(message);
                finish();
            };
            Point ptView = e.GetPosition(AssociatedObject.xCanvasGrid);
            // The offset is worked out again from the release point instead of reusing the last
            // preview value.
            double dx = vmSeq.GetTickFromBar(UITimeSig.TimeSig.PosBar).Value * _vm.WidthPerTick + ptView.X - PtDownOnViewCanvasGrid.X;
            int posBarDiff = vmSeq.GetMostRecentBarFromTick(new VSMAbsTick((int)(dx / _vm.WidthPerTick))) - UITimeSig.TimeSig.PosBar;

            // 選択解除
            seq.SelectAllTimeSigs(false);
            _vm.DoUpdateView(this, UpdateViewTypeFlag.TimeSigSelectionChanged);

            // With an empty list or a zero raw offset nothing is edited, but finish still runs.
            // The clamp comes after this check, so an offset clamped to 0 still runs the loops
            // below.
            if (0 < TimeSigs.Count && posBarDiff != 0)
            {
                // 更新
                posBarDiff = LimitOfMovementDragTimeSigs(posBarDiff);
                using (Transaction trans = new(_vm.VSMSequence))
                {
                    bool isDuplicateMode = ((Keyboard.Modifiers & ModifierKeys.Control) != (ModifierKeys)0);
                    // The loop direction follows the drag: a drag to the right walks TimeSigs from
                    // its last entry, and a drag to the left from its first.
                    if (PtDownOnViewCanvasGrid.X < ptView.X)
                    {
                        for (int i = TimeSigs.Count-1; 0 <= i; i--)
                        {
                            TimeSig timeSig = TimeSigs[i];
                            // Entries with no VSMTimeSig are skipped, not treated as failures.
                            if (timeSig.VSMTimeSig is null)
                                continue;

                            if (isDuplicateMode)
                            {
                                // 複製
                                WIVSMTimeSig? vmNewTimeSig = vmSeq.DuplicateTimeSig(timeSig.VSMTimeSig.PosBar + posBarDiff, timeSig.VSMTimeSig);
                                if (vmNewTimeSig is null)
                                {
                                    finishWithAlert.Invoke(Properties.Resources.MsgBox_Duplicate_TimeSig_Error);
                                    // Result is set to false before the return leaves the using
                                    // block, which marks the transaction as failed.
                                    trans.Result = false;
                                    return;
                                }
                                vmNewTimeSig.IsSelected = true;
                            }
                            else if (timeSig.VSMTimeSig.PosBar == 0)
                            {
                                // 先頭小節の拍子は移動せず複製する
                                WIVSMTimeSig? vmNewTimeSig = vmSeq.DuplicateTimeSig(timeSig.VSMTimeSig.PosBar + posBarDiff, timeSig.VSMTimeSig);
                                // A time signature at bar 0 is never moved away; it is copied to
                                // the target bar instead, and a failure here reports the move
                                // error, not the duplicate error.
                                if (vmNewTimeSig is null)
                                {
                                    finishWithAlert.Invoke(Properties.Resources.MsgBox_Move_TimeSig_Error);
                                    trans.Result = false;
                                    return;
                                }
                                vmNewTimeSig.IsSelected = true;
                            }
                            else
                            {
                                // 移動
                                trans.Result = vmSeq.MoveTimeSig(timeSig.VSMTimeSig.PosBar + posBarDiff, timeSig.VSMTimeSig);
                                // Result holds MoveTimeSig's outcome directly, so a failed move
                                // has already set it to false.
                                if (!trans.Result)
                                {
                                    finishWithAlert.Invoke(Properties.Resources.MsgBox_Move_TimeSig_Error);
                                    return;
                                }
                            }
                        }
                    }
                    else
                    {
                        // Same three cases as the loop above, in rising index order for drags to
                        // the left or with no horizontal travel.
                        for (int i = 0; i < TimeSigs.Count; i++)
                        {
                            TimeSig timeSig = TimeSigs[i];
                            if (timeSig.VSMTimeSig is null)
                                continue;
                            if (isDuplicateMode)
                            {
                                // 複製
                                WIVSMTimeSig? vmNewTimeSig = vmSeq.DuplicateTimeSig(timeSig.VSMTimeSig.PosBar + posBarDiff, timeSig.VSMTimeSig);
                                if (vmNewTimeSig is null)
                                {
                                    finishWithAlert.Invoke(Properties.Resources.MsgBox_Duplicate_TimeSig_Error);
                                    trans.Result = false;
                                    return;
                                }
                                vmNewTimeSig.IsSelected = true;
                            }
                            else if (timeSig.VSMTimeSig.PosBar == 0)
                            {
                                // 先頭小節の拍子は移動せず複製する
                                WIVSMTimeSig? vmNewTimeSig = vmSeq.DuplicateTimeSig(timeSig.VSMTimeSig.PosBar + posBarDiff, timeSig.VSMTimeSig);
                                if (vmNewTimeSig is null)
                                {
                                    finishWithAlert.Invoke(Properties.Resources.MsgBox_Move_TimeSig_Error);
                                    trans.Result = false;
                                    return;
                                }
                                vmNewTimeSig.IsSelected = true;
                            }
                            else
                            {
                                // 移動
                                trans.Result = vmSeq.MoveTimeSig(timeSig.VSMTimeSig.PosBar + posBarDiff, timeSig.VSMTimeSig);
                                if (!trans.Result)
                                {
                                    finishWithAlert.Invoke(Properties.Resources.MsgBox_Move_TimeSig_Error);
                                    return;
                                }
                            }
                        }
                    }
                }
            }

            finish();
        }

        /// <summary>
        /// When capture is lost mid-drag, the preview is cleared and nothing is written to the
        /// sequence.
        /// </summary>
        private void OnLostMouseCapture(object sender, MouseEventArgs e)
        {
            if (Mode != BehaviorMode.TimeSigsDrag)
                return;
            TimeSigs.Clear();
            AssociatedObject.SetDragTimeSigs(default);
            AssociatedObject.Cursor = null;
            Mode = BehaviorMode.Idle;
        }

        /// <summary>
        /// With a negative offset, any time signature that would land below bar 0 shrinks the
        /// offset just enough to put it on bar 0, and the largest limit wins. Example: offset -5
        /// with one at bar 3 gives 3 - 5 = -2, so limited = max(-5 - (-2), -5) = -3. A positive
        /// offset is capped at the song's end bar in the same way. Example: end bar 10, one at bar
        /// 8 and offset 4 give 12 &gt; 10, so limited = min(4 - 2, 4) = 2. An offset of zero comes
        /// back unchanged.
        /// </summary>
        private int LimitOfMovementDragTimeSigs(int posbarDiff)
        {
            // 拍子の小節位置の移動範囲を制限する。
            // システム制限などによる範囲外の場合、ぎりぎりまで移動する。

            int limited = posbarDiff;
            if (posbarDiff < 0)
            {
                foreach (var timeSig in TimeSigs.VSMTimeSigs)
                {
                    // 0 or above
                    if (timeSig.PosBar + posbarDiff < 0)
                        limited = Math.Max(posbarDiff - (timeSig.PosBar + posbarDiff), limited);
                }
            }
            else if(0 < posbarDiff && _vm is not null && _vm.VSMSequence is { } vmSeq)
            {
                // endPosBar is the bar that GetMostRecentBarFromTick gives for SongEndTick, and no
                // dragged time signature may land past it.
                int endPosBar = vmSeq.GetMostRecentBarFromTick(_vm.SongEndTick);
                foreach (var timeSig in TimeSigs.VSMTimeSigs)
                {
                    // song end or before
                    if (endPosBar < timeSig.PosBar + posbarDiff)
                        limited = Math.Min(posbarDiff - (timeSig.PosBar + posbarDiff - endPosBar), limited);
                }
            }
            return limited;
        }

    }
}
