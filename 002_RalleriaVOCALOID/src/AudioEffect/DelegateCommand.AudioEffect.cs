using System.Windows;
using Ralleria.VOCALOID.AudioEffect;
using Ralleria.VOCALOID.Mixer;

namespace Ralleria.VOCALOID
{
    /// <summary>
    /// コマンドの基底クラスのうち、ミキサーとオーディオエフェクトのコマンドが使う部分です。
    /// </summary>
    public partial class DelegateCommand
    {
        /// <summary>
        /// オーディオエフェクト画面のビューモデル。画面をまだ開いていないときは null。
        /// </summary>
        protected static AudioEffectViewModel AudioEffectVM =>
            (Application.Current?.MainWindow as MainWindow)?.AudioEffectWindow?.xAudioEffectView._vm;

        /// <summary>
        /// ミキサー区画のビューモデル。メインウィンドウが無いときは null。
        /// </summary>
        protected static MixerViewModel MixerVM =>
            (Application.Current?.MainWindow as MainWindow)?.xMixerDiv?.DataContext as MixerViewModel;
    }
}
