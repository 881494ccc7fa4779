/*
 * Slider-plus-text-box control whose Minimum and Maximum reuse RangeBase's dependency properties.
 * It passes its slider and text box to the base class's Initialize and re-raises the text box's
 * lost-focus notification as ValueTextBoxLostFocus.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Ralleria.VOCALOID
{
    public partial class GainSliderControl : BaseSliderTextBoxControl
    {
        public static readonly DependencyProperty MaximumProperty = RangeBase.MaximumProperty.AddOwner(typeof(GainSliderControl));
        public double Maximum
        {
            get { return (double)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        public static readonly DependencyProperty MinimumProperty = RangeBase.MinimumProperty.AddOwner(typeof(GainSliderControl));
        public double Minimum
        {
            get { return (double)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        public event EventHandler<TextBoxLostFocusEventArgs> ValueTextBoxLostFocus;

        public GainSliderControl()
        {
            InitializeComponent();
            Initialize(PART_Slider, xTextBox, OnTextBoxLostFocus);
            // Caps typed input at the shared length limit for effect-control text boxes.
            xTextBox.MaxLength = Ralleria.VOCALOID.Design.Sequence.maxEffectControlTextLength;
        }

        protected override FrameworkElement FindActualTrackObject()
        {
            return PART_Slider;
        }

        private void OnTextBoxLostFocus(object sender, TextBoxLostFocusEventArgs e)
        {
            ValueTextBoxLostFocus?.Invoke(sender, e);
        }

        /// <summary>
        /// Lets a listener tell whether a lost-focus sender is this control's text box; a null
        /// argument gives false.
        /// </summary>
        public bool LostFocusTextBoxEquals(TextBox textBox)
        {
            return textBox?.Equals(xTextBox) == true;
        }
    }
}
