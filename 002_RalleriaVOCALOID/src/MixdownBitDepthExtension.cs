/*
 * Turns a mixdown bit depth into its display label, "16 bit" or "24 bit"; any other value gives an
 * empty string.
 */
namespace Ralleria.VOCALOID
{
    public static class MixdownBitDepthExtension
    {
        public static string GetText(this MixdownBitDepth bitDepth)
        {
            switch (bitDepth)
            {
                case MixdownBitDepth.BD16:
                    return "16 bit";
                case MixdownBitDepth.BD24:
                    return "24 bit";
                default:
                    return string.Empty;
            }
        }
    }
}
