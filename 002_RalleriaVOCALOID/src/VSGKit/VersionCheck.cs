/*
 * Pairs a voice bank with its version status so the two travel together as one value.
 */
namespace Ralleria.VOCALOID.VSGKit
{
    public struct VersionCheck
    {
        public VDM.VoiceBank VoiceBank { get; set; }
        public VSGVoiceBankVersionStatus Status { get; set; }

        public VersionCheck(VDM.VoiceBank vb, VSGVoiceBankVersionStatus status)
        {
            VoiceBank = vb;
            Status = status;
        }
    }
}
