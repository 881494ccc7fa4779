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
            Assert.Equal(new[] { "beau-", "ti-", "ful", "day" }, Syllables.Split("beau-ti-ful  day", G2PAManagerLangID.ENG));
        }

        [Fact]
        public void LoneHyphenIsMelismaInEveryLanguage()
        {
            Assert.Equal(new[] { "la", "-", "la" }, Syllables.Split("la - la", G2PAManagerLangID.ESP));
            Assert.Equal(new[] { "あ", "-" }, Syllables.Split("あ -", G2PAManagerLangID.JPN));
        }

        [Fact]
        public void JapaneseSplitsIntoMoraeWithSmallKanaJoined()
        {
            Assert.Equal(new[] { "きゃ", "ん", "ディ", "ー" }, Syllables.Split("きゃんディー", G2PAManagerLangID.JPN));
            // A small kana opening a word does not join the word before it.
            Assert.Equal(new[] { "か", "ゃ" }, Syllables.Split("か\u3000ゃ", G2PAManagerLangID.JPN));
        }

        [Fact]
        public void KoreanAndChineseSplitPerCharacterButKeepLatinRuns()
        {
            Assert.Equal(new[] { "사", "랑" }, Syllables.Split("사랑", G2PAManagerLangID.KOR));
            Assert.Equal(new[] { "你", "好", "ma" }, Syllables.Split("你好ma", G2PAManagerLangID.CHS));
        }

        [Fact]
        public void EmptyLyricsGiveNoSyllables()
        {
            Assert.Empty(Syllables.Split("   ", G2PAManagerLangID.ENG));
            Assert.Empty(Syllables.Split(null, G2PAManagerLangID.JPN));
        }

        // ---- phonetic symbol rules ----

        [Fact]
        public void PhonemesAreSeparatedBySingleSpaces()
        {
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
            Assert.False(PhonemeTool.Japanese.IsVowel("u"));
            Assert.False(PhonemeTool.Japanese.IsVowel("N\\"));
        }

        // ---- note jobs: split and staccato ----

        [Fact]
        public void SplitLengthIsTheQuarterNoteResolutionDividedByTheLength()
        {
            Assert.Equal(240L, SplitNoteInfo.SplittingLengthToTick(SplitNoteInfo.NoteSplittingLength.Eighth).Value);
            Assert.Equal(30L, SplitNoteInfo.SplittingLengthToTick(SplitNoteInfo.NoteSplittingLength.SixtyFourth).Value);
        }

        [Fact]
        public void StaccatoStrengthSetsVelocityAndFallingAmplitudes()
        {
            Assert.Equal(127, StaccatoInfo.GetVelocity(StaccatoInfo.Type.Strong));
            Assert.True(StaccatoInfo.GetAmplitudeStart(StaccatoInfo.Type.Weak) > StaccatoInfo.GetAmplitudeWhole(StaccatoInfo.Type.Weak));
            Assert.True(StaccatoInfo.GetAmplitudeWhole(StaccatoInfo.Type.Weak) > StaccatoInfo.GetAmplitudeEnd(StaccatoInfo.Type.Weak));
            // A value outside the three strengths is treated as Medium.
            Assert.Equal(StaccatoInfo.GetVelocity(StaccatoInfo.Type.Medium), StaccatoInfo.GetVelocity((StaccatoInfo.Type)99));
        }

        // ---- quantize settings (1 to 64, triplet, off) ----

        [Fact]
        public void QuantizeStepIsTheWholeNoteDividedByTheDenominator()
        {
            // MainViewModel.GetTickPerQuantize divides the whole note (1920 ticks) by GetDenom.
            Assert.Equal(240.0, 1920 / QuantizeTypeEnum.Eighth.GetDenom());
            Assert.Equal(30.0, 1920 / QuantizeTypeEnum.SixtyFourth.GetDenom());
            // Three triplet steps fill two straight steps.
            Assert.Equal(2 * (1920 / QuantizeTypeEnum.Quarter.GetDenom()), 3 * (1920 / QuantizeTypeEnum.Quarter_Triplet.GetDenom()));
            // Off gives a step of almost zero, which rounds to 0 ticks.
            Assert.Equal(0, (int)(1920 / QuantizeTypeEnum.Off.GetDenom()));
        }

        [Fact]
        public void NextAndPreviousWalkFromCoarseToFineAndClampAtTheEnds()
        {
            Assert.Equal(QuantizeTypeEnum.Sixteenth, QuantizeSteps.Next(QuantizeTypeEnum.Eighth));
            Assert.Equal(QuantizeTypeEnum.Off, QuantizeSteps.Next(QuantizeTypeEnum.SixtyFourth));
            Assert.Equal(QuantizeTypeEnum.Off, QuantizeSteps.Next(QuantizeTypeEnum.Off));
            Assert.Equal(QuantizeTypeEnum.One, QuantizeSteps.Previous(QuantizeTypeEnum.One));
            Assert.Equal(QuantizeTypeEnum.SixtyFourth, QuantizeSteps.Previous(QuantizeTypeEnum.Off));
            // Triplets step among themselves; past the finest is Off, before the coarsest is One.
            Assert.Equal(QuantizeTypeEnum.Eighth_Triplet, QuantizeSteps.Next(QuantizeTypeEnum.Quarter_Triplet));
            Assert.Equal(QuantizeTypeEnum.Off, QuantizeSteps.Next(QuantizeTypeEnum.SixtyFourth_Triplet));
            Assert.Equal(QuantizeTypeEnum.One, QuantizeSteps.Previous(QuantizeTypeEnum.Half_Triplet));
        }

        [Fact]
        public void TripletToggleMatchesStraightAndTripletValuesBothWays()
        {
            Assert.Equal(QuantizeTypeEnum.Eighth_Triplet, QuantizeSteps.ToggleTriplet(QuantizeTypeEnum.Eighth));
            Assert.Equal(QuantizeTypeEnum.Eighth, QuantizeSteps.ToggleTriplet(QuantizeTypeEnum.Eighth_Triplet));
            Assert.True(QuantizeSteps.IsTriplet(QuantizeTypeEnum.SixtyFourth_Triplet));
            // One and Off have no triplet partner.
            Assert.Equal(QuantizeTypeEnum.One, QuantizeSteps.ToggleTriplet(QuantizeTypeEnum.One));
            Assert.Equal(QuantizeTypeEnum.Off, QuantizeSteps.ToggleTriplet(QuantizeTypeEnum.Off));
        }

        // ---- paste note properties dialog ----

        [Fact]
        public void LeafStartsFromTheRememberedSettingOnlyWhenTheClipboardCanCopyIt()
        {
            var remembered = NoteProperty.LyricsAndPhonemes | NoteProperty.Attack;
            Assert.Equal((true, true), NotePropertyRules.LeafState(NoteProperty.Attack, true, remembered));
            Assert.Equal((false, true), NotePropertyRules.LeafState(NoteProperty.Release, true, remembered));
            Assert.Equal((false, false), NotePropertyRules.LeafState(NoteProperty.Attack, false, remembered));
        }

        [Fact]
        public void GroupIsCheckedByAnyChildAndOpensOnPartialSelection()
        {
            Assert.Equal((true, true, true), NotePropertyRules.GroupState(3, 1, true, false));
            Assert.Equal((true, true, false), NotePropertyRules.GroupState(3, 3, true, false));
            Assert.Equal((false, false, false), NotePropertyRules.GroupState(3, 0, false, false));
            Assert.Equal((false, true, true), NotePropertyRules.GroupState(2, 0, true, true));
        }

        [Fact]
        public void DisabledLeafKeepsItsRememberedBit()
        {
            var remembered = NoteProperty.DirectPitch;
            Assert.Equal((int)NoteProperty.DirectPitch, NotePropertyRules.RememberedValue(NoteProperty.DirectPitch, false, false, remembered));
            Assert.Equal(0, NotePropertyRules.RememberedValue(NoteProperty.DirectPitch, true, false, remembered));
            Assert.Equal((int)NoteProperty.Attack, NotePropertyRules.RememberedValue(NoteProperty.Attack, true, true, remembered));
            Assert.Equal(0, NotePropertyRules.RememberedValue(NoteProperty.Attack, false, true, remembered));
        }

        // ---- transpose ----

        [Fact]
        public void TransposeAmountStaysWithinTwoOctavesAndZeroIsRefused()
        {
            Assert.Equal(24, TransposeRules.ClampAmount(20 + TransposeRules.OctaveStep));
            Assert.Equal(-24, TransposeRules.ClampAmount(-30));
            Assert.True(TransposeRules.CanApply("-12"));
            Assert.True(TransposeRules.CanApply("+3"));
            Assert.False(TransposeRules.CanApply("0"));
            Assert.False(TransposeRules.CanApply("25"));
            Assert.False(TransposeRules.CanApply("-"));
            // The typing pattern lets a sign and up to two digits through.
            Assert.True(TransposeRules.IsAcceptableText("-"));
            Assert.True(TransposeRules.IsAcceptableText("99"));
            Assert.False(TransposeRules.IsAcceptableText("123"));
            Assert.False(TransposeRules.IsAcceptableText("1a"));
        }

        [Fact]
        public void TransposedNotesStayOnTheKeyboard()
        {
            Assert.Equal(72, TransposeRules.TransposedNoteNumber(60, 12));
            Assert.Equal(127, TransposeRules.TransposedNoteNumber(120, 24));
            Assert.Equal(0, TransposeRules.TransposedNoteNumber(5, -24));
        }

        // ---- convert phonetic symbols and phoneme lock ----

        [Fact]
        public void ChainNoteDropsItsChainMarkBeforePhonemesAreRebuilt()
        {
            Assert.Equal("ab", LyricRules.LyricToRebuild("ab-", false, true));
            // A melisma keeps its lyric whole, and so does a plain note.
            Assert.Equal("-", LyricRules.LyricToRebuild("-", true, true));
            Assert.Equal("la", LyricRules.LyricToRebuild("la", false, false));
            Assert.Equal(string.Empty, LyricRules.LyricToRebuild(string.Empty, false, true));
        }

        [Fact]
        public void ConversionStartsOnTheNotesLanguageWhenTheVoiceBankOffersIt()
        {
            Assert.Equal(3, LyricRules.InitialLanguage(new[] { 0, 3, 4 }, 3));
            Assert.Equal(0, LyricRules.InitialLanguage(new[] { 0, 3, 4 }, 1));
            Assert.Equal(-1, LyricRules.InitialLanguage(new int[0], 1));
        }

        // ---- insert a rest, divide notes ----

        [Fact]
        public void RestLengthIsOneTickToTenWholeNotes()
        {
            Assert.Equal(1, InsertRestRules.ClampLength(InsertRestRules.DefaultLength - InsertRestRules.Step));
            Assert.Equal(19200, InsertRestRules.ClampLength(20000));
            Assert.True(InsertRestRules.CanApply("480"));
            Assert.False(InsertRestRules.CanApply("0"));
            Assert.False(InsertRestRules.CanApply("99999"));
            Assert.False(InsertRestRules.CanApply(string.Empty));
            Assert.True(InsertRestRules.IsAcceptableText(string.Empty));
            Assert.False(InsertRestRules.IsAcceptableText("123456"));
            Assert.False(InsertRestRules.IsAcceptableText("-1"));
        }

        [Fact]
        public void NoteDividesOnlyIntoPiecesOfAtLeastThirtyTicks()
        {
            Assert.True(DivideNoteRules.CanDivide(60, 2));
            Assert.False(DivideNoteRules.CanDivide(59, 2));
            Assert.True(DivideNoteRules.CanDivide(100, 3));
            Assert.False(DivideNoteRules.CanDivide(100, 4));
            Assert.Equal(50, DivideNoteRules.ClampCount(51));
            Assert.Equal(2, DivideNoteRules.ClampCount(1));
            Assert.False(DivideNoteRules.IsCountInRange(1));
        }

        [Fact]
        public void EqualDivisionCutsFromTheRear()
        {
            Assert.Equal(new long[] { 320, 160 }, DivideNoteRules.CutPositions(0, 480, 3));
            Assert.Equal(new long[] { 1200 }, DivideNoteRules.CutPositions(960, 480, 2));
            Assert.Empty(DivideNoteRules.CutPositions(0, 480, 1));
        }

        // ---- extract lyrics ----

        [Fact]
        public void ExtractedLyricsJoinWordsChainsAndMelismasPerLanguageLine()
        {
            var notes = new[]
            {
                new LyricRules.LyricNote("Hel-", 1, false, true),
                new LyricRules.LyricNote("lo", 1, false, false),
                new LyricRules.LyricNote("-", 1, true, false),
                new LyricRules.LyricNote("world", 1, false, false),
                new LyricRules.LyricNote("さ", 0, false, false),
                new LyricRules.LyricNote("く", 0, false, false),
            };
            Assert.Equal("Hello - world\nさ く", LyricRules.ExtractLyricsText(notes, 100));
            // The text is cut to the maximum length.
            Assert.Equal("Hello", LyricRules.ExtractLyricsText(notes, 5));
            // A melisma that starts a line stands on its own line.
            Assert.Equal("-\nla", LyricRules.ExtractLyricsText(new[] { new LyricRules.LyricNote("-", 1, true, false), new LyricRules.LyricNote("la", 1, false, false) }, 100));
        }

        // ---- piano keyboard ----

        [Fact]
        public void WhiteKeysAreTheNaturalNotesOnTheKeyboardOnly()
        {
            Assert.True(KeyboardRules.IsWhiteKey(60));
            Assert.False(KeyboardRules.IsWhiteKey(61));
            Assert.True(KeyboardRules.IsWhiteKey(71));
            Assert.False(KeyboardRules.IsWhiteKey(128));
            Assert.False(KeyboardRules.IsWhiteKey(-1));
        }

        [Fact]
        public void SevenWhiteKeysFillTheTwelveRowsOfAnOctave()
        {
            double total = 0;
            for (int key = 60; key < 72; key++)
            {
                if (KeyboardRules.IsWhiteKey(key))
                {
                    total += KeyboardRules.WhiteKeyHeight(key, 10.0);
                }
            }
            Assert.Equal(120.0, total, 6);
        }

        [Fact]
        public void OnlyCKeysAreLabelledWithTheirOctave()
        {
            Assert.Equal("C3", KeyboardRules.OctaveLabel(60));
            Assert.Equal("C-2", KeyboardRules.OctaveLabel(0));
            Assert.Null(KeyboardRules.OctaveLabel(62));
        }

        [Fact]
        public void RowUnderThePointCountsFromTheBottomAndStaysOnTheKeyboard()
        {
            Assert.Equal(0, KeyboardRules.NoteNumberAt(1280, 1275, 10));
            Assert.Equal(60, KeyboardRules.NoteNumberAt(1280, 675, 10));
            Assert.Equal(127, KeyboardRules.NoteNumberAt(1280, -50, 10));
            Assert.Equal(0, KeyboardRules.NoteNumberAt(1280, 1300, 10));
        }

        // ---- control-parameter area: drawing a line ----

        [Fact]
        public void PointInTheParameterAreaMapsToAValueFromMinToMax()
        {
            // Min 0, max 127 over 254 pixels starting 7 pixels down: a scale of 0.5.
            Assert.Equal(100, ControlParameterRules.ValueAt(7 + 54, 254, 7, 0, 127, 64, false));
            Assert.Equal(127, ControlParameterRules.ValueAt(0, 254, 7, 0, 127, 64, false));
            Assert.Equal(0, ControlParameterRules.ValueAt(400, 254, 7, 0, 127, 64, false));
            // Pitch bend snaps near zero to its default.
            Assert.Equal(0, ControlParameterRules.ValueAt(7 + 100.5, 201, 7, -8192, 8191, 0, true));
        }

        [Fact]
        public void ValueIsDrawnAtTheInverseOfThePointRule()
        {
            Assert.Equal(7.0, ControlParameterRules.YOf(127, 254, 7, 0, 127), 6);
            Assert.Equal(261.0, ControlParameterRules.YOf(0, 254, 7, 0, 127), 6);
            double y = ControlParameterRules.YOf(100, 254, 7, 0, 127);
            Assert.Equal(100, ControlParameterRules.ValueAt(y, 254, 7, 0, 127, 64, false));
        }

        // ---- ruler and piano roll scale ----

        [Fact]
        public void ViewPositionAndTickConvertBothWays()
        {
            Assert.Equal(1200L, ViewScaleRules.TickAt(100, 40, 480));
            Assert.Equal(0L, ViewScaleRules.TickAt(0, 40, 480));
            // A whole note of four 40-pixel beats is 160 pixels wide.
            Assert.Equal(100.0, ViewScaleRules.XOf(1200, 160, 480), 6);
            Assert.Equal(1920L, ViewScaleRules.TickAt(ViewScaleRules.XOf(1920, 160, 480), 40, 480));
        }

        [Fact]
        public void HigherNotesSitInHigherRows()
        {
            Assert.Equal(0.0, ViewScaleRules.RowTop(127, 10), 6);
            Assert.Equal(1270.0, ViewScaleRules.RowTop(0, 10), 6);
            Assert.Equal(60, KeyboardRules.NoteNumberAt(1280, ViewScaleRules.RowTop(60, 10) + 5, 10));
        }
    }
}
