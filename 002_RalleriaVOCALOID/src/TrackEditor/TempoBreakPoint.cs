/*
 * Break point marker on the tempo lane, linked to the tempo data object it shows.
 */
using Ralleria.VOCALOID.VSM;

#nullable enable
namespace Ralleria.VOCALOID.TrackEditor
{
    /// <summary>
    /// テンポブレークポイントのUIコントロール
    /// </summary>
    public class TempoBreakPoint
    : BreakPoint
    {
        public WIVSMTempo? Tempo { get; set; } = null;
    }
}
