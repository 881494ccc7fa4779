/*
 * A GridSplitter that raises one event when either the left or the right mouse button is released,
 * after the base class has handled the release; the args tell which button it was.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Ralleria.VOCALOID
{
    public class VerticalGridSplitter : GridSplitter
    {
        public event EventHandler<MouseButtonEventArgs>? VerticalGridSplitterMouseUpDelegate;

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            VerticalGridSplitterMouseUpDelegate?.Invoke(this, e);
        }

        protected override void OnMouseRightButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseRightButtonUp(e);
            VerticalGridSplitterMouseUpDelegate?.Invoke(this, e);
        }
    }
}
