using System.Windows;
using Ralleria.VOCALOID.AudioEffect;
using Ralleria.VOCALOID.Mixer;

namespace Ralleria.VOCALOID
{
    /// <summary>
    /// 主ウィンドウのミキサー区画とオーディオエフェクト画面
    /// </summary>
    public partial class MainWindow
    {
        /// <summary>
        /// 下のゾーンのミキサー区画
        /// </summary>
        public MixerDivision xMixerDiv { get; private set; }

        /// <summary>
        /// オーディオエフェクト画面(一度開いたら閉じずに隠す)
        /// </summary>
        public AudioEffectWindow AudioEffectWindow { get; private set; }

        partial void CreateMixerDivision()
        {
            xMixerDiv = new MixerDivision();
            // The division is connected to the main view model before it is placed in the host.
            xMixerDiv._vm.ConnectUpdateViewModel(_vm);
            xMixerHost.Content = xMixerDiv;
            // The performance meter uses the level-meter timer, so it refreshes every 50 ms.
            AddRefreshLevelMeterEventHandler(OnRefreshPerformanceMeter);
        }

        /// <summary>
        /// ツールバーのパフォーマンスメーターを音声エンジンの負荷で更新します(レベルメーターと同じ周期)。
        /// </summary>
        private void OnRefreshPerformanceMeter()
        {
            // The toolbar may not exist yet, and without a player there is no engine load to read.
            if (App.AudioPlayer == null || xToolbar == null)
            {
                return;
            }
            xToolbar.xPerformanecMeterView.LevelMeterValue = VAE.VEAudioEngine.GetPerformanceMeterValue();
        }

        /// <summary>
        /// オーディオエフェクト画面を作る(まだ無いとき)。ミキサーとウェーブエディタからのエフェクト更新通知を画面へつなぐ
        /// </summary>
        internal AudioEffectWindow CreateAudioEffectWindow()
        {
            // Only one window is ever created, so the event subscription below is made once.
            if (AudioEffectWindow != null)
            {
                return AudioEffectWindow;
            }
            // Owner keeps the window above the main window and closes it together with the main
            // window.
            var window = new AudioEffectWindow { Owner = this };
            AudioEffectViewModel effectVM = window.xAudioEffectView._vm;
            xMixerDiv._vm.UpdateAudioEffect += effectVM.UpdateAudioEffect;
            // 開いた時点のシーケンスとオブザーバーにつなぐ
            effectVM.UpdateAudioEffect(UpdateAudioEffectKind.UpdateObserver);
            effectVM.UpdateAudioEffect(UpdateAudioEffectKind.Sequence, _vm.VSMSequence);
            // The window is stored only after it is fully wired.
            AudioEffectWindow = window;
            return window;
        }
    }
}
