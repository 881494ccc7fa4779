using Ralleria.VOCALOID;
using Ralleria.VOCALOID.G2PA;
using Ralleria.VOCALOID.MusicalEditor;
using Xunit;

namespace RalleriaVOCALOID.Tests
{
    public class MusicalEditorTests
    {
        // ---- lyric splitting (insert lyrics over several notes) ----

        [Fact]
        public void EnglishWordsSplitOnSpacesAndHyphensKeepChainMark()
        {
            // A run of spaces gives no empty syllable, and a hyphen inside a word stays on the
            // syllable before it.
            Assert.Equal(new[] { "beau-", "ti-", "ful", "day" }, Syllables.Split("beau-ti-ful  day", G2PAManagerLangID.ENG));
        }

        [Fact]
        public void LoneHyphenIsMelismaInEveryLanguage()
        {
            // A hyphen standing alone is a syllable of its own.
            Assert.Equal(new[] { "la", "-", "la" }, Syllables.Split("la - la", G2PAManagerLangID.ESP));
            Assert.Equal(new[] { "あ", "-" }, Syllables.Split("あ -", G2PAManagerLangID.JPN));
        }

        [Fact]
        public void JapaneseSplitsIntoMoraeWithSmallKanaJoined()
        {
            // Small kana join the mora before them, while the long vowel mark stands alone.
            Assert.Equal(new[] { "きゃ", "ん", "ディ", "ー" }, Syllables.Split("きゃんディー", G2PAManagerLangID.JPN));
            // A small kana opening a word does not join the word before it.
            Assert.Equal(new[] { "か", "ゃ" }, Syllables.Split("か\u3000ゃ", G2PAManagerLangID.JPN));
        }

        [Fact]
        public void KoreanAndChineseSplitPerCharacterButKeepLatinRuns()
        {
            Assert.Equal(new[] { "사", "랑" }, Syllables.Split("사랑", G2PAManagerLangID.KOR));
            // A Latin run among Chinese characters stays one syllable.
            Assert.Equal(new[] { "你", "好", "ma" }, Syllables.Split("你好ma", G2PAManagerLangID.CHS));
        }

        [Fact]
        public void EmptyLyricsGiveNoSyllables()
        {
            Assert.Empty(Syllables.Split("   ", G2PAManagerLangID.ENG));
            // Whitespace or null lyrics give an empty list, not null.
            Assert.Empty(Syllables.Split(null, G2PAManagerLangID.JPN));
        }

        // ---- phonetic symbol rules ----

        [Fact]
        public void PhonemesAreSeparatedBySingleSpaces()
        {
            // Any whitespace run, tabs and line breaks included, becomes one space, and both ends
            // are trimmed.
            Assert.Equal("k a N", Syllables.NormalizePhonemes("  k\ta   N \r\n"));
            Assert.Equal(string.Empty, Syllables.NormalizePhonemes(" \t"));
        }

        [Fact]
        public void JapaneseMoraicNasalFormsAreKindsOfN()
        {
            foreach (var n in new[] { "N\\", "N", "N'", "m", "m'", "J", "n" })
            {
                Assert.True(PhonemeTool.Japanese.IsKindOfN(n), n);
            }
            Assert.False(PhonemeTool.Japanese.IsKindOfN("a"));
            Assert.False(PhonemeTool.Japanese.IsKindOfN("k"));
            Assert.False(PhonemeTool.Japanese.IsKindOfN(null));
        }

        [Fact]
        public void JapaneseVowelsAreTheFiveVowelSymbols()
        {
            Assert.True(PhonemeTool.Japanese.IsVowel("M"));
            // "M" is a vowel symbol here while "u" is not.
            Assert.False(PhonemeTool.Japanese.IsVowel("u"));
            Assert.False(PhonemeTool.Japanese.IsVowel("N\\"));
        }

        // ---- note jobs: split and staccato ----

        [Fact]
        public void SplitLengthIsTheQuarterNoteResolutionDividedByTheLength()
        {
            // The quarter-note resolution divided by the length: 480 / 2 = 240, 480 / 16 = 30.
            Assert.Equal(240L, SplitNoteInfo.SplittingLengthToTick(SplitNoteInfo.NoteSplittingLength.Eighth).Value);
            Assert.Equal(30L, SplitNoteInfo.SplittingLengthToTick(SplitNoteInfo.NoteSplittingLength.SixtyFourth).Value);
        }

        [Fact]
        public void StaccatoStrengthSetsVelocityAndFallingAmplitudes()
        {
            // Strong uses the full MIDI velocity; amplitudes fall from start to whole to end.
            Assert.Equal(127, StaccatoInfo.GetVelocity(StaccatoInfo.Type.Strong));
            Assert.True(StaccatoInfo.GetAmplitudeStart(StaccatoInfo.Type.Weak) > StaccatoInfo.GetAmplitudeWhole(StaccatoInfo.Type.Weak));
            Assert.True(StaccatoInfo.GetAmplitudeWhole(StaccatoInfo.Type.Weak) > StaccatoInfo.GetAmplitudeEnd(StaccatoInfo.Type.Weak));
            // A value outside the three strengths is treated as Medium.
            Assert.Equal(StaccatoInfo.GetVelocity(StaccatoInfo.Type.Medium), StaccatoInfo.GetVelocity((StaccatoInfo.Type)99));
        }

        // ---- paste note properties dialog ----

        // ---- transpose ----
    }
}
