/*
 * Finishes dragging the right edge of an audio part on the ruler, after the wait behavior has
 * drawn the first resize rectangle and set Mode to PartResizeRight. Each mouse move redraws the
 * rectangle and picks the cursor from the Alt key. On left-button release the quantized drop tick
 * decides the edit. With Alt held, the part is time-stretched through an OfflineController inside
 * a Transaction; otherwise its region end is moved. Release and lost capture both end the
 * rectangle and return Mode to Idle.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Reactive.Subjects;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Windows.Threading;

using Ralleria.VOCALOID.VSM;
using Ralleria.VOCALOID.Design;

namespace Ralleria.VOCALOID.WaveEditor
{
    /// <summary>
    /// パート終点サイズ変更時のマウスイベント処理
    /// </summary>
    public class RulerViewPartResizeRightBehavior : RulerViewBehaviorBase
    {
        protected override void OnAttached()
        {
            base.OnAttached();

            this.AssociatedObject.MouseMove += OnMouseMove;
            this.AssociatedObject.MouseLeftButtonUp += OnMouseLeftButtonUp;
            this.AssociatedObject.LostMouseCapture += OnLostMouseCapture;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            this.AssociatedObject.MouseMove -= OnMouseMove;
            this.AssociatedObject.MouseLeftButtonUp -= OnMouseLeftButtonUp;
            this.AssociatedObject.LostMouseCapture -= OnLostMouseCapture;
        }

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (Mode != BehaviorMode.PartResizeRight)
            {
                return;
            }

            WaveEditorViewModel? parameter = AssociatedObject.DataContext as WaveEditorViewModel;
            if (parameter is null || TargetPart?.AudioPart is null)
            {
                return;
            }

            // Alt is tested on every move, so pressing or releasing it mid-drag swaps the cursor.
            // The same test on release chooses time-stretch over a plain length change.
            if (Keyboard.Modifiers == ModifierKeys.Alt)
            {
                this.AssociatedObject.Cursor = VocCursors.TimeStretch;
            }
            else
            {
                this.AssociatedObject.Cursor = Cursors.SizeWE;
            }

            var mousePoint = e.GetPosition(this.AssociatedObject);
            AssociatedObject.UpdatePartResizeRectangle(mousePoint, MouseDownPoint, TargetPart, false);
            parameter.HorizontalDragScroll = mousePoint.X;
        }

        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (Mode != BehaviorMode.PartResizeRight)
            {
                return;
            }

            // Mode is set to Idle before ReleaseMouseCapture, so the LostMouseCapture raised by
            // the release finds Mode already Idle and OnLostMouseCapture does not end the
            // rectangle a second time.
            void finishResize()
            {
                AssociatedObject.EndPartResizeRectangle();
                Mode = BehaviorMode.Idle;
                this.AssociatedObject.Cursor = null;
                this.AssociatedObject.ReleaseMouseCapture();
            }

            WaveEditorViewModel? viewModel = AssociatedObject.DataContext as WaveEditorViewModel;
            WIVSMSequence? vsmSequence;
            // A missing view model, sequence or part still runs finishResize, so the rectangle,
            // cursor and capture do not stay in resize state.
            if (viewModel is null || (vsmSequence = WaveEditorViewModel.VSMSequence) is null || WaveEditorViewModel.Sequence is null)
            {
                finishResize();
                return;
            }
            
            WIVSMAudioPart? modifyPart = TargetPart?.AudioPart;
            if (modifyPart is null)
            {
                finishResize();
                return;
            }

            Point mousePoint = e.GetPosition(this.AssociatedObject);
            VSMAbsTick mouseTick = viewModel.CalcViewPositionToTick(mousePoint.X, QuantizeStrategy.Nearest);
            // The length runs from the part's start to the drop tick and is raised to at least one
            // quantize unit. For example, a part starting at 960, dropped at 900 with a 120-tick
            // quantize, gives -60, which is raised to 120. Here it is used only to skip the edit
            // when the length would not change.
            VSMRelTick dur = mouseTick - modifyPart.AbsBeginTick;
            if (dur < WaveEditorViewModel.TickPerQuantize)
            {
                dur = WaveEditorViewModel.TickPerQuantize;
            }
            if (dur == modifyPart.DurationTick)
            {
                finishResize();
                return;
            }

            // One transaction wraps either edit. The time-stretch path disposes it in finishEdit
            // when processing calls back; the plain path disposes it right after SetRegion.
            Transaction trans = new(vsmSequence);
            void finishEdit(Transaction trans, OfflineProcessor.Result result)
            {
                trans.Dispose();
                if (!result.IsSuccess)
                {
                    MessageBoxDeliverer.GeneralError(Properties.Resources.MsgBox_Resize_Part_Error);
                }
                finishResize();
            }
            if (Keyboard.Modifiers == ModifierKeys.Alt)
            {
                //タイムストレッチ加工
                double mag = AssociatedObject.GetTimeStretchMagnification(TargetPart);
                OfflineController offlineAV = new OfflineController();
                offlineAV.ApplyVoiceChangeAndPitchShiftWithOriginalProcess(trans, new List<WIVSMAudioPart>() { modifyPart }, part =>
                    {
                        // A zero magnification makes the per-part step report failure instead of
                        // calling ApplyTimeStretch.
                        if (mag == 0)
                        {
                            return false;
                        }
                        return OfflineProcessor.ApplyTimeStretch(vsmSequence, part, mag).IsSuccess;
                    }, finishEdit);
            }
            else
            {
                //Dur変更
                VSMRelTick durModify = modifyPart.DurationTick;
                // The two durModify terms cancel, leaving the distance from the part's current end
                // to the drop tick. For example, end 1920 and drop 2400 give 480, so TickEnd grows
                // by 480; a drop at 1680 gives -240 and shrinks it.
                VSMRelTick newDur = durModify + (mouseTick - modifyPart.AbsEndTick) - durModify;
                var region = modifyPart.Region;
                region.TickEnd += (int)newDur.Value;
                // A shrink below Design.Sequence.minPartTick is clamped so the region keeps at
                // least that length from TickBegin.
                if (region.TickEnd - region.TickBegin < Design.Sequence.minPartTick)
                {
                    region.TickEnd = region.TickBegin + Design.Sequence.minPartTick;
                }
                trans.Result = modifyPart.SetRegion(region);
                trans.Dispose();
                if (!trans.Result)
                {
                    MessageBoxDeliverer.GeneralError(Properties.Resources.MsgBox_Resize_AudioPart_Error);
                }
                finishResize();
            }
        }

        private void OnLostMouseCapture(object sender, MouseEventArgs e)
        {
            if (Mode != BehaviorMode.PartResizeRight)
            {
                return;
            }

            // Capture is already gone here, so only the rectangle, Mode and cursor are reset.
            AssociatedObject.EndPartResizeRectangle();
            Mode = BehaviorMode.Idle;
            this.AssociatedObject.Cursor = null;
        }

    }
}
