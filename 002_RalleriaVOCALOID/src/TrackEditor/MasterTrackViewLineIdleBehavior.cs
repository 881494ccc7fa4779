/*
 * Handles the line tool's idle state on the master track view. It shows the line pencil cursor and
 * moves a cursor guide with the mouse inside the master track viewer's viewport. A left press
 * captures the mouse, records the press in view and canvas-grid coordinates, and sets the mode to
 * BreakPointLineInsertWait with no target break point.
 */
using System.Windows;
using System.Windows.Input;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.TrackEditor
{
    public class MasterTrackViewLineIdleBehavior : MasterTrackViewIdleBehaviorBase
    {
        protected override void OnAttached()
        {
            base.OnAttached();

            AssociatedObject.MouseMove += OnMouseMove;
            AssociatedObject.MouseLeftButtonDown += OnMouseLeftButtonDown;
            AssociatedObject.MouseLeave += OnMouseLeave;

            // With the line pencil as the default, the base cursor logic shows it whenever no
            // point is under the mouse.
            DefaultCursor = VocCursors.LinePencil;
            InvokeMouseMove();
        }
        protected override void OnDetaching()
        {
            base.OnDetaching();

            AssociatedObject.MouseMove -= OnMouseMove;
            AssociatedObject.MouseLeftButtonDown -= OnMouseLeftButtonDown;
            AssociatedObject.MouseLeave -= OnMouseLeave;

            DefaultCursor = null;
        }

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (Mode != BehaviorMode.Idle) { return; }
            // The cursor is reset on every idle move, before the viewport check.
            AssociatedObject.Cursor = VocCursors.LinePencil;
            var pt = e.GetPosition(AssociatedObject);
            // The viewer is reached through the main window; if any link in that chain is missing,
            // the guide is not moved.
            var masterTrackViewer = ((Application.Current?.MainWindow as MainWindow)?.xTrackEditorDiv)?.xMasterTrackViewer;
            if (masterTrackViewer == null)
            {
                return;
            }
            // The guide follows only while the point lies inside the viewer's viewport rect.
            if (masterTrackViewer.ViewportRect().Contains(pt))
            {
                AssociatedObject.UpdateMouseCursorGuide(pt);
            }
        }
        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (Mode != BehaviorMode.Idle) { return; }

            // The press is ignored unless capture succeeds, so the wait mode is entered only with
            // the mouse captured.
            if (!AssociatedObject.CaptureMouse())
            {
                return;
            }
            Point pt = e.GetPosition(AssociatedObject);
            AssociatedObject.xToolTip.Visibility = Visibility.Hidden;
            AssociatedObject.UpdateMouseCursorGuide(pt);

            PtDownOnView = e.GetPosition(AssociatedObject);
            PtDownOnViewCanvasGrid = e.GetPosition(AssociatedObject.xCanvasGrid);

            TargetBreakPoint = null;
            Mode = BehaviorMode.BreakPointLineInsertWait;
        }
        private void OnMouseLeave(object sender, MouseEventArgs e)
        {
            AssociatedObject.xToolTip.Visibility = Visibility.Hidden;
            // Leaving hides both the tooltip and the guide in any mode.
            AssociatedObject.xMouseCursorGuide.Visibility = Visibility.Hidden;
        }
    }
}
