namespace Ralleria.VOCALOID.Analytics
{
    /// <summary>
    /// 記録するイベントの名前
    /// </summary>
    public enum TrackedEventKind
    {
        /// <summary>
        /// This is the only kind, so every ITrackedEvent currently reports it through Kind.
        /// </summary>
        ChangeStylePreset,
    }

    /// <summary>
    /// スタイル切り替えが発生した事実を伝えるインターフェース
    /// </summary>
    public interface ITrackedEvent
    {
        /// <summary>
        /// 生起したイベントの種類を返す
        /// </summary>
        TrackedEventKind Kind { get; }
    }
}
