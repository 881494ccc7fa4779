/*
 * Toggles the global mute through the mixer view model, reading the current state from the header
 * buttons' check states, and reports the command to analytics after a change. It is available
 * whenever the track editor view model exists.
 */
using Ralleria.VOCALOID.Analytics;

namespace Ralleria.VOCALOID
{
    /// <summary>
    /// ToggleGlobalMuteコマンド
    /// </summary>
    public class ToggleGlobalMuteCommand : DelegateCommand
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ToggleGlobalMuteCommand()
        {
            Set(CanExecuteBody, ExecuteBody);
        }

        /// <summary>
        /// CanExecute本体処理。
        /// </summary>
        private bool CanExecuteBody(object? parameter)
        {
            return TrackEditorVM is not null;
        }

        /// <summary>
        /// 本体処理
        /// </summary>
        private void ExecuteBody(
            object? parameter)
        {
            // A null IsChecked on either button fails the bool pattern, so the command returns
            // without acting.
            if (!(TrackEditorVM is TrackEditor.TrackEditorViewModel trackEditorVM &&
                MixerVM is Mixer.MixerViewModel mixerVM &&
                TrackEditorDiv?.xRulerHeaderView is TrackEditor.RulerHeaderView rulerHeaderView &&
                rulerHeaderView.xGlobalSoloButton?.IsChecked is bool isGlobalSolo &&
                rulerHeaderView.xGlobalMuteButton?.IsChecked is bool isGlobalMute))
                return;
            // Mute is not toggled while its button is disabled or global solo is on, and analytics
            // is sent only when the toggle happens.
            if (trackEditorVM.IsEnabledGlobalMuteButton == false || isGlobalSolo == true)
            {
                return;
            }
            mixerVM.SetGlobalMute(!isGlobalMute, isGlobalSolo);

            AnalyticsController.Instance.SendExecuteCommand(CommandLibrary.ToggleGlobalMuteCommand.Name);
        }
    }
}
