/*
 * Holds what is needed to mix down one part to a file: the part, its native user key, an
 * effect-bypass flag and the output path.
 */
using Ralleria.VOCALOID.VAE;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID
{
    public class PartMixdownInfo
    {
        public WIVSMPart Part { get; set; }
        public nint Userkey { get; set; }
        public bool BypassEffect { get; set; }
        public string Path { get; set; }

        /// <summary>
        /// Only the channel count varies; the sample rate is fixed at the 44100 option and the bit
        /// depth at index 0.
        /// </summary>
        public VEMixdownParam MixdownParam(int channels)
        {
            return new VEMixdownParam()
            {
                UserKey = this.Userkey,
                SampleRate = (uint)MixdownSampleRate.SR44100.GetValue(),
                BitDepthIndex = 0,
                Channels = (ushort)channels
            };
        }

        public PartMixdownInfo(WIVSMPart part, nint userkey, bool bypassEffect, string path)
        {
            this.Part = part;
            this.Userkey = userkey;
            this.BypassEffect = bypassEffect;
            this.Path = path;
        }
    }
}
