/*
 * Drives the breath panel: a combo box of breath kinds, an exhalation slider, and a bypass toggle,
 * all for the selected MIDI parts. UpdateViews first refills the view model's Breaths list from
 * the first selected part, then asks the view model to update its selected breath, then syncs the
 * slider and the toggle. User edits are written back through Transactions, either by calling the
 * sequence directly or by looping over the selected parts.
 */
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using Ralleria.VOCALOID.Design;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.StyleEditor
{
    public partial class BreathView : UserControl
    {
        private static WIVSMBreathEffect TargetBreathEffect =>
            StyleViewModel.FirstSelectedMidiPart?.BreathEffect;

        /// <summary>
        /// Null when DataContext is not a StyleViewModel, so callers use ?. or a null check.
        /// </summary>
        private StyleViewModel StyleVM => DataContext as StyleViewModel;

        public BreathView()
        {
            InitializeComponent();

            // The exhalation text box limits are set right after InitializeComponent, which is
            // what creates xExhSlider.
            xExhSlider.xTextBox.Regex = new Regex(Design.Sequence.exhalationTextRegexPattern);
            xExhSlider.xTextBox.MaxLength = Design.Sequence.maxExhalationTextLength;
        }

        public void UpdateViews()
        {
            // UpdateComboBox runs first so that the Breaths list is already refilled when the view
            // model updates its selected breath.
            UpdateComboBox();
            StyleVM?.UpdateSelectedBreath();
            UpdateExhSlider();
            UpdateBypassButton();
        }

        private void UpdateExhSlider()
        {
            var breathEffect = TargetBreathEffect;
            if (breathEffect is null) return;
            xExhSlider.RefreshUI(breathEffect.Exhalation, true);
        }

        private void UpdateBypassButton()
        {
            var targetEffect = TargetBreathEffect;
            if (targetEffect is null) return;
            xBypassToggleButton.IsChecked = !targetEffect.IsBypassed;
        }


        private void UpdateComboBox()
        {
            var styleVM = StyleVM;
            if (styleVM is not null)
            {
                // The list is cleared even when no part is selected, which leaves it empty.
                styleVM.Breaths.Clear();
                var midiPart = StyleViewModel.FirstSelectedMidiPart;
                if (midiPart is not null)
                {
                    foreach (var breathComboBoxItem in midiPart.AvailableBreathItems)
                    {
                        styleVM.Breaths.Add(breathComboBoxItem);
                    }
                }
            }
        }

        /// <summary>
        /// The choice is applied when the drop-down closes. It does nothing if the selected item is
        /// null or not a BreathComboBoxItem.
        /// </summary>
        private void OnBreathsComboBoxDropDownClosed(object sender, System.EventArgs e)
        {
            if (xBreathsComboBox.SelectedItem is not BreathComboBoxItem item) return;

            SetBreathToPart(item.Mode, item.Type);
        }

        private void OnValueChangedSliderExhSlider(object sender, RoutedEventArgs e)
        {
            SetExhalationToPart((int) xExhSlider.Value);
        }

        /// <summary>
        /// Mode and the nullable type are passed as-is, and the sequence applies them to all
        /// selected parts inside one transaction.
        /// </summary>
        private static void SetBreathToPart(VSMBreathMode breathMode, VSMBreathType? breathType)
        {
            var sequence = StyleViewModel.Sequence;
            if (sequence is null) return;

            using (var transaction = new Transaction(sequence))
            {
                transaction.Result = sequence.SetBreathToSelectedMidiParts(breathMode, breathType);
            }
        }

        /// <summary>
        /// For each selected part, skips parts with no breath effect or with the same exhalation
        /// already set. The loop stops at the first failed write, leaving Result false.
        /// </summary>
        private static void SetExhalationToPart(int exhalation)
        {
            var vsmSequence = StyleViewModel.VSMSequence;
            if (vsmSequence == null) return;

            var selectedParts = vsmSequence.SelectedMidiParts;
            if (selectedParts.Count == 0) return;

            using (var transaction = new Transaction(vsmSequence))
            {
                foreach (var midiPart in selectedParts)
                {
                    var breathEffect = midiPart.BreathEffect;
                    if (breathEffect is null)
                        continue;

                    if (breathEffect.Exhalation == exhalation)
                        continue;

                    transaction.Result = breathEffect.SetExhalation(exhalation);
                    if (!transaction.Result) break;
                }
            }
        }

        private static void SetBypassToPart(bool isBypassed)
        {
            var sequence = StyleViewModel.Sequence;
            if (sequence is null) return;
            var targetEffect = TargetBreathEffect;
            if (targetEffect is null) return;

            using (var transaction = new Transaction(sequence))
            {
                // The effect type comes from the first selected part, and the sequence applies the
                // bypass to all selected parts.
                transaction.Result = sequence.SetBypassToSelectedMidiParts(targetEffect.MidiEffectType, isBypassed);
            }
        }
        private void OnClickBreathBypassBackground(object sender, RoutedEventArgs e)
        {
            // Flips the toggle, then reads the new state: unchecked or null means bypassed.
            xBypassToggleButton.IsChecked = !xBypassToggleButton.IsChecked;
            var isBypassed = xBypassToggleButton.IsChecked is not true;
            SetBypassToPart(isBypassed);
        }

    }
}
