/*
 * Drives the robot voice panel: a combo box listing every VSMRobotVoiceMode value, plus a bypass
 * toggle. A mode picked when the drop-down closes is applied to all selected parts through the
 * sequence inside a Transaction. UpdateViews asks the view model to refresh its selected robot
 * voice and syncs the toggle from the first selected part.
 */
using System.Windows;
using System.Windows.Controls;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.StyleEditor
{
    public partial class RobotVoiceView : UserControl
    {
        private static WIVSMRobotVoiceEffect TargetRobotVoiceEffect =>
            StyleViewModel.FirstSelectedMidiPart?.RobotVoiceEffect;

        private StyleViewModel StyleVM => DataContext as StyleViewModel;

        public RobotVoiceView()
        {
            InitializeComponent();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // ItemsSource is filled only if DataContext is already a StyleViewModel at load time.
            if (StyleVM is not null)
            {
                xRobotVoiceComboBox.ItemsSource = System.Enum.GetValues(typeof(VSMRobotVoiceMode));
            }

            // Detaching the handler means ItemsSource is assigned on the first Loaded only. Later
            // Loaded events, for example after the control is re-added to the visual tree, do not
            // reset it.
            Loaded -= OnLoaded;
        }

        private void OnRobotVoiceComboBoxDropDownClosed(object sender, System.EventArgs e)
        {
            VSMRobotVoiceMode robotVoiceMode;
            // The pattern match unboxes the enum. A null or foreign item returns without a change.
            if (xRobotVoiceComboBox.SelectedItem is VSMRobotVoiceMode mode)
            {
                robotVoiceMode = mode;
            }
            else return;

            SetRobotVoiceModeToPart(robotVoiceMode);
        }

        public void UpdateViews()
        {
            StyleVM?.UpdateSelectedRobotVoice();
            UpdateBypassButton();
        }

        private void UpdateBypassButton()
        {
            var targetEffect = TargetRobotVoiceEffect;
            if (targetEffect is null) return;
            // Checked means active, so the toggle is the inverse of IsBypassed.
            xBypassToggleButton.IsChecked = !targetEffect.IsBypassed;
        }

        private static void SetRobotVoiceModeToPart(VSMRobotVoiceMode robotVoiceMode)
        {
            var sequence = StyleViewModel.Sequence;
            if (sequence is null) return;

            using (var transaction = new Transaction(sequence))
            {
                transaction.Result = sequence.SetRobotVoiceToSelectedMidiParts(robotVoiceMode);
            }
        }

        private static void SetBypassToPart(bool isBypassed)
        {
            var sequence = StyleViewModel.Sequence;
            if (sequence is null) return;
            var targetEffect = TargetRobotVoiceEffect;
            if (targetEffect is null) return;

            using (var transaction = new Transaction(sequence))
            {
                // The effect type comes from the first selected part, and the sequence applies the
                // bypass to all selected parts.
                transaction.Result = sequence.SetBypassToSelectedMidiParts(targetEffect.MidiEffectType, isBypassed);
            }
        }

        private void OnClickRobotVoiceBypassBackground(object sender, RoutedEventArgs e)
        {
            // Flips the toggle, then reads the new state: unchecked or null means bypassed.
            xBypassToggleButton.IsChecked = !xBypassToggleButton.IsChecked;
            var isBypassed = xBypassToggleButton.IsChecked is not true;
            SetBypassToPart(isBypassed);
        }
    }
}
