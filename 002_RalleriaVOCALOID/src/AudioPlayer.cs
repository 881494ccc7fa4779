using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Threading;
using Ralleria.VOCALOID.VAE;
using Ralleria.VOCALOID.VSM;
using Ralleria.VOCALOID.VST;

namespace Ralleria.VOCALOID
{
    /// <summary>
    /// オーディオエンジン (VAE) を包み、再生・ループ・ミキサー・オーディオ配置をシーケンスとつなぎます。
    /// App.InitEngine が 1 つ作り、App.AudioPlayer で参照されます。
    /// </summary>
    public sealed partial class AudioPlayer : IDisposable
    {
        /// <summary>
        /// メディアブラウザの試聴に使うガイド音のバス
        /// </summary>
        public const uint MediaPreviewBusNo = 128u;

        /// <summary>
        /// メイン出力の名前 (ミキサーの出力先の表示)
        /// </summary>
        private const string MainBusName = "Main";

        /// <summary>
        /// エンジンに渡したコールバック。エンジンが呼ぶ間は GC されないよう保持します。
        /// </summary>
        private VEAudioEngineContext engineContext;

        private readonly AudioPlacementManager placementManager = new AudioPlacementManager();

        private Sequence observedSequence;

        private bool isPlaying;

        /// <summary>
        /// 再生中の位置の更新間隔
        /// </summary>
        private static readonly TimeSpan PositionInterval = TimeSpan.FromMilliseconds(30);

        /// <summary>
        /// 再生中、エンジンの再生時刻を読んで再生位置を進めるタイマー
        /// </summary>
        private readonly DispatcherTimer positionTimer = new DispatcherTimer(DispatcherPriority.Render) { Interval = PositionInterval };

        /// <summary>
        /// エンジンを指定された接続モードで起動します。エンジンが採用したモードが ConnectMode になります。
        /// </summary>
        public AudioPlayer(VEConnectMode connectMode)
        {
            // The context struct is kept in a field, so the callback delegates inside it stay
            // reachable while the engine holds them.
            engineContext = new VEAudioEngineContext
            {
                Client = IntPtr.Zero,
                EngineTickToTime = OnEngineTickToTime,
                EngineTimeToTick = OnEngineTimeToTick,
                EngineNTAudioDidStopAuto = OnEngineAudioDidStopAuto,
                EngineNTAudioDeviceDidDeactive = OnEngineAudioDeviceDidDeactive,
                EngineNTAudioDeviceNeedReload = OnEngineAudioDeviceNeedReload,
                EngineNTLoopDidChange = OnEngineLoopDidChange,
                EngineNTSampleRateDidChange = OnEngineSampleRateDidChange,
                EngineNTCurrentPositionDidChange = OnEngineCurrentPositionDidChange,
                EngineNTNeedRequestSampleRate = OnEngineNeedRequestSampleRate,
                EngineNTNeedReleaseAudioBuffer = OnEngineNeedReleaseAudioBuffer,
                EngineNTPlacementResult = OnEnginePlacementResult,
            };
            // The callbacks are registered before the engine starts, so notifications during
            // startup have a handler.
            VEAudioEngine.SetAudioEngineContext(ref engineContext);
            positionTimer.Tick += (sender, e) => ProceedSongPosition();

            AudioDeviceManager = new AudioDeviceManager();
            AudioDeviceManager.Init();
            if (connectMode == VEConnectMode.StandAlone)
            {
                // 単体起動では前回使ったデバイスで始める
                AudioDeviceManager.AudioDeviceConfig = AudioDeviceManager.GetLastUseAudioDeviceConfig();
            }

            var inConfig = AudioDeviceManager.AudioDeviceConfig;
            // The engine may adopt a different mode and device configuration. The values it
            // returns replace the requested ones.
            StartResult = VEAudioEngine.StartEngine(ref inConfig, out VEDeviceConfig outConfig, connectMode, out VEConnectMode outConnectMode);
            ConnectMode = outConnectMode;
            AudioDeviceManager.AudioDeviceConfig = outConfig;

            if (ConnectMode == VEConnectMode.StandAlone)
            {
                AudioDeviceManager.ReloadAudioDeviceList();
                AudioDeviceManager.SetupDevice(null);
            }
            // The setter also stores the value and applies the gain, so the saved volume reaches
            // the engine at startup.
            MediaPreviewVolume = UserSettings.Instance.MediaPreviewVolume;
        }

        /// <summary>
        /// エンジン起動の結果 (0 が成功)
        /// </summary>
        public VEAudioEngineError StartResult { get; }

        /// <summary>
        /// エンジンの接続モード (単体、VST、ReWire、ARA ...)
        /// </summary>
        public VEConnectMode ConnectMode { get; private set; }

        /// <summary>
        /// オーディオデバイスの設定
        /// </summary>
        public AudioDeviceManager AudioDeviceManager { get; }

        /// <summary>
        /// 再生中か。ホストに従うモードではホストから知らされた状態です。
        /// </summary>
        public bool IsPlaying
        {
            get => isPlaying;
            set
            {
                // An unchanged value neither restarts the timer nor raises PlaybackStatusChanged.
                if (isPlaying == value)
                {
                    return;
                }
                isPlaying = value;
                if (isPlaying)
                {
                    // While playing, the timer polls the engine time every 30 ms at Render
                    // priority.
                    positionTimer.Start();
                }
                else
                {
                    positionTimer.Stop();
                }
                PlaybackStatusChanged?.Invoke();
            }
        }

        /// <summary>
        /// ループ範囲をこのプログラムで編集できるか。ARA ではループはホストのものです。
        /// </summary>
        public bool CanEditLoop => ConnectMode != VEConnectMode.VSTWithARA;

        /// <summary>
        /// エンジンへのオーディオ配置要求がすべて完了したか
        /// </summary>
        public bool IsFinishedRequest => placementManager.IsFinishedRequest;

        /// <summary>
        /// トラックの出力先の名前。バス番号の順で、0 はメイン出力、1 からホスト (VST) の出力バスです。
        /// </summary>
        public List<string> GetExternalBusNames
        {
            get
            {
                // The list index equals the bus number: 0 is Main, and external bus n is at index
                // n+1.
                var names = new List<string> { MainBusName };
                VEAudioEngine.GetBusInfo(out VEBusInfo busInfo);
                const int bufferChars = 256;
                // The buffer holds 256 UTF-16 chars (512 bytes) and is freed even if the loop
                // throws. A negative result ends the list early.
                IntPtr buffer = Marshal.AllocHGlobal(bufferChars * sizeof(char));
                try
                {
                    for (uint n = 0; n < busInfo.ExtBusCount; n++)
                    {
                        if (VEAudioEngine.GetExtBusName(buffer, bufferChars, n) < 0)
                        {
                            break;
                        }
                        names.Add(Marshal.PtrToStringUni(buffer) ?? string.Empty);
                    }
                }
                finally
                {
                    Marshal.FreeHGlobal(buffer);
                }
                return names;
            }
        }

        /// <summary>
        /// VST ホストから届いた MIDI イベントを受け取る処理 (録音中に設定されます)
        /// </summary>
        public Action<VocVstiEventInfo> ReceiveEventInfo { get; set; }

        /// <summary>
        /// 再生状態が変わったとき
        /// </summary>
        public event PlaybackStatusChangedEventHandler PlaybackStatusChanged;

        /// <summary>
        /// 再生位置が進んだとき (エンジンからの通知)
        /// </summary>
        public event SongPositionProceedEventHandler SongPositionProceed;

        /// <summary>
        /// オーディオデバイスが使えなくなったとき
        /// </summary>
        public event AudioDeviceChangedEventHandler AudioDeviceChanged;

        /// <summary>
        /// ASIO デバイスが設定を読み直したとき
        /// </summary>
        public event AsioAudioDeviceUpdatedEventHandler AsioAudioDeviceUpdated;

        /// <summary>
        /// エンジン (ホスト) 側でループが変わったとき。引数はループの有無と範囲です。
        /// </summary>
        public event Action<bool, VSMTickRange> LoopDidChange;

        /// <summary>
        /// ARA の接続状態が変わったとき
        /// </summary>
        public event Action<bool> ARAConnectionDidChange;

        /// <summary>
        /// 試聴音量 [0.1 dB]
        /// </summary>
        public static int MediaPreviewVolume
        {
            get => mediaPreviewVolume;
            set
            {
                mediaPreviewVolume = value;
                UserSettings.Instance.RegisterMediaPreviewVolume(value);
                // The value is in tenths of a dB. For example, -60 becomes -6 dB, which is a gain
                // of about 0.501.
                VEAudioEngine.SetMixerInputGain(MediaPreviewBusNo, DBtoLevel(value / 10.0f));
            }
        }
        private static int mediaPreviewVolume;

        /// <summary>
        /// デシベルを振幅の倍率に変換します (0 dB が 1)。
        /// </summary>
        public static float DBtoLevel(float db) => (float)Math.Pow(10.0, db / 20.0);

        /// <summary>
        /// トラックが聞こえないか。自身のミュートに加え、他のトラックがソロのときソロでないトラックも聞こえません。
        /// </summary>
        public static bool IsMute(WIVSMTrack track)
        {
            // Mute wins over solo. A soloed track is heard unless muted. Any other track is
            // silenced when some track is soloed. A track with no Parent is never muted by solo.
            if (track.IsMute)
            {
                return true;
            }
            if (track.IsSolo)
            {
                return false;
            }
            return track.Parent?.Tracks.Any(t => t.IsSolo) ?? false;
        }

        /// <summary>
        /// トラックがソロか
        /// </summary>
        public static bool IsSolo(WIVSMTrack track) => track.IsSolo;

        /// <summary>
        /// ミキサー入力 (トラックの番号) の有効・無効を設定します。
        /// </summary>
        public static void SetMixerInputEnabled(uint busNo, bool enabled) => VEAudioEngine.SetMixerInputEnabled(busNo, enabled);

        /// <summary>
        /// トラック (ミキサー入力) のレベル
        /// </summary>
        public static LevelMeterInfo GetMixerInputLevel(ulong trackIndex) => new LevelMeterInfo
        {
            ChL = VEAudioEngine.GetMixerInputLevel((uint)trackIndex, 0),
            ChR = VEAudioEngine.GetMixerInputLevel((uint)trackIndex, 1),
        };

        /// <summary>
        /// マスター出力のレベル
        /// </summary>
        public static LevelMeterInfo GetMixerOutputLevel() => new LevelMeterInfo
        {
            ChL = VEAudioEngine.GetMixerOutputLevel(0),
            ChR = VEAudioEngine.GetMixerOutputLevel(1),
        };

        /// <summary>
        /// トラックのレベルオーバー表示を消します。
        /// </summary>
        public static void ResetMixerInputLevelOver(WIVSMTrack track)
        {
            // A track not found in its sequence is ignored.
            if (track?.Parent?.IndexOf(track) is ulong index)
            {
                VEAudioEngine.ResetMixerInputLevelOver((uint)index);
            }
        }

        /// <summary>
        /// マスター出力のレベルオーバー表示を消します。
        /// </summary>
        public static void ResetMixerOutputLevelOver() => VEAudioEngine.ResetMixerOutputLevelOver();

        /// <summary>
        /// 処理負荷メーターのオーバー表示を消します。
        /// </summary>
        public static void ResetPerformanceLevelOver() => VEAudioEngine.ResetPerformanceLevelOver();

        /// <summary>
        /// 指定したバスのガイド音を止めます。
        /// </summary>
        public static void StopGuideSound(uint busNo) => VEAudioEngine.ClearGuideSound(busNo);

        /// <summary>
        /// すべてのガイド音を止めます。
        /// </summary>
        public static void StopGuideSoundAll() => VEAudioEngine.ClearGuideSoundAll();

        /// <summary>
        /// 再生を始めます。
        /// </summary>
        public void Play()
        {
            VEAudioEngine.PlayStart();
            IsPlaying = true;
        }

        /// <summary>
        /// 再生を止めます。
        /// </summary>
        public void Stop()
        {
            VEAudioEngine.PlayStop();
            IsPlaying = false;
        }

        /// <summary>
        /// エンジンの再生時刻を再生位置 (Tick) にして知らせます。
        /// </summary>
        private void ProceedSongPosition()
        {
            if (App.Shared?.Document?.Sequence?.VSMSequence is { } vsmSequence)
            {
                SongPositionProceed?.Invoke(vsmSequence.GetTickFromTime(VEAudioEngine.GetCurrentTime()));
            }
        }

        /// <summary>
        /// 再生位置をエンジンに設定します。
        /// </summary>
        public void SetCurrentPosition(WIVSMSequence vsmSequence, VSMAbsTick tick)
            => VEAudioEngine.SetCurrentTime(vsmSequence.GetTimeFromTick(tick));

        /// <summary>
        /// シーケンスのループの有無と範囲をエンジンに反映します。
        /// </summary>
        public void SynchronizeLoopStatus()
        {
            var vsmSequence = App.Shared?.Document?.Sequence?.VSMSequence;
            if (vsmSequence == null)
            {
                return;
            }
            var loopRange = vsmSequence.LoopRange;
            var beginTime = vsmSequence.GetTimeFromTick(new VSMAbsTick(loopRange.Begin));
            var endTime = vsmSequence.GetTimeFromTick(new VSMAbsTick(loopRange.End));
            // The engine takes a start and a length. For example, a loop from 2.0 s to 5.0 s is
            // passed as (2.0, 3.0).
            VEAudioEngine.SetLoopRange(new VETimeRange(beginTime, endTime - beginTime));
            VEAudioEngine.SetLoopEnabled(vsmSequence.IsLoopOn);
        }

        /// <summary>
        /// 開いたシーケンスの再生を準備します。パートをエンジンに配置し、以後の変更を追いかけます。
        /// </summary>
        public void BeginAudioPlayObserving()
        {
            // The old sequence's observer is detached before switching, so its notifications stop.
            // The new observer is attached only after every part has been placed.
            if (observedSequence?.UpdateObserver is { } oldObserver)
            {
                oldObserver.Notified -= OnUpdateObserverNotified;
            }
            observedSequence = App.Shared?.Document?.Sequence;
            var vsmSequence = observedSequence?.VSMSequence;
            placementManager.SetupAll(vsmSequence);
            UpdateAudioBus(vsmSequence);
            if (observedSequence?.UpdateObserver is { } observer)
            {
                observer.Notified += OnUpdateObserverNotified;
            }
        }

        /// <summary>
        /// 各トラックの出力バスをエンジンに知らせます。
        /// </summary>
        public void UpdateAudioBus(WIVSMSequence vsmSequence)
        {
            if (vsmSequence == null)
            {
                return;
            }
            VEAudioEngine.GetBusInfo(out VEBusInfo busInfo);
            // The array is allocated if the engine returned none. It is then cleared so bits of
            // tracks that were removed or moved do not linger.
            busInfo.BusBits ??= new uint[VEBusInfoConstant.BusBitsCount];
            Array.Clear(busInfo.BusBits);
            foreach (var track in vsmSequence.Tracks)
            {
                // Tracks at index 128 or above are skipped.
                if (vsmSequence.IndexOf(track) is not ulong index || index >= 128)
                {
                    continue;
                }
                // 外部バスへ出すトラックのビットを立てる
                if (track.GetBusNo() != 0)
                {
                    // Track index i sets bit i%32 of word i/32. For example, track 37 sets bit 5
                    // of word 1.
                    busInfo.BusBits[index / 32] |= 1u << (int)(index % 32);
                }
            }
            VEAudioEngine.SetBusInfo(busInfo);
        }

        /// <summary>
        /// ARA でホストが再生を始めたとき、その時の再生位置を再生開始位置として覚えます。
        /// </summary>
        public void SetPlayStartedPositionARA()
        {
            if (ConnectMode != VEConnectMode.VSTWithARA)
            {
                return;
            }
            if (Application.Current?.MainWindow?.DataContext is MainViewModel mainViewModel)
            {
                mainViewModel.PlayStartedPosition = mainViewModel.SongPosition;
            }
        }

        /// <summary>
        /// ホストのテンポをシーケンスに取り込みます。
        /// </summary>
        public void NotifyTempoEventsDidChange(List<VocVstiStandardTempoEvent> tempoEvents)
        {
            var sequence = App.Shared?.Document?.Sequence;
            var vsmSequence = sequence?.VSMSequence;
            if (vsmSequence == null || tempoEvents == null)
            {
                return;
            }
            var differences = TempoEventTool.CalculateDifference(vsmSequence, tempoEvents);
            // With no differences, no transaction is opened and placements are left alone.
            if (differences.Count == 0)
            {
                return;
            }
            using (var transaction = new Transaction(vsmSequence))
            {
                foreach (var element in differences)
                {
                    var posTick = new VSMAbsTick(element.TempoEvent.PosTick.Value);
                    switch (element.Operation)
                    {
                        case TempoEventTool.Operation.Update:
                            // Update and Remove act on the tempo found at that tick. If none is
                            // there, the entry is skipped.
                            if (vsmSequence.GetTempo(posTick, true, false) is { } tempo)
                            {
                                tempo.Value = element.TempoEvent.Value;
                            }
                            break;
                        case TempoEventTool.Operation.Insert:
                            vsmSequence.InsertTempo(element.TempoEvent.PosTick, element.TempoEvent.Value);
                            break;
                        case TempoEventTool.Operation.Remove:
                            if (vsmSequence.GetTempo(posTick, true, false) is { } removed)
                            {
                                vsmSequence.RemoveTempo(removed);
                            }
                            break;
                    }
                }
            }
            // Effect tempo info and audio placements are rebuilt only after the transaction has
            // been disposed.
            App.EffectEngine?.RecreateTempoInfo(sequence);
            placementManager.TempoChangeAudioPlacement(vsmSequence);
        }

        /// <summary>
        /// ARA の接続状態の変化を知らせます。
        /// </summary>
        public void NotifyARAConnectionDidChange(bool isConnected) => ARAConnectionDidChange?.Invoke(isConnected);

        /// <summary>
        /// ホストがオフライン (書き出し) 処理中かをエンジンに設定します。
        /// </summary>
        public void SetVSTMixdownEnabled(bool enabled)
            => VEAudioEngine.SetMixdownMode(enabled ? VEMixdownMode.VST : VEMixdownMode.Play);

        public void Dispose()
        {
            if (observedSequence?.UpdateObserver is { } observer)
            {
                observer.Notified -= OnUpdateObserverNotified;
            }
            observedSequence = null;
            placementManager.RemoveAll();
        }

        /// <summary>
        /// パートの追加・削除・移動とテンポの変更に合わせて、エンジンのオーディオ配置を直します。
        /// </summary>
        private void OnUpdateObserverNotified(UpdateObserverNotifyEventArgs e)
        {
            var vsmSequence = observedSequence?.VSMSequence;
            if (vsmSequence == null)
            {
                return;
            }
            // Any tempo change re-times every placement, since positions in time depend on the
            // whole tempo map.
            if (typeof(WIVSMTempo).IsAssignableFrom(e.ObjectsType))
            {
                placementManager.TempoChangeAudioPlacement(vsmSequence);
                return;
            }
            if (!typeof(WIVSMPart).IsAssignableFrom(e.ObjectsType))
            {
                return;
            }
            foreach (var part in e.Objects.OfType<WIVSMPart>())
            {
                // Only notification types that change where or how long a part sits are handled.
                // Other types are ignored.
                switch (e.NotifyType)
                {
                    case VSMNotifyType.DidRemove:
                        placementManager.RemovePlacement(part);
                        break;
                    case VSMNotifyType.DidInsert:
                    case VSMNotifyType.DidUpdatePos:
                    case VSMNotifyType.DidUpdateDuration:
                        placementManager.AddOrReplacePlacement(vsmSequence, part, PlacementStorageType.File, null);
                        break;
                }
            }
        }

        /// <summary>
        /// The engine calls this directly, without the UI dispatcher. Ticks are converted between
        /// the engine's PPQ 15360 scale and VSM ticks, and the result is 0 when no sequence is
        /// open.
        /// </summary>
        private double OnEngineTickToTime(IntPtr client, int posPPQ15360Tick)
        {
            var vsmSequence = App.Shared?.Document?.Sequence?.VSMSequence;
            if (vsmSequence == null)
            {
                return 0.0;
            }
            return vsmSequence.GetTimeFromTick(new VSMAbsTick(VETickRangeExtension.ToVSMTick(posPPQ15360Tick)));
        }

        private int OnEngineTimeToTick(IntPtr client, double time)
        {
            var vsmSequence = App.Shared?.Document?.Sequence?.VSMSequence;
            if (vsmSequence == null)
            {
                return 0;
            }
            return VSMTickRangeExtension.ToVEPPQTick((int)vsmSequence.GetTickFromTime(time).Value);
        }

        /// <summary>
        /// This and the callbacks below touch UI state, so they are queued to the UI thread.
        /// </summary>
        private void OnEngineAudioDidStopAuto(IntPtr client)
            => Dispatch(() => IsPlaying = false);

        private void OnEngineAudioDeviceDidDeactive(IntPtr client)
            => Dispatch(() =>
            {
                IsPlaying = false;
                AudioDeviceChanged?.Invoke();
            });

        private void OnEngineAudioDeviceNeedReload(IntPtr client, uint sampleRate)
            => Dispatch(() =>
            {
                AudioDeviceManager.ReloadDevice(sampleRate);
                AsioAudioDeviceUpdated?.Invoke();
            });

        private void OnEngineLoopDidChange(IntPtr client, bool enabled, VEPPQTickRange tickRange)
            => Dispatch(() => LoopDidChange?.Invoke(enabled, tickRange.ToVSMLoopRange()));

        private void OnEngineSampleRateDidChange(IntPtr client, uint sampleRate)
            => Dispatch(() => AudioDeviceManager.SetAudioDeviceConfigSampleRate(sampleRate));

        private void OnEngineCurrentPositionDidChange(IntPtr client, int posPPQ15360Tick, uint tempo)
            => Dispatch(() => SongPositionProceed?.Invoke(new VSMAbsTick(VETickRangeExtension.ToVSMTick(posPPQ15360Tick))));

        private void OnEngineNeedRequestSampleRate(IntPtr client)
            => Dispatch(() => App.PluginController?.RequestSampleRate());

        /// <summary>
        /// Buffer release and placement results run on the calling thread, not through the
        /// dispatcher.
        /// </summary>
        private void OnEngineNeedReleaseAudioBuffer(IntPtr client, IntPtr audioBufferHandle)
            => WIVSMAudioBuffer.Release(audioBufferHandle);

        private void OnEnginePlacementResult(IntPtr client, short type, int requestId, short audioEngineError)
            => placementManager.NotifyReceivedResult(new AudioPlacementManager.ReceivedResult
            {
                Type = (AudioPlacementManager.RequestType)type,
                RequestId = requestId,
                Error = audioEngineError,
            });

        /// <summary>
        /// エンジンのスレッドからの通知を UI スレッドで処理します。
        /// </summary>
        private static void Dispatch(Action action)
            => Application.Current?.Dispatcher?.BeginInvoke(action);
    }
}
