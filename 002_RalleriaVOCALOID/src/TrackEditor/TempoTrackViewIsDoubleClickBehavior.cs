/*
 * While the shared mode is IsDoubleClick, the next left press opens inline editing of TargetTempo
 * at the stored press point, then sets Idle and releases capture. With no TargetTempo it does
 * nothing, and the mode stays IsDoubleClick.
 */
using System.Windows;
using System.Windows.Input;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.TrackEditor
{
    public class TempoTrackViewIsDoubleClickBehavior : TempoTrackViewIdleBehaviorBase
    {
        protected override void OnAttached()
        {
            base.OnAttached();

            AssociatedObject.MouseLeftButtonDown += OnMouseLeftButtonDown;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();

            AssociatedObject.MouseLeftButtonDown -= OnMouseLeftButtonDown;
        }

        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (Mode != BehaviorMode.IsDoubleClick)
                return;

            if (TargetTempo == null)
                return;

            AssociatedObject.SetEditableTempo(TargetTempo, PtDownOnView);

            Mode = BehaviorMode.Idle;
            AssociatedObject.ReleaseMouseCapture();
        }
    }
}
