namespace Ralleria.VOCALOID.Analytics
{
    /// <summary>
    /// デバイスデータ
    /// </summary>
    public interface IAnalyticsDeviceData
    {
        /// <summary>
        /// デバイスデータセットの名前
        /// </summary>
        string Name { get; }
        /// <summary>
        /// デバイスデータセットに設定する値
        /// </summary>
        object Value { get; }
    }
}
