/*
 * Keeps a read-only, bar-ordered list of time signatures, each tagged with its bar position and
 * its source WIVSMTimeSig. The constructor copies the given signatures and sorts them by bar, so
 * indexing and enumeration run from the earliest bar to the latest. After construction, only Clear
 * changes the contents.
 */
using System.Collections;
using System.Collections.Generic;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.TrackEditor
{
    public struct TimeSig
    {
        public int PosBar { get; set; }
        public WIVSMTimeSig? VSMTimeSig { get; set; }

        public TimeSig(int posbar, WIVSMTimeSig? vsmTimeSig = null)
        {
            this.PosBar = posbar;
            this.VSMTimeSig = vsmTimeSig;
        }
    }

    public class TimeSigList : IEnumerable<TimeSig>
    {
        private readonly List<TimeSig> timeSigs = new List<TimeSig>();

        public TimeSig this[int index] { get => timeSigs[index]; }
        public int Count { get => timeSigs.Count; }

        /// <summary>
        /// Skips entries whose VSMTimeSig is null, so this can yield fewer items than Count.
        /// </summary>
        public IEnumerable<WIVSMTimeSig> VSMTimeSigs {
            get {
                foreach (TimeSig sig in timeSigs) {
                    if (sig.VSMTimeSig is not null) {
                        yield return sig.VSMTimeSig;
                    }
                }
            }
        }

        public TimeSigList() { }

        public TimeSigList(IEnumerable<WIVSMTimeSig>? vsmTimeSigs)
        {
            // A null sequence leaves the list empty, like the parameterless constructor.
            if (vsmTimeSigs is null) {
                return;
            }

            foreach (WIVSMTimeSig vsmTimeSig in vsmTimeSigs) {
                // PosBar is copied once here, so the sort below uses the bar value as it was at
                // construction.
                timeSigs.Add(new TimeSig(vsmTimeSig.PosBar, vsmTimeSig));
            }
            if (Count > 0) {
                // Sorts by ascending PosBar, so bars 9, 1 and 5 become 1, 5 and 9. Entries on the
                // same bar may come out in any order.
                timeSigs.Sort( (ts1, ts2) => (ts1.PosBar - ts2.PosBar) );
            }
        }

        public IEnumerator<TimeSig> GetEnumerator()
        {
            foreach(TimeSig sig in timeSigs) {
                yield return sig;
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void Clear()
        {
            timeSigs.Clear();
        }
    }
}
