/*
 * Idle-state behavior for drawing tempo as a line. Hovering shows the line pencil cursor and moves
 * the cursor guide while the pointer is inside the tempo track viewer's viewport. A captured left
 * press records the press point in view and canvas grid coordinates and moves to
 * TempoLineInsertWait. Attaching sets the shared DefaultCursor and raises a synthetic move so the
 * cursor updates at once; detaching clears it.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace Ralleria.VOCALOID.TrackEditor
{
    public class TempoTrackViewLineIdleBehavior : TempoTrackViewIdleBehaviorBase
    {
        protected override void OnAttached()
        {
            base.OnAttached();

            AssociatedObject.MouseMove += OnMouseMove;
            AssociatedObject.MouseLeftButtonDown += OnMouseLeftButtonDown;
            AssociatedObject.MouseLeave += OnMouseLeave;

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
            if (Mode != BehaviorMode.Idle)
                return;

            // The cursor is forced to the line pencil without ChangeCursorMouseOver, so tempo
            // points show no hand cursor or tooltip here.
            AssociatedObject.Cursor = VocCursors.LinePencil;
            Point ptDownOnView = e.GetPosition(AssociatedObject);

            var mainWindow = Application.Current?.MainWindow as MainWindow;
            var viewer = mainWindow?.xTrackEditorDiv?.xTempoTrackViewer;
            if (viewer == null)
                return;

            // The guide follows the pointer only inside the viewport; outside it, the guide keeps
            // its last position.
            if (viewer.ViewportRect().Contains(ptDownOnView))
            {
                AssociatedObject.UpdateMouseCursorGuide(ptDownOnView);
            }
        }

        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (Mode != BehaviorMode.Idle)
                return;

            // If capture fails, the press is ignored and the mode stays Idle.
            if (!AssociatedObject.CaptureMouse())
                return;

            Point ptDownOnView = e.GetPosition(AssociatedObject);

            AssociatedObject.xToolTip.Visibility = Visibility.Hidden;
            AssociatedObject.UpdateMouseCursorGuide(ptDownOnView);

            PtDownOnView = e.GetPosition(AssociatedObject);
            PtDownOnViewCanvasGrid = e.GetPosition(AssociatedObject.xCanvasGrid);

            // No existing tempo is targeted, so the wait state starts from the press point alone.
            TargetTempo = null;
            Mode = BehaviorMode.TempoLineInsertWait;
        }

        /// <summary>
        /// Hides the tooltip and cursor guide whatever the current mode is.
        /// </summary>
        private void OnMouseLeave(object sender, MouseEventArgs e)
        {
            AssociatedObject.xToolTip.Visibility = Visibility.Hidden;
            AssociatedObject.xMouseCursorGuide.Visibility = Visibility.Hidden;
        }
    }
}
