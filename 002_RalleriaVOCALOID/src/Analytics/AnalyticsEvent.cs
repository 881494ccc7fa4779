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

    /// <summary>
    /// A part took another style preset; marked by the style setting so that the editors report
    /// the change.
    /// </summary>
    public sealed class ChangeStylePresetEvent : ITrackedEvent
    {
        public TrackedEventKind Kind => TrackedEventKind.ChangeStylePreset;

        public string StylePresetID { get; }

        public ChangeStylePresetEvent(string stylePresetID)
        {
            StylePresetID = stylePresetID;
        }
    }
}
