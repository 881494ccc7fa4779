using Ralleria.VOCALOID.MIDIInput;
using Ralleria.VOCALOID.TrackEditor;
using Ralleria.VOCALOID.VAE;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID
{
    /// <summary>
    /// メインのビューモデルのうち、トラックエディタが呼ぶ部分 (メディアへの追加、テンポ編集の可否、リアルタイム録音、MIDIファイルの読み込み)
    /// </summary>
    public partial class MainViewModel
    {
        /// <summary>
        /// 選択したパートをメディアに加える (トラックエディタ区画が結び付ける)
        /// </summary>
        public static DelegateCommand AddPartToMediaCommand { get; private set; } = new Media.AddPartToMediaCommand();

        /// <summary>
        /// テンポを編集できるか (シーケンスが無ければ編集できる扱い)
        /// </summary>
        public bool CanEditTempo => Sequence?.CanEditTempo ?? true;

        /// <summary>
        /// リアルタイム録音の状態 (録音していない間は null)
        /// </summary>
        public RealtimeRecorder Recorder { get; private set; }

        /// <summary>
        /// リアルタイム録音を始める: MIDI録音が有効な各トラックに、再生位置から始まるテイクを用意し、
        /// 止まっていれば再生を始める
        /// </summary>
        public void PrepareRealtimeRecording(bool isPlaying)
        {
            // Without a sequence or a recording context, nothing starts and IsRecording stays
            // unchanged.
            if (VSMSequence is not { } vsmSequence || RecContext.Make(vsmSequence) is not { } context)
            {
                return;
            }

            var recorder = new RealtimeRecorder();
            // A song position before zero is clamped, so no take starts before tick 0.
            VSMAbsTick now = VSMAbsTick.Max(SongPosition, VSMAbsTick.Zero);
            foreach (var track in vsmSequence.MidiRecordingEnabledTracks)
            {
                // Each take starts at the play position. A track whose recording cannot begin is
                // skipped.
                recorder.BeginTrackRecording(track, context)?.RecPart?.ExpandPartBegin(now);
            }
            // Recorder is set before the note handlers are hooked, so the first incoming notes
            // find a recorder.
            Recorder = recorder;
            IsRecording = true;
            // 録音中は、ホストの MIDI イベント (プラグイン) と、単体起動ではシステムの MIDI 入力のノートをテイクに加える
            if (App.AudioPlayer is { } audioPlayer)
            {
                // A note-on with velocity 0 counts as note-off, as MIDI allows.
                audioPlayer.ReceiveEventInfo = info => ReceiveRecNote(info.Pitch, info.NoteOnOff != 0 && info.Velocity > 0);
                if (audioPlayer.ConnectMode == VEConnectMode.StandAlone)
                {
                    try
                    {
                        // If the device cannot be opened, the error is shown but recording goes on
                        // with host events only.
                        MIDIInputDevice.Open(ReceiveRecNote);
                    }
                    catch (Exception e)
                    {
                        MessageBoxDeliverer.GeneralError(e.Message);
                    }
                }
            }

            if (!isPlaying)
            {
                StartPlay(null);
            }
            TrackEditorVM?.DoUpdateView(this, TrackEditor.UpdateViewTypeFlag.RecordingStart);
        }

        /// <summary>
        /// リアルタイム録音を終える: 再生を止め、開いているテイクを現在位置で閉じ、
        /// ノートのあるテイクをそれぞれのトラックのMIDIパートにする
        /// </summary>
        public void PostprocessingRealtimeRecording()
        {
            // Recorder is cleared before the takes are written. Notes dispatched after this find
            // null and are dropped, while the local copy is still processed.
            var recorder = Recorder;
            VSMAbsTick now = VSMAbsTick.Max(SongPosition, VSMAbsTick.Zero);

            Recorder = null;
            IsRecording = false;
            if (App.AudioPlayer is { } audioPlayer)
            {
                audioPlayer.ReceiveEventInfo = null;
            }
            // The device is closed on every path, including when it was never opened.
            MIDIInputDevice.Close();
            // Notes still held are ended at the stop position before playback stops.
            recorder?.ReleaseHeldNotes(now);
            StopPlay(null);

            if (recorder is not null && VSMSequence is { } vsmSequence)
            {
                using (var transaction = new Transaction(vsmSequence))
                {
                    foreach (var recTrack in recorder.TrackPairs.Values)
                    {
                        if (recTrack.RecPart is { } openTake)
                        {
                            // The open take is closed at the stop position and moved into
                            // RecParts, so it gets written like the others.
                            openTake.ExpandPartEnd(now);
                            recTrack.RecParts.Add(openTake);
                            recTrack.RecPart = null;
                        }
                        foreach (var take in recTrack.RecParts)
                        {
                            // Takes without notes or with zero length create no part.
                            if (take.RecNotes.Count == 0 || take.DurationTick <= 0L)
                            {
                                continue;
                            }
                            if (!WriteRecordedTake(recTrack.Track, take))
                            {
                                MessageBoxDeliverer.GeneralError(Properties.Resources.MsgBox_Add_MidiPart_Error);
                                // The first failed write marks the transaction failed and stops
                                // every remaining track.
                                transaction.Result = false;
                                break;
                            }
                        }
                        if (!transaction.Result)
                        {
                            break;
                        }
                    }
                }
            }
            TrackEditorVM?.DoUpdateView(this, TrackEditor.UpdateViewTypeFlag.RecordingEnd);
        }

        /// <summary>
        /// 録音中に届いたノートオン・オフを、UI スレッドで今の再生位置のノートとして録音に渡す
        /// (ホストやドライバのスレッドから呼ばれる)
        /// </summary>
        private void ReceiveRecNote(int noteNumber, bool isOn)
            => Dispatcher.InvokeAsync(() => Recorder?.ReceiveNote(noteNumber, isOn, VSMAbsTick.Max(SongPosition, VSMAbsTick.Zero)));

        /// <summary>
        /// テイクを、その範囲のMIDIパートとしてトラックに書き込む (歌詞はパートの既定の歌詞)
        /// </summary>
        private bool WriteRecordedTake(WIVSMMidiTrack track, RecPart take)
        {
            // The part spans exactly the take's tick range and is named after the track.
            if (track?.InsertPart(take.AbsBeginTick, take.DurationTick, track.Name) is not { } part ||
                MusicalEditorVM is not { } musicalEditorVM)
            {
                return false;
            }
            musicalEditorVM.GetLyrics(part, out string lyric, out string phoneme, out int langID);
            var noteExpression = part.GetDefaultNoteExpression();
            var aiNoteExpression = part.GetDefaultAiNoteExpression();
            foreach (var recNote in take.RecNotes)
            {
                if (recNote is null)
                {
                    continue;
                }
                VSMRelTick relPos = recNote.AbsBeginTick - part.AbsPosTick;
                // Velocity is always 64, and the tick duration is cast to int.
                var noteEvent = new VSMNoteEvent((int)recNote.DurationTick.Value, recNote.NoteNumber, 64);
                if (part.InsertNote(relPos, noteEvent, noteExpression, aiNoteExpression, lyric ?? string.Empty, phoneme ?? string.Empty, true, langID) is null)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// MIDIファイル(SMF)を読み込み、その各MIDIトラックのパートを読み込み位置からずらして置く。
        /// 1つ目は指定のMIDIトラックへ(無ければ新しいトラックへ)、2つ目以降は新しいトラックへ置く。
        /// 置いたパートが選択される。テンポと拍子は指定があればSMFのもので置き換える。
        /// </summary>
        public void ImportMidiFile(string path, MidiImportParam param)
        {
            if (param is null || Sequence is not { } sequence || VSMSequence is not { } vsmSequence || TrackEditorVM is not { } trackEditorVM)
            {
                return;
            }

            // Tempo and time signature are imported before the parts are placed.
            if (param.NeedsImportTempoAndTimeSig)
            {
                ImportTempoAndTimeSig(path);
            }

            bool isAi = param.TrackType == MidiImportTrackType.AI;
            var (loaded, _) = sequence.LoadMidiFile(path, out var smfSequence, param.CodePage, isAi);
            if (!loaded || smfSequence is null)
            {
                MessageBoxDeliverer.GeneralError(Properties.Resources.MsgBox_ImportFile_Load_Error);
                return;
            }

            try
            {
                using (new SelectionNotifier(sequence))
                {
                    sequence.SelectAllParts(false);
                    using (var transaction = new Transaction(vsmSequence))
                    {
                        var trackType = isAi ? VSMTrackType.MidiAi : VSMTrackType.Midi;
                        // MIDI parts cannot go on an audio track, so an audio drop target falls
                        // back to a new track.
                        WIVSMTrack target = param.Track is { } dropTrack && dropTrack.Type != VSMTrackType.Audio ? dropTrack : null;
                        foreach (var smfTrack in smfSequence.MidiTracks)
                        {
                            var parts = smfTrack.MidiParts;
                            // Empty SMF tracks are skipped and do not use up the drop target.
                            if (parts.Count == 0)
                            {
                                continue;
                            }
                            if (target is null)
                            {
                                var (newTrack, result) = trackEditorVM.AddTrack(trackType, true);
                                if (newTrack is null)
                                {
                                    if (result == AddTrackResult.LiteLimit)
                                    {
                                        MessageBoxDeliverer.GeneralWarning(Properties.Resources.MsgBox_TrackCouldNotBeAdded);
                                    }
                                    else
                                    {
                                        MessageBoxDeliverer.GeneralError(Properties.Resources.MsgBox_Add_MidiTrack_Error);
                                    }
                                    transaction.Result = false;
                                    // Returning here disposes the transaction with Result false,
                                    // still closes the SMF in finally, and skips the view update.
                                    return;
                                }
                                target = newTrack;
                            }
                            foreach (var part in parts)
                            {
                                // The SMF part keeps its offset from tick 0, shifted to the import
                                // tick. Example: import at 1920 with the part at 480 gives 2400.
                                var newPart = target.DuplicatePart(param.AbsTick + (part.AbsPosTick - VSMAbsTick.Zero), part);
                                if (newPart is null)
                                {
                                    MessageBoxDeliverer.GeneralError(Properties.Resources.MsgBox_Add_MidiPart_Error);
                                    transaction.Result = false;
                                    return;
                                }
                                sequence.SelectPart(newPart, true);
                            }
                            // Only the first non-empty SMF track goes to the drop target. Later
                            // ones always get new tracks.
                            target = null;
                        }
                    }
                }
            }
            finally
            {
                // The SMF sequence is closed on every path after a successful load.
                smfSequence.Close();
            }
            trackEditorVM.DoUpdateView(this, TrackEditor.UpdateViewTypeFlag.PartSelectionChanged);
        }
    }
}
