using Newtonsoft.Json;

namespace Ralleria.VOCALOID.VSM
{
    /// <summary>
    /// A position in musical time: a bar, a beat within it, and a clock within the beat.
    /// </summary>
    public struct VSMSequenceTime
    {
        public VSMSequenceTime(int bar, int beat, int clock)
        {
            this.Bar = bar;
            this.Beat = beat;
            this.Clock = clock;
        }

        public int Bar { get; set; }
        public int Beat { get; set; }
        public int Clock { get; set; }
    }
}
