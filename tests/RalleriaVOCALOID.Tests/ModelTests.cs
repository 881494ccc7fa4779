using Ralleria.VOCALOID;
using Ralleria.VOCALOID.VAE;
using Ralleria.VOCALOID.VSM;
using Xunit;

namespace RalleriaVOCALOID.Tests
{
    public class ModelTests
    {
        [Fact]
        public void TickArithmeticKeepsAbsoluteAndRelativeApart()
        {
            VSMAbsTick begin = new VSMAbsTick(480);
            VSMRelTick length = new VSMRelTick(960);
            VSMAbsTick end = begin + length;
            Assert.Equal(1440, end.Value);
            VSMRelTick diff = end - begin;
            Assert.Equal(length, diff);
            Assert.Equal(0, (end - length).CompareTo(begin));
            Assert.Equal(481, (begin + 1).Value);
            Assert.Equal(-960, (-length).Value);
            Assert.True(begin < end && end >= begin && begin != end);
            Assert.Equal(begin, VSMAbsTick.Min(begin, end));
            Assert.Equal(length, VSMRelTick.Max(VSMRelTick.Zero, length));
            VSMRelTick fromLong = 240L;
            Assert.Equal(240L, (long)fromLong);
        }

        [Fact]
        public void AbsTickRangeUnionSkipsEmptyRangesAndContainsIsHalfOpen()
        {
            var empty = new VSMAbsTickRange();
            var a = new VSMAbsTickRange(new VSMAbsTick(100), new VSMAbsTick(200));
            var b = new VSMAbsTickRange(new VSMAbsTick(150), new VSMAbsTick(400));
            Assert.True(empty.IsEmpty);
            Assert.Equal(a, empty.Union(a));
            Assert.Equal(a, a.Union(empty));
            var union = a.Union(b);
            Assert.Equal(100, union.Begin.Value);
            Assert.Equal(400, union.End.Value);
            Assert.Equal(300, union.Duration.Value);
            Assert.True(a.Contains(new VSMAbsTick(100)));
            Assert.False(a.Contains(new VSMAbsTick(200)));
            Assert.Equal(VSMRelTick.Zero, empty.Duration);
        }

        [Fact]
        public void TickRangeNormalizesAndShiftsToAbsolute()
        {
            var range = new VSMTickRange(960, 480);
            range.Normalize();
            Assert.Equal(480, range.Begin);
            Assert.Equal(960, range.End);
            Assert.True(range.DurationTick == 480L);
            var abs = range.Add(new VSMAbsTick(1920));
            Assert.Equal(2400, abs.Begin.Value);
            Assert.Equal(2880, abs.End.Value);
        }

        [Fact]
        public void BeatTimeDisplayIsOneBasedWithClockSteps()
        {
            Assert.Equal("1:1:1", new VSMBeatTime(0, 0, 0).ToDisplayString());
            Assert.Equal("3:2:3", new VSMBeatTime(2, 1, 250).ToDisplayString());
        }

        [Fact]
        public void DeviceGuidRoundTripsAndCompares()
        {
            var guid = System.Guid.Parse("01234567-89ab-cdef-0123-456789abcdef");
            GUID device = GUID.Guid2GUID(guid);
            Assert.Equal(guid, new System.Guid((int)device.Data1, (short)device.Data2, (short)device.Data3, device.Data4));
            Assert.True(GUID.Equals(device, GUID.Guid2GUID(guid)));
            var none = new GUID();
            none.Init();
            Assert.False(GUID.Equals(device, none));
            Assert.True(GUID.Equals(none, new GUID()));
        }
    }
}
