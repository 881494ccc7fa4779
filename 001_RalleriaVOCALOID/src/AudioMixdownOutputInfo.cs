/*
 * Mixdown output settings adding effect bypass, channel layout and an OpenExplorer flag, which
 * default to off, stereo and off.
 */
namespace Ralleria.VOCALOID
{
    public class AudioMixdownOutputInfo : AudioMixdownInfoBase
    {
        public bool IsAudioEffectBypass { get; set; } = false;

        public ChannelType Channel { get; set; } = ChannelType.Stereo;
        public bool OpenExplorer { get; set; } = false;
    }
}
