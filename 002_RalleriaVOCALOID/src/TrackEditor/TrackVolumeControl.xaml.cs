/*
 * Pairs a volume slider with a text box holding a decibel figure. When the text box loses focus,
 * the typed number is converted by Common.CalcVolume into a slider value. If parsing fails, or
 * Escape was used, the text is rebuilt from the slider value as decibels with one decimal. Home
 * and End are swallowed so that they cannot jump the slider to its ends.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Ralleria.VOCALOID.Design;
using Ralleria.VOCALOID.Mixer;

namespace Ralleria.VOCALOID.TrackEditor
{
    /// <summary>
    /// TrackVolumeControl.xaml の相互作用ロジック
    /// </summary>
    public partial class TrackVolumeControl : BaseSliderTextBoxControl
    {
        public TrackVolumeControl()
        {
            InitializeComponent();

            Initialize(PART_Slider, xTextBox, LostFocusTextBox);

            xTextBox.Regex = new(Design.Sequence.volumeTextRegexPattern);
            xTextBox.MaxLength = Design.Sequence.maxVolumeTextLength;

            PART_Slider.PreviewKeyDown += OnPreviewKeyDown;
        }

        /// <summary>
        /// Returns the first Border among the slider's descendants, or null when none is found.
        /// </summary>
        protected override FrameworkElement? FindActualTrackObject()
        {
            if (this.PART_Slider is null)
            {
                return null;
            }
            var borders = this.PART_Slider.FindChildren<Border>(true);
            if (borders is null)
            {
                return null;
            }
            return borders.FirstOrDefault();
        }

        private void LostFocusTextBox(object? sender, TextBoxLostFocusEventArgs? e)
        {
            if (e is null)
            {
                return;
            }
            double value = 0;
            // Parsing uses the invariant culture, so a dot is the decimal separator whatever the
            // system locale.
            var result = !e.ByEscapeKey && double.TryParse(xTextBox.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
            if(result)
            { 
                // Only a converted value that differs from the current one is pushed into the
                // slider.
                value = Common.CalcVolume(value);
                if (PART_Slider.Value != value)
                {
                    PART_Slider.Value = value;
                }
            }
            else
            {
                // 現状のスライダーの値に戻す。
                var vol = Math.Round(Common.CalcDB(1 - Value), 1, MidpointRounding.AwayFromZero);
                // Negative zero compares equal to zero, so a result of -0.0 is shown as "0.0"
                // rather than "-0.0".
                xTextBox.Text = ((vol==-0.0) ? 0:vol).ToString("F1", CultureInfo.InvariantCulture);
            }
        }

        // Home / End キーを押されたら
        // 移動しないように Handled を true にする
        private void OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            var key = e.Key;
            // Handling Home and End in the preview phase stops the slider from ever receiving
            // them.
            if(key == Key.End || key == Key.Home)
            {
                e.Handled = true;
            }
        }
    }
}
