namespace Ralleria.VOCALOID.MusicalEditor
{
    /// <summary>
    /// 音程線の元にするスコアがどこから来たか（スコアの RawState に入れ、State で読み出す値）。
    /// </summary>
    public enum RawState
    {
        /// <summary>編集中のスコアリスト</summary>
        EditingScoreList = 0,
        /// <summary>レンダリングを終えたスコアファイル</summary>
        DefinitiveScoreFile = 1,
        /// <summary>レンダリング中の暫定スコア</summary>
        InterimScore = 2,
    }

    /// <summary>
    /// 暫定スコアを組み立てる各スコアリストの時間軸（RawState と重ならない値）。
    /// </summary>
    public enum TimelineType
    {
        /// <summary>時刻（ミリ秒）で並んだレンダリング中のスコア</summary>
        MILLISECOND = 3,
        /// <summary>拍で並んだ保持中のスコア</summary>
        BEAT = 4,
    }
}
