namespace Ralleria.VOCALOID.VCSLib
{
    /// <summary>
    /// 使用言語を表す定数。
    /// </summary>
    public enum VCSLang
    {
        /// <summary>
        /// JP（日本語）に設定する。
        /// </summary>
        JP,
        /// <summary>
        /// EN（英語）に設定する。
        /// </summary>
        EN,
    }
}
