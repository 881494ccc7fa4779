/*
 * Break point marker that also keeps the tick position and value it started from.
 */
using Ralleria.VOCALOID.VSM;

#nullable enable
namespace Ralleria.VOCALOID.TrackEditor
{
    public class NomineeBreakPoint : BreakPoint
    {
        public VSMRelTick OriginalRelPosTick { get; set; }
        public int OriginalValue { get; set; }
    }
}
