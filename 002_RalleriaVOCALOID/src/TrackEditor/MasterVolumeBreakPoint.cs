/*
 * Break point marker linked to its master volume data object, if any.
 */
using Ralleria.VOCALOID.VSM;

#nullable enable
namespace Ralleria.VOCALOID.TrackEditor
{
    public class MasterVolumeBreakPoint : BreakPoint
    {
        public WIVSMMasterVolume? MasterVolume { get; set; }
    }
}
