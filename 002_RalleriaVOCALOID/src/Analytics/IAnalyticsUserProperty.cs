namespace Ralleria.VOCALOID.Analytics
{
    /// <summary>
    /// ユーザープロパティ
    /// </summary>
    public interface IAnalyticsUserProperty
    {
        /// <summary>
        /// ユーザープロパティセットの名前
        /// </summary>
        string Name { get; }
        /// <summary>
        /// ユーザープロパティセットに設定する値
        /// </summary>
        object Value { get; }
    }
}
