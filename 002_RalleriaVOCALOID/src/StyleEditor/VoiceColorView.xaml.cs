/*
 * Shows the voice color effect of the first selected MIDI part on six sliders and a bypass toggle.
 * When a slider changes, that parameter is written to every selected part inside one Transaction.
 * When the toggle is clicked, the bypass state is set on all selected parts. UpdateViews reads
 * from the first selected part only, and does nothing when that part has no voice color effect.
 */
using System.Text.RegularExpressions;
using System.Windows;
using Ralleria.VOCALOID.Design;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.StyleEditor
{
    public partial class VoiceColorView
    {
        private static WIVSMVoiceColorEffect TargetVoiceColorEffect => StyleViewModel.FirstSelectedMidiPart?.VoiceColorEffect;

        public VoiceColorView()
        {
            InitializeComponent();
            // The mouth slider's text box accepts only input matching the pattern and length limit
            // from Design.Sequence.
            xMouthSlider.xTextBox.Regex = new Regex(Design.Sequence.voiceColorMouthTextRegexPattern);
            xMouthSlider.xTextBox.MaxLength = Design.Sequence.maxVoiceColorMouthTextLength;
        }

        public void UpdateViews()
        {
            UpdateBypassButton();
            UpdateColorSlider();
        }

        private void OnValueChangedSlider(object sender, RoutedEventArgs e)
        {
            // The handler serves all six sliders and picks the parameter by the sender; the cast
            // truncates, so 12.7 is written as 12.
            if (sender == xExciterSlider)
            {
                SetParameterInt(VSMVoiceColor.Exciter, (int)xExciterSlider.Value);
            }
            else if (sender == xGrowlSlider)
            {
                SetParameterInt(VSMVoiceColor.Growl, (int)xGrowlSlider.Value);
            }
            else if (sender == xBreathinessSlider)
            {
                SetParameterInt(VSMVoiceColor.Breathiness, (int)xBreathinessSlider.Value);
            }
            else if (sender == xAirSlider)
            {
                SetParameterInt(VSMVoiceColor.Air, (int)xAirSlider.Value);
            }
            else if (sender == xMouthSlider)
            {
                SetParameterInt(VSMVoiceColor.Mouth, (int)xMouthSlider.Value);
            }
            else if (sender == xCharacterSlider)
            {
                SetParameterInt(VSMVoiceColor.Character, (int)xCharacterSlider.Value);
            }
        }

        private void UpdateBypassButton()
        {
            var voiceColor = TargetVoiceColorEffect;
            if (voiceColor == null)
            {
                return;
            }
            // Checked means the effect is active, that is, not bypassed.
            xBypassToggleButton.IsChecked = !voiceColor.IsBypassed;
        }

        private void UpdateColorSlider()
        {
            var voiceColor = TargetVoiceColorEffect;
            if (voiceColor == null)
            {
                return;
            }

            xExciterSlider.RefreshUI(voiceColor.VoiceColorValue(VSMVoiceColor.Exciter), true);
            xGrowlSlider.RefreshUI(voiceColor.VoiceColorValue(VSMVoiceColor.Growl), true);
            xBreathinessSlider.RefreshUI(voiceColor.VoiceColorValue(VSMVoiceColor.Breathiness), true);
            xAirSlider.RefreshUI(voiceColor.VoiceColorValue(VSMVoiceColor.Air), true);
            xMouthSlider.RefreshUI(voiceColor.VoiceColorValue(VSMVoiceColor.Mouth), true);
            xCharacterSlider.RefreshUI(voiceColor.VoiceColorValue(VSMVoiceColor.Character), true);
        }

        private static void SetParameterInt(VSMVoiceColor voiceColor, int parameter)
        {
            var sequence = StyleViewModel.Sequence;
            var wivsmSequence = sequence?.VSMSequence;
            if (wivsmSequence == null)
            {
                return;
            }

            var selectedMidiParts = wivsmSequence.SelectedMidiParts;
            // With no parts selected no transaction is opened.
            if (selectedMidiParts.Count == 0)
            {
                return;
            }
            
            using var transaction = new Transaction(sequence);
            foreach (var midiPart in selectedMidiParts)
            {
                var targetVoiceColor = midiPart.VoiceColorEffect;
                // Parts without the effect, or already at the value, are skipped, so they are not
                // changed.
                if (targetVoiceColor == null || targetVoiceColor.VoiceColorValue(voiceColor) == parameter)
                {
                    continue;
                }

                transaction.Result = targetVoiceColor.SetVoiceColorValue(voiceColor, parameter);
                // The first failed write stops the loop and leaves a false Result on the
                // transaction.
                if (!transaction.Result)
                {
                    return;
                }
            }
        }

        private static void SetBypassToPart(bool isBypassed)
        {
            var sequence = StyleViewModel.Sequence;
            var voiceColorEffect = TargetVoiceColorEffect;
            if (sequence == null || voiceColorEffect == null)
            {
                return;
            }
            using var transaction = new Transaction(sequence);
            // The effect type is taken from the first selected part and applied to all selected
            // parts.
            transaction.Result = sequence.SetBypassToSelectedMidiParts(voiceColorEffect.MidiEffectType, isBypassed);
        }

        private void OnClickVoiceColorBypassBackground(object sender, RoutedEventArgs e)
        {
            // The toggle is flipped here by hand; the new state, inverted, is passed as the bypass
            // flag, so unchecked means bypassed, and a null state counts as bypassed.
            xBypassToggleButton.IsChecked = !xBypassToggleButton.IsChecked;
            var isExpressionButtonChecked = true;
            if (xBypassToggleButton.IsChecked is { } isChecked)
            {
                isExpressionButtonChecked = !isChecked;
            }
            SetBypassToPart(isExpressionButtonChecked);
        }
    }
}
