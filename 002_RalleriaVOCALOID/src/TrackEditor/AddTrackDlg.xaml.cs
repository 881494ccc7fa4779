/*
 * Runs a dialog that collects the settings for adding tracks: the kind (AI, MIDI singer or audio),
 * a name, a count, a part duration and a voice bank. It passes them to the AddMultiTrack callback.
 * On load it builds one sorted voice bank list per singer kind, seeds the count and duration, and
 * loads the icon resources. It enables only the kinds that have banks and fit the current track
 * limits. Count and duration are kept as strings in dependency properties, and typing, Enter and
 * the up/down buttons all go through SetTrackCount or SetPartDuration, which clamp the value. The
 * chosen bank is remembered per kind, so switching kinds restores it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Ralleria.VOCALOID.Design;
using Ralleria.VOCALOID.Properties;
using Ralleria.VOCALOID.VDM;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.TrackEditor
{
    /// <summary>
    /// AddTrackDlg.xaml の相互作用ロジック
    /// </summary>
    public partial class AddTrackDlg : DialogBase
    {
        /// <summary>
        /// Callback signature that receives the dialog's IsNew flag and the assembled parameters
        /// when the user confirms creation.
        /// </summary>
        public delegate void AddMultiTrackHandler(bool isNew, MultiTrackAdditionParam param);
        public AddMultiTrackHandler? AddMultiTrack { get; set; }

        /// <summary>
        /// Backing store for the track count text; every path that changes the count writes a
        /// clamped, invariant-culture number here.
        /// </summary>
        public static readonly DependencyProperty TrackCountStringProperty =
            DependencyProperty.Register("TrackCountString", typeof(string), typeof(AddTrackDlg));
        public string TrackCountString
        {
            get => (string)GetValue(TrackCountStringProperty);
            set => SetValue(TrackCountStringProperty, value);
        }

        /// <summary>
        /// Backing store for the part duration text, kept within minPartDuration..maxPartDuration
        /// by SetPartDuration.
        /// </summary>
        public static readonly DependencyProperty PartDurationStringProperty =
            DependencyProperty.Register("PartDurationString", typeof(string), typeof(AddTrackDlg));
        public string PartDurationString
        {
            get => (string)GetValue(PartDurationStringProperty);
            set => SetValue(PartDurationStringProperty, value);
        }

        /// <summary>
        /// The list the voice bank combo shows: the AI list, the singer list, or an empty list for
        /// audio, swapped by OnTrackTypeButtonChecked.
        /// </summary>
        public static readonly DependencyProperty DisplayVoiceBanksProperty =
            DependencyProperty.Register("DisplayVoiceBanks", typeof(List<VoiceBank>), typeof(AddTrackDlg), new PropertyMetadata(new List<VoiceBank>()));
        public List<VoiceBank> DisplayVoiceBanks
        {
            get => (List<VoiceBank>)GetValue(DisplayVoiceBanksProperty);
            private set => SetValue(DisplayVoiceBanksProperty, value);
        }

        public static readonly DependencyProperty SelectedVoiceBankProperty =
            DependencyProperty.Register("SelectedVoiceBank", typeof(VoiceBank), typeof(AddTrackDlg));
        public VoiceBank? SelectedVoiceBank
        {
            get => (VoiceBank?)GetValue(SelectedVoiceBankProperty);
            set => SetValue(SelectedVoiceBankProperty, value);
        }

        /// <summary>
        /// Upper bounds for SetTrackCount: the count is clamped first to the per-kind limit and
        /// then to this overall limit.
        /// </summary>
        public ulong MaxAddTrackCount { get; set; }
        public ulong MaxAddMidiTrackCount { get; set; }
        public ulong MaxAddAudioTrackCount { get; set; }

        /// <summary>
        /// Current track totals, added to the requested count in CanAddMidiTrack and
        /// CanAddAudioTrack to test against the project maximums.
        /// </summary>
        public ulong NumMidiTrack { get; set; }
        public ulong NumAudioTrack { get; set; }

        /// <summary>
        /// Passed through unchanged as the first argument of AddMultiTrack.
        /// </summary>
        public bool IsNew { get; set; }

        private const ulong defaultTrackCount = 1;
        private const ulong minTrackCount = 1;
        private const int minPartDuration = 0;
        private const int maxPartDuration = 100;

        private string TrackName => xTrackNameTextBox.Text;
        /// <summary>
        /// Filled once in InitializeVoiceBanks; they stay empty if the DataContext or its MainVM is
        /// not available, so only the audio kind can be enabled.
        /// </summary>
        private List<VoiceBank> AvailableAiVoiceBanks { get; set; } = new();
        private List<VoiceBank> AvailableVoiceBanks { get; set; } = new();
        /// <summary>
        /// Per-kind memory of the chosen bank, restored when the user switches kinds; each holds an
        /// instance taken from the matching Available list.
        /// </summary>
        private VoiceBank? LastSelectedAiVoiceBank { get; set; }
        private VoiceBank? LastSelectedVoiceBank { get; set; }

        /// <summary>
        /// Enabled and disabled icon resources, looked up in OnLoaded and swapped in as the Child
        /// of each kind's viewbox by the Enable/Disable helpers.
        /// </summary>
        private Viewbox? IconAiEnabled { get; set; }
        private Viewbox? IconAiDisabled { get; set; }
        private Viewbox? IconVEnabled { get; set; }
        private Viewbox? IconVDisabled { get; set; }
        private Viewbox? IconAudioEnabled { get; set; }
        private Viewbox? IconAudioDisabled { get; set; }

        private bool IsCheckedAudioTrackKind => xAudioTrackButton.IsChecked.GetValueOrDefault();

        /// <summary>
        /// False when the count text does not parse; otherwise true only while existing plus
        /// requested MIDI tracks stay within the maximum, e.g. 14 existing plus 3 requested against
        /// a limit of 16 gives 17 and disables both singer kinds.
        /// </summary>
        private bool CanAddMidiTrack
        {
            get
            {
                bool canParseTrackCount = ulong.TryParse(this.TrackCountString, out ulong trackCount);
                return canParseTrackCount && (this.NumMidiTrack + trackCount <= MainViewModel.MaxNumMidiTrack);
            }
        }

        /// <summary>
        /// Same test as CanAddMidiTrack against the audio total and MaxNumAudioTrack, using the
        /// same shared count text.
        /// </summary>
        private bool CanAddAudioTrack
        {
            get
            {
                bool canParseTrackCount = ulong.TryParse(this.TrackCountString, out ulong trackCount);
                return canParseTrackCount && (this.NumAudioTrack + trackCount <= MainViewModel.MaxNumAudioTrack);
            }
        }

        /// <inheritdoc />
        [SuppressMessage("Interoperability", "CA1416:プラットフォームの互換性を検証します", Justification = "Windows Only.")]
        public AddTrackDlg()
        {
            // The limits set below on the count and duration text boxes come from the Sequence
            // design constants.
            InitializeComponent();

            this.Icon = Assets.Icon;
            this.xTrackNameTextBox.MaxLength = Ralleria.VOCALOID.Design.Sequence.maxTrackNameLength;
            this.xTrackCountTextBox.Regex = new(Ralleria.VOCALOID.Design.Sequence.trackCountTextRegexPattern);
            this.xTrackCountTextBox.MaxLength = Ralleria.VOCALOID.Design.Sequence.maxTrackCountTextLength;
            this.xPartDurationTextBox.Regex = new(Design.Sequence.partDurationTextRegexPattern);
            this.xPartDurationTextBox.MaxLength = Ralleria.VOCALOID.Design.Sequence.maxPartDurationTextLength;

            Loaded += OnLoaded;
        }

        /// <summary>
        /// Loadedイベントハンドラー。
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Voice banks must be loaded before UpdateTrackKindEnabled, because the AI and singer
            // kinds are enabled only when their lists are non-empty.
            InitializeVoiceBanks();

            SetTrackCount(defaultTrackCount);
            // Casts the stored default to int so it goes through the same 0..100 clamp as user
            // input.
            SetPartDuration((int)UserSettings.Instance.DefaultPartDuration);

            IconAiEnabled = FindResource("TrackKindIconAI") as Viewbox;
            IconAiDisabled = FindResource("TrackKindIconAIDisabled") as Viewbox;
            IconVEnabled = FindResource("TrackKindIconV") as Viewbox;
            IconVDisabled = FindResource("TrackKindIconVDisabled") as Viewbox;
            IconAudioEnabled = FindResource("TrackKindIconAudio") as Viewbox;
            IconAudioDisabled = FindResource("TrackKindIconAudioDisabled") as Viewbox;

            // Must run after the icons are loaded, since it assigns them as viewbox children, and
            // before the kind is chosen, since that choice reads IsEnabled.
            UpdateTrackKindEnabled();

            // 選択トラック種類の設定
            if (this.AvailableAiVoiceBanks.Count != 0 &&
                this.xAiTrackButton.IsEnabled)
            {
                // AIトラック追加
                this.SelectedVoiceBank = this.LastSelectedAiVoiceBank;
                // OnTrackTypeButtonChecked also restores SelectedVoiceBank from the same Last*
                // field for this kind, so both assignments give the same bank.
                this.xAiTrackButton.IsChecked = true;
            }
            else if (this.AvailableVoiceBanks.Count != 0 &&
                this.xMidiTrackButton.IsEnabled)
            {
                // MIDIトラック追加
                this.SelectedVoiceBank = this.LastSelectedVoiceBank;
                this.xMidiTrackButton.IsChecked = true;
            }
            else
            {
                // オーディオトラック追加
                this.SelectedVoiceBank = null;
                // Fallback when neither singer kind has banks or is enabled; this branch does not
                // check whether the audio kind itself is enabled.
                this.xAudioTrackButton.IsChecked = true;
            }

            // Unsubscribes so this one-time setup does not run again if Loaded fires later.
            this.Loaded -= OnLoaded;
        }

        /// <summary>
        /// 初期化前にプロジェクトデータベースを取得する必要があるため、遅延初期化する。
        /// </summary>
        [SuppressMessage("Interoperability", "CA1416:プラットフォームの互換性を検証します", Justification = "Windows Only.")]
        private void InitializeVoiceBanks()
        {
            // Both the DataContext and its MainVM are needed to get the default banks; without
            // them the method exits and every list and default stays empty.
            if (DataContext is not TrackEditorViewModel editorVM) { return; }
            if (editorVM.MainVM is not MainViewModel mainVM) { return; }

            this.AvailableAiVoiceBanks = GetAvailableVoiceBanks(true);
            this.AvailableVoiceBanks = GetAvailableVoiceBanks(false);
            // Picks the entry in the AI list whose CompID matches the project's default AI bank.
            // The result is the list's own instance, so the combo can show it as selected; it is
            // null when there is no default or no match.
            this.LastSelectedAiVoiceBank = ((Func<VoiceBank?>)(() => {
                var defaultAiVoiceBank = mainVM.GetDefaultAiVoiceBank();
                if (defaultAiVoiceBank is null) { return null; }
                foreach (var avbank in this.AvailableAiVoiceBanks)
                {
                    if (avbank.CompID == defaultAiVoiceBank.CompID) { return avbank; }
                }
                return null;
            }))();
            // Same lookup as above for the non-AI singer list and the default voice bank.
            this.LastSelectedVoiceBank = ((Func<VoiceBank?>)(() => {
                var defaultVoiceBank = mainVM.GetDefaultVoiceBank();
                if (defaultVoiceBank is null) { return null; }
                foreach (var vbank in this.AvailableVoiceBanks)
                {
                    if (vbank.CompID == defaultVoiceBank.CompID) { return vbank; }
                }
                return null;
            }))();
        }

        #region トラック種類、選択歌唱ライブラリの有効無効制御

        private void EnableTrackKindAI()
        {
            this.xAiTrackButton.IsEnabled = true;
            this.xAiTrackViewbox.IsEnabled = true;
            this.xAiTrackViewbox.Child = this.IconAiEnabled;
        }

        private void DisableTrackKindAI()
        {
            this.xAiTrackButton.IsEnabled = false;
            this.xAiTrackViewbox.IsEnabled = false;
            this.xAiTrackViewbox.Child = this.IconAiDisabled;
        }

        private void EnableTrackKindV()
        {
            this.xMidiTrackButton.IsEnabled = true;
            this.xMidiTrackViewbox.IsEnabled = true;
            this.xMidiTrackViewbox.Child = this.IconVEnabled;
        }

        private void DisableTrackKindV()
        {
            this.xMidiTrackButton.IsEnabled = false;
            this.xMidiTrackViewbox.IsEnabled = false;
            this.xMidiTrackViewbox.Child = this.IconVDisabled;
        }

        private void EnableTrackKindAudio()
        {
            this.xAudioTrackButton.IsEnabled = true;
            this.xAudioTrackViewbox.IsEnabled = true;
            this.xAudioTrackViewbox.Child = this.IconAudioEnabled;
        }

        private void DisableTrackKindAudio()
        {
            this.xAudioTrackButton.IsEnabled = false;
            this.xAudioTrackViewbox.IsEnabled = false;
            this.xAudioTrackViewbox.Child = this.IconAudioDisabled;
        }

        /// <summary>
        /// Enables each kind from the current limits and bank lists, then moves the checked kind
        /// off any kind that has just been disabled.
        /// </summary>
        private void UpdateTrackKindEnabled()
        {
            // If the MIDI limit is exceeded, both the AI and singer kinds are disabled, because
            // both create MIDI-type tracks.
            if (this.CanAddMidiTrack)
            {
                if (this.AvailableAiVoiceBanks.Count != 0) { EnableTrackKindAI(); }
                else { DisableTrackKindAI(); }
                if (this.AvailableVoiceBanks.Count != 0) { EnableTrackKindV(); }
                else { DisableTrackKindV(); }
            }
            else
            {
                DisableTrackKindAI();
                DisableTrackKindV();
            }

            if (this.CanAddAudioTrack) { EnableTrackKindAudio(); }
            else { DisableTrackKindAudio(); }

            // When AI is checked but now disabled, selection falls to the singer kind if enabled,
            // otherwise to audio. A disabled singer kind falls to audio, and a disabled audio kind
            // moves to AI only when AI is enabled.
            if (this.xAiTrackButton.IsChecked.GetValueOrDefault() && !this.xAiTrackButton.IsEnabled)
            {
                if (this.xMidiTrackButton.IsEnabled) { this.xMidiTrackButton.IsChecked = true; }
                else { this.xAudioTrackButton.IsChecked = true; }
            }
            else if (this.xMidiTrackButton.IsChecked.GetValueOrDefault() && !this.xMidiTrackButton.IsEnabled)
            {
                this.xAudioTrackButton.IsChecked = true;
            }
            else if (this.xAudioTrackButton.IsChecked.GetValueOrDefault() && !this.xAudioTrackButton.IsEnabled)
            {
                if (this.xAiTrackButton.IsEnabled) { this.xAiTrackButton.IsChecked = true; }
            }
        }

        #endregion

        #region event handler

        /// <summary>
        /// Clicking the icon area checks the matching kind button.
        /// </summary>
        private void OnTrackViewboxMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (this.xAiTrackViewbox.Equals(sender)) { this.xAiTrackButton.IsChecked = true; }
            else if (this.xMidiTrackViewbox.Equals(sender)) { this.xMidiTrackButton.IsChecked = true; }
            else if (this.xAudioTrackViewbox.Equals(sender)) { this.xAudioTrackButton.IsChecked = true; }
        }

        /// <summary>
        /// Audio tracks take no part duration or voice bank, so those controls are disabled and the
        /// selection is cleared. The singer kinds swap in their own list and restore their
        /// remembered bank.
        /// </summary>
        private void OnTrackTypeButtonChecked(object sender, RoutedEventArgs e)
        {
            if (this.xAiTrackButton.Equals(sender))
            {
                this.xPartDurationTextBox.IsEnabled = true;
                this.xPartDurationUpButton.IsEnabled = true;
                this.xPartDurationDownButton.IsEnabled = true;
                this.xVoiceBankComboBox.IsEnabled = true;
                this.DisplayVoiceBanks = this.AvailableAiVoiceBanks;
                this.SelectedVoiceBank = this.LastSelectedAiVoiceBank;
            }
            else if (this.xMidiTrackButton.Equals(sender))
            {
                this.xPartDurationTextBox.IsEnabled = true;
                this.xPartDurationUpButton.IsEnabled = true;
                this.xPartDurationDownButton.IsEnabled = true;
                this.xVoiceBankComboBox.IsEnabled = true;
                this.DisplayVoiceBanks = this.AvailableVoiceBanks;
                this.SelectedVoiceBank = this.LastSelectedVoiceBank;
            }
            else if (this.xAudioTrackButton.Equals(sender))
            {
                this.xPartDurationTextBox.IsEnabled = false;
                this.xPartDurationUpButton.IsEnabled = false;
                this.xPartDurationDownButton.IsEnabled = false;
                this.xVoiceBankComboBox.IsEnabled = false;
                this.DisplayVoiceBanks = new List<VoiceBank>();
                this.SelectedVoiceBank = null;
            }
        }

        /// <summary>
        /// Moving focus away triggers OnLostFocusTrackCountTextBox, so pressing Enter commits the
        /// typed count.
        /// </summary>
        private void OnKeyDownTrackCountTextBox(object sender, KeyEventArgs e)
        {
            // エンターで反映
            if (e.Key == Key.Return)
            {
                this.xTrackCountTextBox.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            }
        }

        private void OnLostFocusTrackCountTextBox(object sender, RoutedEventArgs e)
        {
            if (xTrackCountTextBox.Text is null || this.TrackCountString is null) { return; }
            // Copies the text box content into the dependency property so the parse below uses
            // what was typed.
            if (this.TrackCountString != xTrackCountTextBox.Text) { this.TrackCountString = xTrackCountTextBox.Text; }

            bool hasTrackCount = ulong.TryParse(this.TrackCountString, out ulong trackCount);
            // Text that does not parse, such as an empty box, falls back to a count of 1.
            if (!hasTrackCount) { trackCount = defaultTrackCount; }

            this.SetTrackCount(trackCount);

            // A new count can push totals past a limit or back under it, so the enabled kinds are
            // recomputed.
            this.UpdateTrackKindEnabled();
        }

        /// <summary>
        /// Ignores the click when the current text is empty or not a number. A down click from 1
        /// gives 0, which SetTrackCount clamps back to 1; an up click past the limit is clamped
        /// back down.
        /// </summary>
        private void OnClickTrackCountButton(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(this.TrackCountString)) { return; }
            if (!ulong.TryParse(this.TrackCountString, out ulong trackCount)) { return; }

            if (this.xTrackCountUpButton.Equals(sender)) { trackCount++; }
            else if (this.xTrackCountDownButton.Equals(sender)) { trackCount--; }
            else { return; }

            this.SetTrackCount(trackCount);

            this.UpdateTrackKindEnabled();
        }

        private void OnKeyDownPartDurationTextBox(object sender, KeyEventArgs e)
        {
            // エンターで反映
            if (e.Key == Key.Return)
            {
                this.xPartDurationTextBox.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            }
        }

        /// <summary>
        /// Commits typed duration like the count handler; an unparseable value falls back to the
        /// saved default before clamping.
        /// </summary>
        private void OnLostFocusPartDurationTextBox(object sender, RoutedEventArgs e)
        {
            if (xPartDurationTextBox.Text is null || this.PartDurationString is null) { return; }
            if (this.PartDurationString != xPartDurationTextBox.Text) { this.PartDurationString = xPartDurationTextBox.Text; }

            bool hasPartDuration = int.TryParse(this.PartDurationString, out int partDuration);
            if (!hasPartDuration) { partDuration = (int)UserSettings.Instance.DefaultPartDuration; }

            this.SetPartDuration(partDuration);
        }

        /// <summary>
        /// Steps the duration by one and clamps to 0..100, so down from 0 stays at 0 and up from
        /// 100 stays at 100.
        /// </summary>
        private void OnClickPartDurationButton(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(this.PartDurationString)) { return; }
            if (!int.TryParse(this.PartDurationString, out int partDuration)) { return; }

            if (this.xPartDurationUpButton.Equals(sender)) { partDuration++; }
            else if (this.xPartDurationDownButton.Equals(sender)) { partDuration--; }
            else { return; }

            this.SetPartDuration(partDuration);
        }

        /// <summary>
        /// Records the choice in the Last* field of whichever list contains it, so switching kinds
        /// and back restores it. A null selection, such as the one made by choosing audio, is
        /// skipped and keeps the remembered values.
        /// </summary>
        private void OnVoiceBankSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.SelectedVoiceBank is null) { return; }
            if (string.IsNullOrEmpty(this.SelectedVoiceBank.CompID)) { return; }

            if (this.AvailableAiVoiceBanks.Contains(this.SelectedVoiceBank))
            {
                this.LastSelectedAiVoiceBank = this.SelectedVoiceBank;
            }
            else if (this.AvailableVoiceBanks.Contains(this.SelectedVoiceBank))
            {
                this.LastSelectedVoiceBank = this.SelectedVoiceBank;
            }
        }

        /// <summary>
        /// For singer kinds with no bank selected, the dialog closes with a false result and the
        /// callback is not invoked.
        /// </summary>
        private void OnClickCreation(object sender, RoutedEventArgs e)
        {
            var trackType = this.GetTrackType();
            if (trackType == VSMTrackType.Midi ||
                trackType == VSMTrackType.MidiAi)
            {
                var selectedVB = this.SelectedVoiceBank;
                if (selectedVB is null)
                {
                    this.DialogResult = false;
                    return;
                }

                // An out-of-range bank version shows an error message, and execution then
                // continues to the track creation below.
                if (selectedVB.IsVersionTooOld)
                {
                    MessageBoxDeliverer.GeneralError(this, Properties.Resources.MsgBox_Wave_OldVoiceBank_Error ?? "");
                }
                else if (selectedVB.IsVersionTooNew)
                {
                    MessageBoxDeliverer.GeneralError(this, Properties.Resources.MsgBox_Wave_OldEditor_Error ?? "");
                }
            }

            // DefaultPartDurationをUserSettingsに登録
            UserSettings.Instance.RegisterDefaultPartDuration(this.GetPartDuration());

            var param = new MultiTrackAdditionParam()
            {
                TrackType = this.GetTrackType(),
                TrackName = this.TrackName,
                TrackCount = this.GetTrackCount(),
                PartDuration = (ulong)(this.GetTrackType() == VSMTrackType.Audio ? 0 : this.GetPartDuration()),
                VoiceBank = this.SelectedVoiceBank,
            };
            // The caller does the actual track creation; setting DialogResult afterwards closes
            // the dialog with a true result.
            this.AddMultiTrack?.Invoke(this.IsNew, param);
            this.DialogResult = true;
        }

        private void OnClickCancel(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        #endregion

        #region private method

        /// <summary>
        /// Clamps with SafeClamp to the limit for the checked kind, then to the overall limit. With
        /// per-kind maximum 8 and overall maximum 5, an input of 20 becomes 8 and then 5; an input
        /// of 0 becomes minTrackCount, which is 1.
        /// </summary>
        private void SetTrackCount(ulong value)
        {
            ulong trackCount;
            if (this.IsCheckedAudioTrackKind)
            {
                trackCount = value.SafeClamp(minTrackCount, this.MaxAddAudioTrackCount);
            }
            else
            {
                trackCount = value.SafeClamp(minTrackCount, this.MaxAddMidiTrackCount);
            }
            trackCount = trackCount.SafeClamp(minTrackCount, this.MaxAddTrackCount);
            string trackCountValue = trackCount.ToString(CultureInfo.InvariantCulture);

            if (string.IsNullOrEmpty(trackCountValue))
            {
                trackCountValue = defaultTrackCount.ToString(CultureInfo.InvariantCulture);
            }

            this.TrackCountString = trackCountValue;
        }

        /// <summary>
        /// Keeps the duration within 0..100; an input of 150 becomes "100" and -1 becomes "0".
        /// </summary>
        private void SetPartDuration(int value)
        {
            int partDuration = Math.Clamp(value, minPartDuration, maxPartDuration);
            string partDurationValue = partDuration.ToString(CultureInfo.InvariantCulture);

            if (string.IsNullOrEmpty(partDurationValue))
            {
                partDurationValue = UserSettings.Instance.DefaultPartDuration.ToString(CultureInfo.InvariantCulture);
            }

            this.PartDurationString = partDurationValue;
        }

        /// <summary>
        /// Null entries compare as equal, and names compare case-insensitively by ordinal, so
        /// "alpha" sorts before "Beta".
        /// </summary>
        private int CompareVoiceBankName(VoiceBank? voiceBankX, VoiceBank? voiceBankY)
        {
            if (voiceBankX is null || voiceBankY is null) { return 0; }
            return string.Compare(voiceBankX.Name, voiceBankY.Name, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Walks the database manager by index over DNN banks for AI or DSE banks otherwise. It
        /// keeps only non-null banks marked usable in a sequence and sorts them by name. A missing
        /// database manager yields an empty list.
        /// </summary>
        private List<VoiceBank> GetAvailableVoiceBanks(bool isAi)
        {
            DatabaseManager? dbManager = App.DatabaseManager;
            if (dbManager is null) { return new List<VoiceBank>(); }

            List<VoiceBank> voiceBanks = new();

            ulong voiceBankCount = isAi ? dbManager.NumAiVoiceBanks : dbManager.NumVoiceBanks;
            var voiceBankType = isAi ? VDMVoiceBankType.Dnn : VDMVoiceBankType.Dse;
            for (ulong i = 0; i < voiceBankCount; i++)
            {
                VoiceBank? voiceBank = dbManager.GetVoiceBankByIndex(i, voiceBankType);
                if (voiceBank is not null)
                {
                    if (voiceBank.IsAvailableInSequence)
                    {
                        voiceBanks.Add(voiceBank);
                    }
                }
            }

            voiceBanks.Sort(CompareVoiceBankName);

            return voiceBanks;
        }

        /// <summary>
        /// The checked kind decides the track type; if neither AI nor MIDI is checked, the type is
        /// Audio.
        /// </summary>
        private VSMTrackType GetTrackType()
        {
            if (this.xAiTrackButton.IsChecked.GetValueOrDefault())
            {
                return VSMTrackType.MidiAi;
            }
            else if (this.xMidiTrackButton.IsChecked.GetValueOrDefault())
            {
                return VSMTrackType.Midi;
            }
            else
            {
                return VSMTrackType.Audio;
            }
        }

        /// <summary>
        /// Returns 1 when the count text does not parse.
        /// </summary>
        private ulong GetTrackCount()
        {
            if (!ulong.TryParse(this.TrackCountString, out ulong trackCount))
            {
                return defaultTrackCount;
            }

            return Math.Max(trackCount, 0UL);
        }

        /// <summary>
        /// Parses the duration as ulong and returns the saved default when parsing fails.
        /// </summary>
        private ulong GetPartDuration()
        {
            if (!ulong.TryParse(this.PartDurationString, out ulong partDuration))
            {
                return UserSettings.Instance.DefaultPartDuration;
            }

            return Math.Max(partDuration, (ulong)minPartDuration);
        }

        #endregion
    }
}
