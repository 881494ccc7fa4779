/*
 * Rounds integers to multiples of a step, with a 32-bit and a 64-bit version of each method that
 * share the same logic. Negative inputs are negated, handled on their magnitude with truncating
 * division, then negated back, which is why FloorUnit and CeilUnit call each other for negative
 * values.
 */
using System;

namespace Ralleria.VOCALOID
{
    public static class MathHelper
    {
        /// <summary>
        /// Rounds to the nearest multiple of unit, and an exact half always moves toward positive
        /// infinity. With unit 10, 15 has remainder 5, which is not below 5, so it gives 20; -15
        /// has magnitude 15 and remainder 5, which is at most 5, so it gives -10. A zero unit
        /// throws DivideByZeroException.
        /// </summary>
        public static Int32 RoundUnit(Int32 value, Int32 unit)
        {
            Int32 sign = (value >= 0) ? 1 : -1;
            Int32 new_value = sign * value;
            Int32 quotient = new_value / unit;
            Int32 reminder = new_value % unit;
            // The strict < for positive values and the <= for negative ones are what push halfway
            // cases upward for both signs.
            if ((sign == 1 && (reminder < unit - reminder)) || (sign == -1 && (reminder <= unit - reminder)))
            {
                return sign * quotient * unit;
            }
            else
            {
                return sign * (quotient + 1) * unit;
            }
        }

        /// <summary>
        /// 64-bit twin of the Int32 RoundUnit, with the same tie rules.
        /// </summary>
        public static Int64 RoundUnit(Int64 value, Int64 unit)
        {
            Int64 sign = (value >= 0) ? 1 : -1;
            Int64 new_value = sign * value;
            Int64 quotient = new_value / unit;
            Int64 reminder = new_value % unit;
            if ((sign == 1 && (reminder < unit - reminder)) || (sign == -1 && (reminder <= unit - reminder)))
            {
                return sign * quotient * unit;
            }
            else
            {
                return sign * (quotient + 1) * unit;
            }
        }

        /// <summary>
        /// Rounds down toward negative infinity. For non-negative values, truncating division
        /// already floors. For negatives, floor(v) = -ceil(-v), so FloorUnit(-15, 10) =
        /// -CeilUnit(15, 10) = -20.
        /// </summary>
        public static Int32 FloorUnit(Int32 value, Int32 unit)
        {
            if (value >= 0)
            {
                return (value / unit) * unit;
            }
            else
            {
                return -1 * CeilUnit(-1 * value, unit);
            }
        }

        public static Int64 FloorUnit(Int64 value, Int64 unit)
        {
            if (value >= 0)
            {
                return (value / unit) * unit;
            }
            else
            {
                return -1 * CeilUnit(-1 * value, unit);
            }
        }

        /// <summary>
        /// Rounds up toward positive infinity: CeilUnit(15, 10) gives 20, CeilUnit(20, 10) stays
        /// 20, and CeilUnit(-15, 10) = -FloorUnit(15, 10) = -10.
        /// </summary>
        public static Int32 CeilUnit(Int32 value, Int32 unit)
        {
            if (value >= 0)
            {
                Int32 quotient = value / unit;
                if (value % unit == 0)
                {
                    return quotient * unit;
                }
                else
                {
                    return (quotient + 1) * unit;
                }
            }
            else
            {
                return -1 * FloorUnit(-1 * value, unit);
            }
        }

        public static Int64 CeilUnit(Int64 value, Int64 unit)
        {
            if (value >= 0)
            {
                Int64 quotient = value / unit;
                if (value % unit == 0)
                {
                    return quotient * unit;
                }
                else
                {
                    return (quotient + 1) * unit;
                }
            }
            else
            {
                return -1 * FloorUnit(-1 * value, unit);
            }
        }
    }
}
