/*
 * Holds a list of nominee lane breakpoints together with a track height.
 */
using System.Collections.Generic;

namespace Ralleria.VOCALOID.TrackEditor
{
    public class AutomationNominees
    {
        public List<NomineeLaneBreakPoint> Bps { get; private set; }
        public double TrackHeight { get; set; }

        public AutomationNominees(List<NomineeLaneBreakPoint> bps, double height)
        {
            // Keeps the caller's list itself rather than a copy, so later changes to that list
            // show through Bps.
            this.Bps = bps;
            this.TrackHeight = height;
        }
    }
}
