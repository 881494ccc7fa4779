using Ralleria.VOCALOID;
using Xunit;

namespace RalleriaVOCALOID.Tests
{
    public class AudioMathTests
    {
        [Fact]
        public void FloatToShortRoundsAndSaturates()
        {
            Assert.Equal(16384, AudioMath.FloatToShort(0.5f));
            // 0.5 scales to 16384, and values beyond ±1 clamp to the short range instead of
            // wrapping.
            Assert.Equal(short.MaxValue, AudioMath.FloatToShort(2f));
            Assert.Equal(short.MinValue, AudioMath.FloatToShort(-2f));
            Assert.Equal(1f, AudioMath.ShortToFloat(short.MaxValue));
        }
    }
}
