/*
 * Converts a native size_t count to UInt64, and returns zero for any value above the platform's
 * signed maximum.
 */
using System;

namespace Ralleria.VOCALOID
{
    public static class Interop
    {
        public static UInt64 ValidCountFromUIntPtr(UIntPtr num)
        {
            // A 4-byte UIntPtr means a 32-bit process. For example, 0x80000000 exceeds
            // Int32.MaxValue and so yields 0.
            if (UIntPtr.Size == 4)
            {
                const Int64 kInt32Max = (Int64)Int32.MaxValue;
                UInt32 val = num.ToUInt32();

                return (val <= kInt32Max) ? val : 0;
            }
            else
            {
                UInt64 val = num.ToUInt64();
                return (val <= Int64.MaxValue) ? val : 0;
            }
        }
    }
}
