using Ralleria.VOCALOID;
using Ralleria.VOCALOID.VAE;
using Ralleria.VOCALOID.VSM;
using Xunit;

namespace RalleriaVOCALOID.Tests
{
    // Both read the one UserSettings instance, which is made on first use by whichever test comes first.
    [Collection("UserSettings")]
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
            // A long converts implicitly to a relative tick and back only by an explicit cast.
            VSMRelTick fromLong = 240L;
            Assert.Equal(240L, (long)fromLong);
            // Scaling by a fraction gives whole ticks: 960 × 0.5 = 480, 960 × 1/3 = 320.
            Assert.Equal(480, (length * 0.5).Value);
            Assert.Equal(320, (length * (1 / 3.0)).Value);
            // An int plus an absolute tick stays absolute: 480 + 1440 = 1920, halved to 960.
            Assert.Equal(new VSMAbsTick(960), (begin.Value + end) / 2);
        }

        [Fact]
        public void AbsTickRangeUnionSkipsEmptyRangesAndContainsIsHalfOpen()
        {
            var empty = new VSMAbsTickRange();
            var a = new VSMAbsTickRange(new VSMAbsTick(100), new VSMAbsTick(200));
            var b = new VSMAbsTickRange(new VSMAbsTick(150), new VSMAbsTick(400));
            Assert.True(empty.IsEmpty);
            // An empty range is the identity for Union on either side.
            Assert.Equal(a, empty.Union(a));
            Assert.Equal(a, a.Union(empty));
            // Overlapping 100–200 and 150–400 unite to 100–400, a duration of 300.
            var union = a.Union(b);
            Assert.Equal(100, union.Begin.Value);
            Assert.Equal(400, union.End.Value);
            Assert.Equal(300, union.Duration.Value);
            Assert.True(a.Contains(new VSMAbsTick(100)));
            // Contains is half open: the begin tick is inside, the end tick is not.
            Assert.False(a.Contains(new VSMAbsTick(200)));
            Assert.Equal(VSMRelTick.Zero, empty.Duration);
        }

        [Fact]
        public void MidiEffectIdsMapBothWaysAndTakeIsNotAStyleEffect()
        {
            foreach (VSMMidiEffectType type in System.Enum.GetValues(typeof(VSMMidiEffectType)))
            {
                // Every enum value must survive the trip through its id and back.
                Assert.Equal(type, WIVSMMidiEffectTypeExtension.GetMidiEffectType(type.GetMidiEffectID()));
            }
            // The take id names no midi effect type; it only appears among the ids to ignore.
            Assert.Null(WIVSMMidiEffectTypeExtension.GetMidiEffectType("take"));
            Assert.Equal(new[] { "Take" }, WIVSMEffectManagerExtension.IgnoringMidiEffectIds);
        }

        [Fact]
        public void PluginRequestsReachTheHostCallbacksWithItsClient()
        {
            // The host's client pointer is handed back unchanged to every callback.
            var client = new System.IntPtr(42);
            var seen = new System.Collections.Generic.List<string>();
            Ralleria.VOCALOID.VST.FuncSetDirtyCallback dirty = c => seen.Add("dirty:" + c);
            Ralleria.VOCALOID.VST.FuncRequestEnableLoopCallback loop = (c, enable) => seen.Add("loop:" + c + ":" + enable);
            var context = new Ralleria.VOCALOID.VST.VocVstiContext
            {
                Client = client,
                SetDirtyCallback = System.Runtime.InteropServices.Marshal.GetFunctionPointerForDelegate(dirty),
                RequestEnableLoopCallback = System.Runtime.InteropServices.Marshal.GetFunctionPointerForDelegate(loop),
            };
            Ralleria.VOCALOID.VST.VocVstiContextExtension.SetDirty(context);
            Ralleria.VOCALOID.VST.VocVstiContextExtension.RequestEnableLoop(context, true);
            // Callbacks the host left unset are skipped.
            Ralleria.VOCALOID.VST.VocVstiContextExtension.RequestStartPlayback(context);
            // The enable flag reaches the callback as 1 for true.
            Assert.Equal(new[] { "dirty:42", "loop:42:1" }, seen);
            // The function pointers alone do not keep the delegates from being collected, so they
            // are held alive until the calls are done.
            System.GC.KeepAlive(dirty);
            System.GC.KeepAlive(loop);
        }

        [Fact]
        public void SequenceFileKindsAreTakenFromTheExtension()
        {
            // Only the last extension counts, in any letter case; a dot in a directory name is
            // ignored.
            Assert.True(Sequence.HasV5Extension(@"C:\songs\a.VPR"));
            Assert.True(Sequence.HasV34Extension("a.vsqx"));
            Assert.True(Sequence.HasPpsfExtension("a.ppsf"));
            Assert.True(Sequence.HasSequenceExtension("dir.v1/b.vpr"));
            Assert.False(Sequence.HasSequenceExtension("a.vpr.bak"));
            Assert.False(Sequence.HasSequenceExtension("a.mid"));
        }

        [Fact]
        public void OpenAndImportDialogsOfferOnlyFilesTheSequenceOpens()
        {
            foreach (var filter in new[] { Ralleria.VOCALOID.Properties.Resources.FileDlg_Openable_Filter, Ralleria.VOCALOID.Properties.Resources.FileDlg_VSQX_Filter })
            {
                // A filter reads description|patterns, with the patterns separated by ';'; only
                // the first pattern list is checked.
                foreach (var pattern in filter.Split('|')[1].Split(';'))
                {
                    Assert.True(Sequence.HasSequenceExtension("a" + pattern.TrimStart('*')), pattern);
                }
            }
        }

        [Fact]
        public void LoopTicksConvertBetweenResolutions()
        {
            var host = new VEPPQTickRange(100, 48);
            VSMTickRange loop = host.ToVSMLoopRange();
            // 15360 / 480 = 32 host ticks per tick, rounded half to even: 100 -> 3, 48 -> 2.
            Assert.Equal(3, loop.Begin);
            Assert.Equal(2, loop.End);
            // Back again at 32 host ticks per tick: 3 × 32 = 96 and 5 × 32 = 160.
            var back = new VSMTickRange(3, 5).ToVEPPQTickRange();
            Assert.Equal(96, back.Begin);
            Assert.Equal(160, back.End);
        }

        [Fact]
        public void AbsTickInterpolationClampsAndSnapsNeighbours()
        {
            var a = new VSMAbsTick(100);
            var b = new VSMAbsTick(200);
            // A quarter of the way from 100 to 200 is 125; a factor above 1 clamps to the end.
            Assert.Equal(125, VSMAbsTickExtension.InterpolateLinear(a, b, 0.25f).Value);
            Assert.Equal(200, VSMAbsTickExtension.InterpolateLinear(a, b, 7f).Value);
            // Between neighbouring ticks any nonzero factor reaches the far tick: 100.1 gives 101,
            // and only 0 stays at 100.
            Assert.Equal(101, VSMAbsTickExtension.InterpolateLinear(a, new VSMAbsTick(101), 0.1f).Value);
            Assert.Equal(100, VSMAbsTickExtension.InterpolateLinear(a, new VSMAbsTick(101), 0f).Value);
        }

        [Fact]
        public void SortedListBoundsFindInsertionPointsOrMinusOne()
        {
            // LowerBound is the first index with an item ≥ the value and UpperBound the first with
            // an item > it; the reversed forms take the last index with ≤ or <. Each gives -1 when
            // no index qualifies, also for an empty list.
            var list = new System.Collections.Generic.List<int> { 30, 50, 70 };
            Assert.Equal(1, list.LowerBound(50));
            Assert.Equal(1, list.LowerBound(40));
            Assert.Equal(-1, list.LowerBound(80));
            Assert.Equal(2, list.UpperBound(51));
            Assert.Equal(-1, list.UpperBound(70));
            Assert.Equal(1, list.ReversedLowerBound(60));
            Assert.Equal(-1, list.ReversedLowerBound(20));
            Assert.Equal(0, list.ReversedUpperBound(50));
            Assert.Equal(-1, new System.Collections.Generic.List<int>().LowerBound(1));
            Assert.Equal(5, 9.SafeClamp(0, 5));
        }

        [Fact]
        public void UpdateNotificationsNameTheWrapperType()
        {
            Assert.Equal(typeof(WIVSMNote), WIVSMUpdateObserver.ToWrapperType(WIVSMUpdateObserver.VSMObjectType.Note));
            // An unknown object type maps to object rather than failing.
            Assert.Equal(typeof(object), WIVSMUpdateObserver.ToWrapperType(WIVSMUpdateObserver.VSMObjectType.Unknown));
            var args = new UpdateObserverNotifyEventArgs(VSMNotifyType.DidUpdateEffectBypass, typeof(WIVSMVoiceColorEffect), null);
            // A voice color effect counts as a midi effect and an audio effect does not; null
            // objects give an empty list.
            Assert.True(args.IsMidiEffectType);
            Assert.Empty(args.Objects);
            Assert.False(new UpdateObserverNotifyEventArgs(VSMNotifyType.DidInsert, typeof(WIVSMAudioEffect), null).IsMidiEffectType);
        }

        [Fact]
        public void TickRangeNormalizesAndShiftsToAbsolute()
        {
            var range = new VSMTickRange(960, 480);
            // Normalize swaps a reversed range so Begin ≤ End.
            range.Normalize();
            Assert.Equal(480, range.Begin);
            Assert.Equal(960, range.End);
            Assert.True(range.DurationTick == 480L);
            // Adding an absolute tick shifts both ends: 480 + 1920 = 2400, 960 + 1920 = 2880.
            var abs = range.Add(new VSMAbsTick(1920));
            Assert.Equal(2400, abs.Begin.Value);
            Assert.Equal(2880, abs.End.Value);
        }

        [Fact]
        public void BeatTimeDisplayIsOneBasedWithClockSteps()
        {
            Assert.Equal("1:1:1", new VSMBeatTime(0, 0, 0).ToDisplayString());
            // Bars and beats count from 1; 250 ticks into the beat show as the third step.
            Assert.Equal("3:2:3", new VSMBeatTime(2, 1, 250).ToDisplayString());
        }

        [Fact]
        public void DeviceGuidRoundTripsAndCompares()
        {
            var guid = System.Guid.Parse("01234567-89ab-cdef-0123-456789abcdef");
            GUID device = GUID.Guid2GUID(guid);
            // The fields are cast to the signed types the Guid constructor takes.
            Assert.Equal(guid, new System.Guid((int)device.Data1, (short)device.Data2, (short)device.Data3, device.Data4));
            Assert.True(GUID.Equals(device, GUID.Guid2GUID(guid)));
            var none = new GUID();
            // An initialised GUID must equal a default one, so it never matches a real device.
            none.Init();
            Assert.False(GUID.Equals(device, none));
            Assert.True(GUID.Equals(none, new GUID()));
        }
    
        /// <summary>
        /// Writes 16-bit stereo PCM with a four-byte LIST chunk ahead of fmt, so the reader must
        /// step over chunks it does not use.
        /// </summary>
        private static string WriteTestWave(string path, uint sampleRate, short[] left, short[] right)
        {
            using var writer = new System.IO.BinaryWriter(System.IO.File.Create(path));
            // Four bytes per frame: two channels of two bytes each.
            uint dataSize = (uint)(left.Length * 4);
            writer.Write(System.Text.Encoding.ASCII.GetBytes("RIFF"));
            writer.Write(36 + dataSize);
            writer.Write(System.Text.Encoding.ASCII.GetBytes("WAVE"));
            writer.Write(System.Text.Encoding.ASCII.GetBytes("LIST"));
            writer.Write(4u);
            writer.Write(System.Text.Encoding.ASCII.GetBytes("INFO"));
            writer.Write(System.Text.Encoding.ASCII.GetBytes("fmt "));
            writer.Write(16u);
            writer.Write((ushort)1);
            writer.Write((ushort)2);
            writer.Write(sampleRate);
            // Byte rate is the sample rate times the block align of 4.
            writer.Write(sampleRate * 4);
            writer.Write((ushort)4);
            writer.Write((ushort)16);
            writer.Write(System.Text.Encoding.ASCII.GetBytes("data"));
            writer.Write(dataSize);
            for (int i = 0; i < left.Length; i++)
            {
                writer.Write(left[i]);
                writer.Write(right[i]);
            }
            return path;
        }

        [Fact]
        public void WaveFileReadsSplitsChannelsAndWritesBack()
        {
            using var dir = new TemporaryDirectory();
            string src = WriteTestWave(System.IO.Path.Combine(dir.Path, "src.wav"), 44100, new short[] { 1, -5, 7, 3 }, new short[] { 10, 20, -30, 40 });
            var wave = new WaveFile();
            Assert.Equal(WaveFileError.None, wave.ReadWave(src));
            Assert.Equal(2, wave.ChannelCount);
            Assert.Equal(4, wave.NumSamples);
            Assert.Equal(-30, wave.SampleAtIndex(2, 1));
            // An index past the last frame reads as 0 instead of throwing.
            Assert.Equal(0, wave.SampleAtIndex(9, 0));
            // Left samples 1, -5, 7 give min -5 and max 7; a range whose begin equals its end
            // gives no thumb.
            var thumb = wave.Thumb(0, 3, 0).Value;
            Assert.Equal(-5, thumb.Min);
            Assert.Equal(7, thumb.Max);
            Assert.Null(wave.Thumb(3, 3, 0));

            var copy = new WaveFile();
            Assert.True(copy.DuplicateWaveHeader(wave));
            // The copied header carries rate and channels; the frames still have to be allocated.
            copy.SetupSamples(2);
            copy.SetSampleAtIndex(1, 0, 123);
            string dst = System.IO.Path.Combine(dir.Path, "dst.wav");
            Assert.Equal(WaveFileError.None, copy.WriteWave(dst));
            var back = new WaveFile();
            Assert.Equal(WaveFileError.None, back.ReadWave(dst));
            Assert.Equal(2, back.NumSamples);
            Assert.Equal(123, back.SampleAtIndex(1, 0));
            // The property is the frame count and the sample rate.
            Assert.Equal(System.Tuple.Create(2L, 44100), AudioFileTool.GetAssetProperty(dst));
        }

        [Fact]
        public void WaveFileRejectsOtherRatesAndMissingFiles()
        {
            using var dir = new TemporaryDirectory();
            string src = WriteTestWave(System.IO.Path.Combine(dir.Path, "48k.wav"), 48000, new short[] { 1 }, new short[] { 2 });
            // Only 44100 Hz is read; other rates are an invalid format.
            Assert.Equal(WaveFileError.InvalidFormat, new WaveFile().ReadWave(src));
            Assert.Equal(WaveFileError.FileNotExist, new WaveFile().ReadWave(System.IO.Path.Combine(dir.Path, "none.wav")));
            // An unreadable file reports zero frames and a zero rate.
            Assert.Equal(System.Tuple.Create(0L, 0), AudioFileTool.GetAssetProperty(src));
        }

        [Fact]
        public void AugmentedAudioBufferKeepsPathAndGivesThumbsPerChannel()
        {
            using var dir = new TemporaryDirectory();
            string src = WriteTestWave(System.IO.Path.Combine(dir.Path, "a.wav"), 44100, new short[] { 4, -8 }, new short[] { 100, 50 });
            var buffer = new AugmentedAudioBuffer();
            Assert.False(buffer.Load(System.IO.Path.Combine(dir.Path, "missing.wav")));
            // A failed load leaves the path empty.
            Assert.Equal(string.Empty, buffer.Path);
            Assert.True(buffer.Load(src));
            Assert.Equal(src, buffer.Path);
            IVSMSampleEnumerator samples = buffer;
            Assert.Equal(2, samples.NumSamples);
            // Length in seconds is frames over rate: 2 / 44100.
            Assert.Equal(2 / 44100.0, samples.TimeLength, 9);
            var thumbs = samples.ThumbWithRange(0, 2);
            // One thumb per channel: the left minimum is -8, the right maximum 100.
            Assert.Equal(2, thumbs.Count);
            Assert.Equal(-8, thumbs[0].Value.Min);
            Assert.Equal(100, thumbs[1].Value.Max);
        }

        [Fact]
        public void RecentDocumentsAreStoredForTheNextStart()
        {
            using var dir = new TemporaryDirectory();
            string song = System.IO.Path.Combine(dir.Path, "song.vpr");
            System.IO.File.WriteAllText(song, "x");
            UserSettings.Instance.RegisterRecentDocuments(new System.Collections.ObjectModel.ObservableCollection<string> { song, System.IO.Path.Combine(dir.Path, "gone.vpr") });
            // Only files that exist are kept.
            Assert.Equal(new[] { song }, UserSettings.Instance.RecentDocuments);
        }

        [Fact]
        public void TemporaryFilesAreUniqueAndCleanedUp()
        {
            string a = FileManager.TemporaryWaveFilePath;
            // Every read of the property yields a new path.
            Assert.NotEqual(a, FileManager.TemporaryWaveFilePath);
            Assert.EndsWith(".wav", a);
            string path;
            using (var dir = new TemporaryDirectory())
            {
                path = dir.Path;
                string src = System.IO.Path.Combine(path, "x.txt");
                string dst = System.IO.Path.Combine(path, "y.txt");
                System.IO.File.WriteAllText(src, "x");
                FileManager.MoveFile(src, dst);
                Assert.True(System.IO.File.Exists(dst) && !System.IO.File.Exists(src));
                FileManager.RemoveFile(dst);
                Assert.False(System.IO.File.Exists(dst));
                // A null path is accepted and does nothing.
                FileManager.RemoveFile(null);
            }
            // Disposing the temporary directory removes it with its contents.
            Assert.False(System.IO.Directory.Exists(path));
        }
    }
}
