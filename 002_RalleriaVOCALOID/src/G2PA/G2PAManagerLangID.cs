/*
 * Explicit numbers 0 to 4 fix each language ID regardless of member order.
 */
namespace Ralleria.VOCALOID.G2PA
{
    /// <summary>
    /// G2PAで扱う言語の種類
    /// </summary>
    public enum G2PAManagerLangID
    {
        JPN = 0,
        ENG = 1,
        KOR = 2,
        ESP = 3,
        CHS = 4,
    }
}
