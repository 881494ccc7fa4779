namespace Ralleria.VOCALOID {
    /// <summary>
    /// 再生ヘッドの時刻の編集コマンド。ツールバーの再生位置の入力欄を開きます (欄をダブルクリックしたときと同じ)。
    /// </summary>
    public class BeginEditSongPositionCommand : DelegateCommand {

        public BeginEditSongPositionCommand() {
            Set(parameter => VSMSequence != null, parameter => MainWindow?.xToolbar?.BeginEditTextBox(TrackToolbarView.Kind.SongPosition));
        }
    }
}
