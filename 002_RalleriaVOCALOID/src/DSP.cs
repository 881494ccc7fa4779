/*
 * Finds the minimum or maximum of a span with SIMD. The part that fills whole Vector<T> blocks is
 * reduced lane-wise with Vector.Min or Vector.Max. The lanes of that result are then compared one
 * by one, and the leftover tail is scanned with CompareTo. An empty span yields default(T).
 */
using System;
using System.Numerics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID
{
    /// <summary>
    /// DSP (Digital Signal Processing) 効果演算
    /// </summary>
    public static class DSP
    {
        /// <summary>
        /// SIMD を利用して Min 値を取得します
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="span">値が格納された Span</param>
        /// <param name="min">最小値</param>
        public static void MinV<T>(ref Span<T> span, out T min) where T : struct, IComparable<T>
        {
            if (span.Length == 0)
            {
                min = default;
                return;
            }

            // Stays empty when the span is shorter than one vector, so the cast below gives length
            // zero and the whole span is scanned as remainder.
            Span<Vector<T>> vectors = [];
            min = span[0];

            if (span.Length >= Vector<T>.Count)
            {
                // The cast drops trailing elements that do not fill a whole vector; if Count is 16
                // and the span holds 40 values, two vectors cover 32 and 8 are left.
                vectors = MemoryMarshal.Cast<T, Vector<T>>(span);
                var current = vectors[0];
                foreach (var vector in vectors)
                {
                    current = Vector.Min(current, vector);
                }

                // Folds the lanes of the combined vector into the scalar result.
                for (var i = 0; i < Vector<T>.Count; i++)
                {
                    if (min.CompareTo(current[i]) > 0)
                    {
                        min = current[i];
                    }
                }
            }

            var spanT = MemoryMarshal.Cast<Vector<T>, T>(vectors);
            // Starts right after the vector-covered prefix, so the tail elements missed by the
            // SIMD pass are still checked.
            var remain = span[spanT.Length..];
            foreach (var remainValue in remain)
            {
                if (min.CompareTo(remainValue) > 0)
                {
                    min = remainValue;
                }
            }
        }

        /// <summary>
        /// SIMD を利用して Max 値を取得します
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="span">値が格納された Span</param>
        /// <param name="max">最大値</param>
        public static void MaxV<T>(ref Span<T> span, out T max) where T : struct, IComparable<T>
        {
            if (span.Length == 0)
            {
                max = default;
                return;
            }

            Span<Vector<T>> vectors = [];
            max = span[0];

            // Mirrors MinV, with Vector.Max and the comparison reversed.
            if (span.Length >= Vector<T>.Count)
            {
                vectors = MemoryMarshal.Cast<T, Vector<T>>(span);
                var current = vectors[0];
                foreach (var vector in vectors)
                {
                    current = Vector.Max(current, vector);
                }

                for (var i = 0; i < Vector<T>.Count; i++)
                {
                    if (max.CompareTo(current[i]) < 0)
                    {
                        max = current[i];
                    }
                }
            }

            var spanT = MemoryMarshal.Cast<Vector<T>, T>(vectors);
            var remain = span[spanT.Length..];
            foreach (var remainValue in remain)
            {
                if (max.CompareTo(remainValue) < 0)
                {
                    max = remainValue;
                }
            }
        }
    }
}
