/*
 * Mutable copy of a time signature's bar position, numerator and denominator, taken from a
 * WIVSMTimeSig.
 */
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.TrackEditor
{
    public class EditableTimeSig
    {
        public int PosBar { get; set; }
        public int Numer { get; set; }
        public int Denom { get; set; }

        public EditableTimeSig() { }

        public EditableTimeSig(WIVSMTimeSig timeSig)
        {
            // A null source leaves all three fields at zero, the same as the parameterless
            // constructor.
            if (timeSig is not null) {
                this.PosBar = timeSig.PosBar;
                this.Numer = timeSig.Numer;
                this.Denom = timeSig.Denom;
            }
        }
    }
}
