/*
 * Exposes a native audio engine library, loaded under the name VAE, to managed code as one static
 * class plus a callback context struct. Each public method forwards its arguments to a matching
 * extern declaration and returns the native result unchanged. Only the two placement methods test
 * an argument first, and they can answer without calling native code. The class holds no fields,
 * so all engine state lives on the native side, and this code checks no order between calls.
 * Native code calls back into managed code through the delegates stored in VEAudioEngineContext.
 */
using System;
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.VAE {
    /// <summary>
    /// Each public name is the entry point's name without the VAE prefix, except
    /// GetPerformanceMeterValue, which wraps VAEGetPerformanceLevel.
    /// </summary>
    public static class VEAudioEngine {
        #region DLLImportSection
        /// <summary>
        /// Every import uses the C calling convention and the library name VAE. The runtime
        /// resolves the library and each entry point on the first call, so a missing library or
        /// entry point raises an exception at that call rather than at startup.
        /// </summary>
        [DllImport("VAE", CallingConvention = CallingConvention.Cdecl)]
        static extern void VAEInitialize(nint hwnd);
        [DllImport("VAE", CallingConvention = CallingConvention.Cdecl)]
        static extern void VAETerminate();
        [DllImport("VAE", CallingConvention = CallingConvention.Cdecl)]
        static extern void VAESetAudioBufferCleanerQueueCapacity(uint queueCapacity);
        [DllImport("VAE", CallingConvention = CallingConvention.Cdecl)]
        static extern uint VAEGetAudioBufferCleanerQueueCapacity();
        [DllImport("VAE", CallingConvention = CallingConvention.Cdecl)]
        static extern uint VAEGetAudioBufferCleanerQueueSize();
        [DllImport("VAE", CallingConvention = CallingConvention.Cdecl)]
        static extern void VAESetAudioEngineContext(ref VEAudioEngineContext cx);
        [DllImport("VAE", CallingConvention = CallingConvention.Cdecl)]
        static extern int VAEGetReWireIdleTimerID();
        [DllImport("VAE", CallingConvention = CallingConvention.Cdecl)]
        static extern void VAEReWireOnIdle();

        /// <summary>
        /// Failures come back as VEAudioEngineError values rather than exceptions, and no wrapper
        /// here throws on them, so callers must inspect the returned code.
        /// </summary>
        [DllImport("VAE", CallingConvention = CallingConvention.Cdecl)]
        static extern VEAudioEngineError VAESetAudioDeviceConfig(ref VEDeviceConfig in_config, out VEDeviceConfig out_config);
        [DllImport("VAE", CallingConvention = CallingConvention.Cdecl)]
        static extern VEAudioEngineError VAEGetAudioDeviceConfig(out VEDeviceConfig config);
        [DllImport("VAE", CallingConvention = CallingConvention.Cdecl)]
        static extern ushort VAEGetAudioDeviceCount();
        /// <summary>
        /// This bool return is marshaled as a single byte (U1), as is every bool parameter and
        /// return in these imports. Without the attribute the marshaler would treat it as a
        /// four-byte Win32 BOOL and could read the wrong value.
        /// </summary>
        [DllImport("VAE", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        static extern bool VAEGetAudioDevice(UInt16 index, UInt16 needSampleRateInfo, out VEAudioDevice device);
        [DllImport("VAE", CallingConvention = CallingConvention.Cdecl)]
        static extern void VAEShowControlPanel();

        [DllImport("VAE", CallingConvention = CallingConvention.Cdecl)]
        static extern VEAudioEngineError VAEStartEngine(ref VEDeviceConfig in_config, out VEDeviceConfig out_config, VEConnectMode in_connectMode, out VEConnectMode out_connectMode);
        [DllImport("VAE", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        static extern bool VAEIsPlaying();
        [DllImport("VAE", CallingConvention = CallingConvention.Cdecl)]
        static extern double VAEGetCurrentTime();
        [DllImport("VAE", CallingConvention = CallingConvention.Cdecl)]
        static extern void VAESetCurrentTime(double newTime);
        [DllImport("VAE", CallingConvention = CallingConvention.Cdecl)]
        static extern void VAESetGuideSoundTime(double newTime);
        [DllImport("VAE", CallingConvention = CallingConvention.Cdecl)]
        static extern void VAEPlayStart();
        [DllImport("VAE", CallingConvention = CallingConvention.Cdecl)]
        static extern void VAEPlayStop();
        [DllImport("VAE", CallingConvention = CallingConvention.Cdecl)]
        static extern VEAudioEngineError VAEResetDevice();
        [DllImport("VAE", CallingConvention = CallingConvention.Cdecl)]
        static extern VEAudioEngineError VAESetMixdownMode(VEMixdownMode mixdownMode);
        /// <summary>
        /// The file name goes across as a null-terminated UTF-16 string and client is passed
        /// through untouched. The two delegates become native function pointers. The marshaler does
        /// not keep those delegates alive after the call returns, so the caller must hold
        /// references to them for as long as the engine may invoke them.
        /// </summary>
        [DllImport("VAE", CallingConvention = CallingConvention.Cdecl)]
        static extern VEAudioEngineError VAEMixdownToFile([MarshalAs(UnmanagedType.LPWStr)] string filename, VEMixdownParam param, IntPtr client, FuncMixdownProgress mixdownProgress, FuncMixdownCompletion mixdownCompletion);
        [DllImport("VAE", CallingConvention = CallingConvention.Cdecl)]
        static extern void VAECancelMixdown();
        [DllImport("VAE", CallingConvention = CallingConvention.Cdecl)]
        static extern VETimeRange VAEGetLoopRange();
        [DllImport("VAE", CallingConvention = CallingConvention.Cdecl)]
        static extern void VAESetLoopRange(VETimeRange newTimeRange);
        [DllImport("VAE", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        static extern bool VAEGetLoopEnabled();
        [DllImport("VAE", CallingConvention = CallingConvention.Cdecl)]
        static extern void VAESetLoopEnabled([MarshalAs(UnmanagedType.U1)] bool newValue);
        [DllImport("VAE", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        static extern bool VAEGetAutoStopAtLoopEnd();
        [DllImport("VAE", CallingConvention = CallingConvention.Cdecl)]
        static extern void VAESetAutoStopAtLoopEnd([MarshalAs(UnmanagedType.U1)] bool newValue);

        [DllImport("VAE", CallingConvention = CallingConvention.Cdecl)]
        static extern void VAESetBusInfo(VEBusInfo busInfo);
        [DllImport("VAE", CallingConvention = CallingConvention.Cdecl)]
        static extern void VAEGetBusInfo(out VEBusInfo busInfo);
        [DllImport("VAE", CallingConvention = CallingConvention.Cdecl)]
        static extern short VAEGetExtBusName(IntPtr buf, UInt32 bufsize, UInt32 extbusno);
        [DllImport("VAE", CallingConvention = CallingConvention.Cdecl)]
        static extern void VAESetMixerInputEnabled(UInt32 busNo, [MarshalAs(UnmanagedType.U1)] bool enabled);
        [DllImport("VAE", CallingConvention = CallingConvention.Cdecl)]
        static extern void VAESetMixerInputPan(UInt32 busNo, float pan);
        [DllImport("VAE", CallingConvention = CallingConvention.Cdecl)]
        static extern void VAESetMixerInputGain(UInt32 busNo, float gain);
        [DllImport("VAE", CallingConvention = CallingConvention.Cdecl)]
        static extern void VAEBeginEditInputGain(UInt32 busNo);
        [DllImport("VAE", CallingConvention = CallingConvention.Cdecl)]
        static extern void VAEAddInputGain(UInt32 busNo, double time, float gain);
        [DllImport("VAE", CallingConvention = CallingConvention.Cdecl)]
        static extern void VAEEndEditInputGain(UInt32 busNo);
        [DllImport("VAE", CallingConvention = CallingConvention.Cdecl)]
        static extern void VAEBeginEditInputPan(UInt32 busNo);
        [DllImport("VAE", CallingConvention = CallingConvention.Cdecl)]
        static extern void VAEAddInputPan(UInt32 busNo, double time, float pan);
        [DllImport("VAE", CallingConvention = CallingConvention.Cdecl)]
        static extern void VAEEndEditInputPan(UInt32 busNo);
        [DllImport("VAE", CallingConvention = CallingConvention.Cdecl)]
        static extern void VAEBeginEditOutputGain();
        [DllImport("VAE", CallingConvention = CallingConvention.Cdecl)]
        static extern void VAEAddOutputGain(double time, float gain);
        [DllImport("VAE", CallingConvention = CallingConvention.Cdecl)]
        static extern void VAEEndEditOutputGain();

        [DllImport("VAE", CallingConvention = CallingConvention.Cdecl)]
        static extern void VAEResetMixerInputLevelOver(UInt32 busNo);
        [DllImport("VAE", CallingConvention = CallingConvention.Cdecl)]
        static extern void VAEResetMixerOutputLevelOver();
        [DllImport("VAE", CallingConvention = CallingConvention.Cdecl)]
        static extern VELevelMeterValue VAEGetMixerInputLevel(UInt32 busNo, UInt32 lrchannel);
        [DllImport("VAE", CallingConvention = CallingConvention.Cdecl)]
        static extern VELevelMeterValue VAEGetMixerOutputLevel(UInt32 lrchannel);
        [DllImport("VAE", CallingConvention = CallingConvention.Cdecl)]
        static extern VEPerformanceMeterValue VAEGetPerformanceLevel();
        [DllImport("VAE", CallingConvention = CallingConvention.Cdecl)]
        static extern void VAEResetPerformanceLevelOver();

        [DllImport("VAE", CallingConvention = CallingConvention.Cdecl)]
        static extern UInt32 VAEGetFileSampleRate();

        [DllImport("VAE", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        static extern int VAEGenerateRequestId();
        [DllImport("VAE", CallingConvention = CallingConvention.Cdecl)]
        static extern VEAudioEngineError VAEAddOrReplaceAudioPlacement(uint busNo, IntPtr placement, int requestId);
        [DllImport("VAE", CallingConvention = CallingConvention.Cdecl)]
        static extern VEAudioEngineError VAERemoveAudioPlacement(uint busNo, IntPtr userkey, int requestId);

        [DllImport("VAE", CallingConvention = CallingConvention.Cdecl)]
        static extern UInt32 VAEGetHostSampleRate();
        [DllImport("VAE", CallingConvention = CallingConvention.Cdecl)]
        static extern void VAESetSoftSynthProgram(UInt32 busNo, int program);
        [DllImport("VAE", CallingConvention = CallingConvention.Cdecl)]
        static extern void VAESoftSynthSound(int note, int onoff);
        [DllImport("VAE", CallingConvention = CallingConvention.Cdecl)]
        static extern void VAESetSampleRateFromHost(int sampleRate);
        [DllImport("VAE", CallingConvention = CallingConvention.Cdecl)]
        static extern void VAESetCurrentPositionFromHost(int posPPQ15360Tick, uint tempo, VEPlayMode playMode);
        [DllImport("VAE", CallingConvention = CallingConvention.Cdecl)]
        static extern void VAESetPlaybackFromHost(short playbackStatus);
        [DllImport("VAE", CallingConvention = CallingConvention.Cdecl)]
        static extern void VAESetLoopFromHost([MarshalAs(UnmanagedType.U1)] bool enabled, VEPPQTickRange tickRange);
        /// <summary>
        /// As a ref argument the struct is marshaled in and back out, so anything the native side
        /// writes lands in the caller's variable.
        /// </summary>
        [DllImport("VAE", CallingConvention = CallingConvention.Cdecl)]
        static extern short VAERenderWaveDataParams(ref VocRWWaveDataParams dataParams);

        [DllImport("VAE", CallingConvention = CallingConvention.Cdecl)]
        static extern void VAESetGlobalTempoEnabled([MarshalAs(UnmanagedType.U1)] bool enabled);
        [DllImport("VAE", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        static extern bool VAEGetGlobalTempoEnabled();

        [DllImport("VAE", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr VAEPartialRendererCallback();

        [DllImport("VAE", CallingConvention = CallingConvention.Cdecl)]
        static extern void VAESetGuideSound(uint busNo, double fadeOutDuration, nuint numSamples, IntPtr samplesL, IntPtr samplesR);
        [DllImport("VAE", CallingConvention = CallingConvention.Cdecl)]
        static extern void VAEClearGuideSound(uint busNo);
        [DllImport("VAE", CallingConvention = CallingConvention.Cdecl)]
        static extern void VAEClearGuideSoundAll();

        [DllImport("VAE", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        static extern bool VAESetEffectManager(IntPtr effectManager);

        [DllImport("VAE", CallingConvention = CallingConvention.Cdecl)]
        static extern void VAESetVocaloidPartFade(IntPtr placement, double presendTime);
        [DllImport("VAE", CallingConvention = CallingConvention.Cdecl)]
        static extern void VAESetAudioPartFade(IntPtr placement);
        #endregion


        /// <summary>
        /// hwnd is forwarded as a raw handle with no check that it is non-zero.
        /// </summary>
        public static void Initialize(IntPtr hwnd) {
            VAEInitialize(hwnd);
        }

        public static void Terminate() {
            VAETerminate();
        }

        public static void SetAudioBufferCleanerQueueCapacity(uint queueCapacity) {
            VAESetAudioBufferCleanerQueueCapacity(queueCapacity);
        }

        /// <summary>
        /// The context goes by reference, so native code reads the client pointer and callback
        /// pointers from the caller's struct. Delegates stored in it must stay referenced in
        /// managed code for as long as the engine may call them.
        /// </summary>
        public static void SetAudioEngineContext(ref VEAudioEngineContext cx) {
            VAESetAudioEngineContext(ref cx);
        }

        public static int GetReWireIdleTimerID() {
            return VAEGetReWireIdleTimerID();
        }

        public static void ReWireOnIdle() {
            VAEReWireOnIdle();
        }

        /// <summary>
        /// inConfig is sent by reference and the native side writes outConfig. Only the returned
        /// code reports failure, because no exception is raised.
        /// </summary>
        public static VEAudioEngineError SetAudioDeviceConfig(ref VEDeviceConfig inConfig, out VEDeviceConfig outConfig) {
            return VAESetAudioDeviceConfig(ref inConfig, out outConfig);
        }

        public static VEAudioEngineError GetAudioDeviceConfig(out VEDeviceConfig config) {
            return VAEGetAudioDeviceConfig(out config);
        }

        public static ushort GetAudioDeviceCount() {
            return VAEGetAudioDeviceCount();
        }

        /// <summary>
        /// index is not range-checked here; GetAudioDeviceCount gives the count to compare against.
        /// needSampleRateInfo is forwarded as a plain ushort, and the native one-byte boolean
        /// becomes the returned bool.
        /// </summary>
        public static bool GetAudioDevice(ushort index, ushort needSampleRateInfo, out VEAudioDevice device) {
            return VAEGetAudioDevice(index, needSampleRateInfo, out device);
        }

        public static void ShowControlPanel() {
            VAEShowControlPanel();
        }

        /// <summary>
        /// Sends a requested device configuration and connect mode in one call and receives the
        /// resulting configuration and mode through the two out parameters. A single error code
        /// covers the whole start.
        /// </summary>
        public static VEAudioEngineError StartEngine(ref VEDeviceConfig inConfig, out VEDeviceConfig outConfig, VEConnectMode inConnectMode, out VEConnectMode outConnectMode) {
            return VAEStartEngine(ref inConfig, out outConfig, inConnectMode, out outConnectMode);
        }

        public static bool IsPlaying() {
            return VAEIsPlaying();
        }

        public static double GetCurrentTime() {
            return VAEGetCurrentTime();
        }

        public static void SetCurrentTime(double newTime) {
            VAESetCurrentTime(newTime);
        }

        public static void SetGuideSoundTime(double newTime) {
            VAESetGuideSoundTime(newTime);
        }

        public static void PlayStart() {
            VAEPlayStart();
        }

        public static void PlayStop() {
            VAEPlayStop();
        }

        public static VEAudioEngineError ResetDevice() {
            return VAEResetDevice();
        }

        public static VEAudioEngineError SetMixdownMode(VEMixdownMode mixdownMode) {
            return VAESetMixdownMode(mixdownMode);
        }

        public static VEAudioEngineError MixdownToFile(string filename, VEMixdownParam param, IntPtr client, FuncMixdownProgress mixdownProgress, FuncMixdownCompletion mixdownCompletion) {
            return VAEMixdownToFile(filename, param, client, mixdownProgress, mixdownCompletion);
        }

        public static void CancelMixdown() {
            VAECancelMixdown();
        }

        public static VETimeRange GetLoopRange() {
            return VAEGetLoopRange();
        }

        public static void SetLoopRange(VETimeRange newTimeRange) {
            VAESetLoopRange(newTimeRange);
        }

        public static bool GetLoopEnabled() {
            return VAEGetLoopEnabled();
        }

        public static void SetLoopEnabled(bool newValue) {
            VAESetLoopEnabled(newValue);
        }

        public static void SetAutoStopAtLoopEnd(bool newValue) {
            VAESetAutoStopAtLoopEnd(newValue);
        }

        /// <summary>
        /// VEBusInfo is passed by value, so the native side receives a copy and later changes to
        /// the caller's struct are not seen. GetBusInfo reads the values back through an out
        /// parameter.
        /// </summary>
        public static void SetBusInfo(VEBusInfo busInfo) {
            VAESetBusInfo(busInfo);
        }
            

        public static void GetBusInfo(out VEBusInfo busInfo) {
            VAEGetBusInfo(out busInfo);
        }

        /// <summary>
        /// buf is caller-owned memory whose size is described by bufsize, and native code writes
        /// into it. No string conversion or freeing happens here, and the short result is returned
        /// unchanged.
        /// </summary>
        public static short GetExtBusName(IntPtr buf, UInt32 bufsize, UInt32 extbusno) {
            return VAEGetExtBusName(buf, bufsize, extbusno);
        }

        public static void SetMixerInputEnabled(UInt32 busNo, bool enabled) {
            VAESetMixerInputEnabled(busNo, enabled);
        }

        public static void SetMixerInputPan(UInt32 busNo, float pan) {
            VAESetMixerInputPan(busNo, pan);
        }

        public static void SetMixerInputGain(UInt32 busNo, float gain) {
            VAESetMixerInputGain(busNo, gain);
        }

        /// <summary>
        /// Begin, Add and End for one bus bracket a series of timed gain points. This class does
        /// not track open edits, so the caller must call Begin first, make Add calls only between
        /// Begin and End, and finish with End. The pan edits and output gain edits below follow the
        /// same pattern.
        /// </summary>
        public static void BeginEditInputGain(UInt32 busNo) {
            VAEBeginEditInputGain(busNo);
        }

        public static void AddInputGain(UInt32 busNo, double time, float gain) {
            VAEAddInputGain(busNo, time, gain);
        }

        public static void EndEditInputGain(UInt32 busNo) {
            VAEEndEditInputGain(busNo);
        }

        public static void BeginEditInputPan(UInt32 busNo) {
            VAEBeginEditInputPan(busNo);
        }

        public static void AddInputPan(UInt32 busNo, double time, float pan) {
            VAEAddInputPan(busNo, time, pan);
        }

        public static void EndEditInputPan(UInt32 busNo) {
            VAEEndEditInputPan(busNo);
        }

        public static void BeginEditOutputGain() {
            VAEBeginEditOutputGain();
        }

        public static void AddOutputGain(double time, float gain) {
            VAEAddOutputGain(time, gain);
        }

        public static void EndEditOutputGain() {
            VAEEndEditOutputGain();
        }

        public static void ResetMixerInputLevelOver(UInt32 busNo) {
            VAEResetMixerInputLevelOver(busNo);
        }

        public static void ResetMixerOutputLevelOver() {
            VAEResetMixerOutputLevelOver();
        }

        /// <summary>
        /// lrchannel is forwarded unchecked, and the meter value comes back as a struct returned by
        /// value.
        /// </summary>
        public static VELevelMeterValue GetMixerInputLevel(UInt32 busNo, UInt32 lrchannel) {
            return VAEGetMixerInputLevel(busNo, lrchannel);
        }

        public static VELevelMeterValue GetMixerOutputLevel(UInt32 lrchannel) {
            return VAEGetMixerOutputLevel(lrchannel);
        }

        public static VEPerformanceMeterValue GetPerformanceMeterValue() {
            return VAEGetPerformanceLevel();
        }

        public static void ResetPerformanceLevelOver() {
            VAEResetPerformanceLevelOver();
        }

        public static UInt32 GetFileSampleRate() {
            return VAEGetFileSampleRate();
        }

        public static int GenerateRequestId() {
            return VAEGenerateRequestId();
        }

        /// <summary>
        /// The native side receives the placement's Handle rather than the managed object, and
        /// requestId is forwarded as given. GenerateRequestId is the only source of ids in this
        /// class.
        /// </summary>
        public static VEAudioEngineError AddOrReplaceAudioPlacement(UInt32 busNo, VEAudioPlacement placement, int requestId) {
            // A null placement is answered with InvalidParameter before any native call, so the
            // engine gets no call for a missing object.
            if (placement == null) return VEAudioEngineError.InvalidParameter;

            return VAEAddOrReplaceAudioPlacement(busNo, placement.Handle, requestId);
        }

        /// <summary>
        /// Removal is keyed by a raw pointer rather than by the managed placement. A zero key
        /// returns InvalidParameter without reaching native code.
        /// </summary>
        public static VEAudioEngineError RemoveAudioPlacement(UInt32 busNo, IntPtr userkey, int requestId) {
            if (userkey == IntPtr.Zero) return VEAudioEngineError.InvalidParameter;
            return VAERemoveAudioPlacement(busNo, userkey, requestId);
        }

        /// <summary>
        /// placement must be non-null: its Handle is read before the native call, so a null
        /// argument throws NullReferenceException in managed code. SetAudioPartFade below has the
        /// same requirement. presendTime is forwarded as given.
        /// </summary>
        public static void SetVocaloidPartFade(VEAudioPlacement placement, double presendTime) {
            VAESetVocaloidPartFade(placement.Handle, presendTime);
        }

        public static void SetAudioPartFade(VEAudioPlacement placement) {
            VAESetAudioPartFade(placement.Handle);
        }

        public static UInt32 GetHostSampleRate() {
            return VAEGetHostSampleRate();
        }

        public static void SetSoftSynthProgram(UInt32 busNo, int program) {
            VAESetSoftSynthProgram(busNo, program);
        }

        /// <summary>
        /// note and onoff are forwarded as plain ints with no range check.
        /// </summary>
        public static void SoftSynthSound(int note, int onoff) {
            VAESoftSynthSound(note, onoff);
        }

        public static void SetSampleRateFromHost(int sampleRate) {
            VAESetSampleRateFromHost(sampleRate);
        }

        /// <summary>
        /// The tick position, tempo and play mode go across together in one native call. No
        /// tick-to-time conversion happens in managed code.
        /// </summary>
        public static void SetCurrentPositionFromHost(int posPPQ15360Tick, uint tempo, VEPlayMode playMode) {
            VAESetCurrentPositionFromHost(posPPQ15360Tick, tempo, playMode);
        }

        public static void SetPlaybackFromHost(short playbackStatus) {
            VAESetPlaybackFromHost(playbackStatus);
        }

        public static void SetLoopFromHost(bool enabled, VEPPQTickRange tickRange) {
            VAESetLoopFromHost(enabled, tickRange);
        }

        public static  short RenderWaveDataParams(ref VocRWWaveDataParams dataParams) {
            return VAERenderWaveDataParams(ref dataParams);
        }

        public static void SetGlobalTempoEnabled(bool enabled) {
            VAESetGlobalTempoEnabled(enabled);
        }

        public static bool GetGlobalTempoEnabled() {
            return VAEGetGlobalTempoEnabled();
        }

        /// <summary>
        /// Returns the native pointer as-is; this class neither calls it nor frees it.
        /// </summary>
        public static IntPtr PartialRendererCallback() {
            return VAEPartialRendererCallback();
        }

        /// <summary>
        /// samplesL and samplesR are raw pointers forwarded together with numSamples. Nothing here
        /// checks that the pointers are non-zero or that the buffers hold numSamples values. Use
        /// ClearGuideSound to undo this for one bus, or ClearGuideSoundAll for every bus.
        /// </summary>
        public static void SetGuideSound(uint busNo, double fadeOutDuration, nuint numSamples, IntPtr samplesL, IntPtr samplesR) {
            VAESetGuideSound(busNo, fadeOutDuration, numSamples, samplesL, samplesR);
        }

        public static void ClearGuideSound(uint busNo) {
            VAEClearGuideSound(busNo);
        }

        public static void ClearGuideSoundAll() {
            VAEClearGuideSoundAll();
        }

        /// <summary>
        /// effectManager is an opaque native pointer, and the one-byte native boolean becomes the
        /// returned bool.
        /// </summary>
        public static bool SetEffectManager(IntPtr effectManager) {
            return VAESetEffectManager(effectManager);
        }
    }

    /// <summary>
    /// Because this struct is passed by reference to native code, its field order is the layout the
    /// native side reads. C# structs default to sequential layout, so reordering, removing or
    /// inserting a field would shift every callback slot after it.
    /// </summary>
    public struct VEAudioEngineContext {
        /// <summary>
        /// The first slot in the layout, holding the client pointer. It is reached through the
        /// Client property, which adds no logic of its own.
        /// </summary>
        private IntPtr aen;
        public IntPtr Client {
            get { return aen; }
            set { aen = value; }
        }
        /// <summary>
        /// Each delegate field is marshaled as a native function pointer. A null field goes across
        /// as a null pointer. A non-null field must stay referenced in managed code while the
        /// engine may still call it, since the function pointer alone does not keep the delegate
        /// alive.
        /// </summary>
        [MarshalAs(UnmanagedType.FunctionPtr)]
        public FuncEngineTickToTime EngineTickToTime;
        [MarshalAs(UnmanagedType.FunctionPtr)]
        public FuncEngineTimeToTick EngineTimeToTick;
        [MarshalAs(UnmanagedType.FunctionPtr)]
        public FuncEngineNTAudioDidStopAuto EngineNTAudioDidStopAuto;
        [MarshalAs(UnmanagedType.FunctionPtr)]
        public FuncEngineNTAudioDeviceDidDeactive EngineNTAudioDeviceDidDeactive;
        [MarshalAs(UnmanagedType.FunctionPtr)]
        public FuncEngineNTAudioDeviceNeedReload EngineNTAudioDeviceNeedReload;
        [MarshalAs(UnmanagedType.FunctionPtr)]
        public FuncEngineNTLoopDidChange EngineNTLoopDidChange;
        [MarshalAs(UnmanagedType.FunctionPtr)]
        public FuncEngineNTSampleRateDidChange EngineNTSampleRateDidChange;
        [MarshalAs(UnmanagedType.FunctionPtr)]
        public FuncEngineNTCurrentPositionDidChange EngineNTCurrentPositionDidChange;
        [MarshalAs(UnmanagedType.FunctionPtr)]
        public FuncEngineNTNeedRequestSampleRate EngineNTNeedRequestSampleRate;
        [MarshalAs(UnmanagedType.FunctionPtr)]
        public FuncEngineNTNeedReleaseAudioBuffer EngineNTNeedReleaseAudioBuffer;
        [MarshalAs(UnmanagedType.FunctionPtr)]
        public FuncEngineNTPlacementResult EngineNTPlacementResult;
    }
}
