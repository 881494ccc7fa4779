/*
 * Extends the base mixdown settings with three output options; the channel defaults to stereo.
 */
namespace Ralleria.VOCALOID {
	public class AudioMixdownOutputInfo : AudioMixdownInfoBase {
		public bool IsAudioEffectBypass { get; set; }
		public ChannelType Channel { get; set; } = ChannelType.Stereo;
		public bool OpenExplorer { get; set; }
	}
}
