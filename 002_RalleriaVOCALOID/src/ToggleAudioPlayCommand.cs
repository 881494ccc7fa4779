namespace Ralleria.VOCALOID
{
    /// <summary>
    /// ToggleAudioPlay コマンド
    /// </summary>
    public class ToggleAudioPlayCommand : DelegateCommand
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ToggleAudioPlayCommand()
        {
            Set(CanExecuteBody, ExecuteBody);
        }

        /// <summary>
        /// CanExecute 本体処理
        /// </summary>
        private bool CanExecuteBody(object? parameter)
        {
            // CanExecute does not check MainVM, so ExecuteBody may still do nothing.
            return VSMSequence is not null && App.AudioPlayer is not null;
        }

        /// <summary>
        /// 本体処理
        /// </summary>
        private void ExecuteBody(
            object? parameter)
        {
            if (!(App.AudioPlayer is AudioPlayer audioPlayer &&
                MainVM is MainViewModel mainVM ))
                return;

            // The command parameter is passed through to both start and stop. Stop returns to the
            // start position as the preferences say (the ARA setting outside the standalone start).
            if( audioPlayer.IsPlaying )
                mainVM.StopPlay( parameter, audioPlayer.ConnectMode == VAE.VEConnectMode.StandAlone ? UserSettings.Instance.ReturnToStart : UserSettings.Instance.ReturnToStartARA );
            else
                mainVM.StartPlay( parameter );
        }
    }
}
