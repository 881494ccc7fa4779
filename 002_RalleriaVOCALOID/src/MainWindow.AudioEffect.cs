using Ralleria.VOCALOID.AudioEffect;

namespace Ralleria.VOCALOID
{
    /// <summary>
    /// エフェクトの窓 (マスター、トラック、パートのエフェクトを編集する)。
    /// </summary>
    public partial class MainWindow
    {
        /// <summary>
        /// エフェクトの窓。初めて開くときに作り、閉じても隠すだけで使い回します。
        /// </summary>
        public AudioEffectWindow AudioEffectWindow { get; private set; }

        /// <summary>
        /// selector (WIVSMSequence、WIVSMTrack、WIVSMPart) のエフェクトを窓に出します。
        /// </summary>
        public void ShowAudioEffectWindow(object selector)
        {
            AudioEffectWindow ??= new AudioEffectWindow { Owner = this };
            AudioEffectWindow._vm.AudioEffectSelector = selector;
            AudioEffectWindow.Show();
            AudioEffectWindow.Activate();
        }
    }

    public partial class MainViewModel
    {
        /// <summary>
        /// マスター (シーケンス)、トラック、パートのエフェクトを窓に出します。
        /// </summary>
        public void ShowAudioEffectWindow(object selector) => MainWindow?.ShowAudioEffectWindow(selector);
    }

    public partial class DelegateCommand
    {
        protected static AudioEffectViewModel AudioEffectVM => MainVM?.MainWindow?.AudioEffectWindow?.xAudioEffectView?._vm;
    }
}
