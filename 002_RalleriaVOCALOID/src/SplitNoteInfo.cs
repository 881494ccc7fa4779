/*
 * Defines the options for splitting notes and converts a chosen split length into a relative tick
 * count based on the sequence resolution.
 */
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID
{
    public static class SplitNoteInfo
    {
        public enum NoteSplittingBasePosition
        {
            NoteOn,
            NoteOff,
        }
        
        /// <summary>
        /// Each value is used as a divisor of the sequence resolution.
        /// </summary>
        public enum NoteSplittingLength
        {
            Eighth = 0x02,
            Sixteenth = 0x04,
            ThirtySecond = 0x08,
            SixtyFourth = 0x10
        }

        public enum PhoneticSymbolsSplittingStrategy
        {
            Melisma,
            SpecificPhoneme,
            Vowel
        }

        public static VSMRelTick SplittingLengthToTick(NoteSplittingLength length)
        {
            // Integer division: a resolution of 480 with Sixteenth (4) gives 120 ticks.
            return (VSMRelTick)(long)(Design.Sequence.resolution / (int)length);
        }
    }
}
