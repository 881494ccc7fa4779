/*
 * A slider with its own default style key that raises one event on a left or right preview
 * mouse-down, after the base handling. The preview phase lets owners react before the slider's
 * child elements process the press.
 */
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Ralleria.VOCALOID
{
    public class ZoomSlider : MouseChasableSlider
    {
        static ZoomSlider()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ZoomSlider), new FrameworkPropertyMetadata(typeof(ZoomSlider)));
        }

        public event EventHandler<MouseButtonEventArgs>? ZoomSliderPreviewMouseDownDelegate;

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonDown(e);
            ZoomSliderPreviewMouseDownDelegate?.Invoke(this, e);
        }

        protected override void OnPreviewMouseRightButtonDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseRightButtonDown(e);
            ZoomSliderPreviewMouseDownDelegate?.Invoke(this, e);
        }
    }
}
