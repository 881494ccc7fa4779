/*
 * Runs the live left-edge drag of a part while Mode is PartResizeLeft, a mode entered from the
 * left-edge wait behavior. Each mouse move updates the preview rectangle relative to
 * MouseDownPoint. Release converts the pointer X to a quantized tick, clamps it, and applies
 * ResizeLeft inside a Transaction. Losing capture cancels the drag without applying it.
 */
using System;
using System.Windows.Input;
using Ralleria.VOCALOID.VSM;
using VSMAbsTick = Ralleria.VOCALOID.VSM.VSMAbsTick;
using Ralleria.VOCALOID.Properties;

namespace Ralleria.VOCALOID.MusicalEditor
{
    public class RulerViewPartResizeLeftBehavior : RulerViewBehaviorBase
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
            if (Mode != BehaviorMode.PartResizeLeft)
                return;

            var musicalEditorVM = MusicalEditorVM;
            if (musicalEditorVM == null)
                return;

            var curPos = e.GetPosition(AssociatedObject);
            // Passes true here; the right-edge behavior passes false to the same method.
            AssociatedObject.UpdatePartResizeRectangle(curPos, MouseDownPoint, TargetUIPart, true);
            musicalEditorVM.HorizontalDragScroll = curPos.X;
        }

        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Shared cleanup for every exit after the mode check. Mode becomes Idle before the
            // capture is released, so the LostMouseCapture event raised by the release returns
            // early instead of ending the rectangle a second time.
            void finish()
            {
                AssociatedObject.EndPartResizeRectangle();
                Mode = BehaviorMode.Idle;
                AssociatedObject.Cursor = null;
                AssociatedObject.ReleaseMouseCapture();
            }

            if (Mode != BehaviorMode.PartResizeLeft)
                return;

            var musicalEditorVM = MusicalEditorVM;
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

            // The start must stay at least one quantize unit before the end. For example, with an
            // end of 1920 and a quantize of 480, a pointer at tick 2000 gives a start of 1440.
            // Anything below zero is then raised to zero.
            var newPosTick = musicalEditorVM.CalcViewPositionToTick(mousePos.X, QuantizeStrategy.Nearest);
            if (part.AbsEndTick <= newPosTick)
            {
                newPosTick = part.AbsEndTick - (long)musicalEditorVM.TickPerQuantize;
            }

            if (newPosTick < VSMAbsTick.Zero)
            {
                newPosTick = VSMAbsTick.Zero;
            }

            // If the start tick has not changed, no transaction is opened.
            if (newPosTick != part.AbsPosTick)
            {
                using (var _ = new SelectionNotifier(sequence))
                {
                    using (var _2 = new Transaction(vsmSequence))
                    {
                        // The transaction's Result comes from ResizeLeft. On failure, an error box
                        // is shown and the early return still disposes both using blocks.
                        _2.Result = part.ResizeLeft(newPosTick);
                        if (!_2.Result)
                        {
                            MessageBoxDeliverer.GeneralError(Resources.MsgBox_Resize_MidiPart_Error);
                            finish();
                            return;
                        }
                    }

                    // After a successful resize, the part becomes the active part if it is not
                    // active already.
                    if (musicalEditorVM.ActivePart == null)
                    {
                        musicalEditorVM.ChangeActivePart(TargetUIPart.Part);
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
        /// Cancels the drag without resizing. Capture is already gone at this point, so it is not
        /// released here.
        /// </summary>
        private void OnLostMouseCapture(object sender, MouseEventArgs e)
        {
            if (Mode != BehaviorMode.PartResizeLeft)
                return;

            AssociatedObject.EndPartResizeRectangle();
            Mode = BehaviorMode.Idle;
            AssociatedObject.Cursor = null;
        }
    }
}
