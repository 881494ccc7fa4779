/*
 * Bundles a track and an absolute tick position into one value so both can be passed as a single
 * argument.
 */
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.TrackEditor
{
    public struct DividePartLineArgs
    {
        public WIVSMTrack Track { get; set; }
        public VSMAbsTick AbsPosTick { get; set; }

        public DividePartLineArgs(WIVSMTrack track, VSMAbsTick absPosTick)
        {
            this.Track = track;
            this.AbsPosTick = absPosTick;
        }
    }
}
