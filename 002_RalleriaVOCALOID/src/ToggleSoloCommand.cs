/*
 * Toggles solo on the sequence's active track through the mixer view model. The command is
 * available whenever an active track exists, but it acts only when that track is a WIVSMTrack and
 * a MixerViewModel is present.
 */
using Ralleria.VOCALOID.Mixer;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID
{
    /// <summary>
    /// ToggleSoloコマンド。
    /// </summary>
    public class ToggleSoloCommand : DelegateCommand
    {
        /// <summary>
        /// コンストラクタ。
        /// </summary>
        public ToggleSoloCommand()
        {
            Set(CanExecuteBody, ExecuteBody);
        }

        /// <summary>
        /// CanExecute本体処理。
        /// </summary>
        private bool CanExecuteBody(object? parameter)
        {
            return Sequence?.ActiveTrack is not null;
        }

        /// <summary>
        /// 本体処理。
        /// </summary>
        private void ExecuteBody(
            object? parameter)
        {
            if (!(Sequence?.ActiveTrack is WIVSMTrack activeTrack &&
                MixerVM is MixerViewModel mixerVM ))
                return;

            mixerVM.ToggleSolo(activeTrack);
        }
    }
}
