/*
 * Handles rubber-band selection of notes while Mode is RectangleSelect. Each mouse move redraws
 * the band between MouseDownPoint and the pointer and feeds drag scrolling. On release, the band
 * is converted into a hit rectangle, and each note view inside it is selected, or toggled when
 * Ctrl is held. Release or lost capture ends the band and returns to Idle.
 */
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.MusicalEditor
{
    public class PianorollViewNoteRectangleSelectBehavior : PianorollViewBehaviorBase
    {
        #region Public Methods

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

        #endregion

        #region Private Methods

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (this.Mode != BehaviorMode.RectangleSelect) {
                return;
            }

            var vm = MusicalEditorVM;
            if (vm == null) {
                return;
            }

            var pointerPoint = e.GetPosition(this.AssociatedObject);
            // The band is drawn from the press point to the current pointer position; nothing is
            // selected until release.
            this.AssociatedObject.UpdateRectangleSelection(pointerPoint, MouseDownPoint);

            vm.HorizontalDragScroll = pointerPoint.X;
            vm.VerticalDragScroll = pointerPoint.Y;
        }

        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (this.Mode != BehaviorMode.RectangleSelect) {
                return;
            }

            var vm = MusicalEditorVM;
            var sequence = vm?.Sequence;
            if (sequence == null) {
                return;
            }

            using (new SelectionNotifier(sequence))
            {
                var startPt = MouseDownPoint;
                var endPt = e.GetPosition(this.AssociatedObject);
                // The X positions are converted to ticks without quantization, while the Y
                // positions stay in view units. The hit rectangle therefore mixes ticks
                // horizontally with view coordinates vertically.
                var tickBegin = (VSMRelTick)vm!.CalcViewPositionToTick(startPt.X, QuantizeStrategy.None).Value;
                var tickEnd = (VSMRelTick)vm!.CalcViewPositionToTick(endPt.X, QuantizeStrategy.None).Value;
                // Sorts both axes so the rectangle has a non-negative width and height whichever
                // way the user dragged.
                if (tickEnd.Value < tickBegin.Value) {
                    // Invert the order.
                    (tickBegin, tickEnd) = (tickEnd, tickBegin);
                }
                var numberBegin = startPt.Y;
                var numberEnd = endPt.Y;
                if (numberEnd < numberBegin) {
                    // Invert the order.
                    (numberEnd, numberBegin) = (numberBegin, numberEnd);
                }
                var rect = new Rect(
                    (double)tickBegin.Value,
                    numberBegin,
                    (double)(tickEnd.Value - tickBegin.Value),
                    numberEnd - numberBegin);

                var children = this.AssociatedObject.xNoteInsideActiveTrackCanvas.VirtualChildren;
                foreach (var child in children.OfType<UINoteBase>()) {
                    // Ctrl toggles the selection of each hit note. Without Ctrl, hit notes are
                    // added, and notes outside the band keep their current selection state.
                    if (child.IsHitInside(rect) && child.Note != null) {
                        if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control) {
                            sequence.SelectNote(child.Note, !child.Note.IsSelected);
                            continue;
                        }

                        sequence.SelectNote(child.Note, true);
                    }
                }

                // Notifies the views once about the selection change after all hits are applied.
                vm.DoUpdateView(this, UpdateViewTypeFlag.NoteSelectionChanged, null, null);
                this.AssociatedObject.EndRectangleSelection();

                // Mode becomes Idle before capture is released, so the LostMouseCapture that the
                // release raises is ignored by OnLostMouseCapture.
                Mode = BehaviorMode.Idle;
                this.AssociatedObject.Cursor = null;
                this.AssociatedObject.ReleaseMouseCapture();
            }
        }

        /// <summary>
        /// On capture loss during a band drag, the band is removed and no selection is applied.
        /// </summary>
        private void OnLostMouseCapture(object sender, MouseEventArgs e)
        {
            if (this.Mode != BehaviorMode.RectangleSelect) {
                return;
            }

            this.AssociatedObject.EndRectangleSelection();

            Mode = BehaviorMode.Idle;
            this.AssociatedObject.Cursor = null;
        }

        #endregion
    }
}
