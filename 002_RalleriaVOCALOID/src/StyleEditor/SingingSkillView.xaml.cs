/*
 * Drives the singing skill panel: a list box over StyleViewModel.SingingSkillList, Skill and
 * Amount sliders, and a bypass toggle. UpdateViews refreshes the list, selects the skill whose
 * PluginID matches the first selected part's effect, and syncs the sliders and toggle. UpdateView
 * refreshes only the sliders touched by a named property change. A skill is applied either on a
 * user selection change or on a mouse-up that the ClickEventController accepts, and slider values
 * are written on mouse-up. Every write goes through a Transaction over all selected parts. A flag
 * stops selection changes made by the code itself from being written back.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.StyleEditor
{
    public partial class SingingSkillView : UserControl
    {
        /// <summary>
        /// True only while UpdateSingingSkillListBoxSelectedItem assigns SelectedItem.
        /// OnSingingSkillListBoxSelectionChanged ignores the event during that window.
        /// </summary>
        private bool isSingingSkillSelectionProgramaticallyChanging;

        private StyleViewModel StyleVM => DataContext as StyleViewModel;

        private static WIVSMSingingSkillEffect TargetSingingSkillEffect =>
            StyleViewModel.FirstSelectedMidiPart?.SingingSkillEffect;

        /// <summary>
        /// Receives the list box index on each user selection change and is asked again with the
        /// index on mouse-up. Its answer decides whether the mouse-up reapplies the skill.
        /// </summary>
        private readonly ClickEventController singingSkillClickEventController = new();

        public SingingSkillView()
        {
            InitializeComponent();
        }

        public void UpdateViews()
        {
            UpdateBypassButton();
            UpdateSingingSkillListBox();
            UpdateSkill();
            UpdateAmount();
        }
        private void UpdateSingingSkillListBox()
        {
            // Makes the list box re-read its items before the current skill is looked up.
            xSingingSkillListBox.Items.Refresh();

            // Find current singing skill and select it
            SingingSkill? currentSingingSkill = null;
            var styleVM = StyleVM;
            if (styleVM is not null)
            {
                var midiPart = StyleViewModel.FirstSelectedMidiPart;
                // Linear search by PluginID. If there is no part, no effect, or no match, the list
                // box selection is left as it was.
                if (midiPart?.SingingSkillEffect is {} singingSkillEffect)
                {
                    foreach (var singingSkill in styleVM.SingingSkillList)
                    {
                        if (singingSkillEffect.PluginID == singingSkill.PluginID)
                        {
                            currentSingingSkill = singingSkill;
                            break;
                        }
                    }
                }
            }
            if (currentSingingSkill is not null)
            {
                UpdateSingingSkillListBoxSelectedItem(currentSingingSkill);
            }
        }

        private void UpdateSingingSkillListBoxSelectedItem(SingingSkill singingSkill)
        {
            // SelectionChanged is raised during the assignment, so the flag has to be set before
            // it and cleared after it.
            isSingingSkillSelectionProgramaticallyChanging = true;
            xSingingSkillListBox.SelectedItem = singingSkill;
            xSingingSkillListBox.ScrollToSelectedItem();
            isSingingSkillSelectionProgramaticallyChanging = false;
        }

        /// <summary>
        /// Dispatches on the changed property's name. A PluginID change refreshes both sliders,
        /// Skill and Amount refresh only their own slider, and any other name or a null value is
        /// ignored.
        /// </summary>
        public void UpdateView(WIVSMEffectValue? effectValue)
        {
            if (effectValue is null) return;

            var targetEffect = TargetSingingSkillEffect;
            if (targetEffect is null) return;

            var name = effectValue.Name;
            if (name == targetEffect.GetPropertyName(VSMSingingSkillEffectParameter.PluginID))
            {
                UpdateSkill();
                UpdateAmount();
            }
            else if (name == targetEffect.GetPropertyName(VSMSingingSkillEffectParameter.Skill))
            {
                UpdateSkill();
            }
            else if (name == targetEffect.GetPropertyName(VSMSingingSkillEffectParameter.Amount))
            {
                UpdateAmount();
            }
        }

        /// <summary>
        /// Writes the slider value once per mouse-up, truncated to int, rather than on every value
        /// change.
        /// </summary>
        private void OnUserPreviewMouseUpSliderSkill(object sender, RoutedEventArgs e)
        {
            SetSkillToPart((int) xSkillSlider.Value);
        }

        private void OnUserPreviewMouseUpSliderAmount(object sender, RoutedEventArgs e)
        {
            SetAmountToPart((int) xAmountSlider.Value);
        }

        private void OnSingingSkillListBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (isSingingSkillSelectionProgramaticallyChanging) return;
            // The index is recorded before the skill is applied, so the following mouse-up can be
            // checked against it.
            singingSkillClickEventController.AppendSelectEvent(xSingingSkillListBox.SelectedIndex);
            SetSingingSkillToPart();
        }

        private void OnSingingSkillListBoxMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Reapplies the selected skill only when the controller accepts the click for the
            // current index.
            if (singingSkillClickEventController.ValidClickEvent(xSingingSkillListBox.SelectedIndex))
            {
                SetSingingSkillToPart();
            }
        }

        #region Set

        /// <summary>
        /// For each selected part, PluginID is set only if it differs, but ComplementScriptFilePath
        /// runs every time. Any failure returns out of the using block with Result false.
        /// </summary>
        private void SetSingingSkillToPart()
        {
            if (xSingingSkillListBox.SelectedItem is null) return;

            if (xSingingSkillListBox.SelectedItem is not SingingSkill singingSkill) return;

            var vsmSequence = StyleViewModel.VSMSequence;
            if (vsmSequence is null) return;

            var selectedParts = vsmSequence.SelectedMidiParts;
            // Only null is checked here, so an empty selection still opens and disposes a
            // transaction with no writes.
            if (selectedParts is null) return;

            using (var transaction = new Transaction(vsmSequence))
            {
                foreach (var midiPart in selectedParts)
                {
                    var singingSkillEffect = midiPart.SingingSkillEffect;
                    if (singingSkillEffect is null) continue;
                    // If the chosen skill has no PluginID, every part is skipped.
                    if (singingSkill.PluginID is null) continue;

                    if (singingSkillEffect.PluginID != singingSkill.PluginID)
                    {
                        transaction.Result = singingSkillEffect.SetPluginID(singingSkill.PluginID);
                        if (!transaction.Result) return;
                    }

                    transaction.Result = singingSkillEffect.ComplementScriptFilePath();
                    if (!transaction.Result) return;
                }
            }
        }

        private void OnClickSingingSkillToggleButton(object sender, RoutedEventArgs e)
        {
            // Refresh makes the list box re-read SingingSkillList after the Reverse call.
            StyleVM?.SingingSkillList?.Reverse();
            xSingingSkillListBox.Items.Refresh();
        }

        private void UpdateSkill()
        {
            var targetEffect = TargetSingingSkillEffect;
            if (targetEffect is null) return;
            xSkillSlider.RefreshUI(targetEffect.Skill, true);
        }

        private void UpdateAmount()
        {
            var targetEffect = TargetSingingSkillEffect;
            if (targetEffect is null) return;
            xAmountSlider.RefreshUI(targetEffect.Amount, true);
        }

        private void UpdateBypassButton()
        {
            var targetEffect = TargetSingingSkillEffect;
            if (targetEffect is null) return;
            xBypassToggleButton.IsChecked = !targetEffect.IsBypassed;
        }

        /// <summary>
        /// Skips parts with no effect or the same Skill value. Returns at the first failed write,
        /// leaving Result false.
        /// </summary>
        private static void SetSkillToPart(int skill)
        {
            var vsmSequence = StyleViewModel.VSMSequence;
            if (vsmSequence == null) return;

            var selectedParts = vsmSequence.SelectedMidiParts;
            if (selectedParts.Count == 0) return;

            using (var transaction = new Transaction(vsmSequence))
            {
                foreach (var midiPart in selectedParts)
                {
                    var singingSkillEffect = midiPart.SingingSkillEffect;
                    if (singingSkillEffect is null) continue;
                    if (singingSkillEffect.Skill == skill) continue;

                    transaction.Result = singingSkillEffect.SetSkill(skill);
                    if (!transaction.Result) return;
                }
            }
        }

        /// <summary>
        /// Same pattern as SetSkillToPart, applied to Amount.
        /// </summary>
        private static void SetAmountToPart(int amount)
        {
            var vsmSequence = StyleViewModel.VSMSequence;
            if (vsmSequence == null) return;

            var selectedParts = vsmSequence.SelectedMidiParts;
            if (selectedParts.Count == 0) return;

            using (var transaction = new Transaction(vsmSequence))
            {
                foreach (var midiPart in selectedParts)
                {
                    var singingSkillEffect = midiPart.SingingSkillEffect;
                    if (singingSkillEffect is null) continue;
                    if (singingSkillEffect.Amount == amount) continue;

                    transaction.Result = singingSkillEffect.SetAmount(amount);
                    if (!transaction.Result) return;
                }
            }
        }

        private static void SetBypassToPart(bool isBypassed)
        {
            var sequence = StyleViewModel.Sequence;
            if (sequence is null) return;
            // The effect type comes from the first selected part, and the sequence applies the
            // bypass to all selected parts.
            var targetEffect = TargetSingingSkillEffect;
            if (targetEffect is null) return;

            using (var transaction = new Transaction(sequence))
            {
                transaction.Result = sequence.SetBypassToSelectedMidiParts(targetEffect.MidiEffectType, isBypassed);
            }
        }

        #endregion

        private void OnClickSingingSkillBypassBackground(object sender, RoutedEventArgs e)
        {
            // Flips the toggle, then reads the new state: unchecked or null means bypassed.
            xBypassToggleButton.IsChecked = !xBypassToggleButton.IsChecked;
            var isBypassed = xBypassToggleButton.IsChecked is not true;
            SetBypassToPart(isBypassed);
        }
    }
}
