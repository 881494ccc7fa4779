/*
 * Maps each mixdown sample-rate choice to its rate in hertz and to a kHz display label.
 */
namespace Ralleria.VOCALOID
{
    public static class MixdownSampleRateExtension
    {
        public static int GetValue(this MixdownSampleRate sampleRate)
        {
            switch (sampleRate)
            {
                case MixdownSampleRate.SR44100: return 44100;
                case MixdownSampleRate.SR48000: return 48000;
                case MixdownSampleRate.SR96000: return 96000;
                case MixdownSampleRate.SR192000: return 192000;
                // Any value other than the four listed falls back to 44100 Hz, while GetText gives
                // such a value an empty label.
                default: return 44100;
            }
        }

        /// <summary>
        /// The parameter has no this modifier, so this is not an extension method and must be
        /// called as MixdownSampleRateExtension.GetText(rate).
        /// </summary>
        public static string GetText(MixdownSampleRate sampleRate)
        {
            switch (sampleRate)
            {
                case MixdownSampleRate.SR44100: return "44.1 kHz";
                case MixdownSampleRate.SR48000: return "48.0 kHz";
                case MixdownSampleRate.SR96000: return "96.0 kHz";
                case MixdownSampleRate.SR192000: return "192.0 kHz";
                default: return "";
            }
        }
    }
}
