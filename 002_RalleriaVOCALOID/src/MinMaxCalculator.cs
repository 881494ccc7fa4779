/*
 * Tracks the smallest and largest of a series of values fed in one at a time through Append,
 * ordered by IComparable.
 */
using System;

namespace Ralleria.VOCALOID
{
    public class MinMaxCalculator<T>
        where T : struct, IComparable<T>
    {
        /// <summary>
        /// Min and Max are null until the first Append and hold values after it. An equal value
        /// never replaces the stored one, because only a strictly smaller or larger comparison
        /// updates them.
        /// </summary>
        public T? Min { get; private set; }

        public T? Max { get; private set; }

        public void Append(T value)
        {
            if (Min == null)
            {
                Min = value;
            }
            else
            {
                if (value.CompareTo(Min.Value) < 0)
                {
                    Min = value;
                }
            }

            if (Max == null)
            {
                Max = value;
            }
            else
            {
                if (value.CompareTo(Max.Value) > 0)
                {
                    Max = value;
                }
            }
        }
    }
}
