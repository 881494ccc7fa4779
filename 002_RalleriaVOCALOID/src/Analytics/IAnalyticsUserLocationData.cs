namespace Ralleria.VOCALOID.Analytics
{
    /// <summary>
    /// ユーザー位置情報
    /// </summary>
    public interface IAnalyticsUserLocationData
    {
        /// <summary>
        /// ユーザー位置情報セットの名前
        /// </summary>
        string Name { get; }
        /// <summary>
        /// ユーザー位置情報セットに設定する値
        /// </summary>
        object Value { get; }
    }
}
