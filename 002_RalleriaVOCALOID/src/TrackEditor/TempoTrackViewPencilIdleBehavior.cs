/*
 * Idle-state behavior for pencil entry of tempo. Hovering updates the cursor and tooltip from the
 * tempo point under the pointer, and moves the cursor guide inside the tempo track viewer's
 * viewport. A captured left press records the press point in view and canvas grid coordinates,
 * clears TargetTempo and moves to TempoInsertWait. Attaching sets the shared DefaultCursor to the
 * pencil and raises a synthetic move so the cursor updates at once; detaching clears it.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.TrackEditor
{
    public class TempoTrackViewPencilIdleBehavior : TempoTrackViewIdleBehaviorBase
    {
        protected override void OnAttached()
        {
            base.OnAttached();

            AssociatedObject.MouseMove += OnMouseMove;
            AssociatedObject.MouseLeftButtonDown += OnMouseLeftButtonDown;
            AssociatedObject.MouseLeave += OnMouseLeave;

            DefaultCursor = VocCursors.Pencil;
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

            // Over a tempo point the cursor follows the edit mode. Elsewhere it falls back to the
            // pencil DefaultCursor set on attach.
            ChangeCursorMouseOver(e);

            Point ptDownOnView = e.GetPosition(AssociatedObject);

            var mainWindow = Application.Current?.MainWindow as MainWindow;
            var viewer = mainWindow?.xTrackEditorDiv?.xTempoTrackViewer;
            if (viewer == null)
                return;

            // The guide moves only while the pointer is inside the viewer's viewport.
            if (viewer.ViewportRect().Contains(ptDownOnView))
            {
                AssociatedObject.UpdateMouseCursorGuide(ptDownOnView);
            }
        }

        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (Mode != BehaviorMode.Idle)
                return;

            // If capture fails, the press is ignored and the mode stays Idle, so no insert can
            // begin.
            if (!AssociatedObject.CaptureMouse())
                return;

            Point ptDownOnView = e.GetPosition(AssociatedObject);

            AssociatedObject.xToolTip.Visibility = Visibility.Hidden;
            AssociatedObject.UpdateMouseCursorGuide(ptDownOnView);

            // Both coordinate systems are kept: view coordinates for later view-level checks, and
            // canvas grid coordinates for later hit testing and drawing.
            PtDownOnView = e.GetPosition(AssociatedObject);
            PtDownOnViewCanvasGrid = e.GetPosition(AssociatedObject.xCanvasGrid);

            TargetTempo = null;

            Mode = BehaviorMode.TempoInsertWait;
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
