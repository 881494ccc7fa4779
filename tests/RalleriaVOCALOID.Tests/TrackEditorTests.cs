using System.Collections.Generic;
using System.Linq;
using Ralleria.VOCALOID;
using Ralleria.VOCALOID.MIDIInput;
using Ralleria.VOCALOID.TrackEditor;
using Ralleria.VOCALOID.VSM;
using Xunit;

namespace RalleriaVOCALOID.Tests
{
    public class TrackEditorTests
    {
        // Add-track dialog: the name a new track gets from MultiTrackAdditionParam.

        [Theory]
        [InlineData(VSMTrackType.MidiAi, "VOCALOID:AI")]
        [InlineData(VSMTrackType.Midi, "VOCALOID")]
        [InlineData(VSMTrackType.Audio, "Audio")]
        public void EmptyTrackNameTakesTheDefaultOfItsType(VSMTrackType type, string expected)
        {
            var param = new MultiTrackAdditionParam { TrackType = type, TrackCount = 2 };

            Assert.True(param.NormalizeTrackName());
            Assert.Equal(expected, param.TrackName);
        }

        [Fact]
        public void GivenTrackNameIsKeptAndUnknownTypeIsRefused()
        {
            var named = new MultiTrackAdditionParam { TrackType = VSMTrackType.Audio, TrackName = "Lead" };
            Assert.True(named.NormalizeTrackName());
            Assert.Equal("Lead", named.TrackName);

            var unknown = new MultiTrackAdditionParam { TrackType = (VSMTrackType)99 };
            Assert.False(unknown.NormalizeTrackName());
            Assert.Equal(string.Empty, unknown.TrackName);
        }

        // Automation lanes (volume, pan): the value the headers and mixer show at a song position.

        [Fact]
        public void AutomationRunsStraightBetweenPointsAndHoldsAfterTheLast()
        {
            var points = new List<(long Tick, int Value)> { (960, 600), (0, 400) };

            Assert.Equal(400, AutomationCalculator.Calculate(points, 0, 0));
            Assert.Equal(500, AutomationCalculator.Calculate(points, 480, 0));
            Assert.Equal(600, AutomationCalculator.Calculate(points, 960, 0));
            Assert.Equal(600, AutomationCalculator.Calculate(points, 5000, 0));

            // Before the first point the value starts from the default.
            var late = new List<(long Tick, int Value)> { (1000, 200) };
            Assert.Equal(150, AutomationCalculator.Calculate(late, 500, 100));
            Assert.Equal(100, AutomationCalculator.Calculate(late, -10, 100));
            Assert.Equal(64, AutomationCalculator.Calculate(new List<(long, int)>(), 700, 64));

            // Halfway values round away from zero.
            Assert.Equal(1, AutomationCalculator.Calculate(new List<(long Tick, int Value)> { (0, 0), (2, 1) }, 1, 0));
        }

        // Realtime recording: the range a take covers while the song position moves.

        [Fact]
        public void RecordingTakeGrowsOnlyOutwards()
        {
            var take = new RecPart(null);
            take.ExpandPartBegin(960);
            Assert.Equal(960, take.AbsBeginTick.Value);
            Assert.Equal(0, take.DurationTick.Value);

            take.ExpandPartEnd(1920);
            take.ExpandPartBegin(480);
            take.ExpandPartEnd(1000);
            take.ExpandPartBegin(700);

            Assert.Equal(480, take.AbsBeginTick.Value);
            Assert.Equal(1920, take.AbsEndTick.Value);
            Assert.Equal(1440, take.DurationTick.Value);
            Assert.Null(RecContext.Make(null));
        }

        // Realtime recording from the system's MIDI input: a short message as a note.

        [Fact]
        public void MidiShortMessageGivesNoteOnOrOff()
        {
            Assert.True(MIDIInputDevice.TryGetNote(0x643C91, out int noteNumber, out bool isOn));
            Assert.Equal((60, true), (noteNumber, isOn));
            Assert.True(MIDIInputDevice.TryGetNote(0x003C90, out _, out isOn));
            Assert.False(isOn);
            Assert.True(MIDIInputDevice.TryGetNote(0x403C80, out _, out isOn));
            Assert.False(isOn);
            Assert.False(MIDIInputDevice.TryGetNote(0x7F07B0, out _, out _));
        }

        // Selecting a track and then a part in one operation: the track is the primary selection.

        [Fact]
        public void TrackOutranksPartAsPrimarySelection()
        {
            var state = new SelectionState();
            state.Select((WIVSMTrack)null, true);
            state.Select((WIVSMPart)null, true);
            Assert.Equal(SelectionObjectType.Track, state.PrimarySelectionObject.Type);
        }
    }
}
