/*
 * Wraps one editable song sequence held by the sequence library. It creates a blank sequence or
 * loads one from a .vpr, .vpr.bak, .vsqx, .ppsf or standard MIDI file, repairs its tracks and
 * parts, and then InitializeObserver wires up the update and renderer observers, auto-save and
 * asynchronous rendering. Each edit reported by the update observer adds effect blocks for
 * inserted tracks and parts and may trigger a throttled backup save to a .vpr.bak beside the
 * project. The class also holds the UI's active track and part and passes selection changes
 * through SelectionState. Close, reached from Dispose or the finalizer, tears this down and closes
 * the library sequence.
 */
namespace Ralleria.VOCALOID
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.IO.Compression;
    using System.Text.Json;
    using System.Threading.Tasks;
    using System.Reflection;

    using Ralleria.VOCALOID.Analytics;
    using Ralleria.VOCALOID.Design;
    using Ralleria.VOCALOID.VAE;
    using Ralleria.VOCALOID.VDM;
    using Ralleria.VOCALOID.VEM;
    using Ralleria.VOCALOID.VSM;
    using Ralleria.VOCALOID.VSStyle;

    using MessageBoxImage = System.Windows.MessageBoxImage;
    using MessageBoxResult = System.Windows.MessageBoxResult;

    // シーケンスです。
    public sealed class Sequence
        : IDisposable
    {
        // ロード結果
        public enum LoadResult
        {
            Success,            // 読み込み成功
            /// <summary>
            /// Returned only when opening fails and the sequence manager's LastError reports an
            /// unsupported binary file version.
            /// </summary>
            UnsupportedVersion, // セッション新しすぎ
            GeneralError        // その他のエラー
        }

        /// <summary>
        /// Set once the rendering-file error dialog has been shown, so RendererDidCancel shows it
        /// at most once; InitializeForNew clears it again.
        /// </summary>
        private bool isShownFatalErrorDialog = false;

        /// <summary>
        /// Creates the observers, connects the cache manager and hooks the cancel event, but
        /// attaches nothing to a library sequence yet; that happens in InitializeObserver after New
        /// or Load. Throws when the app's effect engine or audio player has not been created, so
        /// construct only after both exist.
        /// </summary>
        public Sequence()
        {
            UpdateObserver = new WIVSMUpdateObserver();
            // Paired with DisconnectUpdateObserver in Close, so the cache manager's connection
            // lasts for the lifetime of this object.
            this.audioPartCacheManager.ConnectUpdateObserver(this);

            RendererObserver = new WIVSMRendererObserver();
            RendererObserver.Canceled += (sender, e) => RendererDidCancel(e);

            if (App.EffectEngine == null)
            {
                throw new ApplicationException("Not created effect engine.");
            }
            if (App.AudioPlayer == null)
            {
                throw new ApplicationException("Not created audio engine.");
            }

            // The timer runs at Send priority on the dispatcher and is only started at the end of
            // InitializeObserver; RendererObserverTimerEnabled can pause and resume it later.
            timerInvokeRendererObserver.Interval = TimeSpan.FromMilliseconds(Design.Sequence.invokeRendererObserverInterval);
            timerInvokeRendererObserver.Tick += (s, e) =>
            {
                if ((VSMSequence != null) && (RendererObserver != null))
                {
                    // Drains all pending renderer notifications in one tick: the call itself does
                    // the work and is repeated until the library returns false, so the loop body
                    // is empty.
                    while (VSMSequence.InvokeRendererObserver())
                    {
                    }
                }
            };
        }

        /// <summary>
        /// Closes the sequence and suppresses the finalizer so Close is not run a second time from
        /// ~Sequence.
        /// </summary>
        public void Dispose()
        {
            Close();
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Fallback when Dispose was never called; it runs the same Close path.
        /// </summary>
        ~Sequence()
        {
            Close();
        }

        /// <summary>
        /// Attaches this object to the current VSMSequence; both initializers call it after their
        /// Commit and before StartAutoSave and StartAsyncRendering. The steps run in a fixed order:
        /// tempo info, master effect block, update observer, renderer observer, audio cache, then
        /// the Notified subscription and the timer. Any failed library step throws
        /// ApplicationException.
        /// </summary>
        private void InitializeObserver()
        {
            // on/offの切り替えでは行わない

            // audio play observer
            App.AudioPlayer?.BeginAudioPlayObserving();

            // tempo info （最も最初に入れる）
            var effectEngine = App.EffectEngine;
            if (effectEngine != null)
            {
                // Tempo info is rebuilt first, then a master effect block keyed on the sequence
                // itself is added if missing; a false or null result from either stops
                // initialization with an exception.
                if (!effectEngine.RecreateTempoInfo(this))
                {
                    throw new ApplicationException("Failed to update tempo.");
                }
                // マスターのエフェクトブロック
                if (effectEngine.AddEffectBlockIfNoExist(VSMSequence) == null)
                {
                    throw new ApplicationException("Failed to add master effect block.");
                }
            }

            // update observer
            if ((UpdateObserver != null) && (VSMSequence != null))
            {
                // Registers the update observer with the library; the C# handler for its Notified
                // event is only subscribed further down, after the cache is filled.
                if (!VSMSequence.AddUpdateObserver(UpdateObserver))
                {
                    throw new ApplicationException("Failed to add update observer.");
                }
            }

            // renderer observer (設定は同期しない)
            if ((RendererObserver != null) && (VSMSequence != null))
            {
                // The renderer observer is registered without syncing its settings; its queued
                // callbacks are pumped by the dispatcher timer started at the end of this method.
                if (!VSMSequence.AddRendererObserver(RendererObserver))
                {
                    throw new ApplicationException("Failed to add renderer observer.");
                }
            }

            if (VSMSequence != null)
            {
                // Passes the sequence to the audio part cache manager, which later serves
                // GetSampleEnumerator; this runs after both observers are registered.
                this.audioPartCacheManager.AddAllAudioBuffer(VSMSequence);
            }

            if (UpdateObserver != null)
            {
                // Close removes this handler before it disposes the observer.
                UpdateObserver.Notified += this.OnUpdateObserverNotified;
            }
            // The timer is set to null in Close, so the null-conditional start does nothing on a
            // closed object.
            timerInvokeRendererObserver?.Start();
        }

        /// <summary>
        /// Runs for every library update notification. For inserts it makes sure each inserted
        /// track, each part under such a track, and each directly inserted part has an effect
        /// block. For every notification type it then starts ExecAutoSaveAsync without awaiting it;
        /// that method returns at once unless the auto-save interval has passed.
        /// </summary>
        private void OnUpdateObserverNotified(UpdateObserverNotifyEventArgs e)
        {
            // 挿入されたトラック(とそのパート)とパートのエフェクトブロック
            if (e.NotifyType == VSMNotifyType.DidInsert)
            {
                // Tracks inserted together with their parts get blocks for the track and each of
                // its parts here; parts inserted on their own are handled by the next loop, and a
                // part reported both ways is simply passed twice to AddEffectBlockIfNoExist.
                foreach (var track in e.Objects.OfType<WIVSMTrack>())
                {
                    App.EffectEngine?.AddEffectBlockIfNoExist(track);
                    track.Parts.ForEach(part => App.EffectEngine?.AddEffectBlockIfNoExist(part));
                }
                foreach (var part in e.Objects.OfType<WIVSMPart>())
                {
                    App.EffectEngine?.AddEffectBlockIfNoExist(part);
                }
            }

            // Save backup file (非同期でバックアップを実行する)
            _ = this.ExecAutoSaveAsync();
        }

        // 新規作成
        public bool New()
        {
            // Marks the sequence as overwritable, builds a 44.1 kHz library sequence with room for
            // 32 tracks and an undo count of 0, creates its clipboard and hands off to
            // InitializeForNew. A missing sequence manager, a null or closed sequence, or a null
            // clipboard throws instead of returning false.
            Overwritable = true;

            // VSMシーケンスを作成
            VSMSequenceData data = new VSMSequenceData();
            data.SamplingRate = VSMSamplingRate._44100;
            data.MaxNumTracks = 32;
            data.MaxUndoCount = 0;
            var sequenceManager = App.SequenceManager;
            if (sequenceManager == null)
            {
                throw new ApplicationException("Failed to get sequence manager.");
            }
            // CreateSequence may return null or a sequence that is not open; both are treated as
            // failure.
            VSMSequence = sequenceManager.CreateSequence(data);
            if ((VSMSequence == null) || !VSMSequence.IsOpen)
            {
                throw new ApplicationException("Failed to create sequence.");
            }
            // The clipboard is bound to this particular library sequence, so New and Load each
            // create their own.
            Clipboard = sequenceManager.CreateClipboard(VSMSequence);
            if (Clipboard == null)
            {
                throw new ApplicationException("Failed to create clipboard.");
            }

            // 初期化
            return InitializeForNew();
        }

        // 新規作成用の初期化
        private bool InitializeForNew()
        {
            // 準備
            var vsmSequence = VSMSequence;
            // Fills a blank sequence with the defaults a new project needs, then runs the shared
            // startup steps. It returns false only when no sequence exists; every other failure
            // throws.
            if (vsmSequence == null)
            {
                return false;
            }
            var audioPlayer = App.AudioPlayer;

            // VST 方式の場合は、初期状態でグローバルテンポを有効にしておく
            if (audioPlayer != null)
            {
                // A new project in the two VST connect modes starts with global tempo enabled; ARA
                // and stand-alone keep the library default. InitializeForLoad sets the opposite
                // value for loaded projects, ARA included.
                switch (audioPlayer.ConnectMode)
                {
                    case VEConnectMode.VST:
                    case VEConnectMode.VSTWithReWire:
                        {
                            VSMSequence.IsGlobalTempoEnabled = true;
                        }
                        break;
                    default: break;
                }
            }

            // ブロックレンダリング設定
            vsmSequence.BlockRenderingEnabled = WIVSMSequence.DefaultBlockRenderingEnabled;
            // Block rendering settings are overwritten with the library defaults in both
            // initializers, so whatever the sequence held before is replaced.
            vsmSequence.BlockRenderingLengthMsec = WIVSMSequence.DefaultBlockRenderingBlockSize;
            vsmSequence.BlockRenderingPartDurationThresholdMsec = WIVSMSequence.DefaultBlockRenderingPartDurationThresholdMsec;

            // ルアコントローラ
            var luaControllerManager = App.LuaControllerManager;
            if (luaControllerManager != null)
            {
                // The Lua controller manager reaches the library through its explicit IntPtr
                // conversion; without a manager the step is skipped.
                vsmSequence.SetLuaController((IntPtr)luaControllerManager);
            }

            // フェード/マスター機能利用時に、必須
            if (!vsmSequence.InterpolatedMasterVolume())
            {
                // Master volume interpolation is required before fade and master features are
                // used; a new project treats failure as fatal, whereas InitializeForLoad returns
                // false.
                throw new ApplicationException("Failed to interpolate master volume.");
            }

            // outside of autio engine context
            if (audioPlayer != null)
            {
                // Only stand-alone mode gets the design default loop range; with any audio player
                // present, the player's loop state is then resynchronized from the sequence.
                if (audioPlayer.ConnectMode == VEConnectMode.StandAlone)
                {
                    vsmSequence.SetLoopRange(Design.Sequence.defaultLoopRange);
                }
                audioPlayer.SynchronizeLoopStatus();
            }

            // TimeSig は、デフォルトで 1 個分だけ入れておく
            var timeSigEvent = vsmSequence.InsertTimeSig(0, new VSMTimeSigEvent(4, 4));
            // A new sequence gets exactly one 4/4 time signature at tick 0 and one default tempo
            // at relative tick zero, so bar and tempo lookups have a starting event.
            if (timeSigEvent == null)
            {
                throw new ApplicationException("Failed to add timesig.");
            }

            // Tempo は、デフォルトで 1 個だけ入れておく
            var tempo = vsmSequence.InsertTempo(VSMRelTick.Zero, WIVSMTempo.DefaultValue);
            if (tempo == null)
            {
                throw new ApplicationException("Failed to add tempo.");
            }

            // Commit
            vsmSequence.Commit(false);

            // observer の初期化
            InitializeObserver();

            // オートセーブ開始
            StartAutoSave();

            // 非同期エンジンスタート
            vsmSequence.StartAsyncRendering();

            // Commit, InitializeObserver, StartAutoSave and StartAsyncRendering above run in the
            // same order as in InitializeForLoad; the dialog flag is cleared here so a rendering
            // failure in the new project can show its dialog again.
            isShownFatalErrorDialog = false;

            return true;
        }
        
        // Load用の初期化
        private bool InitializeForLoad()
        {
            // 準備
            var vsmSequence = VSMSequence;
            // Repairs a freshly opened sequence before use: tempo mode, block rendering, Lua
            // controller, master volume, a volume and panpot event at tick 0 on every track,
            // effect blocks for tracks and parts, voice and style repairs for MIDI parts, and the
            // voice-changer fallback for audio parts. Unlike InitializeForNew it returns false on
            // repair failures instead of throwing, and Load then closes the sequence.
            if (vsmSequence == null)
            {
                return false;
            }
            var audioPlayer = App.AudioPlayer;

            // VST with ARA、VST(VST2.4) の場合は、初期状態の IsGlobalTempoEnabled は、false が妥当。
            if (audioPlayer != null)
            {
                // Loaded projects in all three VST modes start with global tempo off, which
                // CanEditTempo reads as editable tempo in the non-ARA modes.
                switch (audioPlayer.ConnectMode)
                {
                    case VEConnectMode.VST:
                    case VEConnectMode.VSTWithReWire:
                    case VEConnectMode.VSTWithARA:
                        {
                            VSMSequence.IsGlobalTempoEnabled = false;
                        }
                        break;
                    default: break;
                }
            }
            // ブロックレンダリング設定
            vsmSequence.BlockRenderingEnabled = WIVSMSequence.DefaultBlockRenderingEnabled;
            vsmSequence.BlockRenderingLengthMsec = WIVSMSequence.DefaultBlockRenderingBlockSize;
            vsmSequence.BlockRenderingPartDurationThresholdMsec = WIVSMSequence.DefaultBlockRenderingPartDurationThresholdMsec;

            // ルアコントローラ
            var luaControllerManager = App.LuaControllerManager;
            if (luaControllerManager != null)
            {
                vsmSequence.SetLuaController((IntPtr)luaControllerManager);
            }

            // outside of audio engine context
            audioPlayer?.SynchronizeLoopStatus();

            // フェード/マスター機能利用時に、必須
            if (!vsmSequence.InterpolatedMasterVolume())
            {
                // Here failure returns false rather than throwing, leaving Load to close the
                // sequence.
                return false;
            }

            // Track 関連を調え直す
            foreach (var track in vsmSequence.Tracks)
            {
                // Guarantees a volume event at tick 0: a track with no volumes, a null first
                // element, or a first volume at tick 480 gets a default volume inserted at tick 0,
                // while a track whose first event is already at 0 is left alone.
                if ((track.NumVolumes == 0) || !(track.GetVolume(0) is { } v) || v.RelPosTick != 0)
                {
                    // 0個か、最初の要素が位置0ではないなら、0で初期化
                    if (track.InsertVolume(VSMRelTick.Zero, WIVSMVolume.DefaultValue) == null)
                    {
                        // 処理中でエラー
                        return false;
                    }
                }
                // The same tick-0 guarantee for panpot events.
                if ((track.NumPanpots == 0) || !(track.GetPanpot(0) is { } p) || p.RelPosTick != 0)
                {
                    // 0個か、最初の要素が位置0ではないなら、0で初期化
                    if (track.InsertPanpot(VSMRelTick.Zero, WIVSMPanpot.DefaultValue) == null)
                    {
                        // 処理中でエラー
                        return false;
                    }
                }
                // The result is null when the effect engine is missing as well as when adding
                // fails; both abort the load.
                if ((App.EffectEngine?.AddEffectBlockIfNoExist(track)) is null)
                {
                    return false;
                }
            }

            // MIDIパートを調え直す
            ReplaceVoiceHelper.Clear();
            // The helper is cleared once before the loop and shared by every MIDI part in it;
            // ComplementMidiPart fails the load when the helper cannot replace a part's voice.
            foreach (var midiPart in vsmSequence.MidiParts)
            {
                // Stops at the first part that cannot be repaired or given an effect block;
                // changes already made to earlier parts stay.
                if (!ComplementMidiPart(midiPart, ReplaceVoiceHelper) || (App.EffectEngine?.AddEffectBlockIfNoExist(midiPart)) is null)
                {
                    return false;
                }
            }

            // オーディオパートを調え直す
            IsResetVoiceForVoiceChanger = false;
            // Cleared before the audio loop so that afterwards the flag is true only when some
            // audio part in this load fell back to its original wave.
            foreach (var audioPart in vsmSequence.AudioParts)
            {
                if (!ComplementAudioPart(audioPart) || (App.EffectEngine?.AddEffectBlockIfNoExist(audioPart)) is null)
                {
                    return false;
                }
            }

            // VSMSequence を更新する必要があれば
            UpgradeSequence();

            // Commitを忘れると Observer が起動しないため。use_undo 状態の VSMSequence は Commit 前提です。
            var result = vsmSequence.IsStaged ? vsmSequence.Commit(false) : true;

            // observer の初期化
            InitializeObserver();

            // オートセーブ開始
            StartAutoSave();

            // 非同期エンジンスタート
            vsmSequence.StartAsyncRendering();

            // The result is the Commit outcome, or true when nothing was staged; observers,
            // auto-save and rendering are started whichever value Commit returned.
            return result;
        }


        // MIDIパートを調え直す
        // 配下で使うSSのパラメータ等も修復しておきます。
        public static bool ComplementMidiPart(WIVSMMidiPart midiPart, ReplaceVoiceHelper replaceVoiceHelper)
        {
            // Repairs one MIDI part step by step and returns false at the first failed step: voice
            // replacement, singing-skill plugin check, MIDI effect parameters, lyric and phoneme
            // reset, then plain-style fallback. The type patterns also act as null checks, because
            // a null reference never matches an is-type pattern; a missing style manager or plain
            // style also fails.
            if (!(midiPart is WIVSMMidiPart) || !(replaceVoiceHelper is ReplaceVoiceHelper))
            {
                return false;
            }
            if (!(App.StyleManager is var sm && sm != null && sm.PlainStyle is var s && s != null))
            {
                return false;
            }
            if (!replaceVoiceHelper.ReplaceVoice(midiPart))
            {
                return false;
            }
            if ((midiPart.SingingSkillEffect is var sse && sse != null)
                && !(string.IsNullOrEmpty(sse.PluginID))
                && (App.LuaManager is var lm && lm != null))
            {
                // A plugin ID the Lua manager cannot resolve is replaced with the default
                // singing-skill GUID; an empty ID, or no Lua manager, skips the check entirely.
                if ((lm.GetSingingSkillByPluginID(sse.PluginID) is var ss && ss == null))
                {
                    // SS欠落状態の場合は、デフォルトのSSを設定しておく
                    if (!sse.SetPluginID(LuaManager.DefaultSingingSkillGuid))
                    {
                        return false;
                    }
                }
            }
            if (!midiPart.ComplementMidiEffectParameters())
            {
                return false;
            }

            // 歌詞品詞情報の抜け落ち防止
            midiPart.ResetLyrics();
            midiPart.ResetPhonemes();

            // StyleがStaleの場合は、プレーンスタイルに戻しておきます
            if (string.IsNullOrEmpty(midiPart.StyleName) || string.IsNullOrEmpty(midiPart.StylePresetID))
            {
                // Either empty field triggers the fallback; the name is set before the preset ID
                // and both come from the plain style.
                if (!midiPart.SetStyleName(s.Name))
                {
                    return false;
                }
               
                // ここで height も同期されます。
                if (!midiPart.SetStylePresetID(s.Id))
                {
                    return false;
                }
            }

            return true;
        }

        // オーディオパートを調え直す
        public bool ComplementAudioPart(WIVSMAudioPart? audioPart)
        {
            // Falls back to the original recording when an audio part names an AI voice bank that
            // is missing or not usable for voice changing: the wave path becomes the original
            // file, the voice bank ID is cleared, a nonzero pitch shift is reapplied offline, and
            // IsResetVoiceForVoiceChanger is set. Parts with no AI voice bank ID pass unchanged.
            // It returns false on a null part, no database manager, a missing original file or a
            // failed setter.
            if ((audioPart == null) || !(App.DatabaseManager is { } databaseManager))
            {
                return false;
            }
            var aiVoiceBankId = audioPart.AiVoiceBankID;
            if (!string.IsNullOrEmpty(aiVoiceBankId))
            {
                bool available = false;
                // The bank is looked up by component ID as a Dnn bank; a null result counts as
                // unavailable.
                var voiceBank = databaseManager.GetVoiceBankByCompID(aiVoiceBankId, VDMVoiceBankType.Dnn);
                {
                    if (voiceBank != null)
                    {
                        available = voiceBank.IsAvailableForVoiceChanger;
                    }
                }
                if (!available)
                {
                    // ボイスチェンジャー（のパッケージ）がない

                    // WavePath は Original を利用する
                    var originalWavePath = audioPart.GetOriginalWaveFilePath();
                    if (!File.Exists(originalWavePath))
                    {
                        return false;
                    }
                    if (!audioPart.SetWaveFile(originalWavePath))
                    {
                        return false;
                    }
                    // ai-voicebank は抜いておく
                    if (!audioPart.SetAiVoiceBankID(string.Empty))
                    {
                        return false;
                    }
                    // ピッチシフト処理を実行する
                    if (audioPart.GetPitchShiftValue() != 0)
                    {
                        // A failed pitch shift only shows an error message; the part is still
                        // accepted and the reset flag is still set below.
                        var applyPitchShiftResult = Ralleria.VOCALOID.OfflineProcessor.ApplyPitchShift(audioPart);
                        if (!applyPitchShiftResult.IsSuccess)
                        {
                            OfflineController.ShowErrorMessageIfNeeded(Ralleria.VOCALOID.Properties.Resources.MsgBox_Wave_PitchShift_Error ?? "", applyPitchShiftResult);
                        }
                    }

                    // ボイスチェンジャー利用時のみの暫定対処
                    IsResetVoiceForVoiceChanger = true;
                }
            }

            return true;
        }

        // 読み込み
        public LoadResult Load(string path)
        {
            // Returns GeneralError for an empty path. For .vsqx and .ppsf sources the file name is
            // kept as DraftName. If a .vpr.bak exists beside the path, the user may open it
            // instead. The file is then parsed, the track-deletion warning is shown when needed, a
            // clipboard is created and InitializeForLoad runs; when initialization fails the
            // sequence is closed, and when it succeeds the load analytics are sent.
            if (string.IsNullOrEmpty(path))
            {
                return LoadResult.GeneralError;
            }
            if (HasV34Extension(path) || HasPpsfExtension(path))
            {
                DraftName = Path.GetFileNameWithoutExtension(path);
            }
            // バックアップファイルがあるか
            var backupFilePath = BackupFilePath(path);
            // The backup name ignores the source extension, so songs/demo.vsqx and songs/demo.vpr
            // both map to songs/demo.vpr.bak; answering Yes replaces path, while DraftName above
            // still comes from the file the caller passed in.
            if (File.Exists(backupFilePath))
            {
                var answer = MessageBoxDeliverer.GeneralYesNoQuestion(Ralleria.VOCALOID.Properties.Resources.MsgBox_Open_Sequence_BackupFileHasBeenFound, MessageBoxResult.Yes);
                if (answer == MessageBoxResult.Yes)
                {
                    // バックアップファイルを直接開く
                    path = backupFilePath;
                }
            }

            // VSMシーケンスを作成
            var sequenceLoadResult = LoadProjectSequenceFile(path, out var vsmSequence);
            var sequenceLoadedResult = sequenceLoadResult.Item1;
            var hadLiteLimitedTrackDeletion = sequenceLoadResult.Item2;
            // On failure Overwritable is cleared; a Success result paired with a null sequence is
            // reported as GeneralError.
            if ((sequenceLoadedResult != LoadResult.Success) || (vsmSequence == null))
            {
                Overwritable = false;
                return sequenceLoadedResult != LoadResult.Success ? sequenceLoadedResult : LoadResult.GeneralError;
            }
            // When the loader reports LimitedTrackDeletion, the user is warned and the next
            // overwrite save must be confirmed.
            if (hadLiteLimitedTrackDeletion)
            {
                MessageBoxDeliverer.GeneralWarning(Ralleria.VOCALOID.Properties.Resources.MsgBox_Open_Sequence_LiteLimitedTrackDeletion);
                ForcedOverwriteConfirmationWhenSaving = true;
            }
            // The sequence and Overwritable are stored before the open check and clipboard
            // creation, so the object holds the loaded sequence even when those later steps fail.
            VSMSequence = vsmSequence;
            Overwritable = true;

            if (!VSMSequence.IsOpen)
            {
                // クローズされてしまっているならエラーで
                return LoadResult.GeneralError;
            }
            if (!(App.SequenceManager is var sequenceManager && sequenceManager != null))
            {
                throw new ApplicationException("Failed to get sequence manager.");
            }
            Clipboard = sequenceManager.CreateClipboard(VSMSequence);
            if (Clipboard == null)
            {
                throw new ApplicationException("Failed to create clipboard.");
            }

            // 初期化
            bool ret = false;
            // The finally block decides cleanup even when InitializeForLoad throws: ret stays
            // false, so the sequence is closed and the exception still propagates.
            try
            {
                ret = this.InitializeForLoad();
            }
            finally
            {
                if (ret)
                {
                    this.SendSequenceLogOnLoad();

                }
                else
                {
                    VSMSequence.Close();
                }
            }
            return ret ? LoadResult.Success : LoadResult.GeneralError;
        }


        // 実態アップグレードは InitializeForLoad で実行される
        private void UpgradeSequence()
        {
            // Called from InitializeForLoad after the part repairs and before the commit. Parts
            // with a zero shift or an empty path are skipped, and only the stored shift value
            // changes, never the files.
            var seq = VSMSequence;
            if (seq == null)
            {
                return;
            }

            // Wave と OriginalWave のパスが同じ場合は、Pitch Shift が適用されていないので、PitchShift 値を 0 に戻す
            // セッションを開き、保存するとアップグレードされます
            foreach (var audioPart in seq.AudioParts)
            {
                if (audioPart.GetPitchShiftValue() == 0)
                {
                    continue;
                }
                var originalWaveFilePath = audioPart.GetOriginalWaveFilePath();
                var waveFilePath = audioPart.GetWaveFilePath();
                if (string.IsNullOrEmpty(originalWaveFilePath) || string.IsNullOrEmpty(waveFilePath))
                {
                    continue;
                }
                if (originalWaveFilePath == waveFilePath)
                {
                    audioPart.SetPitchShiftValue(0);
                }
            }
        }




        // セッションファイル（vsqx or vpr or ppsf）を読み込む
        public (LoadResult, bool) LoadProjectSequenceFile(string filePath, out WIVSMSequence? vsmSequence)
        {
            // Opens a project file into a new 44.1 kHz, 32-track library sequence, chosen by
            // extension: .vpr and .vpr.bak are zip archives whose Project/sequence.json is opened,
            // .vsqx is opened directly, and .ppsf is tried as a v3 zip holding ppsf.json and then
            // as v2. The directory of the executing assembly is passed to OpenSequence as key. It
            // returns the load result plus whether the library reported LimitedTrackDeletion.
            var key = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);

            VSMSequenceData data = new VSMSequenceData();
            data.SamplingRate = VSMSamplingRate._44100;
            data.MaxNumTracks = 32;
            data.MaxUndoCount = 0;

            vsmSequence = null;
            if (string.IsNullOrEmpty(filePath))
            {
                return (LoadResult.GeneralError, false);
            }

            if (!(App.SequenceManager is var sequenceManager && sequenceManager != null))
            {
                return (LoadResult.GeneralError, false);
            }

            // This first switch only validates: unknown extensions fail, .vpr, .vpr.bak and .ppsf
            // files must exist, and .vsqx needs the key. GetSpecificExtension returns the two-part
            // ".vpr.bak" so that it can match as one case.
            switch (Document.GetSpecificExtension(filePath).ToLower(CultureInfo.InvariantCulture))
            {
                case ".vpr":
                case ".vpr.bak": // バックアップファイル
                    if (!File.Exists(filePath))
                    {
                        return (LoadResult.GeneralError, false);
                    }
                    break;
                case ".vsqx":
                    {
                        if (key == null)
                        {
                            return (LoadResult.GeneralError, false);
                        }
                    }
                    break;
                case ".ppsf":
                    {
                        if (!File.Exists(filePath))
                        {
                            return (LoadResult.GeneralError, false);
                        }
                    }
                    break;
                default:
                    return (LoadResult.GeneralError, false);
            }

            switch (Document.GetSpecificExtension(filePath).ToLower(CultureInfo.InvariantCulture))
            {
                case ".vpr":
                case ".vpr.bak": // バックアップファイル
                {
                    try
                    {
                        // The temporary directory is disposed when the try block ends, after
                        // OpenSequence has returned.
                        using var tempDirectory = new TemporaryDirectory();
                        ZipFile.ExtractToDirectory(filePath, tempDirectory.Path);

                        filePath = Path.Combine(tempDirectory.Path, "Project", "sequence.json");

                        if (key == null)
                        {
                            return (LoadResult.GeneralError, false);
                        }
                        vsmSequence = sequenceManager.OpenSequence(filePath, key, data);
                    }
                    catch(InvalidDataException)
                    {
                        // CRC error、非対応の圧縮方式など
                        // -> エラーにする
                        MessageBoxDeliverer.GeneralError(string.Format(CultureInfo.InvariantCulture, Ralleria.VOCALOID.Properties.Resources.MsgBox_Open_Sequence_InvalidDataException_Error));
                        // Only InvalidDataException shows an error dialog; any other exception
                        // returns GeneralError without one.
                        return (LoadResult.GeneralError, false);
                    }
                    catch (Exception)
                    {
                        return (LoadResult.GeneralError, false);
                    }
                }
                break;
                case ".vsqx":
                {
                    if (key == null)
                    {
                        return (LoadResult.GeneralError, false);
                    }
                    vsmSequence = sequenceManager.OpenSequence(filePath, key, data);
                }
                break;
                case ".ppsf":
                    try
                    {
                        // 最初に ppsf v3 として読み込み、*.zip 出ない場合は戻して ppsf v2 として読み込む
                        using var tempDirectory = new TemporaryDirectory();
                        // ExtractToDirectory throws InvalidDataException when the file is not a
                        // zip archive, which selects the v2 reader; filePath is reassigned only
                        // after a successful extraction, so the v2 reader gets the path that was
                        // passed in.
                        try
                        {
                            ZipFile.ExtractToDirectory(filePath, tempDirectory.Path);
                            filePath = Path.Combine(tempDirectory.Path, "ppsf.json");
                            vsmSequence = sequenceManager.OpenSequenceFromPpsfV3(filePath, data);
                        }
                        catch (InvalidDataException)
                        {
                            vsmSequence = sequenceManager.OpenSequenceFromPpsfV2(filePath, data);
                        }
                    }
                    catch (Exception)
                    {
                        return (LoadResult.GeneralError, false);
                    }
                    break;
                default:
                    return (LoadResult.GeneralError, false);
            }

            // A null sequence maps to UnsupportedVersion only when the manager's LastError says
            // the binary version is unsupported.
            if (vsmSequence == null)
            {
                return sequenceManager.LastError == VSMResult.UnsupportedBinaryFileVersion ? (LoadResult.UnsupportedVersion, false) : (LoadResult.GeneralError, false);
            }

            // 読み込みに失敗した、壊れた部分を捨てた等
            FixSequenceError = vsmSequence.LastError;
            // IsFixedSequence is updated only when the sequence reports no error and then mirrors
            // IsDirty right after opening; when an error is reported it keeps its previous value.
            if (FixSequenceError == VSMResult.NoError)
            {
                IsFixedSequence = vsmSequence.IsDirty;
            }
            // Success is returned even when FixSequenceError holds an error, so callers read that
            // property to learn about partial loads.
            return (LoadResult.Success, sequenceManager.LastYVSResult == YVSResult.LimitedTrackDeletion);
        }


        /// <summary>
        /// Opens a standard MIDI file whose extension is in Design.Sequence.FileExtensionsSmf
        /// through OpenLegacySequence, using the given code page and AI-track preference. Returns
        /// (opened, tracks deleted) and sets FixSequenceError and IsFixedSequence the same way
        /// LoadProjectSequenceFile does. Unlike Load, it neither stores the sequence in VSMSequence
        /// nor initializes it; the caller receives it through vsmSequence.
        /// ForcedOverwriteConfirmationWhenSaving is overwritten with the deletion flag, so a false
        /// result clears it.
        /// </summary>
        public (bool, bool) LoadMidiFile(string filePath, out WIVSMSequence? vsmSequence, CodePage codePage, bool preferMidiAiTrack)
        {
            vsmSequence = null;
            // 拡張子チェック
            var fileExtension = System.IO.Path.GetExtension(filePath).ToLower(CultureInfo.InvariantCulture);
            if (!Design.Sequence.FileExtensionsSmf.Contains(fileExtension))
            {
                return (false, false);
            }

            VSMSequenceData data = new()
            {
                SamplingRate = VSMSamplingRate._44100,
                MaxNumTracks = 32,
                MaxUndoCount = 0
            };
            if (!(App.SequenceManager is var sequenceManager && sequenceManager != null))
            {
                return (false, false);
            }
            // CodePage is cast to uint for the library call.
            vsmSequence = sequenceManager.OpenLegacySequence(filePath, data, (uint)codePage, true, preferMidiAiTrack);
            if (vsmSequence == null)
            {
                return (false, false);
            }

            // 読み込みに失敗した、壊れた部分を捨てた等
            FixSequenceError = vsmSequence.LastError;
            if (FixSequenceError == VSMResult.NoError)
            {
                IsFixedSequence = vsmSequence.IsDirty;
            }

            bool hadLimitedTrackDeletion = sequenceManager.LastYVSResult == YVSResult.LimitedTrackDeletion;
            ForcedOverwriteConfirmationWhenSaving = hadLimitedTrackDeletion;

            return (true, hadLimitedTrackDeletion);
        }


        // 保存
        public bool Save(string directoryPath, string projectName)
        {
            // Sets the sequence title to the project name and writes projectName.vpr into
            // directoryPath through SaveSequence; returns false when there is no sequence or
            // either string is empty.
            if (!(VSMSequence is var seq && seq != null) || string.IsNullOrEmpty(directoryPath) || string.IsNullOrEmpty(projectName))
            {
                return false;
            }

            // タイトル設定
            seq.Title = projectName;
            // 保存する
            if (!SaveSequence(seq, directoryPath, projectName, ".vpr"))
            {
                return false;
            }

            return true;
        }

        // 拡張子は "." を含む文字列で渡してください。
        private bool SaveSequence(WIVSMSequence? vsmSequence, string directoryPath, string projectName, string extension)
        {
            // Writes a project archive in three steps: the library saves uncompressed XML into a
            // random temp directory, that directory's Project folder is zipped without compression
            // into a randomly named file in the target directory, and this file is copied over
            // projectName plus extension, for example demo and ".vpr" give demo.vpr. Any exception
            // makes the result false. If no Project folder appears, the target is left untouched
            // and the library's save result is still returned.
            if ((vsmSequence == null) || string.IsNullOrEmpty(directoryPath) || string.IsNullOrEmpty(projectName) || string.IsNullOrEmpty(extension))
            {
                return false;
            }

            bool saveSucceeded;

            string temporaryDirectoryPath = string.Empty;
            string temporarySaveArchiveFilePath = string.Empty;
            try
            {
                //最初にVSライブラリで一時ディレクトリにxmlを圧縮せず出力する。
                temporaryDirectoryPath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
                // A randomly generated name can still match an existing folder; deleting it first
                // gives the library an empty directory.
                if (Directory.Exists(temporaryDirectoryPath))
                {
                    Directory.Delete(temporaryDirectoryPath, true);
                }
                Directory.CreateDirectory(temporaryDirectoryPath);
                saveSucceeded = vsmSequence.Save(temporaryDirectoryPath, false);
                if (saveSucceeded)
                {
                    //結果を指定の場所に圧縮して出力する。
                    string temporaryFileName = Path.GetRandomFileName() + extension;
                    temporarySaveArchiveFilePath = Path.Combine(directoryPath, temporaryFileName);

                    var projectDirectory = Path.Combine(temporaryDirectoryPath, "Project");

                    if (Directory.Exists(projectDirectory))
                    {
                        // includeBaseDirectory is true, so entries sit under Project/ in the zip,
                        // matching the Project/sequence.json path that LoadProjectSequenceFile
                        // reads back.
                        ZipFile.CreateFromDirectory(projectDirectory, temporarySaveArchiveFilePath, CompressionLevel.NoCompression, true);

                        if (File.Exists(temporarySaveArchiveFilePath))
                        {
                            string saveFileName = projectName + extension;
                            string saveFilePath = Path.Combine(directoryPath, saveFileName);
                            // Zipping under a temporary name first means that an exception while
                            // zipping never overwrites an existing project file with a partial
                            // archive.
                            File.Copy(temporarySaveArchiveFilePath, saveFilePath, true);
                        }
                    }
                }
            }
            catch (Exception)
            {
                saveSucceeded = false;
            }
            //終わったら後始末する。
            try
            {
                // Cleanup runs after both success and failure, and its own exceptions are
                // swallowed so they cannot change the returned result.
                if (!string.IsNullOrEmpty(temporaryDirectoryPath) && Directory.Exists(temporaryDirectoryPath))
                {
                    Directory.Delete(temporaryDirectoryPath, true);
                }
            }
            catch (Exception)
            {}
            try
            {
                if (!string.IsNullOrEmpty(temporarySaveArchiveFilePath) && File.Exists(temporarySaveArchiveFilePath))
                {
                    File.Delete(temporarySaveArchiveFilePath);

                }
            }
            catch (Exception)
            {}

            return saveSucceeded;
        }




        // ドラフトシーケンス名。
        // 3.4 からの移行や、ppsf からの移行で利用する。拡張子なし
        public string DraftName { get; private set; } = string.Empty;

        /// <summary>
        /// Pumps renderer observer callbacks; Close sets it to null, which is why each use checks
        /// for null.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer? timerInvokeRendererObserver = new(System.Windows.Threading.DispatcherPriority.Send);

        

        /// <summary>
        /// True after New or after a successful parse in Load, false when Load fails to parse.
        /// </summary>
        public bool Overwritable { get; private set; }
        public bool IsResetVoiceForVoiceChanger { get; private set; } = false; // ボイスチェンジャー（のパッケージ）がなくて、元の音声に戻しているなら true
        /// <summary>
        /// The library sequence: null until New or Load succeeds, and null again once Close has
        /// closed it.
        /// </summary>
        public WIVSMSequence? VSMSequence { get; private set; }
        public WIVSMClipboard? Clipboard { get; private set; }
        public WIVSMUpdateObserver? UpdateObserver { get; private set; }
        public WIVSMRendererObserver? RendererObserver { get; private set; }

        /// <summary>
        /// Set by the load methods when the opened sequence reports no error and is already dirty;
        /// FixSequenceError holds the library's LastError from the same open.
        /// </summary>
        public bool IsFixedSequence { get; private set; }
        public VSMResult FixSequenceError { get; private set; }

        // 一部のトラックが削除されて読み込まれた場合は、セッション上書き保存時の確認ダイアログを強制的に表示する
        public bool ForcedOverwriteConfirmationWhenSaving { get; set; } = false;

        /// <summary>
        /// Used by InitializeForLoad, which clears it before passing it to ComplementMidiPart for
        /// every MIDI part.
        /// </summary>
        public ReplaceVoiceHelper ReplaceVoiceHelper { get; set; } = new ReplaceVoiceHelper();

        // キャッシュ
        private readonly AudioPartCacheManager audioPartCacheManager = new AudioPartCacheManager();
        // シーケンスを閉じた時に、Vsmライブラリ側のキャッシュもクリアするかどうかのフラグ
        public bool NeedsClearCache { get; set; } = false;
        // シーケンスを閉じた時に、Vsmライブラリ側のキャッシュを縮小するかどうかのフラグ
        public bool NeedsShrinkCache { get; set; } = false;

        // サウンドトラック情報、セッションパート情報、音符情報、３つを選択状態管理するステートクラス
        public SelectionState SelectionState { get; private set; } = new SelectionState();
        // SelectionState に書き込みして後始末するハンドラ
        public SelectionStateDidChangeDelegate SelectionStateDidChangeHandler { get; set; } = null;

        // アクティブトラック
        private WIVSMTrack? activeTrack;
        /// <summary>
        /// The setter ignores null-to-null and Equals-equal assignments, so the change handler
        /// fires only on a real switch and receives the new and old tracks. SetActivePartAndTrack
        /// assigns a new WIVSMMidiTrack or WIVSMAudioTrack wrapper each time, so this comparison
        /// depends on Equals rather than on reference identity.
        /// </summary>
        public WIVSMTrack? ActiveTrack
        {
            get
            {
                return activeTrack;
            }
            private set
            {
                var old = activeTrack;

                if ((old == null) && (value == null))
                {
                    return;
                }
                if ((old is not null) && (value is not null) && value.Equals(old))
                {
                    return;
                }

                activeTrack = value;

                // MIDIプレビュー時の合成器プログラムチェンジとバンクセレクトの再送信のためハンドリングが必要
                ActiveTrackDidChangeHandler?.Invoke(this, activeTrack, old);
            }
        }
        // アクティブトラック変更ハンドラ
        public ActiveTrackDidChangeCallback ActiveTrackDidChangeHandler { get; set; } = null;
        // アクティブトラックを所有しているか
        public bool HasActiveTrack => ActiveTrack != null;

        // アクティブパート
        private WIVSMPart? activePart;
        /// <summary>
        /// Besides the same no-op checks as ActiveTrack, a switch destroys the old MIDI part's
        /// partial renderer before creating the new one's. It points the library's active part at
        /// the new MIDI part, or at null for an audio part or null. The change handler runs last,
        /// after renderer and library state are updated.
        /// </summary>
        public WIVSMPart? ActivePart
        {
            get
            {
                return activePart;
            }
            set
            {
                var old = activePart;
                if ((old == null) && (value == null))
                {
                    return;
                }

                if ((old is not null) && (value is not null) && value.Equals(old))
                {
                    return;
                }

                activePart = value;

                // 古いアクティブパートを破棄
                if (old is WIVSMMidiPart midiPart)
                {
                    midiPart.DestroyPartialRenderer();
                }

                // 新しいアクティブパートを作成
                if (activePart is WIVSMMidiPart newMidiPart)
                {
                    newMidiPart.CreatePartialRenderer();

                    // VSライブラリの描画対象パートを選択パートに合わせる
                    VSMSequence?.SetActivePart(newMidiPart);
                }
                else
                {
                    VSMSequence?.SetActivePart(null);
                }

                // MIDIプレビュー時の合成器プログラムチェンジとバンクセレクトの再送信のためハンドリングが必要
                ActivePartDidChangeHandler?.Invoke(this, activePart, old);
            }
        }
        // アクティブパート変更ハンドラ
        public ActivePartDidChangeCallback ActivePartDidChangeHandler { get; set; } = null;
        // アクティブパートを所有しているか
        public bool HasActivePart => ActivePart != null;

        // アクティブトラックがMIDIトラックであるか
        public WIVSMMidiTrack ActiveMidiTrack => ActiveTrack as WIVSMMidiTrack;

        // アクティブパートがMIDIパートであるか
        public WIVSMMidiPart ActiveMidiPart => ActivePart as WIVSMMidiPart;

        // アクティブトラック配下のMIDIパートを全て取得する
        public List<WIVSMMidiPart> MidiPartsInsideActiveTrack
        {
            // Builds a new list on every read, in the active track's part order; it is empty when
            // there is no active track.
            get
            {
                List<WIVSMMidiPart> list = [];

                if (ActiveTrack is { } track)
                {
                    foreach (var part in track.Parts)
                    {
                        if (part is WIVSMMidiPart midiPart)
                        {
                            list.Add(midiPart);
                        }
                    }
                }

                return list;
            }
        }

        // アクティブトラック外の、選択されている全MIDIパートを取得する
        public List<WIVSMMidiPart> SelectedMidiPartsOutsideActiveTrack
        {
            // Empty unless both a sequence and an active track exist; selected parts whose Parent
            // is null are skipped.
            get
            {
                List<WIVSMMidiPart> list = [];

                if (VSMSequence != null && ActiveTrack != null)
                {
                    foreach (WIVSMMidiPart midiPart in VSMSequence.SelectedMidiParts)
                    {
                        if (midiPart.Parent is { } parent && !parent.Equals(ActiveTrack))
                        {
                            list.Add(midiPart);
                        }
                    }
                }

                return list;
            }
        }

        // 音符選択が複数Partに跨っているか
        public bool IsNoteSelectedInMultipleParts()
        {
            // Scans the active track's parts in order and stops reading a part at its first
            // selected note. The first part holding a selection is remembered; the next part with
            // any selected note returns true. For example, selections in parts 0 and 2 return true
            // while part 2 is scanned, and selections only in part 1 return false.
            List<WIVSMMidiPart> parts = MidiPartsInsideActiveTrack;

            if (parts.Count == 0)
            {
                return false;
            }

            WIVSMMidiPart foundSelectedPart = null;

            for (int i = 0; i < parts.Count; i++)
            {
                WIVSMMidiPart part = parts[i];
                if (part != null)
                {
                    for (ulong j = 0; j < part.NumNotes; j++)
                    {
                        WIVSMNote note = part.GetNote(j);
                        if (note != null && note.IsSelected)
                        {
                            if (foundSelectedPart == null)
                            {
                                foundSelectedPart = part;
                                break; // 最初の選択音符を発見
                            }
                            else if (!foundSelectedPart.Equals(part))
                            {
                                return true; // 異なるパートで選択音符を発見
                            }
                        }
                    }
                }
            }

            return false;
        }

        // Active Trackの最も先頭で選択された音符を取得
        public WIVSMNote? FirstSelectedNote
        {
            get
            {
                // Returns the first selected note of the lowest-indexed part that has one; null
                // when the active track is not a MIDI track or nothing is selected. Which note is
                // first inside a part is decided by that part's FirstSelectedNote.
                WIVSMMidiTrack activeTrack = ActiveMidiTrack;
                if (activeTrack == null)
                {
                    return null;
                }

                for (ulong i = 0; i < activeTrack.NumParts; i++)
                {
                    WIVSMMidiPart part = activeTrack.GetPart(i);
                    if (part != null)
                    {
                        WIVSMNote note = part.FirstSelectedNote;
                        if (note != null)
                        {
                            return note;
                        }
                    }
                }

                return null;
            }
        }

        // テンポを編集できるか（以下の状態では編集不可）
        // * ARAモードで、ARAテンポが有効
        // * それ以外のケースでは、Global Tempo が有効
        public bool CanEditTempo
        {
            get
            {
                // False without an audio player or sequence. In ARA mode only the ARA tempo flag
                // blocks editing; in every other mode only the global tempo flag does, so a
                // stand-alone project with global tempo off stays editable.
                AudioPlayer? player = App.AudioPlayer;
                WIVSMSequence? seq;
                if (player == null || !((seq = VSMSequence) is { } v))
                {
                    return false;
                }
                if (player.ConnectMode == VEConnectMode.VSTWithARA)
                {
                    return !seq.IsARATempoEnabled;
                }
                return !seq.IsGlobalTempoEnabled;
            }
        }

        // 静的メソッド

        // 指定されたパスが .vsqx 拡張子があるか
        public static bool HasV34Extension(string path)
        {
            // These checks compare a single lower-cased extension, so demo.VSQX matches, while
            // demo.vpr.bak yields .bak and matches none of them.
            return System.IO.Path.GetExtension(path).ToLower(CultureInfo.InvariantCulture) == ".vsqx";
        }

        // 指定されたパスが .vpr 拡張子があるか
        public static bool HasV5Extension(string path)
        {
            return System.IO.Path.GetExtension(path).ToLower(CultureInfo.InvariantCulture) == ".vpr";
        }

        // 指定されたパスが .ppsf 拡張子があるか
        public static bool HasPpsfExtension(string path)
        {
            return System.IO.Path.GetExtension(path).ToLower(CultureInfo.InvariantCulture) == ".ppsf";
        }

        // 指定されたパスが、いわゆるシーケンスファイルの拡張子があるか
        public static bool HasSequenceExtension(string path)
        {
            // True for .vsqx, .vpr and .ppsf only; backup files do not count.
            return HasV34Extension(path) || HasV5Extension(path) || HasPpsfExtension(path);
        }

        // VST 利用時のみ参照され、グローバルテンポの場合はtrue、ARAテンポ等の独自テンポの場合はfalseになる
        public bool IsVSTGlobalTempoEnabled
        {
            get
            {
                // Reads the flag whatever the connect mode is; false when no sequence is loaded.
                var seq = VSMSequence;
                if (seq is null)
                {
                    return false;
                }

                return seq.IsGlobalTempoEnabled;
            }
        }

        /// <summary>
        /// Keeps ExecAutoSaveAsync from starting a second backup while one is running.
        /// </summary>
        public bool IsSavingBackupFile { get; set; } = false;
        /// <summary>
        /// MaxValue means auto-save is stopped: the elapsed time measured from it is negative, so
        /// the 900-second check can never pass.
        /// </summary>
        public DateTime LastBackupDateTime { get; set; } = DateTime.MaxValue;
        /// <summary>
        /// Path of the last backup written; ClearKeepBackupFile deletes that file and empties the
        /// path.
        /// </summary>
        public string KeepBackupFilePath { get; set; } = string.Empty;
        private const int AUTO_SAVE_INTERVAL_SECONDS = 900; // 15分

        // バックアップファイルパスの取得
        public string BackupFilePath(string path)
        {
            // Replaces the extension with .vpr.bak in the same directory; an empty path gives an
            // empty result.
            if (string.IsNullOrEmpty(path))
            {
                return string.Empty;
            }
            var directoryPath = Document.GetDirectoryName(path);
            var projectFileName = Document.GetFileNameWithoutExtension(path) + ".vpr.bak";
            return System.IO.Path.Combine(directoryPath, projectFileName);
        }

        // バックアップファイル一時保存先パスの取得
        public string TempFilePath(string path)
        {
            // Like BackupFilePath but with .vpr.tmp; it has to match the name SaveSequence
            // produces from projectName plus ".vpr.tmp", because ExecAutoSaveAsync moves that
            // file.
            if (string.IsNullOrEmpty(path))
            {
                return string.Empty;
            }
            var directoryPath = Document.GetDirectoryName(path);
            var projectFileName = Document.GetFileNameWithoutExtension(path) + ".vpr.tmp";
            return System.IO.Path.Combine(directoryPath, projectFileName);
        }

        // 起動時
        public void StartAutoSave()
        {
            // Deletes the kept backup and restarts the interval from now; unlike RestartAutoSave
            // it leaves the current document's .vpr.bak in place.
            ClearKeepBackupFile();
            LastBackupDateTime = DateTime.Now;
        }
        // 起動時 以外
        public void RestartAutoSave()
        {
            // Also deletes the current document's .vpr.bak before the interval restarts.
            ClearKeepBackupFile();
            ClearCurrentBackupFile();
            LastBackupDateTime = DateTime.Now;
        }
        public void StopAutoSave()
        {
            // Stops auto-saving by moving the clock to DateTime.MaxValue rather than by disabling
            // a timer; saves are only attempted from update notifications.
            ClearKeepBackupFile();
            LastBackupDateTime = DateTime.MaxValue;
        }
        private async Task ExecAutoSaveAsync()
        {
            // Returns early unless there is a document with a local path, a sequence manager and a
            // sequence, auto-save is enabled, no save is running, and at least 900 seconds have
            // passed since LastBackupDateTime. It then duplicates the sequence, saves the copy as
            // .vpr.tmp on a worker thread, moves it over the .vpr.bak, and closes the copy. The
            // worker thread saves the copy, not the live sequence.
            if (!(App.Shared?.Document is { } doc && App.SequenceManager is { } sequenceManager && VSMSequence is { } origVsmSequence))
            {
                return;
            }
            var projectFilePath = doc.DocumentUri?.LocalPath ?? string.Empty;
            if (string.IsNullOrEmpty(projectFilePath))
            {
                return;
            }
            if (!UserSettings.Instance.AutoSaveEnabled || IsSavingBackupFile)
            {
                return;
            }
            // 一定時間経っていなければ保存しない
            var currentDateTime = DateTime.Now;
            var elapsed = currentDateTime - LastBackupDateTime;
            // Example: with the last backup at t=0s, a notification at 840s is skipped and one at
            // 900s or later saves.
            if (elapsed.TotalSeconds < AUTO_SAVE_INTERVAL_SECONDS)
            {
                return;
            }

            // VSMシーケンスを作成
            var vsmSequenceData = new VSMSequenceData();
            vsmSequenceData.SamplingRate = VSMSamplingRate._44100;
            vsmSequenceData.MaxNumTracks = 32;
            vsmSequenceData.MaxUndoCount = 0;
            var tempVsmSequence = sequenceManager.DuplicateSequence(origVsmSequence, vsmSequenceData);
            if ((tempVsmSequence == null) || !tempVsmSequence.IsOpen)
            {
                return;
            }

            // The flag is set only after the copy exists; if duplication fails, the method returns
            // without touching it.
            IsSavingBackupFile = true;

            var directoryPath = Document.GetDirectoryName(projectFilePath);
            var projectName = Document.GetFileNameWithoutExtension(projectFilePath);
            var savePath = BackupFilePath(projectFilePath);
            var tempPath = TempFilePath(projectFilePath);

            tempVsmSequence.Title = projectName;

            // Vsmライブラリでオートセーブ
            await Task.Run(() =>
            {
                //一時保存先パスに一時保存します。
                if (SaveSequence(tempVsmSequence, directoryPath, projectName, ".vpr.tmp"))
                {
                    //一時保存に成功した場合の処理
                    FileManager.RemoveFile(savePath); //既存バックアップファイルの削除。
                    // The old backup is removed only after the temp save succeeded, so a failed
                    // save keeps the previous backup.
                    FileManager.MoveFile(tempPath, savePath); //一時保存先パスのファイルを正式保存先まで移動
                }
            }).ConfigureAwait(true);
            // Execution resumes on the captured context; the kept path and timestamp are updated
            // even when the temp save failed, so the next attempt waits another full interval.
            KeepBackupFilePath = savePath;
            LastBackupDateTime = currentDateTime;

            tempVsmSequence.Close();
            IsSavingBackupFile = false;
        }
        private void ClearCurrentBackupFile()
        {
            // Without a document path, BackupFilePath returns an empty string and the File.Exists
            // check skips the deletion.
            if (!(App.Shared?.Document is { } doc))
            {
                return;
            }
            var projectFilePath = doc.DocumentUri?.LocalPath ?? string.Empty;
            var currentBackupFilePath = BackupFilePath(projectFilePath);
            if (File.Exists(currentBackupFilePath))
            {
                FileManager.RemoveFile(currentBackupFilePath);
            }
        }
        private void ClearKeepBackupFile()
        {
            // Runs with an empty path when no backup has been kept yet; FileManager.RemoveFile
            // receives it as is.
            FileManager.RemoveFile(KeepBackupFilePath);
            KeepBackupFilePath = string.Empty;
        }

        // SMF で保存
        public bool SaveSMF(string path, VSMEncoding encoding)
        {
            // Passes the path and encoding to the library; false when no sequence is loaded.
            if (!(VSMSequence is var seq && seq != null))
            {
                return false;
            }
            var ret = seq.SaveSMF(path, encoding);
            return ret;
        }

        // 閉じる
        private void Close()
        {
            // Teardown runs in a fixed order: auto-save and close analytics first, while
            // VSMSequence still exists, then the cache connection, active state and handlers, the
            // timer, the renderer observer with async rendering, the update observer, clipboard,
            // effect engine, the library sequence, and finally the optional cache clear or shrink.
            // Each step is null-guarded, so Close also runs on an object that never loaded a
            // sequence.
            StopAutoSave();
            SendSequenceLogOnClose();
            this.audioPartCacheManager.DisconnectUpdateObserver(this);
            // These assignments go through the setters, so the old MIDI part's partial renderer is
            // destroyed and the change handlers still fire before they are set to null below.
            ActiveTrack = null;
            ActivePart = null;
            SelectionStateDidChangeHandler = null;
            ActiveTrackDidChangeHandler = null;
            ActivePartDidChangeHandler = null;

            if (this.timerInvokeRendererObserver is not null)
            {
                this.timerInvokeRendererObserver.Stop();
                this.timerInvokeRendererObserver = null;
            }

            // Renderer callbacks are removed before async rendering stops and the observer is
            // disposed.
            if (RendererObserver != null)
            {
                VSMSequence?.RemoveRendererObserver(RendererObserver);
                VSMSequence?.StopAsyncRendering();
                RendererObserver.Dispose();
                RendererObserver = null;
            }

            if (UpdateObserver != null)
            {
                UpdateObserver.Notified -= OnUpdateObserverNotified;
                VSMSequence?.RemoveUpdateObserver(UpdateObserver);
                UpdateObserver.Dispose();
                UpdateObserver = null;
            }

            Clipboard?.ClearAll();

            App.EffectEngine?.ResetAll();

            if ((VSMSequence != null) && VSMSequence.IsOpen)
            {
                VSMSequence.Close();
                VSMSequence = null;
            }

            // Clearing takes precedence over shrinking when both flags are set.
            if (this.NeedsClearCache)
            {
                App.SequenceManager?.ClearCache();
            }
            else if (this.NeedsShrinkCache)
            {
                App.SequenceManager?.ShrinkCache();
            }

        }

        /// <summary>
        /// Only a FailedToOpenRenderingFile cancel shows the error dialog, and only until
        /// InitializeForNew clears the flag; other cancel reasons are ignored.
        /// </summary>
        private void RendererDidCancel(object? e)
        {
            if (this.isShownFatalErrorDialog)
            {
                return;
            }

            if ((e is RendererObserverCancelEventArgs args)
                && args.CancelReason == VSMRenderCancelReason.FailedToOpenRenderingFile)
            {
                MessageBoxDeliverer.GeneralError(Ralleria.VOCALOID.Properties.Resources.MsgBox_FailedToOpenRenderingFile);
                this.isShownFatalErrorDialog = true;
            }
        }

        // レンダリングオブザーバー呼び出しタイマーの有効/無効を切り替える
        public void RendererObserverTimerEnabled(bool enabled)
        {
            // The timer changes only when a sequence, an observer and a timer exist and the
            // requested state differs from the current one.
            if ((VSMSequence != null) && (RendererObserver != null) && (timerInvokeRendererObserver is not null) && (enabled != timerInvokeRendererObserver.IsEnabled))
            {
                timerInvokeRendererObserver.IsEnabled = enabled;
            }
        }

        // 選択状態が変わったパートリストから適切なパートを選び、アクティブパートとトラックを更新する
        public bool ChangeActivePartAndTrack(List<WIVSMPart> parts)
        {
            // Picks the active part from a new selection. An empty or null list clears ActivePart
            // but keeps ActiveTrack, a single part is used as is, and several parts keep the
            // current active part when it is among them, otherwise the sequence's foremost part is
            // used. Returns whether a new active track object was created, which is false in the
            // clear and keep cases.
            if (!(VSMSequence is var seq && seq != null))
            {
                return false;
            }
            bool result = false;
            if (parts == null || parts.Count == 0)
            {
                // アクティブパートを未選択にする
                ActivePart = null;
            }
            else if (parts.Count == 1)
            {
                // 与えられたパートをアクティブパートにする
                result = SetActivePartAndTrack(parts[0]);
            }
            else if (ActivePart == null || !parts.Contains(ActivePart))
            {
                // 最前面のパートをアクティブパートにする
                WIVSMPart newActivePart = seq.GetForemostPart(parts);
                result = SetActivePartAndTrack(newActivePart);
            }

            return result;
        }

        public bool SetActivePartAndTrack(WIVSMPart? part)
        {
            // For MIDI and audio parts it replaces ActiveTrack with a new wrapper of the matching
            // kind when the parent differs, then sets ActivePart. Returns true only when a wrapper
            // was created; null and other part types change nothing.
            bool trackRegenerated = false;
            if (part == null)
            {
                return trackRegenerated;
            }
            if (part.Type == VSMPartType.Midi)
            {
                WIVSMTrack track = part.Parent;
                if (track != null && !track.Equals(ActiveTrack))
                {
                    // アクティブトラック変更時は UI 上の WIVSMMidiTrack
                    ActiveTrack = new WIVSMMidiTrack(track);
                    trackRegenerated = true;
                }
                ActivePart = part;
            }
            else if (part.Type == VSMPartType.Audio)
            {
                WIVSMTrack track = part.Parent;
                if (track != null && !track.Equals(ActiveTrack))
                {
                    // アクティブトラック変更時は UI 上の WIVSMAudioTrack
                    ActiveTrack = new WIVSMAudioTrack(track);
                    trackRegenerated = true;
                }
                ActivePart = part;
            }
            return trackRegenerated;
        }
        public void ClearActivePartAndTrack()
        {
            ActivePart = null;
            ActiveTrack = null;
        }

        public void ClearActivePart()
        {
            ActivePart = null;
        }
        
        public void SelectAllParts(bool selected)
        {
            // Each part goes through SelectPart so SelectionState sees every change.
            var tracks = VSMSequence?.Tracks;
            if (tracks is null)
            {
                return;
            }
            foreach (var track in tracks)
            {
                var parts = track?.Parts;
                if (parts is not null)
                {
                    foreach (var part in parts)
                    {
                        this.SelectPart(part, selected);
                    }
                }
            }
        }

        public void SelectAllTimeSigs(bool selected)
        {
            // Time signatures, like tempos and master volumes below, are flagged directly and are
            // not reported to SelectionState.
            var timeSigs = VSMSequence?.TimeSigs;
            if ( timeSigs is null)
            {
                return;
            }
            foreach (var timeSig in timeSigs)
            {
                if (timeSig.IsSelected != selected)
                {
                    timeSig.IsSelected = selected;
                }
            }
        }

        public void SelectAllTempos(bool selected)
        {
            var tempos = VSMSequence?.Tempos;
            if (tempos is null)
            {
                return;
            }
            foreach (var tempo in tempos)
            {
                if (tempo.IsSelected != selected)
                {
                    tempo.IsSelected = selected;
                }
            }
        }

        public void SelectAllMasterVolumes(bool selected)
        {
            var masterVolumes = VSMSequence?.MasterVolumes;
            if (masterVolumes is null)
            {
                return;
            }
            foreach (var masterVolume in masterVolumes)
            {
                if (masterVolume.IsSelected != selected)
                {
                    masterVolume.IsSelected = selected;
                }
            }
        }

        public void SelectAllTracks(bool selected)
        {
            var tracks = VSMSequence?.Tracks;
            if (tracks is null)
            {
                return;
            }
            foreach (var track in tracks)
            {
                this.SelectTrack(track, selected);
            }
        }

        public void SelectAllTrackVolumes(bool selected)
        {
            // Track volume events, like panpots below, are flagged directly without
            // SelectionState.
            var tracks = VSMSequence?.Tracks;
            if (tracks is null)
            {
                return;
            }
            foreach (var track in tracks)
            {
                var volumes = track?.Volumes;
                if (volumes is null)
                {
                    return;
                }
                foreach (var volume in volumes)
                {
                    if (volume.IsSelected != selected)
                    {
                        volume.IsSelected = selected;
                    }
                }
            }
        }

        public void SelectAllTrackPanpots(bool selected)
        {
            var tracks = VSMSequence?.Tracks;
            if (tracks is null)
            {
                return;
            }
            foreach (var track in tracks)
            {
                var panpots = track?.Panpots;
                if (panpots is null)
                {
                    return;
                }
                foreach (var panpot in panpots)
                {
                    if (panpot.IsSelected != selected)
                    {
                        panpot.IsSelected = selected;
                    }
                }
            }
        }

        public void SelectAllTrackEditorEvents(bool selected)
        {
            // Parts are updated before the active-part check, so deselecting everything also
            // clears ActivePart, while selecting everything keeps it.
            SelectAllTimeSigs(selected);
            SelectAllTempos(selected);
            SelectAllMasterVolumes(selected);
            SelectAllParts(selected);
            if (this.ActivePart is { } activePart)
            {
                if (!(activePart.IsSelected))
                {
                    this.ActivePart = null;
                }
            }
            SelectAllTrackVolumes(selected);
            SelectAllTrackPanpots(selected);
        }

        public void SelectAllParts(WIVSMMidiTrack track, bool selected)
        {
            if (track is null)
            {
                return;
            }
            foreach (var part in track.Parts)
            {
                this.SelectPart(part, selected);
            }
        }

        public void SelectAllNotesInActiveTrack(bool selected)
        {
            if (ActiveMidiTrack is not null)
            {
                SelectAllNotes(ActiveMidiTrack, selected);
            }
        }

        public void SelectAllNotesInActivePart(bool selected)
        {
            // Deselects notes in every part of the active MIDI track first and then applies the
            // requested state to the active part only, so selecting all leaves no selection in
            // other parts of that track.
            if (ActiveMidiTrack is not null)
            {
                SelectAllNotes(ActiveMidiTrack, false);
            }
            if (ActiveMidiPart is not null)
            {
                SelectAllNotes(ActiveMidiPart, selected);
            }
        }

        /// <summary>
        /// Clears the active track's note selection, then selects each note of the active part
        /// whose NoteNumber equals key; notes with other keys stay deselected.
        /// </summary>
        public void SelectAllNotesOfKeyInActivePart(int key)
        {
            if (ActiveMidiTrack is not null)
            {
                SelectAllNotes(ActiveMidiTrack, false);
            }
            if (ActiveMidiPart is not null)
            {
                SelectAllNotesOfKey(ActiveMidiPart, key);
            }
        }

        public void SelectAllNotes(WIVSMMidiTrack track, bool selected)
        {
            // Walks parts and notes by index and sets each note through SelectNote, so only real
            // changes reach SelectionState.
            var parts = track?.MidiParts;
            if ((parts is null) || (parts.Count == 0))
            {
                return;
            }
            for (var i = 0; i < parts.Count; i++)
            {
                var part = parts[i];
                if (part is not null)
                {
                    for (ulong j = 0, n = part.NumNotes; j < n; ++j)
                    {
                        var note = part.GetNote(j);
                        if (note is not null)
                        {
                            SelectNote(note, selected);
                        }
                    }
                }
            }
        }

        public void SelectAllNotes(WIVSMMidiPart part, bool selected)
        {
            if (part is null || (part.NumNotes == 0))
            {
                return;
            }
            for (ulong j = 0, n = part.NumNotes; j < n; ++j)
            {
                var note = part.GetNote(j);
                if (note is not null)
                {
                    this.SelectNote(note, selected);
                }
            }
        }

        public void SelectAllNotesOfKey(WIVSMMidiPart part, int key)
        {
            if (part is null || (part.NumNotes == 0))
            {
                return;
            }
            for (ulong j = 0, n = part.NumNotes; j < n; ++j)
            {
                var note = part.GetNote(j);
                if (note is not null)
                {
                    if (note.NoteNumber == key)
                    {
                        this.SelectNote(note, true);
                    }
                }
            }
        }

        /// <summary>
        /// Leaves only note selected within part, and a null note deselects all of them. Returns
        /// true when any note changed, telling the caller that a commit is needed. For example,
        /// with A selected and B not, passing B deselects A, selects B and returns true, while
        /// passing A changes nothing and returns false.
        /// </summary>
        public bool SelectNoteAndDeselectOtherNotes(WIVSMMidiPart part, WIVSMNote? note)
        {
            if (part is null)
            {
                return false;
            }
            var needsCommit = false;
            for (ulong j = 0, n = part.NumNotes; j < n; ++j)
            {
                var note2 = part.GetNote(j);
                if (note2 is not null)
                {
                    if (!note2.IsSelected)
                    {
                        // 未選択の場合で、選択したい音符と一致する場合
                        if ((note is not null) && note.Equals(note2))
                        {
                            this.SelectNote(note, true);
                            needsCommit = true;
                        }
                    }
                    else
                    {
                        // 選択したいのと別の音符が選択済みの場合
                        if ((note is not null) && !note.Equals(note2))
                        {
                            this.SelectNote(note2, false);
                            needsCommit = true;
                        }
                        // 全ての音符の選択を解除したい場合
                        else if (note is null)
                        {
                            this.SelectNote(note2, false);
                            needsCommit = true;
                        }
                    }
                }
            }
            return needsCommit;
        }

        /// <summary>
        /// Keeps only the unbroken run of selected notes around targetNote: walking forward through
        /// Next, the first unselected note and every note after it are deselected, then the same is
        /// done backwards through Prev. Example: for S S T S _ S the last S after the gap is
        /// deselected, leaving S S T S; targetNote itself is never changed.
        /// </summary>
        public void DeselectOutOfStraightSelection(WIVSMNote targetNote)
        {
            if (targetNote is null)
            {
                return;
            }
            var found = false;
            for (var note = targetNote.Next; (note is not null); note = note.Next)
            {
                if (!found && !note.IsSelected)
                {
                    found = true;
                }
                if (found)
                {
                    this.SelectNote(note, false);
                }
            }
            found = false;
            for (var note = targetNote.Prev; (note is not null); note = note.Prev)
            {
                if (!found && !note.IsSelected)
                {
                    found = true;
                }
                if (found)
                {
                    this.SelectNote(note, false);
                }
            }
        }

        public void SelectNoteAndDeselectOtherNotesInActiveTrack(WIVSMNote? note)
        {
            // Clears the whole active track, then selects note wherever it lives.
            this.SelectAllNotesInActiveTrack(false);
            if (note is not null)
            {
                this.SelectNote(note, true);
            }
        }

        public void SelectNoteAndDeselectOtherNotesInActivePart(WIVSMNote? note)
        {
            // Clears both the active track and the active part before selecting note.
            this.SelectAllNotesInActiveTrack(false);
            if (ActiveMidiPart is not null)
            {
                this.SelectAllNotes(ActiveMidiPart, false);
            }
            if (note is not null)
            {
                this.SelectNote(note, true);
            }
        }

        public void SelectTrack(WIVSMTrack? track, bool selected)
        {
            if (track is null)
            {
                return;
            }
            // Only a real change is written and reported to SelectionState, so repeating the
            // current state does nothing.
            if (track.IsSelected != selected)
            {
                track.IsSelected = selected;
                this.SelectionState?.Select(track, selected);
            }
        }

        public void SelectPart(WIVSMPart? part, bool selected)
        {
            if (part is null)
            {
                return;
            }
            if (part.IsSelected != selected)
            {
                part.IsSelected = selected;
                this.SelectionState?.Select(part, selected);
            }
        }

        /// <summary>
        /// Deselects every part in the sequence first and then selects the given ones; a null list
        /// leaves the selection unchanged.
        /// </summary>
        public void SelectPartsAndDeselectOtherParts(List<WIVSMPart>? parts)
        {
            if (parts is null)
            {
                return;
            }
            this.SelectAllParts(false);
            foreach (var part in parts)
            {
                this.SelectPart(part, true);
            }
        }

        public void SelectNote(WIVSMNote? note, bool selected)
        {
            if (note is null)
            {
                return;
            }
            if (note.IsSelected != selected)
            {
                note.IsSelected = selected;
                this.SelectionState?.Select(note, selected);
            }
        }

        public void SetPreferableTrack(WIVSMTrack? track)
        {
            // The object is wrapped in a SelectionObject even when it is null.
            this.SelectionState?.SetPreferableObject(new SelectionObject(track));
        }

        public void SetPreferablePart(WIVSMPart? part)
        {
            this.SelectionState?.SetPreferableObject(new SelectionObject(part));
        }

        public void SetPreferableNote(WIVSMNote? note)
        {
            this.SelectionState?.SetPreferableObject(new SelectionObject(note));
        }

        // 選択した WSVMMIDIPart に対して、新規 VoiceBank により、歌手/Styleを設定する
        public bool SetVoiceBankToSelectedMidiParts(VoiceBank voiceBank, VSMTrackType type)
        {
            // Applies voiceBank to the selected MIDI parts on tracks of the given type, skipping
            // parts that already use that bank, compared by AI ID for AI parts. Each change sets
            // the voice bank, then switches to the bank's default style when the preset differs or
            // the style is dirty and ShouldReplacingDefaultStyle agrees. The first failure returns
            // false and leaves earlier parts changed; the confirmation answer is shared across
            // parts, so the user is asked at most once per call.
            if (!(VSMSequence is var seq && seq != null && VSMSequence.SelectedMidiParts is var selectedParts && selectedParts != null))
            {
                return false;
            }
            if ((voiceBank is null) || string.IsNullOrEmpty(voiceBank.CompID))
            {
                return false;
            }
            bool? isReplaceDefaultStyleConfirmed = null;
            foreach (var midiPart in selectedParts)
            {
                var track = midiPart.Parent;
                if (track is null || track.Type != type)
                {
                    continue;
                }
                var effectManager = midiPart.EffectManager;
                // A part with no effect manager, or a bank with no default style, stops the whole
                // call, and this happens before the same-bank check below.
                if ((effectManager is null) || !(effectManager.GetVoiceDefaultStyle(voiceBank) is var style && style != null))
                {
                    return false;
                }
                var compID = midiPart.IsAi ? midiPart.AiVoiceBankID : midiPart.VoiceBankID;
                if (compID == voiceBank.CompID)
                {
                    continue;
                }

                // 変更前がデフォルトスタイルか
                var isDefaultStyleBeforeChange = !midiPart.IsChangedStyle();

                //「Part.VoiceBankの設定」と「Part.StyleNameの設定」が内包されています。
                if (!midiPart.SetVoiceBank(voiceBank))
                {
                    return false;
                }

                // スタイル切替え
                var styleChanged = (midiPart.StylePresetID != style.Id) || midiPart.IsDirtyStyle();
                // Short-circuit evaluation asks for confirmation only when a style change is
                // actually pending.
                if (styleChanged && ShouldReplacingDefaultStyle(isDefaultStyleBeforeChange, ref isReplaceDefaultStyleConfirmed))
                {
                    if (!midiPart.SetStyle(style, true))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        // デフォルトスタイルに置き換えてよいか（必要ならユーザーに確認し、true なら置き換えて良い判断を返す）
        private bool ShouldReplacingDefaultStyle(bool isDefaultStyleBeforeChange, ref bool? isReplaceDefaultStyleConfirmed)
        {
            // Outside Confirm mode the style is never replaced. In Confirm mode a part that still
            // had its default style is replaced without asking; otherwise the first answer in the
            // call is stored in the ref argument and reused, and each answer the user gives is
            // sent to analytics.
            if (UserSettings.Instance.StylePresetChangeMode == StylePresetChangeMode.Confirm)
            {
                // 変更前がデフォルトスタイルなら確認ダイアログ不要
                if (isDefaultStyleBeforeChange)
                {
                    return true;
                }

                if (isReplaceDefaultStyleConfirmed is { } confirmed)
                {
                    // そのメソッド呼び出し中に最初に一度確認したならその結果を利用できる
                    return confirmed;
                }

                // 確認ダイアログを挿入する
                var confirm = MessageBoxDeliverer.CustomQuestion(
                    Ralleria.VOCALOID.Properties.Resources.MsgBox_StylePresetChange_Confirm ?? "",
                    Ralleria.VOCALOID.Properties.Resources.MsgBox_ChangeStyleButton ?? "",
                    Ralleria.VOCALOID.Properties.Resources.MsgBox_KeepStyleButton ?? "",
                    MessageBoxImage.Question) == MessageBoxResult.Yes;
                isReplaceDefaultStyleConfirmed = confirm;
                AnalyticsController.Instance.SendConfirmStylePresetReplacement(confirm);
                return confirm;
            }
            else
            {
                return false;
            }
        }

        // 選択した WSVMMIDIPart に対して、Style情報設定
        public bool SetStyleToSelectedMidiParts(VSStyle.Style? style)
        {
            // Applies style to every selected MIDI part without the confirmation used for
            // voice-bank changes and stops at the first failure, leaving earlier parts changed.
            if (style is null)
            {
                return false;
            }

            if (!(VSMSequence is var seq && seq != null))
            {
                return false;
            }
            var selectedParts = seq.SelectedMidiParts;
            if (selectedParts is null)
            {
                return false;
            }

            foreach (WIVSMMidiPart midiPart in selectedParts)
            {
                if (!midiPart.SetStyle(style, true))
                {
                    return false;
                }
            }
            return true;
        }

        // 選択した WSVMMIDIPart に対して、RobotVoice情報設定
        public bool SetRobotVoiceToSelectedMidiParts(VSMRobotVoiceMode robotVoiceMode)
        {
            // Sets the robot voice mode on each selected MIDI part and stops at the first failure.
            if (!(VSMSequence is var seq && seq != null))
            {
                return false;
            }
            var selectedParts = seq.SelectedMidiParts;
            if (selectedParts is null)
            {
                return false;
            }

            foreach (var midiPart in selectedParts)
            {
                if (!midiPart.SetRobotVoiceMode(robotVoiceMode))
                {
                    return false;
                }
            }
            return true;
        }

        // 選択した WSVMMIDIPart に対して、 Breath 情報設定
        public bool SetBreathToSelectedMidiParts(VSMBreathMode breathMode, VSMBreathType? breathType)
        {
            // A null breathType changes only the breath mode; otherwise mode and type are set in
            // that order for each selected MIDI part, stopping at the first failure.
            if (!(VSMSequence is var seq && seq != null))
            {
                return false;
            }
            var selectedParts = seq.SelectedMidiParts;
            if (selectedParts is null)
            {
                return false;
            }

            foreach (var midiPart in selectedParts)
            {
                if (!midiPart.SetBreathMode(breathMode))
                {
                    return false;
                }
                if (breathType is { } type)
                {
                    if (!midiPart.SetBreathType(type))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        // 選択した WSVMMIDIPart に対して、Bypass設定
        public bool SetBypassToSelectedMidiParts(VSMMidiEffectType midiEffectType, bool isBypassed)
        {
            // Sets the bypass state for the given MIDI effect type on each selected MIDI part,
            // stopping at the first failure.
            if (!(VSMSequence is var seq && seq != null))
            {
                return false;
            }
            var selectedParts = seq.SelectedMidiParts;
            if (selectedParts is null)
            {
                return false;
            }

            foreach (var midiPart in selectedParts)
            {
                if (!midiPart.SetBypass(midiEffectType, isBypassed))
                {
                    return false;
                }
            }
            return true;
        }

        private void SendSequenceLogOnLoad()
        {
            // Sends usage data read from the loaded sequence; Load calls it only after
            // InitializeForLoad succeeded.
            if (!(VSMSequence is { } seq))
            {
                return;
            }

            var analyticsInstance = AnalyticsController.Instance;

            // Voicebank 情報をAnalyticsに送る
            analyticsInstance.SendUsedVoicebanks(seq.UsedVoiceBankNames());

            // Voice Changer をAnalyticsに送る
            analyticsInstance.SendUsedVoiceChangerTargets(seq.UsedVoiceChangerTargetNames());

            // Take情報をAnalyticsに送る
            analyticsInstance.SendUsedTakes(seq.UsedTakes);

            // パートごとのオーディオエフェクト利用状況をAnalyticsに送る
            analyticsInstance.SendVariousPartAudioEffects(seq.IsVariousPartAudioEffects);

            // Air が編集されている VoiceBank 名リストをAnalyticsに送る
            analyticsInstance.SendEditedAir(seq.S5AirEditedVoiceBankNames);

            // 拡張 Air 値が指定されているならAnalyticsに送る
            if (seq.HasExtendedS5AirValue)
            {
                analyticsInstance.SendUsedExtendedAir670();
            }

            // Character が編集されている VoiceBank 名リストをAnalyticsに送る
            analyticsInstance.SendEditedCharacter(seq.S5CharacterEditedVoiceBankNames);

            // Expression が編集されている VoiceBank 名リストをAnalyticsに送る
            analyticsInstance.SendEditedExpression(seq.S5ExpressionEditedVoiceBankNames);
        }
        private void SendSequenceLogOnClose()
        {
            // Called from Close before the sequence is closed. Vowel timing is sent only when some
            // proportion was modified. The part count sums NumParts over all tracks as ulong, for
            // example tracks with 3, 0 and 2 parts give 5, and both counts are then cast to int.
            if (!(VSMSequence is { } seq))
            {
                return;
            }

            var analyticsInstance = AnalyticsController.Instance;

            // Vowel Timing の編集量をAnalyticsに送る
            var context = seq.EditedVowelTimingContext;
            if (context is not null &&
                context.ModifiedProportion > 0)
            {
                analyticsInstance.SendEditedVowelTiming(context);
            }

            // Track / Partの個数情報をAnalyticsに送る
            var numTracks = seq.NumTrack;
            var numParts = seq.TracksEnumerator.Aggregate(0ul, (count, track) => count + track.NumParts);
            analyticsInstance.SendCloseProject((int)numTracks, (int)numParts);
        }

        // オーディオパートのサンプル列挙子を取得する
        public IVSMSampleEnumerator GetSampleEnumerator(WIVSMAudioPart audioPart)
        {
            // Samples come from the audio part cache manager that InitializeObserver filled from
            // the sequence.
            return this.audioPartCacheManager.GetSampleEnumerator(audioPart);
        }
    }
}
