/*
 * Opens the project settings dialog and, unless it is cancelled, applies its main tuning to the
 * sequence inside a transaction. CanExecuteBody keeps the command unavailable during playback and
 * until the sequence has finished rendering and the audio player has finished its request.
 */
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID
{
    /// <summary>
    /// ProjectSetting コマンド
    /// </summary>
    public class ProjectSettingCommand : DelegateCommand
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ProjectSettingCommand()
        {
            Set(CanExecuteBody, ExecuteBody);
        }

        /// <summary>
        /// CanExecute 本体処理
        /// </summary>
        private bool CanExecuteBody(object? parameter)
        {
            AudioPlayer? audioPlayer = App.AudioPlayer;
            WIVSMSequence? sequence = VSMSequence;

            if (audioPlayer is null || sequence is null)
                return false;

            if (audioPlayer.IsPlaying)
                return false;

            if (!sequence.IsFinishedRendering || !audioPlayer.IsFinishedRequest)
                return false;

            return true;
        }

        /// <summary>
        /// 本体処理
        /// </summary>
        private void ExecuteBody(
            object? parameter)
        {
            if (!(MainWindow is MainWindow mainWindow &&
                VSMSequence is WIVSMSequence sequence &&
                MainVM is MainViewModel mainVM))
                return;

            mainVM.ClearTemporarySettings();

            var dlg = new ProjectSettingDlg()
            {
                Owner = mainWindow,
                DataContext = mainVM,
            };

            var ret = dlg.ShowDialog();
            // Only a false dialog result stops here; otherwise the tuning is applied.
            if (ret == false)
                return;

            // The using declaration disposes the transaction when the method ends, after Result
            // has taken SetMainTuning's return value.
            using var trans = new Transaction(sequence);
            trans.Result = sequence.SetMainTuning(dlg.MainTuning);
        }
    }
}
