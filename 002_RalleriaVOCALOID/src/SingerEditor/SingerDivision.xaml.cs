/*
 * Lets the user pick the voice bank for the selected MIDI parts from a list that can be narrowed
 * by a search text and one language tag. View refreshes come in through UpdateView and
 * UpdateViews: language tags and voice banks are reloaded, the combo box and list are rebuilt, and
 * the list selection follows the first selected part's voice bank. A user selection or click goes
 * the other way, writing the voice bank to the selected parts inside a Transaction. Three flags
 * are raised around code-driven control changes so the change handlers skip them and nothing is
 * written back to the parts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Ralleria.VOCALOID.Design;
using Ralleria.VOCALOID.VDM;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.SingerEditor
{
    public partial class SingerDivision : UserControl
    {
        /// <summary>
        /// First combo box entry, at index 0; choosing it means no language filter.
        /// </summary>
        private const string languageTagComboBoxDefaultString = "---";
        /// <summary>
        /// Each flag is true only while the code itself changes its control, so the matching change
        /// handler returns at once.
        /// </summary>
        private bool isSearchTextBoxProgramaticallyChanging;
        private bool isLanguageTagComboBoxProgramaticallyChanging;
        private bool isVoiceBankSelectionProgramaticallyChanging;
        
        /// <summary>
        /// Records list selections by index so a later mouse-up can be checked against them in
        /// OnVoiceListBoxMouseLeftButtonUp.
        /// </summary>
        private readonly ClickEventController singerClickEventController = new ClickEventController();
        
        private static MainWindow MainWindow => Application.Current?.MainWindow as MainWindow;

        private VoiceBank SelectedVoiceBank => xVoiceBankListBox.SelectedItem as VoiceBank;
        

        public SingerDivision()
        {
            InitializeComponent();
            
            _vm.UpdateViewEvent += UpdateView;
        }

        private void OnSingerDivisionLoaded(object sender, RoutedEventArgs e)
        {
        }

        private void OnSingerDivisionIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The MIDI part inspector has been opened: the voice bank list catches up with the
            // selected part, as it only follows it while shown.
            if (e.NewValue is true)
            {
                _vm.DoUpdateView(this, UpdateViewTypeFlag.RefreshMidiPartInspector);
            }
        }

        private void OnVoiceListBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A selection made by the code (following the part) is no click and is not recorded.
            if (isVoiceBankSelectionProgramaticallyChanging) return;
            singerClickEventController.AppendSelectEvent(xVoiceBankListBox.SelectedIndex);
            SetVoiceBankToPart(SelectedVoiceBank);
        }

        private void OnVoiceListBoxMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Clicking an item that is already selected raises no SelectionChanged, so this path
            // lets such a click apply the voice bank again when the controller accepts it.
            if (singerClickEventController.ValidClickEvent(xVoiceBankListBox.SelectedIndex))
            {
                SetVoiceBankToPart(SelectedVoiceBank);
            }
        }

        private void SetVoiceBankToPart(VoiceBank voiceBank)
        {
            if (isVoiceBankSelectionProgramaticallyChanging)
            {
                return;
            }

            // Needs both a voice bank and a sequence; without a MIDI track for the first selected
            // part nothing is written either.
            if (voiceBank == null || SingerViewModel.Sequence is not { } sequence)
            {
                return;
            }

            if (voiceBank.IsVersionTooOld)
            {
                MessageBoxDeliverer.GeneralError(Properties.Resources.MsgBox_Wave_OldVoiceBank_Error ?? "");
            }
            else if (voiceBank.IsVersionTooNew)
            {
                MessageBoxDeliverer.GeneralError(Properties.Resources.MsgBox_Wave_OldEditor_Error ?? "");
            }

            if (SingerViewModel.MidiTrackOfFirstSelectedPart is not { } midiTrack)
            {
                return;
            }
            using var transaction = new Transaction(sequence);
            // The track type of the first selected part is used for all selected parts, and the
            // call's result is stored on the transaction.
            transaction.Result = sequence.SetVoiceBankToSelectedMidiParts(voiceBank, midiTrack.Type);
        }

        private void UpdateVoiceListBoxSelectedItem(VoiceBank voiceBank)
        {
            // With null the current list selection is kept, which happens when the part's voice
            // bank is not in the filtered list.
            if (voiceBank == null)
            {
                return;
            }

            // Raised before SelectedItem is set so that the SelectionChanged it fires does not
            // write the voice bank back to the part.
            isVoiceBankSelectionProgramaticallyChanging = true;
            
            xVoiceBankListBox.SelectedItem = voiceBank;
            xVoiceBankListBox.ScrollToSelectedItem();
            
            isVoiceBankSelectionProgramaticallyChanging = false;
        }

        private void OnLanguageTagComboBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (isLanguageTagComboBoxProgramaticallyChanging) return;

            ReloadAndUpdateVoiceBank();
        }

        private void OnSearchTextBoxTextChanged(object sender, TextChangedEventArgs e)
        {
            if (isSearchTextBoxProgramaticallyChanging)
            {
                return;
            }

            ReloadAndUpdateVoiceBank();
        }
        
        private void ClearSearchTextBox()
        {
            isSearchTextBoxProgramaticallyChanging = true;
            xSearchTextBox.Text = string.Empty;
            isSearchTextBoxProgramaticallyChanging = false;
        }

        private void ReloadAndUpdateVoiceBank()
        {
            // Yields an empty list when "---" (index 0) or nothing is selected, and otherwise a
            // single tag, so at most one language is ever passed as a filter.
            var selectedLanguages = new Func<List<string>>(() =>
            {
                var retVal = new List<string>();
                if (xLanguageTagComboBox.SelectedIndex > 0)
                {
                    var selectedLanguageTag = xLanguageTagComboBox.SelectedItem.ToString();
                    if (selectedLanguageTag != null)
                    {
                        retVal.Add(selectedLanguageTag);
                    }
                }

                return retVal;
            }).Invoke();

            // The order matters: the list is filtered first, then reselected, and only then is the
            // image read from the selection that results.
            _vm.ReloadVoiceBankListWithFilter(xSearchTextBox.Text, selectedLanguages);
            UpdateVoiceBankListBox();
            UpdateVoiceBankInfo();
        }

        private void OnVoiceBankSortButtonClick(object sender, RoutedEventArgs e)
        {
            // Items.Refresh is needed so the list box redraws in the reversed order.
            _vm.SortVoiceListReverse();
            xVoiceBankListBox.Items.Refresh();
        }

        private void UpdateView(object sender, UpdateViewTypeFlag typeFlags, UpdateObserverNotifyEventArgs observer = null, object addition = null)
        {
            switch (typeFlags)
            {
                case UpdateViewTypeFlag.None:
                    return;
                
                case UpdateViewTypeFlag.SelectionSetClearPerDivision:
                case UpdateViewTypeFlag.UnstatusedChangedPerDivision:
                case UpdateViewTypeFlag.RefreshMidiPartInspector:
                    UpdateViews();
                    return;
                
                // For model changes, only a singer update on a MIDI part or a position update on a
                // MIDI track refreshes the view; a null observer or any other change is ignored.
                case UpdateViewTypeFlag.ModelChanged:
                    if (observer?.ObjectsType == typeof(WIVSMMidiPart))
                    {
                        if (observer.NotifyType == VSMNotifyType.DidUpdateSinger)
                        {
                            UpdateViews();
                        }
                    }
                    else if (observer?.ObjectsType == typeof(WIVSMMidiTrack))
                    {
                        if (observer.NotifyType == VSMNotifyType.DidUpdatePos)
                        {
                            UpdateViews();
                        }
                    }
                    break;
            }
        }


        private void UpdateViews()
        {
            // Reloading always happens, but the controls are rebuilt only while the MIDI part
            // inspector is shown.
            _vm?.ReloadLanguageAndVoiceBank();

            if (MainWindow is { IsInspectorShown: true, InspectorType: InspectorTypeEnum.MidiPart })
            {
                UpdateLanguageTagComboBox();
                ReloadAndUpdateVoiceBank();
            }
        }

        private void UpdateLanguageTagComboBox()
        {
            // Raised so that clearing and refilling the items does not start
            // ReloadAndUpdateVoiceBank; UpdateViews calls it right after anyway.
            isLanguageTagComboBoxProgramaticallyChanging = true;

            var selectedLanguageTag = xLanguageTagComboBox.SelectedItem as string;

            xLanguageTagComboBox.Items.Clear();
            xLanguageTagComboBox.Items.Add(languageTagComboBoxDefaultString);
            foreach (var lang in _vm.LanguageTagList)
            {
                xLanguageTagComboBox.Items.Add(lang);
            }

            // Example: with "ja" selected before and tags "en" and "ja" now, the items are "---",
            // "en", "ja" and index 2 is selected again; if "ja" is gone, index 0 is selected.
            var found = false;
            foreach (var item in xLanguageTagComboBox.Items)
            {
                if (item is string tag && tag == selectedLanguageTag)
                {
                    xLanguageTagComboBox.SelectedItem = item;
                    found = true;
                    break;
                }
            }
            if (!found)
            {
                xLanguageTagComboBox.SelectedIndex = 0;
            }

            isLanguageTagComboBoxProgramaticallyChanging = false;
        }

        private void UpdateVoiceBankListBox()
        {
            // The binding target is updated first so the list box shows the list that
            // ReloadVoiceBankListWithFilter has just filled.
            var expr = xVoiceBankListBox.GetBindingExpression(ItemsControl.ItemsSourceProperty);
            expr?.UpdateTarget();

            xVoiceBankListBox.Items.Refresh();

            VoiceBank currentVoiceBank = null;
            if (SingerViewModel.FirstSelectedMidiPart is { } midiPart)
            {
                if (midiPart.VoiceBank() is { } voicebank)
                {
                    // Matched by CompID rather than by reference, so the part's voice bank is
                    // found even when it is a different object from the one in the list.
                    currentVoiceBank = _vm.VoiceBankList.FirstOrDefault(item => item.CompID == voicebank.CompID);
                }
            }
            UpdateVoiceListBoxSelectedItem(currentVoiceBank);
        }

        private void UpdateVoiceBankInfo()
        {
            var selectedVoiceBank = SelectedVoiceBank;

            BitmapImage bitmapImage = null;
            if (selectedVoiceBank != null)
            {
                var imagePath = selectedVoiceBank.GetImagePath();
                if (string.IsNullOrEmpty(imagePath))
                {
                    return;
                }

                // With no selection or no file at the path, the image source is set to null and
                // the picture is cleared.
                if (File.Exists(imagePath))
                {
                    bitmapImage = new BitmapImage();
                    bitmapImage.BeginInit();
                    bitmapImage.UriSource = new Uri(imagePath, UriKind.Absolute);
                    bitmapImage.EndInit();
                }
            }

            xVoiceVisualImage.Source = bitmapImage;
        }
    }
}
