/*
 * A modal dialog that gathers audio mixdown settings: master track or multi-track output, sample
 * rate, bit depth, channel, effect bypass, opening Explorer, and which tracks to include. On load
 * it restores every value from UserSettings.Instance and only then sets each control's
 * DataContext, so the bound controls show the restored values. Channel is a dependency property
 * whose change callback copies the value into ChannelForMultiTrack while multi-track is chosen.
 * Master mode forces Stereo without losing the remembered multi-track channel. OK and Cancel both
 * save settings, and OK sets DialogResult only in master mode or when at least one track is
 * selected.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Ralleria.VOCALOID {
    /// <summary>
    /// AudioMixdownDlg.xaml の相互作用ロジック
    /// </summary>
    public partial class AudioMixdownDlg : ModalDialogBase {
        public AudioMixdownDlg() {
            InitializeComponent();
            Icon = Assets.Icon;
        }

        /// <summary>
        /// ミキシングをするタイプを獲得できるプロパティ
        /// </summary>
        public AudioMixdownType AudioMixdownType { get; private set; }

        /// <summary>
        /// 全てのトラックが選択されているか否か
        /// </summary>
        public bool IsAllTrackSelectionChecked => xAllTrackSelectionCheckBox.IsChecked.GetValueOrDefault();

        /// <summary>
        /// 選択されていないトラックのインデックスを抽出したリスト
        /// </summary>
        private List<int> UnselectedTrackIndices => TrackInfoForListView
            .Where(x => !x.IsSelected)
            .Select(x => x.TrackIndex)
            .ToList();

        /// <summary>
        /// 選択可能なサンプルレートのリスト
        /// </summary>
        public List<MixdownSampleRate> SampleRateList { get; } = MixdownSampleRateUtil.SampleRateList;
        /// <summary>
        /// 選択可能なビットデプスのリスト
        /// </summary>
        public List<MixdownBitDepth> BitDepthList { get; } = MixdownBitDepthUtil.BitDepthList;
        /// <summary>
        /// 選択可能なチャンネルのリスト
        /// </summary>
        public List<ChannelType> ChannelList { get; } = ChannelTypeUtil.ChannelTypeList;
        /// <summary>
        /// ListViewのItemSourceへ与えるトラック情報リスト
        /// </summary>
        public List<AudioMixdownTrackInfo> TrackInfoForListView { get; init; } = null!;

        /// <summary>
        /// Channelの依存関係プロパティ
        /// 一部のコンポーネントがListener経由でこの値を使用するので依存関係プロパティにして通知を行う必要がある。
        /// </summary>
        private static readonly DependencyProperty ChannelProperty = DependencyProperty.Register(
            nameof(Channel),
            typeof(ChannelType),
            typeof(AudioMixdownDlg),
            new PropertyMetadata(ChannelType.Stereo, (d, e) => {
                if (d is not AudioMixdownDlg self) {
                    return;
                }

                ChannelType option = (ChannelType)e.NewValue;

                // In master mode Channel is forced to Stereo, so it is not remembered. For
                // example, with multi-track on Mono, switching to master sets Channel to Stereo
                // while ChannelForMultiTrack keeps Mono, and switching back restores Mono.
                if (!self.IsMasterTrackChecked) {
                    self.ChannelForMultiTrack = option;
                }
            }));

        /// <summary>
        /// オプション情報（依存関係プロパティ）
        /// </summary>
        public ChannelType Channel {
            get => (ChannelType)GetValue(ChannelProperty);
            set => SetValue(ChannelProperty, value);
        }

        /// <summary>
        /// オプション情報
        /// </summary>
        public MixdownSampleRate SampleRate { get; set; }
        public MixdownBitDepth BitDepth { get; set; }
        /// <summary>
        /// マルチトラック選択時、選択されたチャンネル情報を記憶しておくためのプロパティ
        /// （マスタートラック用ではないので注意）
        /// </summary>
        private ChannelType ChannelForMultiTrack { get; set; }
        public bool IsAudioEffectBypass { get; set; }

        public bool OpenExplorer { get; set; }

        /// <summary>
        /// プレイヤー用のミキシングオプション
        /// </summary>
        public MixdownOption MixdownOptionForPlayer => new() {
            SampleRate = SampleRate,
            BitDepth = BitDepth,
            Channel = Channel,
            IsAudioEffectBypass = IsAudioEffectBypass,
            OpenExplorer = OpenExplorer
        };

        /// <summary>
        /// ユーザー設定用のミキシングオプション
        /// </summary>
        public MixdownOption MixdownOptionForUserSetting => new() {
            SampleRate = SampleRate,
            BitDepth = BitDepth,
            Channel = ChannelForMultiTrack,
            IsAudioEffectBypass = IsAudioEffectBypass,
            OpenExplorer = OpenExplorer
        };

        /// <summary>
        /// マスタートラックの無効化チェックフラグ取得用プロパティ
        /// </summary>
        private bool IsMasterTrackChecked {
            // An indeterminate (null) IsChecked counts as multi-track.
            get => xRBMasterTrack.IsChecked.GetValueOrDefault();
            set {
                // Both buttons are set so that exactly one of the two modes shows as checked.
                xRBMasterTrack.IsChecked = value;
                xRBMultiTrack.IsChecked = !value;
            }
        }

        private void OnAudioMixdownDlgLoaded(object sender, RoutedEventArgs e) {
            // Unsubscribing keeps the restore to a single run, so a later Loaded cannot reapply
            // saved values over the user's edits.
            Loaded -= OnAudioMixdownDlgLoaded;

            // ユーザー設定の取得
            var config = UserSettings.Instance;
            AudioMixdownType = config.AudioMixdownType;
            // This must run before the Channel assignment below, which reads IsMasterTrackChecked.
            IsMasterTrackChecked = AudioMixdownType == AudioMixdownType.MasterTrack;

            xAllTrackSelectionCheckBox.IsChecked = config.AudioMixdownIsAllTrackChecked;
            SampleRate = config.AudioMixdownTrackSampleRate;
            BitDepth = config.AudioMixdownTrackBitDepth;
            IsAudioEffectBypass = config.AudioMixdownTrackEffectBypass;
            OpenExplorer = config.AudioMixdownTrackOpenExplorer;
            // This is set before Channel because Channel is derived from it in multi-track mode;
            // otherwise the default value would be copied back by the change callback.
            ChannelForMultiTrack = config.AudioMixdownTrackChannel;

            // Channelの依存関係プロパティに設定することで、UIも反映し
            // ビューモデルの同名プロパティの変更にも反応するようにする。
            Channel = IsMasterTrackChecked ? ChannelType.Stereo : ChannelForMultiTrack;

            // DataContextを確定していく (設定を読んだ後なので、コントロールは読んだ値を映す)
            xAllTrackSelectionCheckBox.DataContext = this;
            xSampleRateComboBox.DataContext = this;
            xBitDepthComboBox.DataContext = this;
            xChannelComboBox.DataContext = this;
            xIsBypassCheckBox.DataContext = this;
            xOpenExplorerCheckBox.DataContext = this;

            // 選択されていないトラックを反映
            var unselectedTrackIndices = config.AudioMixdownUnselectedTrackIndices;
            // Tracks are matched by TrackIndex. Saved indices with no matching track are ignored,
            // and tracks not in the saved list keep the IsSelected value they were given.
            foreach (var info in TrackInfoForListView)
                if (unselectedTrackIndices.Contains(info.TrackIndex))
                    info.IsSelected = false;

            xTrackListView.ItemsSource = TrackInfoForListView;
            // The OK button's state is computed from the restored selection and mode.
            UpdateOKButton();
        }

        private void UpdateOKButton() {
            if (IsMasterTrackChecked) {
                // マスタートラック指定の場合は、常に押下可

                xOKButton.IsEnabled = true;
            } else {
                // マルチトラック指定の場合は、少なくとも1つのトラックが選択されていなければ押下不可

                xOKButton.IsEnabled = TrackInfoForListView.FirstOrDefault(info => info.IsSelected) != null;
            }
        }

        /// <summary>
        /// MixdownOptionForUserSetting carries ChannelForMultiTrack rather than Channel, so the
        /// Stereo forced by master mode is never saved as the multi-track channel.
        /// </summary>
        private void SaveUserSettings() {
            // ダイアログが閉じられた場合、設定により依存関係プロパティのChannelがMasterにより書き換えられるため、
            // マルチトラック選択中は、ダイアログから取得した情報をユーザー情報として記録する。
            UserSettings.Instance.RegisterAudioMixdownTrackOption(
                AudioMixdownType,
                IsAllTrackSelectionChecked,
                UnselectedTrackIndices,
                MixdownOptionForUserSetting);
        }

        private void OnClickedAudioMixdownOK(object sender, RoutedEventArgs e) {
            // The type is recomputed from the radio buttons, so the saved type and the type
            // exposed afterwards reflect the final choice.
            AudioMixdownType = IsMasterTrackChecked ? AudioMixdownType.MasterTrack : AudioMixdownType.MultiTrack;
            // Settings are saved before the selection check, so they are stored even when the
            // dialog stays open.
            SaveUserSettings();

            if (IsMasterTrackChecked) {
                // マスタートラック指定の場合は、無条件で選択

                DialogResult = true;
            } else {
                // マルチトラック指定の場合は、少なくとも1つのトラックが選択されていなければならない

                if (TrackInfoForListView.FirstOrDefault(x => x.IsSelected) != null) {
                    // With no track selected, DialogResult stays unset and the dialog remains
                    // open. UpdateOKButton normally disables OK in this case.
                    DialogResult = true;
                }
            }
        }

        private void OnClickedAudioMixdownCancel(object sender, RoutedEventArgs e) {
            // Cancel records the current mode and options just as OK does, but leaves DialogResult
            // unset.
            AudioMixdownType = IsMasterTrackChecked ? AudioMixdownType.MasterTrack : AudioMixdownType.MultiTrack;
            SaveUserSettings();
        }

        private void ListBoxPreviewMouseDownToSelectHandler(object sender, MouseButtonEventArgs e) {
            // Only presses on list items whose content is a track info toggle anything.
            if (sender is not ListViewItem { Content: AudioMixdownTrackInfo info }) {
                return;
            }

            info.IsSelected = !info.IsSelected;
            // Refreshing redraws the items so the toggled IsSelected shows in the list.
            xTrackListView.Items.Refresh();
            UpdateOKButton();

            // Marking the press handled stops the ListView's own selection handling from acting on
            // the same press, so a click only toggles inclusion.
            e.Handled = true;
        }

        private void OnSelectAllTracks(object sender, RoutedEventArgs e) {
            // Every track is marked, then the list and the OK button are updated as in the
            // per-item toggle.
            foreach (var info in TrackInfoForListView) {
                info.IsSelected = true;
            }
            xTrackListView.Items.Refresh();
            UpdateOKButton();
        }

        private void OnDeselectAllTracks(object sender, RoutedEventArgs e) {
            // After this, multi-track mode has no selection, so UpdateOKButton disables OK.
            foreach (var info in TrackInfoForListView) {
                info.IsSelected = false;
            }
            xTrackListView.Items.Refresh();
            UpdateOKButton();
        }

        private void OnCheckedRadioButton(object sender, RoutedEventArgs e) {
            // The channel choice is disabled in master mode because that mode always uses Stereo.
            xChannelComboBox.IsEnabled = !IsMasterTrackChecked;

            // オプション情報の整合性チェック
            Channel = IsMasterTrackChecked ? ChannelType.Stereo : ChannelForMultiTrack;
            UpdateOKButton();
        }
    }
}
