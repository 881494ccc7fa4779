/*
 * Pairs a pan slider with a text box through the base class Initialize. It limits what can be
 * typed with a regex and a maximum length. When the text box loses focus, the text is parsed as a
 * pan value and pushed into the slider, or else the text is rewritten from the current value.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Ralleria.VOCALOID.Design;
using Ralleria.VOCALOID.Mixer;

namespace Ralleria.VOCALOID.TrackEditor
{
    /// <summary>
    /// TrackPanpotControl.xaml の相互作用ロジック
    /// </summary>
    public partial class TrackPanpotControl : BaseSliderTextBoxControl
    {
        public TrackPanpotControl()
        {
            InitializeComponent();

            Initialize(PART_Slider, xTextBox, LostFocusTextBox);

            xTextBox.Regex = new(Design.Sequence.panTextRegexPattern);
            xTextBox.MaxLength = Design.Sequence.maxPanpotTextLength;
        }

        /// <summary>
        /// Returns the first Border found among the slider's descendants, or null when there is no
        /// slider or no Border.
        /// </summary>
        protected override FrameworkElement? FindActualTrackObject()
        {
            var slider = PART_Slider;
            if (slider is null)
            {
                return null;
            }
            var borders = slider.FindChildren<Border>(true);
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
            int panpotValue = 0;
            // Escape always counts as a failed parse, so the edit is discarded.
            var result = (!e.ByEscapeKey && MixerViewModel.ConvertTextToPanpotValue(xTextBox.Text, out panpotValue));
            // A parsed value equal to the slider's current value also goes to the else branch,
            // which rewrites the text in its canonical form.
            if (result && PART_Slider.Value != panpotValue)
            {
                // Value を更新したら Text の値も即時更新される。Enter キーも不要。
                PART_Slider.Value = panpotValue;
            }
            else
            {
                // 現状のスライダーの値に戻す。
                xTextBox.Text = MixerViewModel.ConvertValueToPanpotText((int)Value);
            }
        }
    }
}
