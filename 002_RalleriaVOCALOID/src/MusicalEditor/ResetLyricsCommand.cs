/*
 * Resets lyrics through the view model and is enabled only while the active track has a selected
 * note. Unlike the dialog commands, it sends no analytics report.
 */
using Ralleria.VOCALOID.Analytics;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.MusicalEditor

{
    /// <summary>
    /// 歌詞のリセットを行うコマンドを実装したクラスです。
    /// </summary>
    public class ResetLyricsCommand : DelegateCommand
    {
        public ResetLyricsCommand()
        {
            Set(CanExecuteBody, ExecuteBody);
        }

        private bool CanExecuteBody(object parameter)
        {
            return MusicalEditorVM?.ActiveTrack?.HasSelectedNote == true;
        }

        private void ExecuteBody(object parameter)
        {
            MusicalEditorVM?.ResetLyrics();
        }
    }
}
