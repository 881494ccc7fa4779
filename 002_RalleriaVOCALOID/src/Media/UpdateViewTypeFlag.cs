namespace Ralleria.VOCALOID.Media
{
  /// <summary>
  /// 再描画する領域を示します。
  /// </summary>
  public enum UpdateViewTypeFlag
  {
    /// <summary>
    /// 期待外要素
    /// </summary>
    Null         = 0,
    /// <summary>
    /// MediaViewの全体的な表示方法。
    /// </summary>
    InitializeMediaView = 1,
    /// <summary>
    /// 一覧。
    /// </summary>
    MediaList = 2,
    /// <summary>
    /// ModelChangedNotifyEventによって発生した再描画。
    /// </summary>
    ModelChanged = 3,
    /// <summary>
    /// シーケンス(楽譜)の入替え。
    /// </summary>
    SequenceChanged = 4
  }
}
