/*
 * Nominee marker that keeps a reference to the master volume data it belongs to.
 */
using Ralleria.VOCALOID.VSM;

#nullable enable
namespace Ralleria.VOCALOID.TrackEditor
{
    public class NomineeMasterVolumeBreakPoint
    : NomineeBreakPoint
    {
        public WIVSMMasterVolume? MasterVolume { get; set; }
    }
}
