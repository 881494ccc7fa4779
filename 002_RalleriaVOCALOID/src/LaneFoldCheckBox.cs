/*
 * A CheckBox that reports both left and right mouse presses through the single
 * LaneFoldCheckBoxMouseDownDelegate event, raised after the normal CheckBox handling of the press
 * has run.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Ralleria.VOCALOID
{
    public class LaneFoldCheckBox : CheckBox
    {
        public event EventHandler<MouseButtonEventArgs>? LaneFoldCheckBoxMouseDownDelegate;

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            this.LaneFoldCheckBoxMouseDownDelegate?.Invoke(this, e);
        }

        protected override void OnMouseRightButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseRightButtonDown(e);
            this.LaneFoldCheckBoxMouseDownDelegate?.Invoke(this, e);
        }
    }
}
