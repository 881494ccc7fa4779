/*
 * A RadioButton that reuses PushButton's NormalIcon and PressedIcon properties, gets a default
 * style of its own, and reports both left and right mouse presses through one event. It also
 * offers an attached IsChecked property that, when its value changes on any ToggleButton, copies
 * the new value into that button's own IsChecked.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Ralleria.VOCALOID
{
    public class PushRadioButtonEx : RadioButton
    {
        public object NormalIcon
        {
            get { return GetValue(NormalIconProperty); }
            set { SetValue(NormalIconProperty, value); }
        }
        /// <summary>
        /// AddOwner shares PushButton's property identifier rather than registering a new one, so
        /// the default value and metadata come from PushButton; PressedIconProperty below works the
        /// same way.
        /// </summary>
        public static readonly DependencyProperty NormalIconProperty =
            PushButton.NormalIconProperty.AddOwner(typeof(PushRadioButtonEx));

        public object PressedIcon
        {
            get { return GetValue(PressedIconProperty); }
            set { SetValue(PressedIconProperty, value); }
        }
        public static readonly DependencyProperty PressedIconProperty =
            PushButton.PressedIconProperty.AddOwner(typeof(PushRadioButtonEx));

        static PushRadioButtonEx()
        {
            // Without this override the inherited RadioButton style would apply; with it, WPF
            // looks up a style keyed by this type.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(PushRadioButtonEx), new FrameworkPropertyMetadata(typeof(PushRadioButtonEx)));
        }

        public event EventHandler<MouseButtonEventArgs> PushRadioButtonExMouseDownDelegate;

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            // Raised after base handling, so handlers still run even when the base marks the event
            // handled; the right-button override raises the same event, and handlers can tell the
            // two apart by e.ChangedButton.
            PushRadioButtonExMouseDownDelegate?.Invoke(this, e);
        }

        protected override void OnMouseRightButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseRightButtonDown(e);
            PushRadioButtonExMouseDownDelegate?.Invoke(this, e);
        }

        public static bool GetIsChecked(DependencyObject obj)
        {
            // A null object reads as unchecked instead of throwing.
            if (obj == null) return false;

            return (bool)obj.GetValue(IsCheckedProperty);
        }

        public static void SetIsChecked(DependencyObject obj, bool value)
        {
            if (obj != null)
                obj.SetValue(IsCheckedProperty, value);
        }

        /// <summary>
        /// A bool with no explicit default, so an object that was never set reads false and the
        /// cast in GetIsChecked does not fail.
        /// </summary>
        public static readonly DependencyProperty IsCheckedProperty
            = DependencyProperty.RegisterAttached("IsChecked", typeof(bool), typeof(PushRadioButtonEx),
            new PropertyMetadata(OnChanged));

        private static void OnChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            // Runs only when the attached value itself changes, so the push is one-way:
            // SetIsChecked(btn, true) on a false value sets btn.IsChecked to true, but later
            // changes to btn.IsChecked do not update the attached value, and non-ToggleButton
            // objects are ignored.
            if (o is ToggleButton tb)
                tb.IsChecked = (bool?)e.NewValue;
        }

    }
}
