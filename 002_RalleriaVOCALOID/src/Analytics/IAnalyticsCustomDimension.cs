namespace Ralleria.VOCALOID.Analytics
{
    /// <summary>
    /// カスタムディメンション
    /// </summary>
    public interface IAnalyticsCustomDimension
    {
        /// <summary>
        /// カスタムディメンションセットの名前
        /// </summary>
        string Name { get; }
        /// <summary>
        /// カスタムディメンションに設定する値
        /// </summary>
        string Value { get; }
    }
}
