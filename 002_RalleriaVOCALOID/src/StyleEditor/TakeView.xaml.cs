/*
 * Fills the take combo box with one item per lane of the first selected part's take effect and
 * keeps the previous and next buttons in step with the selection. A choice made from the drop-down
 * or with those buttons sets that lane on every selected MIDI part inside one Transaction.
 */
using System;
using System.Windows;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.StyleEditor
{
    public partial class TakeView
    {
        private StyleViewModel StyleVM => DataContext as StyleViewModel;

        public TakeView()
        {
            InitializeComponent();
            Loaded += OnLoaded;
        }

        public void UpdateViews()
        {
            UpdateComboBox();
            StyleVM?.UpdateSelectedTake();
            UpdatePrevNextButton();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribes at once, so the handler runs only on the first load and does nothing
            // else.
            Loaded -= OnLoaded;
        }

        private void UpdateComboBox()
        {
            var vm = StyleVM;
            if (vm == null)
            {
                return;
            }
            // Cleared before the checks, so the list stays empty when there is no sequence, part
            // or take effect.
            vm.Takes.Clear();
            var sequence = StyleViewModel.Sequence;
            var wivsmSequence = sequence?.VSMSequence;
            var firstPart = wivsmSequence?.FirstSelectedMidiPart;
            var effectManager = firstPart?.EffectManager;
            var takeEffect = effectManager?.TakeEffect;
            if (takeEffect == null)
            {
                return;
            }
            var lane = takeEffect.LaneSetting;
            var minimumLane = lane.LowerBoundValue;
            var maximumLane = lane.UpperBoundValue;
            // Both bounds are included: lanes 0 to 3 give four items, for lanes 0, 1, 2 and 3.
            for (var i = minimumLane; i <= maximumLane; ++i)
            {
                vm.Takes.Add(new TakeComboBoxItem { Lane = i });
            }
        }

        private void UpdatePrevNextButton()
        {
            // Example with four items: index 0 disables previous and index 3 disables next.
            xPrevTakeButton.IsEnabled = xTakeComboBox.SelectedIndex != 0;
            xNextTakeButton.IsEnabled = !(xTakeComboBox.SelectedIndex == xTakeComboBox.Items.Count - 1);
        }

        private void SetTakeToPart(int lane)
        {
            var sequence = StyleViewModel.Sequence;
            var wivsmSequence = sequence?.VSMSequence;
            var selectedMidiParts = wivsmSequence?.SelectedMidiParts;

            if (selectedMidiParts == null || selectedMidiParts.Count == 0)
            {
                return;
            }

            using var transaction = new Transaction(sequence);
            foreach (var midiPart in selectedMidiParts)
            {
                var takeEffect = midiPart.TakeEffect;
                // Parts without a take effect, or already on this lane, are skipped and not
                // written to.
                if (takeEffect == null || takeEffect.Lane == lane)
                {
                    continue;
                }
                transaction.Result = takeEffect.SetLane(lane);
                // The first failed SetLane stops the loop, leaving a false Result on the
                // transaction.
                if (!transaction.Result)
                {
                    return;
                }
            }
        }

        private void OnTakeComboBoxDropDownClosed(object sender, EventArgs e)
        {
            // The take is applied when the drop-down closes, not on every selection change.
            if (xTakeComboBox.SelectedItem is not TakeComboBoxItem item)
            {
                return;
            }

            SetTakeToPart(item.Lane);
        }

        private void OnClickPrev(object sender, RoutedEventArgs e)
        {
            if (xTakeComboBox.SelectedIndex <= 0)
            {
                return;
            }
            // The selection is moved before it is read, so the item applied is the new one.
            --xTakeComboBox.SelectedIndex;
            if (xTakeComboBox.SelectedItem is not TakeComboBoxItem item)
            {
                return;
            }

            SetTakeToPart(item.Lane);
        }

        private void OnClickNext(object sender, RoutedEventArgs e)
        {
            if (xTakeComboBox.SelectedIndex >= xTakeComboBox.Items.Count - 1)
            {
                return;
            }
            ++xTakeComboBox.SelectedIndex;
            if (xTakeComboBox.SelectedItem is not TakeComboBoxItem item)
            {
                return;
            }

            SetTakeToPart(item.Lane);
        }
    }
}
