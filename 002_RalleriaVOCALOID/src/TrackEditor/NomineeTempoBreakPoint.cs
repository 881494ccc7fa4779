/*
 * Nominee marker that keeps a reference to its tempo data object.
 */
using Ralleria.VOCALOID.VSM;

#nullable enable
namespace Ralleria.VOCALOID.TrackEditor
{
    public class NomineeTempoBreakPoint
    : NomineeBreakPoint
    {
        public WIVSMTempo? Tempo { get; set; } = null;
    }
}
