using System;
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.VST
{
    // プラグインコントローラのエラーコード
    [System.CLSCompliant(false)]
    public enum VSTPluginControllerError : int
    {
        // エラー無し
        Success = 0,
        // 既存インスタンスあり
        AlreadyExist = -1,
        // 内部エラー
        Internal = -2,
        // VOCALOID7 のプラグインと VOCALOID6 の C# コードの組み合わせ
        MixedVersionLaunch = -3
    };

    // プラグインコントローラ
    [ComVisible(true)]
    [Guid("3D300D6A-2EF9-487D-BA1F-DB5475B5120D")]
    [System.CLSCompliant(false)]
    public interface IVSTPluginController
    {
        /// <summary>
        /// A negative return matches a VSTPluginControllerError such as AlreadyExist (-1).
        /// MixedVersionLaunch (-3) is returned when the plug-in and the managed code come from
        /// different major versions.
        /// </summary>
        Int32 Initialize(VocVstiContext context);
        /// <summary>
        /// Called when the host tears the plug-in down.
        /// </summary>
        void Terminate();
        void ShowMainWindow();
        void DestroyMainWindow();
        /// <summary>
        /// Int16 is used as a boolean flag across COM, where zero means false. The same holds for
        /// the other Int16 flag parameters.
        /// </summary>
        void NotifyProcessActive(Int16 enabled);
        void NotifyEventInfo(VocVstiEventInfo info);
        void NotifyHostInfo(VocVstiHostInfo info);
        void NotifySampleRateDidChange(Int32 sampleRate);
        /// <summary>
        /// Positions are in ticks at 15360 per quarter note. For example, one 4/4 bar is 61440
        /// ticks.
        /// </summary>
        void NotifyCurrentPositionDidChange(Int32 posPPQ15360Tick, UInt32 tempo, UInt32 playMode);
        void NotifyPlaybackDidChange(Int16 playbackStatus);
        /// <summary>
        /// Start and end use the same 15360-per-quarter tick scale.
        /// </summary>
        void NotifyLoopDidChange(Int16 enabled, Int32 startPPQ15360Tick, Int32 endPPQ15360Tick);
        void NotifyTempoEventsDidChange();
        void NotifyARAConnectionDidChange(Int16 isConnected);
        void NotifyOfflineDidChange(Int16 offline);
        /// <summary>
        /// dataSize is a byte count for the buffer at data.
        /// </summary>
        Int16 RenderWaveDataParams(IntPtr data, Int32 dataSize);
        /// <summary>
        /// numBytes is the number of bytes available at buffer.
        /// </summary>
        Int32 ReadState(IntPtr buffer, Int32 numBytes);
        /// <summary>
        /// bufSize is written through ref to report the size needed, limited by maxBufSize.
        /// </summary>
        Int32 WriteStatePrepare(Int64 maxBufSize, ref Int64 bufSize);
        /// <summary>
        /// numBytes is written through ref with the number of bytes actually stored, which is at
        /// most bufSize.
        /// </summary>
        Int32 WriteState(IntPtr buffer, Int32 bufSize, ref Int32 numBytes);
        /// <summary>
        /// handle is a native window handle passed as IntPtr.
        /// </summary>
        void NotifyParent(IntPtr handle);
        Int32 SetupProcessing();
        Int32 IsARAClientEnabled();
        Int32 SetActive(Int16 state);
    }

    /// <summary>
    /// The host calls this with cdecl. handle comes from FuncCreateTempoReaderCallback, and
    /// readSize is the capacity of buffer. The return value is a count.
    /// </summary>
    [ComVisible(false)]
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    [System.CLSCompliant(false)]
    public delegate UInt32 FuncReadTempoCallback(IntPtr client, IntPtr handle, IntPtr buffer, UInt32 readSize);

    /// <summary>
    /// Returns a reader handle, which must later go to FuncCloseTempoReaderCallback.
    /// </summary>
    [ComVisible(false)]
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    [System.CLSCompliant(false)]
    public delegate IntPtr FuncCreateTempoReaderCallback(IntPtr client);

    /// <summary>
    /// Closes a handle from FuncCreateTempoReaderCallback. Do not use the handle after this call.
    /// </summary>
    [ComVisible(false)]
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    [System.CLSCompliant(false)]
    public delegate void FuncCloseTempoReaderCallback(IntPtr client, IntPtr handle);

    /// <summary>
    /// Marks the host document as changed so the host will save it.
    /// </summary>
    [ComVisible(false)]
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    [System.CLSCompliant(false)]
    public delegate void FuncSetDirtyCallback(IntPtr client);

    /// <summary>
    /// Position is in samples as a 64-bit value, not in ticks.
    /// </summary>
    [ComVisible(false)]
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    [System.CLSCompliant(false)]
    public delegate void FuncSetGuideSoundSamplePositionCallback(IntPtr client, Int64 samplePosition);

    /// <summary>
    /// Asks the host to send the sample rate again through NotifySampleRateDidChange.
    /// </summary>
    [ComVisible(false)]
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    [System.CLSCompliant(false)]
    public delegate void FuncRequestSampleRateCallback(IntPtr client);

    /// <summary>
    /// Asks the host to send the position again through NotifyCurrentPositionDidChange.
    /// </summary>
    [ComVisible(false)]
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    [System.CLSCompliant(false)]
    public delegate void FuncRequestCurrentPositionCallback(IntPtr client);

    /// <summary>
    /// Asks the host to send the timeline events again.
    /// </summary>
    [ComVisible(false)]
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    [System.CLSCompliant(false)]
    public delegate void FuncRequestTimelineEventsCallback(IntPtr client);

    /// <summary>
    /// Only requests playback. The actual change comes back through NotifyPlaybackDidChange.
    /// </summary>
    [ComVisible(false)]
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    [System.CLSCompliant(false)]
    public delegate void FuncRequestStartPlaybackCallback(IntPtr client);

    /// <summary>
    /// Only requests a stop, which is confirmed by NotifyPlaybackDidChange.
    /// </summary>
    [ComVisible(false)]
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    [System.CLSCompliant(false)]
    public delegate void FuncRequestStopPlaybackCallback(IntPtr client);

    /// <summary>
    /// timePosition is a double time value, unlike the tick positions used in the notifications.
    /// </summary>
    [ComVisible(false)]
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    [System.CLSCompliant(false)]
    public delegate void FuncRequestSetPlaybackPositionCallback(IntPtr client, Double timePosition);

    /// <summary>
    /// enable is a byte flag, where zero means off.
    /// </summary>
    [ComVisible(false)]
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    [System.CLSCompliant(false)]
    public delegate void FuncRequestEnableLoopCallback(IntPtr client, Byte enable);

    /// <summary>
    /// The range is given in double time positions.
    /// </summary>
    [ComVisible(false)]
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    [System.CLSCompliant(false)]
    public delegate void FuncRequestSetLoopRangeCallback(IntPtr client, Double beginTimePosition, Double endTimePosition);

    /// <summary>
    /// Receives event info by value, without a client handle.
    /// </summary>
    [ComVisible(false)]
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    [System.CLSCompliant(false)]
    public delegate void FuncReceiveEventInfoCallback(VocVstiEventInfo info);

    // VSTプラグインが発行するコールバック群
    // これらには、ホストプログラムの this ポインタを構造体に入れて渡される

    [ComVisible(true)]
    [Guid("AFF9792B-B461-4165-9D93-1E6B6F15619F")]
    public struct VocVstiContext
    {
        /// client handle, passed back to every callback.
        public IntPtr Client;
        /// virtual - void method,
        /// prototype:    void RequestSampleRate(intptr_t client)
        /// description:  This function requests to receive the sampling rate again.
        /// param client: the parameter received by this function.
        /// returns:      returns nothing.
        public IntPtr RequestSampleRateCallback;
        /// virtual - void method,
        /// prototype:    void RequestCurrentPosition(intptr_t client)
        /// description:  This function requests to receive the current position again.
        /// param client: the parameter received by this function.
        /// returns:      returns nothing.
        public IntPtr RequestCurrentPositionCallback;
        /// virtual - void method,
        /// prototype: void SetDirty(intptr_t client)
        /// description: This function sets the dirty-flag of the document.
        /// param client: the parameter received by this function.
        /// returns: returns nothing.
        public IntPtr SetDirtyCallback;
        /// virtual - void method, 
        /// prototype:    void SetGuideSoundSamplePosition(intptr_t client, int64_t samplePosition)
        /// description:  This function applies the position of the guide-sound.
        /// param client: the parameter received by this function.
        /// param samplePosition: the guide-sound sample position.
        /// returns: returns nothing.
        public IntPtr SetGuideSoundSamplePositionCallback;
        /// virtual - void method,
        /// prototype: void RequestStartPlayback(intptr_t client)
        /// description: This function requests the start of playback.
        /// param client: the parameter received by this function.
        /// returns: returns nothing.
        public IntPtr RequestStartPlaybackCallback;
        /// virtual - void method,
        /// prototype: void RequestStopPlayback(intptr_t client)
        /// description: This function requests the stop of playback.
        /// param client: the parameter received by this function.
        /// returns: returns nothing.
        public IntPtr RequestStopPlaybackCallback;
        /// virtual - void method,
        /// prototype: void RequestSetPlaybackPosition(intptr_t client, double timePosition)
        /// description: This function sets the playing-position.
        /// param client: the parameter received by this function.
        /// param timePosition: the playing-position.
        /// returns: returns nothing.
        public IntPtr RequestSetPlaybackPositionCallback;
        /// virtual - void method,
        /// prototype: void RequestEnableLoop(intptr_t client, uint8_t enable)
        /// description: This function switches loop playback.
        /// param client: the parameter received by this function.
        /// param enable: the loop playback status.
        /// returns: returns nothing.
        public IntPtr RequestEnableLoopCallback;
        /// virtual - void method,
        /// prototype:    void RequestSetLoopRange(intptr_t client, double beginTimePosition, double endTimePosition)
        /// description:  This function applies the loop-range.
        /// param client: the parameter received by this function.
        /// param beginTimePosition: the loop-start-position.
        /// param endTimePosition: the loop-end-position.
        /// returns: returns nothing.
        public IntPtr RequestSetLoopRangeCallback;
        /// virtual - void method,
        /// prototype:    void RequestTimelineEvents(intptr_t client)
        /// description:  This function requests the timeline-events.
        /// param client: the parameter received by this function.
        /// returns: returns nothing.
        public IntPtr RequestTimelineEventsCallback;
        /// tempo reader
        public IntPtr CreateTempoReaderCallback;
        /// <summary>
        /// These are raw function pointers. The field order must match the native struct exactly,
        /// because a reordering shifts every pointer after it. ReadTempo and CloseTempoReader both
        /// take the handle returned by CreateTempoReader.
        /// </summary>
        public IntPtr ReadTempoCallback;
        public IntPtr CloseTempoReaderCallback;
    };

    [ComVisible(true)]
    [Guid("47FAD6E2-EA15-4708-8232-EF100E87C8A7")]
    public struct VocVstiHostInfo
    {
        /// <summary>
        /// The host name is passed as a pointer plus a size. Because the size is Int16, the buffer
        /// can be at most 32767.
        /// </summary>
        public IntPtr HostnameBuffer;
        public Int16 HostnameBufferSize;
    };

    [ComVisible(true)]
    [Guid("26AE21CE-CA3A-4666-A0A2-DAE604689DFD")]
    public struct VocVstiStandardTempoEvent
    {
        /// <summary>
        /// The position is in quarter notes as a double, and Bpm is beats per minute.
        /// </summary>
        public double QuarterPosition;
        public double Bpm;
    };

}
