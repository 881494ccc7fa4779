using System.Text.RegularExpressions;
using Xunit;

namespace RalleriaVOCALOID.Tests
{
    public class WaveEditorTests
    {
        [Theory]
        [InlineData("-12", true)]
        [InlineData("7", true)]
        [InlineData("-", true)]
        [InlineData("1.5", false)]
        [InlineData("+3", false)]
        [InlineData("--1", false)]
        public void PitchShiftTextTakesWholeSemitonesOnly(string text, bool accepted)
        {
            // The pitch shift box of the wave editor takes a signed count of semitones, typed
            // digit by digit.
            Assert.Equal(accepted, new Regex(Ralleria.VOCALOID.Design.Sequence.pitchShiftTextRegexPattern).IsMatch(text));
        }
    }
}
