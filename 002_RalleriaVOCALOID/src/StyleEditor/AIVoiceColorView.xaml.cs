/*
 * Shows and edits three voice color parameters (S5Air, S5Character, S5Expression) and a bypass
 * toggle for the selected MIDI parts. UpdateViews copies values from the first selected part's
 * voice color effect into the toggle and the sliders. Slider changes and bypass clicks go the
 * other way: each write is wrapped in a Transaction over the sequence and applied to every
 * selected part. All state is read through static StyleViewModel members, so the view always works
 * on whatever selection the view model currently holds.
 */
using System.Windows;
using System.Windows.Controls;
using Ralleria.VOCALOID.Design;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.StyleEditor
{
    public partial class AIVoiceColorView : UserControl
    {
        /// <summary>
        /// Reads from the first selected part only. It is null when there is no selection or the
        /// part has no voice color effect, and every reader returns early in that case.
        /// </summary>
        private static WIVSMVoiceColorEffect TargetVoiceColorEffect =>
            StyleViewModel.FirstSelectedMidiPart?.VoiceColorEffect;

        public AIVoiceColorView()
        {
            InitializeComponent();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Only the Air slider gets a text regex and length limit. Both come from
            // Design.Sequence and are applied once the control has loaded.
            xS5AirSlider.SetRegex(
                Design.Sequence.controlParameterS5AirTextRegexPattern,
                Design.Sequence.maxControlParameterS5AirTextLength
            );
        }

        public void UpdateViews()
        {
            UpdateBypassButton();
            UpdateColorSlider();
        }

        /// <summary>
        /// One handler serves all three sliders, and the sender decides which parameter is written.
        /// The cast truncates the value, so 42.7 becomes 42.
        /// </summary>
        private void OnValueChangedSlider(object sender, RoutedEventArgs e)
        {
            if (sender == xS5AirSlider)
            {
                SetParameterInt(VSMVoiceColor.S5Air, (int) xS5AirSlider.Value);
            }
            else if (sender == xS5CharacterSlider)
            {
                SetParameterInt(VSMVoiceColor.S5Character, (int) xS5CharacterSlider.Value);
            }
            else if (sender == xS5ExpressionSlider)
            {
                SetParameterInt(VSMVoiceColor.S5Expression, (int) xS5ExpressionSlider.Value);
            }
        }

        private void UpdateBypassButton()
        {
            var targetEffect = TargetVoiceColorEffect;
            if (targetEffect == null) return;
            // Checked means the effect is active, so the toggle shows the inverse of IsBypassed.
            xBypassToggleButton.IsChecked = !targetEffect.IsBypassed;
        }

        private void UpdateColorSlider()
        {
            var targetEffect = TargetVoiceColorEffect;
            if (targetEffect == null) return;
            xS5AirSlider.RefreshUI(targetEffect.VoiceColorValue(VSMVoiceColor.S5Air), true);
            xS5CharacterSlider.RefreshUI(targetEffect.VoiceColorValue(VSMVoiceColor.S5Character), true);
            xS5ExpressionSlider.RefreshUI(targetEffect.VoiceColorValue(VSMVoiceColor.S5Expression), true);
        }

        /// <summary>
        /// Returns without opening a transaction when there is no sequence or nothing is selected.
        /// </summary>
        private static void SetParameterInt(VSMVoiceColor voiceColor, int parameter)
        {
            var sequence = StyleViewModel.Sequence;
            var vsmSequence = sequence?.VSMSequence;
            if (vsmSequence == null) return;

            var selectedParts = vsmSequence.SelectedMidiParts;
            if (selectedParts.Count == 0) return;

            // The `!` is sound here because vsmSequence was obtained from a non-null sequence.
            using (var transaction = new Transaction(sequence!))
            {
                foreach (var midiPart in selectedParts)
                {
                    var voiceColorEffect = midiPart?.VoiceColorEffect;
                    if (voiceColorEffect is null)
                        continue;

                    // Parts already at the value are skipped, so an unchanged value produces no
                    // write. The first failed set breaks the loop and leaves transaction.Result
                    // false when the using block disposes it.
                    if (voiceColorEffect.VoiceColorValue(voiceColor) == parameter)
                        continue;

                    transaction.Result = voiceColorEffect.SetVoiceColorValue(voiceColor, parameter);
                    if (!transaction.Result) break;
                }
            }
        }

        private static void SetBypassToPart(bool isBypassed)
        {
            var sequence = StyleViewModel.Sequence;
            if (sequence is null) return;
            var targetEffect = TargetVoiceColorEffect;
            if (targetEffect is null) return;

            // The effect type comes from the first selected part, but the sequence applies the
            // bypass to every selected part in one call.
            using (var transaction = new Transaction(sequence))
            {
                transaction.Result = sequence.SetBypassToSelectedMidiParts(targetEffect.MidiEffectType, isBypassed);
            }
        }

        private void OnClickVoiceColorBypassBackground(object sender, RoutedEventArgs e)
        {
            // IsChecked is a bool?, and negating null keeps it null. The new state is read after
            // the flip: unchecked or null means bypassed, and checked means active.
            xBypassToggleButton.IsChecked = !xBypassToggleButton.IsChecked;
            var isBypassed = xBypassToggleButton.IsChecked is not true;
            SetBypassToPart(isBypassed);
        }
    }
}
