/*
 * Pairs a tick position with a float pitch value in a plain mutable struct.
 */
namespace Ralleria.VOCALOID.VMM
{
    public struct VMMDirectPitchData
    {
        public int Tick { get; set; }
        public float Value { get; set; }

        public VMMDirectPitchData(int tick, float value)
        {
            Tick = tick;
            Value = value;
        }
    }
}
