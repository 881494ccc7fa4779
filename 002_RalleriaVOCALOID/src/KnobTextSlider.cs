/*
 * A Slider whose template supplies a drag thumb and a text box. Pointer drags set a pending
 * ValuePreview that is committed to Value only when the mouse button or a key is released on the
 * thumb. Each drag step moves ValuePreview away from the unchanged Value, snapped to Resolution
 * and clamped to the range, and raises the bubbling ValuePreviewChanged event so listeners can
 * follow the drag live. Ctrl+click resets to ControlDefaultValue, and the text box commits typed
 * numbers when it loses focus. Any change to Value is copied back into ValuePreview, so the two
 * agree between drags.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;

namespace Ralleria.VOCALOID
{
    [TemplatePart(Name = c_nameDrugRLEDThumb, Type = typeof(Thumb))]
    [TemplatePart(Name = c_nameValueTextbox, Type = typeof(TextBox))]
    public class KnobTextSlider : Slider
    {
        const string c_nameDrugRLEDThumb = "PART_DrugRLEDThumb";
        const string c_nameValueTextbox = "PART_ValueTextbox";

        /// <summary>
        /// Thumb from the current template, kept so its handlers can be removed when a template is
        /// applied again.
        /// </summary>
        private Thumb? thumbDrugRThumb;

        /// <summary>
        /// Filled from the template in OnApplyTemplate, which overwrites any box assigned through
        /// this public setter.
        /// </summary>
        public TextBox? ValueTextbox { get; set; }

        /// <summary>
        /// Pending value during a drag. Value changes are copied into it, and JudgeValueChange
        /// copies it back into Value.
        /// </summary>
        public static readonly DependencyProperty ValuePreviewProperty = DependencyProperty.Register("ValuePreview", typeof(double), typeof(KnobTextSlider));
        /// <summary>
        /// Sensitivity and Resolution are registered without a default, so both start at 0. A drag
        /// then has no effect until Sensitivity is set, and Resolution 0 means no snapping.
        /// </summary>
        public static readonly DependencyProperty SensitivityProperty = DependencyProperty.Register("Sensitivity", typeof(double), typeof(KnobTextSlider));
        public static readonly DependencyProperty ResolutionProperty = DependencyProperty.Register("Resolution", typeof(double), typeof(KnobTextSlider));
        public static readonly DependencyProperty NeedleColorProperty = DependencyProperty.Register("NeedleColor", typeof(System.Windows.Media.Color), typeof(KnobTextSlider));
        public static readonly DependencyProperty ControlDefaultValueProperty = DependencyProperty.Register("ControlDefaultValue", typeof(double), typeof(KnobTextSlider), new PropertyMetadata(0.0));

        public double ValuePreview
        {
            get { return (double)GetValue(ValuePreviewProperty); }
            set { SetValue(ValuePreviewProperty, value); }
        }

        public double Sensitivity
        {
            get { return (double)GetValue(SensitivityProperty); }
            set { SetValue(SensitivityProperty, value); }
        }

        public double Resolution
        {
            get { return (double)GetValue(ResolutionProperty); }
            set { SetValue(ResolutionProperty, value); }
        }

        public System.Windows.Media.Color NeedleColor
        {
            get { return (System.Windows.Media.Color)GetValue(NeedleColorProperty); }
            set { SetValue(NeedleColorProperty, value); }
        }

        public double ControlDefaultValue
        {
            get { return (double)GetValue(ControlDefaultValueProperty); }
            set { SetValue(ControlDefaultValueProperty, value); }
        }

        static KnobTextSlider()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(KnobTextSlider), new FrameworkPropertyMetadata(typeof(KnobTextSlider)));
            // Adds a callback to the Slider's Value metadata that mirrors each new Value into
            // ValuePreview.
            ValueProperty.OverrideMetadata(typeof(KnobTextSlider), new FrameworkPropertyMetadata(delegate (DependencyObject d, DependencyPropertyChangedEventArgs e)
            {
                KnobTextSlider? control1 = d as KnobTextSlider;
                control1?.ValuePropertyChanged(e);
            }));
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Handlers are removed from the old parts before the new ones are fetched, so applying
            // a template again leaves no part subscribed twice.
            if (thumbDrugRThumb is not null)
            {
                thumbDrugRThumb.DragDelta -= Thumb_DragDelta;
                thumbDrugRThumb.PreviewKeyUp -= Thumb_PreviewKeyUp;
                thumbDrugRThumb.PreviewMouseUp -= Thumb_PreviewMouseUp;
            }

            thumbDrugRThumb = GetTemplateChild(c_nameDrugRLEDThumb) as Thumb;

            if (thumbDrugRThumb is not null)
            {
                thumbDrugRThumb.DragDelta += Thumb_DragDelta;
                thumbDrugRThumb.PreviewKeyUp += Thumb_PreviewKeyUp;
                thumbDrugRThumb.PreviewMouseUp += Thumb_PreviewMouseUp;
            }

            if (ValueTextbox is not null)
            {
                ValueTextbox.LostFocus -= ValueTextBox_LostFocus;
                ValueTextbox.KeyDown -= ValueTextBox_KeyDown;
            }

            ValueTextbox = GetTemplateChild(c_nameValueTextbox) as TextBox;

            if (ValueTextbox is not null)
            {
                ValueTextbox.LostFocus += ValueTextBox_LostFocus;
                ValueTextbox.KeyDown += ValueTextBox_KeyDown;
            }
        }

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            if (e is null) {
                return;
            }

            // Ctrl with a left press sets ValuePreview to ControlDefaultValue, commits it at once
            // and marks the press handled.
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                e.Handled = true;

                this.ValuePreview = this.ControlDefaultValue;
                this.JudgeValueChange();
            }
        }

        protected virtual void Thumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            if (e is null)
            {
                return;
            }

            // Upward and rightward motion both raise the value: dragging up 7 and right 3 gives
            // 10.
            var value = -e.VerticalChange + e.HorizontalChange;
            // Value itself is not touched during the drag, so every step starts again from the
            // same Value.
            if (Resolution == 0.0)
            {
                ValuePreview = base.Value + value * Sensitivity;
            }
            else
            {
                // The scaled movement is rounded to a whole number of Resolution steps. With
                // Sensitivity 0.5 and Resolution 1, a 7-pixel move gives 3.5, which Math.Round
                // takes to 4 because it rounds halves to even.
                var gain = (Math.Round(value * Sensitivity / Resolution)) * Resolution;
                ValuePreview = base.Value + gain;
            }

            // Keeps the preview inside Minimum and Maximum, because setting ValuePreview goes
            // through none of the Slider's coercion of Value.
            if (ValuePreview < base.Minimum)
            {
                ValuePreview = base.Minimum;
            }
            else if (base.Maximum < ValuePreview)
            {
                ValuePreview = base.Maximum;
            }

            // Raised on every drag step, even when clamping leaves ValuePreview where it was.
            RoutedEventArgs routedEventArgs = new RoutedEventArgs(ValuePreviewChangedUserEvent);
            base.RaiseEvent(routedEventArgs);
        }

        protected virtual void ValueTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            if (ValueTextbox is null)
            {
                return;
            }

            double result;
            // Text that does not parse leaves Value unchanged. Parsing uses the current culture,
            // and Slider coerces an out-of-range number into Minimum to Maximum.
            if (double.TryParse(ValueTextbox.Text, out result))
            {
                base.Value = result;
            }
        }

        protected virtual void ValueTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e is null)
            {
                return;
            }

            var textbox = sender as TextBox;
            if (textbox is null)
            {
                return;
            }

            // Return and Escape both move focus onward, so leaving the box runs the LostFocus
            // commit.
            if (e.Key == Key.Return || e.Key == Key.Escape)
            {
                textbox.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            }
        }

        /// <summary>
        /// Releasing a key or the mouse button on the thumb commits the pending ValuePreview.
        /// </summary>
        private void Thumb_PreviewKeyUp(object sender, RoutedEventArgs e)
        {

            JudgeValueChange();

        }

        private void Thumb_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {

            JudgeValueChange();

        }

        private void ValuePropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            ValuePreview = (double)e.NewValue;
        }

        /// <summary>
        /// Copies ValuePreview into Value only when they differ. The Value callback then writes the
        /// resulting, possibly coerced, Value back into ValuePreview.
        /// </summary>
        private void JudgeValueChange()
        {
            if (base.Value != ValuePreview)
            {
                base.Value = ValuePreview;
            }
        }

        /// <summary>  
        /// クラス内で使用独自イベント登録
        /// </summary> 
        public static readonly RoutedEvent ValuePreviewChangedUserEvent = EventManager.RegisterRoutedEvent("ValuePreviewChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(KnobTextSlider));

        /// <summary> 
        /// コントロール利用側で使用する独自イベント実装
        /// </summary> 
        public event RoutedEventHandler ValuePreviewChanged
        {
            add { AddHandler(ValuePreviewChangedUserEvent, value); }
            remove { RemoveHandler(ValuePreviewChangedUserEvent, value); }
        }
    }
}
