/*
 * Idle state of the pencil tool on the master volume track. Attaching sets the shared
 * DefaultCursor to the pencil and raises a synthetic mouse move so the cursor updates at once. In
 * Idle, moves refresh the cursor and the guide. A left press captures the mouse, records the press
 * point in view and xCanvasGrid coordinates, and enters BreakPointInsertWait.
 */
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Microsoft.Xaml.Behaviors;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.TrackEditor
{
	public class MasterTrackViewPencilIdleBehavior : MasterTrackViewIdleBehaviorBase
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
			if(Mode != BehaviorMode.Idle) { return; }

			ChangeCursorMouseOver(e);

			// MouseCursorGuideの表示更新。
			var ptView = e.GetPosition(AssociatedObject);
			// The guide is updated only while the pointer lies inside the master track viewer's
			// viewport rectangle. Without the main window or the viewer, the guide is left as it
			// is.
			var xScrollViewer = (Application.Current?.MainWindow as MainWindow)?.xTrackEditorDiv?.xMasterTrackViewer;
			if(xScrollViewer == null) { return; }
			var rectView = xScrollViewer.ViewportRect();
			if(rectView.Contains(ptView)) {
				AssociatedObject.UpdateMouseCursorGuide(ptView);
			}
		}

		private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			if(Mode != BehaviorMode.Idle) { return; }

			var pt = e.GetPosition(AssociatedObject);
			AssociatedObject.xToolTip.Visibility = Visibility.Hidden;
			AssociatedObject.UpdateMouseCursorGuide(pt);
			// The press is recorded and the mode advanced only if capture succeeds; otherwise the
			// behavior stays Idle.
			if(AssociatedObject.CaptureMouse() == true) {
				PtDownOnView = e.GetPosition(AssociatedObject);
				PtDownOnViewCanvasGrid = e.GetPosition(AssociatedObject.xCanvasGrid);
				TargetBreakPoint = null;
				Mode = BehaviorMode.BreakPointInsertWait;
			}
		}

		private void OnMouseLeave(object sender, MouseEventArgs e)
		{
			AssociatedObject.xToolTip.Visibility = Visibility.Hidden;
			AssociatedObject.xMouseCursorGuide.Visibility = Visibility.Hidden;
		}
	}
}
