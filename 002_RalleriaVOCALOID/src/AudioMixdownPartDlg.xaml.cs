/*
 * A modal dialog that edits mixdown options for a single part. On load it copies the saved part
 * settings from UserSettings.Instance into the MixdownOption object supplied by the caller and
 * attaches Part. It then binds each option control directly to that object, so edits are written
 * into it. Both buttons save the object back to the user settings, and only OK sets DialogResult.
 * MixdownOption and Part must be supplied through an initializer, because they are null otherwise.
 */
using System.Collections.Generic;
using System.Windows;

using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID {
    /// <summary>
    /// AudioMixdownPartDlg.xaml の相互作用ロジック
    /// </summary>
    public partial class AudioMixdownPartDlg : ModalDialogBase {
        public AudioMixdownPartDlg() {
            InitializeComponent();
            Icon = Assets.Icon;
        }

        /// <summary>
        /// 選択可能なサンプルレートのリスト
        /// </summary>
        public List<MixdownSampleRate> SampleRateList {
            get;
        } = MixdownSampleRateUtil.SampleRateList;

        /// <summary>
        /// 選択可能なビットデプスのリスト
        /// </summary>
        public List<MixdownBitDepth> BitDepthList {
            get;
        } = MixdownBitDepthUtil.BitDepthList;

        /// <summary>
        /// 選択可能なチャンネルのリスト
        /// </summary>
        public List<ChannelType> ChannelList {
            get;
        } = ChannelTypeUtil.ChannelTypeList;

        /// <summary>
        /// ミキシングのオプション情報
        /// </summary>
        public MixdownOption MixdownOption { get; init; } = null!;
        public WIVSMPart Part { get; init; } = null!;

        private void OnAudioMixdownPartDlgLoaded(object sender, RoutedEventArgs e) {
            // Unsubscribing keeps the settings copy to a single run.
            Loaded -= OnAudioMixdownPartDlgLoaded;

            // ユーザー設定の取得
            var config = UserSettings.Instance;
            // The caller's MixdownOption is overwritten here, so any values it held before loading
            // are replaced by the saved ones.
            MixdownOption.SampleRate = config.AudioMixdownPartSampleRate;
            MixdownOption.BitDepth = config.AudioMixdownPartBitDepth;
            MixdownOption.Channel = config.AudioMixdownPartChannel;
            MixdownOption.IsAudioEffectBypass = config.AudioMixdownPartEffectBypass;
            MixdownOption.OpenExplorer = config.AudioMixdownPartOpenExplorer;
            MixdownOption.Part = Part;

            // DataContextを固定していく
            xSampleRateComboBox.DataContext = MixdownOption;
            xBitDepthComboBox.DataContext = MixdownOption;
            xChannelComboBox.DataContext = MixdownOption;
            xIsBypassCheckBox.DataContext = MixdownOption;
            xOpenExplorerCheckBox.DataContext = MixdownOption;
        }

        private void SaveUserSettings() {
            UserSettings.Instance.RegisterAudioMixdownPartOption(MixdownOption);
        }

        private void OnClickedAudioMixdownPartOK(object sender, RoutedEventArgs e) {
            // Saving still runs within this handler after DialogResult is set.
            DialogResult = true;
            SaveUserSettings();
        }

        private void OnClickedAudioMixdownPartCancel(object sender, RoutedEventArgs e) {
            // Cancel also saves, and because the controls are bound to MixdownOption, any edits
            // made before cancelling are stored as well.
            SaveUserSettings();
        }
    }
}
