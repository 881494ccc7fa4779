/*
 * Backs the wave editor's inspector panel for audio parts, which shows pitch shift, reverse and
 * the AI voice used for voice changing. On its first load the control subscribes to the wave
 * editor view model's update event and fills the voice bank list that the combo box shows. Update
 * notifications copy the values of the first selected audio part into the two dependency
 * properties and the combo selection. Changes coming from the UI flow the other way: the
 * property-changed callbacks apply the new value to every selected audio part through an
 * OfflineController inside a Transaction. A flag separates combo selections made by code from
 * selections made by the user.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Ralleria.VOCALOID.Analytics;
using static Ralleria.VOCALOID.OfflineProcessor;
using Ralleria.VOCALOID.VDM;
using Ralleria.VOCALOID.VSM;
using Ralleria.VOCALOID.Design;

namespace Ralleria.VOCALOID.WaveEditor
{
    /// <summary>
    /// AudioPartInspectorView.xaml の相互作用ロジック
    /// </summary>
    public partial class AudioPartInspectorView : UserControl
    {
        /// <summary>
        /// Allowed pitch shift range in either direction; a requested 15 is clamped to 12 and -20
        /// to -12.
        /// </summary>
        private const int pitchShiftLowerBound = -12;
        private const int pitchShiftUpperBound = 12;
        /// <summary>
        /// Set around every SelectedIndex assignment made by code, so that
        /// OnAudioPartVoiceChangeComboboxSelectionChanged ignores it instead of starting a voice
        /// change on the selected parts.
        /// </summary>
        private bool isVoiceChangeComboBoxSelectionProgramaticallyChanging = false;

        /// <summary>
        /// UpdateViews also sets this property, which fires the callback, but the callback returns
        /// early because the first selected part already holds that value.
        /// </summary>
        public static readonly DependencyProperty AudioPartPitchShiftProperty
            = DependencyProperty.Register(
                nameof(AudioPartPitchShift),
                typeof(int),
                typeof(AudioPartInspectorView),
                new PropertyMetadata(0, (d, e) => (d as AudioPartInspectorView)?.AudioPartPitchShiftPropertyChanged(e))
                );

        public static readonly DependencyProperty AudioPartReverseProperty
            = DependencyProperty.Register(
                nameof(AudioPartReverse),
                typeof(bool),
                typeof(AudioPartInspectorView),
                new PropertyMetadata(false, (d, e) => (d as AudioPartInspectorView)?.AudioPartReversePropertyChanged(e))
                );

        /// <summary>
        /// These lookups are resolved again on each access and give null whenever any link in the
        /// chain is missing, so every caller checks them.
        /// </summary>
        private static MainWindow? MainWindow => Application.Current?.MainWindow as MainWindow;
        private static MainViewModel? MainVM => MainWindow?.DataContext as MainViewModel;
        private static WIVSMSequence? VSMSequence => MainVM?.VSMSequence;
        private static WaveEditorViewModel? WaveEditorVM => MainWindow?.xWaveEditorDiv?.DataContext as WaveEditorViewModel;

        public int AudioPartPitchShift
        {
            get => (int)GetValue(AudioPartPitchShiftProperty);
            set => SetValue(AudioPartPitchShiftProperty, value);
        }

        public bool AudioPartReverse
        {
            get => (bool)GetValue(AudioPartReverseProperty);
            set => SetValue(AudioPartReverseProperty, value);
        }

        /// <summary>
        /// Key is the display name and Value the voice bank CompID; index 0 is what the code uses
        /// as the empty "no voice" selection.
        /// </summary>
        public List<KeyValuePair<string, string>> AiVoiceBanks { get; private set; } = new();

        public AudioPartInspectorView()
        {
            InitializeComponent();
            // OnLoaded removes itself after its first run, so the event subscription and the list
            // fill happen once even if the control is loaded again.
            Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            var waveEditorVM = WaveEditorVM;
            if (waveEditorVM != null)
            {
                waveEditorVM.UpdateViewEvent += UpdateView;
            }

            UpdateAiVoiceBanks();
            // The list was filled after the combo bound to it.
            xAudioPartVoiceChangeCombobox.Items.Refresh();

            Loaded -= OnLoaded;
        }

        /// <summary>
        /// Only a first selected part that is an audio part is shown; any other selection leaves
        /// the controls as they are.
        /// </summary>
        private void UpdateViews()
        {
            var sequence = VSMSequence;
            if (sequence == null) return;

            if (sequence.FirstSelectedPart is WIVSMAudioPart audioPart)
            {
                AudioPartReverse = audioPart.IsReversed();
                AudioPartPitchShift = audioPart.GetPitchShiftValue();

                isVoiceChangeComboBoxSelectionProgramaticallyChanging = true;
                xAudioPartVoiceChangeCombobox.SelectedIndex = GetVoiceChangerIndex(audioPart);
                isVoiceChangeComboBoxSelectionProgramaticallyChanging = false;
            }
        }

        /// <summary>
        /// typeFlags is compared by equality, so a value combining several flags matches no case
        /// and is ignored.
        /// </summary>
        private void UpdateView(object sender, UpdateViewTypeFlag typeFlags, UpdateObserverNotifyEventArgs observer = null, object addition = null)
        {
            if (typeFlags == UpdateViewTypeFlag.Null) return;

            switch (typeFlags)
            {
                case UpdateViewTypeFlag.ActivePartChanged:
                case UpdateViewTypeFlag.RefreshAudioPartInspector:
                case UpdateViewTypeFlag.PartSelectionChanged:
                    UpdateViews();
                    break;
                case UpdateViewTypeFlag.VoiceChanged:
                    // For this notification, addition carries the audio part whose voice changed,
                    // and its index comes from the view model rather than from the local list.
                    if (addition is WIVSMAudioPart waveEditorPart)
                    {
                        isVoiceChangeComboBoxSelectionProgramaticallyChanging = true;
                        if (WaveEditorVM != null)
                        {
                            xAudioPartVoiceChangeCombobox.SelectedIndex = WaveEditorVM.GetVoiceChangerIndex(waveEditorPart);
                        }
                        isVoiceChangeComboBoxSelectionProgramaticallyChanging = false;
                    }
                    break;
                case UpdateViewTypeFlag.VoiceChangedToExpiredVoice:
                    if (addition is VoiceBank expiredVoice)
                    {
                        isVoiceChangeComboBoxSelectionProgramaticallyChanging = true;
                        if (WaveEditorVM != null)
                        {
                            xAudioPartVoiceChangeCombobox.SelectedIndex = WaveEditorVM.GetVoiceChangerIndex(expiredVoice);
                        }
                        isVoiceChangeComboBoxSelectionProgramaticallyChanging = false;
                    }
                    break;
                case UpdateViewTypeFlag.VoiceChangedToEmpty:
                    SetVoiceChangeCompoBoxToEmpty();
                    break;
                // Only model notifications about audio parts cause a refresh, and only when they
                // report a new singer or a new wave file.
                case UpdateViewTypeFlag.ModelChanged:
                    if (observer?.ObjectsType == typeof(WIVSMAudioPart))
                    {
                        switch (observer.NotifyType)
                        {
                            case VSMNotifyType.DidUpdateSinger:
                            case VSMNotifyType.DidUpdateWaveFile:
                                UpdateViews();
                                break;
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Rebuilds the list in place, so the combo box needs Items.Refresh afterwards; with no
        /// database manager the list stays empty, without even the "---" entry.
        /// </summary>
        private void UpdateAiVoiceBanks()
        {
            AiVoiceBanks.Clear();

            var manager = App.DatabaseManager;
            if (manager == null) return;

            AiVoiceBanks.Add(new KeyValuePair<string, string>("---", string.Empty));

            // Only DNN voice banks that are available for the voice changer are listed; display
            // names include the reason a bank is unavailable.
            for (ulong i = 0; i < manager.NumAiVoiceBanks; i++)
            {
                var info = manager.GetVoiceBankByIndex(i, VDMVoiceBankType.Dnn);
                if (info != null && info.IsAvailableForVoiceChanger)
                {
                    AiVoiceBanks.Add(new(info.GetNameWithUnavailableReason(), info.CompID));
                }
            }

            // Sorts by display name using case-insensitive ordinal comparison, and the "---" entry
            // takes part in the sort.
            AiVoiceBanks.Sort((x, y) => string.Compare(x.Key, y.Key, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Finds the list entry whose CompID equals the part's AiVoiceBankID; a null part or an ID
        /// missing from the list, such as a bank filtered out above, gives index 0.
        /// </summary>
        private int GetVoiceChangerIndex(WIVSMAudioPart? part)
        {
            if (part == null) return 0;

            var index = AiVoiceBanks.FindIndex(x => x.Value == part.AiVoiceBankID);
            if(index == -1) index = 0;
            return index;
        }

        private void SetVoiceChangeCompoBoxToEmpty()
        {
            isVoiceChangeComboBoxSelectionProgramaticallyChanging = true;
            xAudioPartVoiceChangeCombobox.SelectedIndex = 0;
            isVoiceChangeComboBoxSelectionProgramaticallyChanging = false;
        }

        /// <summary>
        /// Applies the new pitch shift to all selected audio parts. The per-part delegate returns
        /// null for parts that already have the value, otherwise the result of SetPitchShiftValue.
        /// The completion delegate disposes the transaction and shows an error if needed. On
        /// failure it puts the first part's actual value back into the property, which calls this
        /// method again, and that call stops at the equality check.
        /// </summary>
        private void AudioPartPitchShiftPropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            var sequence = VSMSequence;
            if (sequence == null) return;

            var selectedAudioParts = sequence.SelectedAudioParts;
            if (selectedAudioParts == null || selectedAudioParts.Count == 0) return;

            // A bound value of 20 becomes 12 here before anything is compared or applied.
            var pitchShiftValue = Math.Clamp((int)args.NewValue, pitchShiftLowerBound, pitchShiftUpperBound);
            var firstAudioPart = selectedAudioParts[0];
            // Only the first selected part is compared, so nothing is applied when it already has
            // the value.
            if (firstAudioPart.GetPitchShiftValue() == pitchShiftValue) return;

            var transaction = new Transaction(sequence);
            var offlineHandler = new OfflineController();
            offlineHandler.ApplyVoiceChangeAndPitchShiftWithOriginalProcess(transaction, selectedAudioParts,
                (part) =>
                {
                    if (pitchShiftValue == part.GetPitchShiftValue()) return null;
                    return part.SetPitchShiftValue(pitchShiftValue);
                },
                (trans, result) =>
                {
                    trans.Dispose();
                    OfflineController.ShowErrorMessageIfNeeded(Properties.Resources.MsgBox_Wave_PitchShift_Error ?? "", result);
                    if (!result.IsSuccess)
                        AudioPartPitchShift = firstAudioPart.GetPitchShiftValue();
                }
                );
        }

        /// <summary>
        /// Follows the same steps as the pitch shift handler, but each part is processed by
        /// OfflineProcessor.ApplyReverse and the part's success flag is returned.
        /// </summary>
        private void AudioPartReversePropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            var sequence = VSMSequence;
            if (sequence == null) return;

            var selectedAudioParts = sequence.SelectedAudioParts;
            if (selectedAudioParts == null || selectedAudioParts.Count == 0) return;

            var newIsReversed = (bool)args.NewValue;
            var firstAudioPart = selectedAudioParts[0];
            if (firstAudioPart.IsReversed() == newIsReversed) return;

            var transaction = new Transaction(sequence);
            var offlineHandler = new OfflineController();
            offlineHandler.ApplyVoiceChangeAndPitchShiftWithOriginalProcess(transaction, selectedAudioParts,
                (part) =>
                {
                    if (part.IsReversed() == newIsReversed) return null;
                    return OfflineProcessor.ApplyReverse(sequence, part, newIsReversed).IsSuccess;

                },
                (trans, result) =>
                {
                    trans.Dispose();
                    OfflineController.ShowErrorMessageIfNeeded(Properties.Resources.MsgBox_Wave_Reverse_Error ?? "", result);
                    if(!result.IsSuccess)
                        AudioPartReverse = firstAudioPart.IsReversed();
                }
                );
        }

        /// <summary>
        /// Returns early when there is no sequence, no selected CompID or no view model, and also
        /// for selections made by code.
        /// </summary>
        private void OnAudioPartVoiceChangeComboboxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (VSMSequence is not { } sequence
                || xAudioPartVoiceChangeCombobox.SelectedValue is not string selectedValue
                || WaveEditorVM is not { } vm)
                return;

            if (isVoiceChangeComboBoxSelectionProgramaticallyChanging)
                return;

            var parts = sequence.SelectedAudioParts;
            if (parts.Count == 0) return;

            var databaseManager = App.DatabaseManager;
            if (databaseManager == null) return;
            var info = databaseManager.GetVoiceBankByCompID(selectedValue, VDMVoiceBankType.Dnn);
            if (info != null)
            {
                // Too old or too new voice banks only produce a message here; the voice change is
                // still requested below.
                if (info.IsVersionTooOld)
                {
                    MessageBoxDeliverer.GeneralError(Properties.Resources.MsgBox_Wave_OldVoiceBank_Error ?? "");
                }
                else if (info.IsVersionTooNew)
                {
                    MessageBoxDeliverer.GeneralError(Properties.Resources.MsgBox_Wave_OldEditor_Error ?? "");
                }
            }

            // Picking "---" passes its empty CompID to the view model.
            vm.VoiceChange(parts, selectedValue);
        }
    }
}
