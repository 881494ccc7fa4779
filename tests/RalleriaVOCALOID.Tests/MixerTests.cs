using Ralleria.VOCALOID;
using Xunit;

namespace RalleriaVOCALOID.Tests
{
    public class MixerTests
    {
        // Fader: a fader position (0..1) becomes dB and back; the top is +6 dB, 40/46 is 0 dB.
        [Fact]
        public void FaderPositionAndDecibelConvertBothWays()
        {
            Assert.Equal(6.0, Common.CalcDB(0.0), 6);
            Assert.Equal(0.0, Common.CalcDB(6.0 / 46.0), 6);
            Assert.Equal(40.0 / 46.0, Common.CalcVolume(0.0), 6);
            foreach (double db in new[] { 6.0, 0.0, -12.0, -20.0, -30.0, -40.0 })
            {
                Assert.Equal(db, Common.CalcDB(1.0 - Common.CalcVolume(db)), 6);
            }

            // Below -40 dB on the linear scale the fader reads as silence, and out-of-range input is clamped.
            Assert.Equal(Common.VolumeMinDB, Common.CalcDB(1.0));
            Assert.Equal(Common.VolumeMaxDB, Common.CalcDB(-1.0));
            Assert.Equal(0.0, Common.CalcVolume(-200.0));
            Assert.Equal(1.0, Common.CalcVolume(40.0));
        }
    }
}
