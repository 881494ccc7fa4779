/*
 * Break point marker that also carries the lane break point it stands for.
 */
#nullable enable
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.TrackEditor
{
    public class LaneBreakPoint : BreakPoint
    {
        public WIVSMBreakPoint? BreakPoint { get; set; } = null;
    }
}
