using System;
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.VSM
{
    /// <summary>
    /// シーケンス先頭からの絶対位置[Tick]。
    /// Absolute minus absolute gives a relative tick; absolute plus relative gives an absolute tick.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public readonly struct VSMAbsTick : IComparable<VSMAbsTick>, IEquatable<VSMAbsTick>
    {
        public static readonly VSMAbsTick Zero = new VSMAbsTick(0L);
        /// <summary>
        /// Arithmetic on MinValue or MaxValue wraps around in an unchecked context; for example,
        /// MaxValue + 1 becomes a large negative tick.
        /// </summary>
        public static readonly VSMAbsTick MinValue = new VSMAbsTick(long.MinValue);
        public static readonly VSMAbsTick MaxValue = new VSMAbsTick(long.MaxValue);

        public VSMAbsTick(long value)
        {
            this.Value = value;
        }

        public long Value { get; }

        /// <summary>
        /// Plain numbers convert to a tick implicitly, but getting the raw long back needs an
        /// explicit cast.
        /// </summary>
        public static implicit operator VSMAbsTick(long value) => new VSMAbsTick(value);
        public static explicit operator long(VSMAbsTick tick) => tick.Value;

        /// <summary>
        /// On equal values both Min and Max return the first argument.
        /// </summary>
        public static VSMAbsTick Min(VSMAbsTick a, VSMAbsTick b) => a.Value <= b.Value ? a : b;
        public static VSMAbsTick Max(VSMAbsTick a, VSMAbsTick b) => a.Value >= b.Value ? a : b;

        /// <summary>
        /// The tick clamped to the sequence start: a position before tick 0 becomes 0.
        /// </summary>
        public VSMAbsTick Normalized => Value < 0 ? Zero : this;

        /// <summary>
        /// Of the two ticks, the one nearer to this tick; the first one on a tie.
        /// </summary>
        public VSMAbsTick Nearest(VSMAbsTick a, VSMAbsTick b) => Math.Abs(a.Value - Value) <= Math.Abs(b.Value - Value) ? a : b;

        /// <summary>
        /// Absolute plus absolute is not defined; only a relative tick or a raw long can be added
        /// to a position.
        /// </summary>
        public static VSMAbsTick operator +(VSMAbsTick a, VSMRelTick b) => new VSMAbsTick(a.Value + b.Value);
        public static VSMAbsTick operator +(VSMRelTick a, VSMAbsTick b) => new VSMAbsTick(a.Value + b.Value);
        public static VSMAbsTick operator -(VSMAbsTick a, VSMRelTick b) => new VSMAbsTick(a.Value - b.Value);
        /// <summary>
        /// The difference of two positions is a length. For example, 1920 - 480 gives a relative
        /// 1440.
        /// </summary>
        public static VSMRelTick operator -(VSMAbsTick a, VSMAbsTick b) => new VSMRelTick(a.Value - b.Value);
        public static VSMAbsTick operator +(VSMAbsTick a, long b) => new VSMAbsTick(a.Value + b);
        public static VSMAbsTick operator -(VSMAbsTick a, long b) => new VSMAbsTick(a.Value - b);
        /// <summary>
        /// Integer division truncates toward zero, so -5 / 2 gives -2, not -3.
        /// </summary>
        public static VSMAbsTick operator /(VSMAbsTick a, long b) => new VSMAbsTick(a.Value / b);

        public static bool operator ==(VSMAbsTick a, VSMAbsTick b) => a.Value == b.Value;
        public static bool operator !=(VSMAbsTick a, VSMAbsTick b) => a.Value != b.Value;
        public static bool operator <(VSMAbsTick a, VSMAbsTick b) => a.Value < b.Value;
        public static bool operator >(VSMAbsTick a, VSMAbsTick b) => a.Value > b.Value;
        public static bool operator <=(VSMAbsTick a, VSMAbsTick b) => a.Value <= b.Value;
        public static bool operator >=(VSMAbsTick a, VSMAbsTick b) => a.Value >= b.Value;

        public int CompareTo(VSMAbsTick other) => this.Value.CompareTo(other.Value);
        public bool Equals(VSMAbsTick other) => this.Value == other.Value;
        public override bool Equals(object obj) => obj is VSMAbsTick other && this.Equals(other);
        public override int GetHashCode() => this.Value.GetHashCode();
        public override string ToString() => this.Value.ToString();
    }

    /// <summary>
    /// 親(パートなど)の先頭からの相対位置、または長さ[Tick]。
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public readonly struct VSMRelTick : IComparable<VSMRelTick>, IEquatable<VSMRelTick>
    {
        public static readonly VSMRelTick Zero = new VSMRelTick(0L);
        public static readonly VSMRelTick MinValue = new VSMRelTick(long.MinValue);
        public static readonly VSMRelTick MaxValue = new VSMRelTick(long.MaxValue);

        public VSMRelTick(long value)
        {
            this.Value = value;
        }

        public long Value { get; }

        public static implicit operator VSMRelTick(long value) => new VSMRelTick(value);
        public static explicit operator long(VSMRelTick tick) => tick.Value;

        public static VSMRelTick Min(VSMRelTick a, VSMRelTick b) => a.Value <= b.Value ? a : b;
        public static VSMRelTick Max(VSMRelTick a, VSMRelTick b) => a.Value >= b.Value ? a : b;

        public static VSMRelTick operator +(VSMRelTick a, VSMRelTick b) => new VSMRelTick(a.Value + b.Value);
        public static VSMRelTick operator -(VSMRelTick a, VSMRelTick b) => new VSMRelTick(a.Value - b.Value);
        public static VSMRelTick operator -(VSMRelTick a) => new VSMRelTick(-a.Value);
        public static VSMRelTick operator +(VSMRelTick a, long b) => new VSMRelTick(a.Value + b);
        public static VSMRelTick operator -(VSMRelTick a, long b) => new VSMRelTick(a.Value - b);
        public static VSMRelTick operator *(VSMRelTick a, long b) => new VSMRelTick(a.Value * b);
        public static VSMRelTick operator /(VSMRelTick a, long b) => new VSMRelTick(a.Value / b);
        /// <summary>
        /// Math.Round rounds halves to even, so 3 * 0.5 gives 2 and 5 * 0.5 also gives 2.
        /// </summary>
        public static VSMRelTick operator *(VSMRelTick a, double b) => new VSMRelTick((long)Math.Round(a.Value * b));

        public static bool operator ==(VSMRelTick a, VSMRelTick b) => a.Value == b.Value;
        public static bool operator !=(VSMRelTick a, VSMRelTick b) => a.Value != b.Value;
        public static bool operator <(VSMRelTick a, VSMRelTick b) => a.Value < b.Value;
        public static bool operator >(VSMRelTick a, VSMRelTick b) => a.Value > b.Value;
        public static bool operator <=(VSMRelTick a, VSMRelTick b) => a.Value <= b.Value;
        public static bool operator >=(VSMRelTick a, VSMRelTick b) => a.Value >= b.Value;

        public int CompareTo(VSMRelTick other) => this.Value.CompareTo(other.Value);
        public bool Equals(VSMRelTick other) => this.Value == other.Value;
        public override bool Equals(object obj) => obj is VSMRelTick other && this.Equals(other);
        public override int GetHashCode() => this.Value.GetHashCode();
        public override string ToString() => this.Value.ToString();
    }

    /// <summary>
    /// ループ範囲などの Tick 範囲。ネイティブ側と同じ並び(Begin, End の int 2 つ)で受け渡す。
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct VSMTickRange
    {
        public int Begin;
        public int End;

        public VSMTickRange(int begin, int end)
        {
            this.Begin = begin;
            this.End = end;
        }

        public VSMTickRange(long begin, long end)
        {
            // Values outside the int range keep only their low 32 bits in an unchecked context, so
            // ticks past int.MaxValue wrap.
            this.Begin = (int)begin;
            this.End = (int)end;
        }

        /// <summary>
        /// End is widened to long before subtracting, so the full int span does not overflow. For
        /// example, Begin int.MinValue and End int.MaxValue give 4294967295.
        /// </summary>
        public VSMRelTick DurationTick => new VSMRelTick((long)this.End - this.Begin);

        /// <summary>
        /// 始端が終端より大きければ入れ替える。
        /// </summary>
        public void Normalize()
        {
            // Swaps only when Begin is strictly greater than End; an equal pair stays as an empty
            // range.
            if (this.Begin > this.End)
            {
                (this.Begin, this.End) = (this.End, this.Begin);
            }
        }

        /// <summary>
        /// offset を基点とした絶対 Tick の範囲にする。
        /// </summary>
        public VSMAbsTickRange Add(VSMAbsTick offset)
        {
            // Each int is added as a long. For example, offset 1920 with range (0, 480) gives
            // (1920, 2400).
            return new VSMAbsTickRange(offset + this.Begin, offset + this.End);
        }
    }

    /// <summary>
    /// 絶対 Tick の範囲。既定値(0, 0)は空の範囲で、Union の単位元になる。
    /// </summary>
    public readonly struct VSMAbsTickRange
    {
        public VSMAbsTickRange(VSMAbsTick begin, VSMAbsTick end)
        {
            this.Begin = begin;
            this.End = end;
        }

        public VSMAbsTick Begin { get; }
        public VSMAbsTick End { get; }

        /// <summary>
        /// 長さが 0 以下なら空。
        /// </summary>
        public bool IsEmpty => this.End <= this.Begin;

        /// <summary>
        /// An inverted range reports zero length, never a negative one.
        /// </summary>
        public VSMRelTick Duration => this.IsEmpty ? VSMRelTick.Zero : this.End - this.Begin;

        /// <summary>
        /// 両方を含む最小の範囲。空の範囲は無視される。
        /// </summary>
        public VSMAbsTickRange Union(VSMAbsTickRange other)
        {
            // An empty operand is dropped wherever it lies, so (0, 0) union (100, 200) is (100,
            // 200), not (0, 200).
            if (other.IsEmpty)
            {
                return this;
            }
            if (this.IsEmpty)
            {
                return other;
            }
            // The gap between disjoint ranges is included: (0, 10) union (20, 30) gives (0, 30).
            return new VSMAbsTickRange(VSMAbsTick.Min(this.Begin, other.Begin), VSMAbsTick.Max(this.End, other.End));
        }

        /// <summary>
        /// Begin 以上 End 未満なら true。
        /// </summary>
        public bool Contains(VSMAbsTick tick)
        {
            // The range is half-open, so End itself is outside, and an empty range contains no
            // tick.
            return this.Begin <= tick && tick < this.End;
        }

        /// <summary>
        /// 共通部分があれば true。端が接しているだけなら false。
        /// </summary>
        public bool Overlaps(VSMAbsTickRange other)
        {
            // (0, 10) and (10, 20) give false. A zero-length range strictly inside another one
            // gives true; for example, (5, 5) against (0, 10).
            return this.Begin < other.End && other.Begin < this.End;
        }
    }

    /// <summary>
    /// 相対 Tick の範囲。既定値(0, 0)は空の範囲。
    /// </summary>
    public readonly struct VSMRelTickRange
    {
        public VSMRelTickRange(VSMRelTick begin, VSMRelTick end)
        {
            this.Begin = begin;
            this.End = end;
        }

        public VSMRelTick Begin { get; }
        public VSMRelTick End { get; }

        /// <summary>
        /// 長さが 0 以下なら空。
        /// </summary>
        public bool IsEmpty => this.End <= this.Begin;

        /// <summary>
        /// As with absolute ranges, an inverted range has length zero.
        /// </summary>
        public VSMRelTick Duration => this.IsEmpty ? VSMRelTick.Zero : this.End - this.Begin;

        public VSMRelTickRange Union(VSMRelTickRange other)
        {
            // Empty operands are ignored regardless of position, and gaps between disjoint ranges
            // are filled.
            if (other.IsEmpty)
            {
                return this;
            }
            if (this.IsEmpty)
            {
                return other;
            }
            return new VSMRelTickRange(VSMRelTick.Min(this.Begin, other.Begin), VSMRelTick.Max(this.End, other.End));
        }

        public bool Contains(VSMRelTick tick)
        {
            // The range is half-open: Begin is included and End is excluded.
            return this.Begin <= tick && tick < this.End;
        }
    }
}
