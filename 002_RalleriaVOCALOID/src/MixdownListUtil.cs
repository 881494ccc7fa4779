using System.Collections.Generic;
using System.Linq;

namespace Ralleria.VOCALOID
{
    /// <summary>
    /// The sample rates the mixdown dialogs offer, in the order of the enum.
    /// </summary>
    public static class MixdownSampleRateUtil
    {
        public static List<MixdownSampleRate> SampleRateList => Enum.GetValues<MixdownSampleRate>().ToList();
    }

    /// <summary>
    /// The bit depths the mixdown dialogs offer, in the order of the enum.
    /// </summary>
    public static class MixdownBitDepthUtil
    {
        public static List<MixdownBitDepth> BitDepthList => Enum.GetValues<MixdownBitDepth>().ToList();
    }

    /// <summary>
    /// The channel layouts the mixdown dialogs offer: mono, then stereo.
    /// </summary>
    public static class ChannelTypeUtil
    {
        public static List<ChannelType> ChannelTypeList => Enum.GetValues<ChannelType>().ToList();
    }
}
