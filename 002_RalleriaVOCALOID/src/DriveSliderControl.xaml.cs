/*
 * Code-behind for a slider and text box built on BaseSliderTextBoxControl. It hands PART_Slider,
 * the text box and a lost-focus callback to the base Initialize, and it reports PART_Slider as the
 * track object. The callback applies typed text: Escape, blank or unparsable input puts the
 * current Value back in the box, and any other number is clamped to the slider's range and
 * assigned.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Ralleria.VOCALOID
{
    /// <summary>
    /// DistSliderControl.xaml の相互作用ロジック
    /// </summary>
    public partial class DistSliderControl : BaseSliderTextBoxControl
    {
        public static readonly DependencyProperty MaximumProperty = RangeBase.MaximumProperty.AddOwner(typeof(DistSliderControl));
        public static readonly DependencyProperty MinimumProperty = RangeBase.MinimumProperty.AddOwner(typeof(DistSliderControl));

        public double Maximum
        {
            get { return (double)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }
        public double Minimum
        {
            get { return (double)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        public DistSliderControl()
            : base()
        {
            InitializeComponent();
            this.Initialize(PART_Slider, xTextBox, OnTextBoxLostFocus);
            this.xTextBox.MaxLength = Design.Sequence.maxEffectControlTextLength;
        }

        /// <summary>
        /// Returns PART_Slider whenever the base class asks for its track object.
        /// </summary>
        protected override FrameworkElement FindActualTrackObject()
        {
            return this.PART_Slider;
        }

        // TextBox外へフォーカスが移った際にテキストボックスとスライダーの値を同期させます。
        private void OnTextBoxLostFocus(object sender, TextBoxLostFocusEventArgs e)
        {
            if (e == null)
                return;

            // Escape discards the typed text and resets the box to the current Value, formatted
            // with the invariant culture.
            if (e.ByEscapeKey)
            {
                this.xTextBox.Text = this.Value.ToString(CultureInfo.InvariantCulture);
                return;
            }

            var str = xTextBox.Text;
            if (string.IsNullOrWhiteSpace(str))
            {
                this.xTextBox.Text = this.Value.ToString(CultureInfo.InvariantCulture);
                return;
            }

            // The local named Value shadows the property; this.Value is the property. Parsing uses
            // the invariant culture, matching the displayed text.
            bool isParsed = double.TryParse(str, NumberStyles.Float, CultureInfo.InvariantCulture, out double Value);
            if (!isParsed)
            {
                this.xTextBox.Text = this.Value.ToString(CultureInfo.InvariantCulture);
                return;
            }

            // Clamps to the slider's own Minimum and Maximum, not this control's properties: with
            // a 0..100 slider, typing 150 gives 100. Math.Clamp throws if the slider's Minimum
            // exceeds its Maximum.
            Value = Math.Clamp(Value, this.PART_Slider.Minimum, this.PART_Slider.Maximum);
            // When the clamped number equals the current Value, only the text is rewritten, so
            // typing 150 while already at 100 shows "100" again.
            if (Value == this.Value)
            {
                this.xTextBox.Text = this.Value.ToString(CultureInfo.InvariantCulture);
                return;
            }
            this.Value = Value;
        }
    }
}
