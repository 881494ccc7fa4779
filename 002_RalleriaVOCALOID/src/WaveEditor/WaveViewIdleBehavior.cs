/*
 * Idle behavior: on a left press in Idle mode it captures the mouse and switches the shared Mode
 * to SongPositionJump, and a failed capture leaves the mode unchanged.
 */
using System.Windows.Input;

namespace Ralleria.VOCALOID.WaveEditor
{
    public class WaveViewIdleBehavior : WaveViewIdleBehaviorBase
    {
        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.MouseLeftButtonDown += OnMouseLeftButtonDown;
            // The synthetic move on attach lets move handlers react to where the pointer already
            // is.
            InvokeMouseMove();
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.MouseLeftButtonDown -= OnMouseLeftButtonDown;
        }

        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (Mode != BehaviorMode.Idle) return;
            if (!AssociatedObject.CaptureMouse()) return;
            Mode = BehaviorMode.SongPositionJump;
        }
    }
}
