/*
 * Runs the live right-edge drag of a part while Mode is PartResizeRight. Mouse moves update the
 * preview rectangle. Release turns the pointer into a new duration and applies SetDuration inside
 * a Transaction. Losing capture cancels the drag.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using Ralleria.VOCALOID.VSM;
using Ralleria.VOCALOID.Properties;

namespace Ralleria.VOCALOID.MusicalEditor
{
    public class RulerViewPartResizeRightBehavior : RulerViewBehaviorBase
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
            if (Mode != BehaviorMode.PartResizeRight)
                return;

            var musicalEditorVM = MusicalEditorVM;
            if (musicalEditorVM == null)
                return;

            var curPos = e.GetPosition(AssociatedObject);
            // Passes false here; the left-edge behavior passes true.
            AssociatedObject.UpdatePartResizeRectangle(curPos, MouseDownPoint, TargetUIPart, false);
            musicalEditorVM.HorizontalDragScroll = curPos.X;
        }

        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Mode is set to Idle before the capture is released, so the LostMouseCapture event
            // raised by the release is ignored by this behavior.
            void finish()
            {
                AssociatedObject.EndPartResizeRectangle();
                Mode = BehaviorMode.Idle;
                AssociatedObject.Cursor = null;
                AssociatedObject.ReleaseMouseCapture();
            }

            if (Mode != BehaviorMode.PartResizeRight)
                return;

            // Reads the view model from DataContext with an as-cast, so a DataContext of another
            // type ends the drag just as a null view model does.
            var musicalEditorVM = AssociatedObject.DataContext as MusicalEditorViewModel;
            if (musicalEditorVM == null)
            {
                finish();
                return;
            }

            var vsmSequence = musicalEditorVM.VSMSequence;
            if (vsmSequence == null)
            {
                finish();
                return;
            }

            var sequence = musicalEditorVM.Sequence;
            if (sequence == null)
            {
                finish();
                return;
            }

            var part = TargetUIPart?.Part;
            if (part == null)
            {
                finish();
                return;
            }

            var mousePos = e.GetPosition(AssociatedObject);
            // The duration is the quantized pointer tick minus the part start, with a minimum of
            // one quantize unit. For a start of 960 and a quantize of 480, a pointer quantized to
            // 1200 gives 240, which is raised to 480; a pointer left of the start gives a negative
            // value, which is also raised.
            VSMRelTick newDurTick = musicalEditorVM.CalcViewPositionToTick(mousePos.X, QuantizeStrategy.Nearest) - part.AbsPosTick;

            if (newDurTick < (long) musicalEditorVM.TickPerQuantize)
            {
                newDurTick = (VSMRelTick)(long)musicalEditorVM.TickPerQuantize;
            }

            // If the duration has not changed, no transaction is opened.
            if (newDurTick != part.DurationTick)
            {
                using (var _ = new SelectionNotifier(sequence))
                {
                    using (var _2 = new Transaction(vsmSequence))
                    {
                        // On failure, an error box is shown and the drag finishes; returning from
                        // inside the using blocks still disposes them.
                        _2.Result = part.SetDuration(newDurTick);
                        if (!_2.Result)
                        {
                            MessageBoxDeliverer.GeneralError(Resources.MsgBox_Resize_MidiPart_Error);
                            finish();
                            return;
                        }
                    }

                    // Both branches do the same thing, so the part becomes active whenever it is
                    // not the active part already.
                    if (musicalEditorVM.ActivePart == null)
                    {
                        musicalEditorVM.ChangeActivePart(part);
                    }
                    else if (!musicalEditorVM.ActivePart.Equals(part))
                    {
                        musicalEditorVM.ChangeActivePart(part);
                    }
                }
            }

            finish();
        }

        /// <summary>
        /// Cancels the drag without changing the part. Capture is already lost, so it is not
        /// released here.
        /// </summary>
        private void OnLostMouseCapture(object sender, MouseEventArgs e)
        {
            if (Mode != BehaviorMode.PartResizeRight)
                return;

            AssociatedObject.EndPartResizeRectangle();
            Mode = BehaviorMode.Idle;
            AssociatedObject.Cursor = null;
        }
    }
}
