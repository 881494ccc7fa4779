/*
 * Finishes a double click on the master track. The next left press while Mode is IsDoubleClick
 * opens the target breakpoint for editing at the first press point, then returns to Idle and
 * releases capture.
 */
using System.Windows;
using System.Windows.Input;

namespace Ralleria.VOCALOID.TrackEditor
{
    public class MasterTrackViewIsDoubleClickBehavior : MasterTrackViewIdleBehaviorBase
    {
        protected override void OnAttached()
        {
            base.OnAttached();

            this.AssociatedObject.MouseLeftButtonDown += this.OnMouseLeftButtonDown;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();

            this.AssociatedObject.MouseLeftButtonDown -= this.OnMouseLeftButtonDown;
        }

        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (Mode != BehaviorMode.IsDoubleClick) return;

            AssociatedObject.SetEditableMasterVolume(TargetBreakPoint, PtDownOnView);

            Mode = BehaviorMode.Idle;
            AssociatedObject.ReleaseMouseCapture();
        }
    }
}
