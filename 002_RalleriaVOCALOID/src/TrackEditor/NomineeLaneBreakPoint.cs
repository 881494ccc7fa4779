/*
 * Nominee marker for a lane break point that also tracks a Y position and its current and starting
 * track index.
 */
using Ralleria.VOCALOID.VSM;

#nullable enable
namespace Ralleria.VOCALOID.TrackEditor
{
    public class NomineeLaneBreakPoint
    : NomineeBreakPoint
    {
        public WIVSMBreakPoint? BreakPoint { get; set; } = null;
        public double Y { get; set; }
        public int TrackIndex { get; set; }
        public int OriginalTrackIndex { get; set; }
        /// <summary>
        /// Mirrors Value inside the range: with Minimum 0 and Maximum 127, Value 27 gives 100.
        /// </summary>
        public int InvertedValue => Maximum - (Value - Minimum);
    }
}
