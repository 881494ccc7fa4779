using System.Windows;
using Ralleria.VOCALOID.AudioEffect;

namespace Ralleria.VOCALOID
{
    /// <summary>
    /// メインのビューモデルのうち、ミキサーとオーディオエフェクト画面の部分です。
    /// </summary>
    public partial class MainViewModel
    {
        /// <summary>
        /// オーディオエフェクト画面を開き、selector(マスター=WIVSMSequence、トラック=WIVSMTrack、パート=WIVSMPart)の
        /// エフェクトを表示します。
        /// </summary>
        public void ShowAudioEffectWindow(object selector)
        {
            if (selector == null || Application.Current?.MainWindow is not MainWindow mainWindow)
            {
                return;
            }
            AudioEffectWindow window = mainWindow.CreateAudioEffectWindow();
            window._vm.AudioEffectSelector = selector;
            if (!window.IsVisible)
            {
                window.Show();
            }
            window.Activate();
        }

        /// <summary>
        /// オーディオエフェクト画面の表示対象が変わったことを各区画に伝えます(エフェクトボタンの押下状態)。
        /// </summary>
        public void AudioEffectSelectorDidChange(object selector)
        {
            if (Application.Current?.MainWindow is not MainWindow mainWindow)
            {
                return;
            }
            (mainWindow.xMixerDiv?.DataContext as Mixer.MixerViewModel)?.DoUpdateView(this, Mixer.UpdateViewTypeFlag.AudioEffectSelectorChanged, null, selector);
            (mainWindow.xTrackEditorDiv?.DataContext as TrackEditor.TrackEditorViewModel)?.DoUpdateView(this, TrackEditor.UpdateViewTypeFlag.AudioEffectSelectorChanged, null, selector);
            MusicalEditorVM?.DoUpdateView(this, MusicalEditor.UpdateViewTypeFlag.AudioEffectSelectorChanged, null, selector);
        }
    }
}
