/*
 * Handles idle input for the pencil tool in the parameter view. Hovering shows the pencil cursor
 * and keeps the cursor guide under the pointer. A left click inside a part of the active track
 * captures the mouse, records the press point, snapped tick and target part, and enters
 * ParameterInsertWait. A right click enters ParameterSingleSelect. base.OnAttached subscribes the
 * shared wheel, key and focus handlers first, so they run before the handlers added here.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.MusicalEditor
{
    public class ParameterViewPencilIdleBehavior : ParameterViewIdleBehaviorBase
    {
        protected override void OnAttached()
        {
            base.OnAttached();

            AssociatedObject.MouseMove += OnMouseMove;
            AssociatedObject.MouseLeftButtonDown += OnMouseLeftButtonDown;
            AssociatedObject.MouseRightButtonDown += OnMouseRightButtonDown;
            AssociatedObject.MouseLeave += OnMouseLeave;
            InvokeMouseMove();
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();

            AssociatedObject.MouseMove -= OnMouseMove;
            AssociatedObject.MouseLeftButtonDown -= OnMouseLeftButtonDown;
            AssociatedObject.MouseRightButtonDown -= OnMouseRightButtonDown;
            AssociatedObject.MouseLeave -= OnMouseLeave;
        }

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (Mode != BehaviorMode.Idle) return;

            // Applied before the viewer lookup, so the pencil cursor appears even when
            // ParameterViewer is null.
            AssociatedObject.Cursor = VocCursors.Pencil;

            var point = e.GetPosition(AssociatedObject);
            ZoomScrollViewer? parameterViewer = (AssociatedObject.DataContext as MusicalEditorViewModel)?.ParameterViewer;
            if (parameterViewer == null) { return; }

            // Outside the viewport rectangle the guide is left where it was.
            if (parameterViewer.ViewportRect().Contains(point))
            {
                AssociatedObject.UpdateMouseCursorGuide(point);
            }
        }

        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (Mode != BehaviorMode.Idle) return;

            Point point = e.GetPosition(AssociatedObject);
            // A click outside every part returns before capture, leaving Mode Idle and the mouse
            // free.
            if (!IsInsidePart(point.X)) return;

            MusicalEditorViewModel? viewModel = AssociatedObject.DataContext as MusicalEditorViewModel;
            Sequence? sequence;
            if (viewModel == null || viewModel.ActiveTrack == null)
            {
                return;
            }
            sequence = viewModel.Sequence;
            if (sequence == null) { return; }

            bool catchMouse = AssociatedObject.CaptureMouse();
            if (!catchMouse) { return; }

            AssociatedObject.xToolTip.Visibility = Visibility.Collapsed;

            AssociatedObject.UpdateMouseCursorGuide(point);

            using (new SelectionNotifier(sequence))
            {
                MouseDownPoint = point;
                // The press tick is snapped to the nearest grid position. The part lookup uses a
                // separate unquantized tick, so snapping cannot push the press into a neighbouring
                // part.
                MouseDownPosTick = viewModel.CalcViewPositionToTick(MouseDownPoint.X, QuantizeStrategy.Nearest);

                TargetPart = null;

                VSMAbsTick tick = viewModel.CalcViewPositionToTick(MouseDownPoint.X, QuantizeStrategy.None);
                // Inclusive ends with no early exit. When one part ends at the tick where another
                // begins, the later part in MidiParts becomes TargetPart.
                foreach (WIVSMMidiPart part in viewModel.ActiveTrack.MidiParts)
                {
                    if (part.AbsBeginTick.Value <= tick && tick <= part.AbsEndTick.Value)
                    {
                        TargetPart = part;
                    }
                }

                // TargetPart is null only if no MIDI part holds the tick although IsInsidePart
                // accepted it; Mode stays Idle.
                if (TargetPart == null) { return; }

                if (viewModel.ActivePart == null)
                {
                    // The active part changes only when none is set, so clicking another part
                    // keeps the current active part.
                    viewModel.ChangeActivePart(TargetPart);
                }

                Mode = BehaviorMode.ParameterInsertWait;

                // Cleared after Mode changes, so the insert state begins with no nominees and no
                // drag points.
                AssociatedObject.ClearNominees();
                AssociatedObject.DragPoints.Clear();
            }
        }

        private void OnMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (Mode != BehaviorMode.Idle) return;

            // Only the Mode changes; nothing is captured or hit-tested.
            Mode = BehaviorMode.ParameterSingleSelect;
        }

        private void OnMouseLeave(object sender, MouseEventArgs e)
        {
            // Hides both the tooltip and the cursor guide, whatever the current Mode.
            AssociatedObject.xToolTip.Visibility = Visibility.Collapsed;
            AssociatedObject.xMouseCursorGuide.Visibility = Visibility.Collapsed;
        }
    }
}
