/*
 * Collects the user's mixdown settings and turns them into a native mixdown parameter block
 * through MixdownParam.
 */
using System;
using Ralleria.VOCALOID.VAE;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID
{
    public class MixdownOption
    {
        public MixdownSampleRate SampleRate { get; set; }
        public MixdownBitDepth BitDepth { get; set; }
        public ChannelType Channel { get; set; }

        public bool IsAudioEffectBypass { get; set; }

        public bool OpenExplorer { get; set; }

        public WIVSMPart Part { get; set; }

        /// <summary>
        /// Builds a fresh parameter block on each read; a null Part gives a zero user key, and
        /// channel and bit depth pass their enum values as numbers.
        /// </summary>
        public VEMixdownParam MixdownParam => new()
        {
            UserKey = this.Part == null ? IntPtr.Zero : (nint)this.Part,
            Channels = (ushort)this.Channel,
            SampleRate = (uint)this.SampleRate.GetValue(),
            BitDepthIndex = (ushort)this.BitDepth
        };
    }
}
