using System;
using System.Windows;
using Ralleria.VOCALOID.AudioEffect;
using Ralleria.VOCALOID.VSM;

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
            // Nothing happens without a selector, or when the main window is not a MainWindow.
            if (selector == null || Application.Current?.MainWindow is not MainWindow mainWindow)
            {
                return;
            }
            // After the first call this returns the same window, so the window is wired only once.
            AudioEffectWindow window = mainWindow.CreateAudioEffectWindow();
            // 表示中の対象をもう一度押したときも、押下で外れたエフェクトボタンを戻すため伝え直す
            if (window._vm.EqualsCurrentSelector(selector))
            {
                AudioEffectSelectorDidChange(selector);
            }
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
            WaveEditorVM?.DoUpdateView(this, WaveEditor.UpdateViewTypeFlag.AudioEffectSelectorChanged, null, selector);
        }

        /// <summary>
        /// 音量フェーダー(位置 0～1、1 で +6dB)が動いたとき、トラック(null ならマスター)の音量に書き込みます。
        /// saveHistory が偽(ドラッグ中)なら値を書くだけで、真になったときにまとめて履歴付きで確定します。
        /// 音量の自動化が複数点あるトラックは編集しません。
        /// </summary>
        public void VolumeControlValueDidChange(WIVSMTrack track, double value, bool saveHistory)
        {
            if (VSMSequence is not WIVSMSequence sequence)
            {
                return;
            }
            // 0.1dB 単位の整数
            int volume = (int)Math.Round(Common.CalcDB(1.0 - value) * 10.0, MidpointRounding.AwayFromZero);
            // The value is clamped to the range the volume object accepts before anything is
            // written.
            volume = Math.Clamp(volume, WIVSMVolume.MinValue, WIVSMVolume.MaxValue);

            if (track is null)
            {
                // The edit is dropped when the master volume cannot be edited here (several
                // automation points).
                if (!sequence.IsEditableMasterVolume)
                {
                    return;
                }
                // With no point yet, one is inserted at tick zero. Otherwise only the first point
                // changes, and only when its value differs.
                if (sequence.NumMasterVolumes == 0)
                {
                    sequence.InsertMasterVolume(VSMRelTick.Zero, volume);
                }
                else if (sequence.GetMasterVolume(0) is WIVSMMasterVolume masterVolume && masterVolume.Value != volume)
                {
                    masterVolume.Value = volume;
                }
            }
            else
            {
                if (!track.IsEditableVolume)
                {
                    return;
                }
                if (track.NumVolumes == 0)
                {
                    track.InsertVolume(VSMRelTick.Zero, volume);
                }
                else if (track.GetVolume(0) is WIVSMTrackVolume trackVolume && trackVolume.Value != volume)
                {
                    trackVolume.Value = volume;
                }
            }

            if (saveHistory)
            {
                // The scope has an empty body; creating and disposing the transaction is the whole
                // step. It runs after the values above have been written.
                using var trans = new Transaction(sequence);
            }
            else
            {
                // ドラッグ中の値は、もう一方(ミキサー/トラックヘッダー)にも EditedTrackControl で見せる
                object point = track is null ? sequence.GetMasterVolume(0) : track.GetVolume(0);
                UpdateViewModel(UpdateViewModelKind.EditedTrackControl, new UpdateObserverNotifyEventArgs(VSMNotifyType.DidUpdateValue,
                    track is null ? typeof(WIVSMMasterVolume) : typeof(WIVSMTrackVolume), new List<object> { point }));
            }
        }

        /// <summary>
        /// パンフェーダー(-64～64)が動いたとき、トラックのパンに書き込みます。saveHistory は音量と同じです。
        /// </summary>
        public void PanpotControlValueDidChange(WIVSMTrack track, int value, bool saveHistory)
        {
            // Unlike volume, a null track is rejected here, so the master has no pan path.
            if (VSMSequence is not WIVSMSequence sequence || track is null || !track.IsEditablePanpot)
            {
                return;
            }
            // A value outside -64..64 is clamped rather than rejected.
            int panpot = Math.Clamp(value, WIVSMPanpot.MinValue, WIVSMPanpot.MaxValue);
            if (track.NumPanpots == 0)
            {
                track.InsertPanpot(VSMRelTick.Zero, panpot);
            }
            else if (track.GetPanpot(0) is WIVSMPanpot trackPanpot && trackPanpot.Value != panpot)
            {
                trackPanpot.Value = panpot;
            }

            if (saveHistory)
            {
                using var trans = new Transaction(sequence);
            }
            else
            {
                // Drag-time values reach the other views the same way as for volume.
                UpdateViewModel(UpdateViewModelKind.EditedTrackControl, new UpdateObserverNotifyEventArgs(VSMNotifyType.DidUpdateValue,
                    typeof(WIVSMPanpot), new List<object> { track.GetPanpot(0) }));
            }
        }
    }
}
