namespace Ralleria.VOCALOID
{
    /// <summary>
    /// Symbols shown in the names of keys.
    /// </summary>
    public static class VocaloidConstants
    {
        public const string FLAT_SYMBOL = "\u266D";
        public const string SHARP_SYMBOL = "\u266F";
    }
}
