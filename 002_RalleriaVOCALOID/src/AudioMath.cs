/*
 * Converts between 16-bit PCM samples and floats scaled by 32767; converting back rounds and
 * clamps, so 1.5 becomes 32767, and -32768 maps slightly below -1.
 */
using System;
using System.Runtime.CompilerServices;

namespace Ralleria.VOCALOID
{
    public static class AudioMath
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static float ShortToFloat(this short shortValue)
        {
            return shortValue / 32767f;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static short FloatToShort(float floatValue)
        {
            return (short)(Math.Clamp(Math.Round(floatValue * 32767), short.MinValue, short.MaxValue));
        }
    }
}
