namespace Ralleria.VOCALOID.Analytics
{
    /// <summary>
    /// カスタムメトリック
    /// </summary>
    public interface IAnalyticsCustomMetric
    {
        /// <summary>
        /// カスタムメトリックセットの名前
        /// </summary>
        string Name { get; }
        /// <summary>
        /// カスタムメトリックセットに設定する値
        /// </summary>
        object Value { get; }
    }
}
