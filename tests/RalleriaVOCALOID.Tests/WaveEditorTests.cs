using System.Text.RegularExpressions;
using Xunit;

namespace RalleriaVOCALOID.Tests
{
    public class WaveEditorTests
    {
        // The text boxes' patterns: the wave editor's pitch shift box takes a signed count of
        // semitones, typed digit by digit; the tempo boxes (toolbar, tempo track, media clip) take
        // three digits and two decimals.
        [Fact]
        public void TextBoxPatternsTakeOnlyWhatTheBoxesAccept()
        {
            var pitchShift = new Regex(Ralleria.VOCALOID.Design.Sequence.pitchShiftTextRegexPattern);
            Assert.All(new[] { "-12", "7", "-" }, text => Assert.Matches(pitchShift, text));
            Assert.All(new[] { "1.5", "+3", "--1" }, text => Assert.DoesNotMatch(pitchShift, text));
            var tempo = new Regex(Ralleria.VOCALOID.Design.Sequence.tempoTextRegexPattern);
            Assert.All(new[] { "120", "120.5", "99.99" }, text => Assert.Matches(tempo, text));
            Assert.All(new[] { "1200", "120.505", "-120" }, text => Assert.DoesNotMatch(tempo, text));
        }
    }
}
