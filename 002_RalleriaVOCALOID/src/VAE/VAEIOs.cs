/*
 * Declares the native audio engine's interop surface: Cdecl callback delegates the engine invokes
 * with an opaque client pointer, plus enums and sequential structs mirroring its error codes,
 * mixdown settings and bus layout.
 */
using System;
using System.Runtime.InteropServices;


namespace Ralleria.VOCALOID.VAE
{
    // エンジンからの通知コールバック
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void FuncEngineNTAudioDeviceDidDeactive(IntPtr client);

    /// <summary>
    /// Each delegate instance passed to the engine must stay referenced on the managed side for as
    /// long as the engine may call it, or the garbage collector can free it.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void FuncEngineNTAudioDeviceNeedReload(IntPtr client, uint sampleRate);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void FuncEngineNTAudioDidStopAuto(IntPtr client);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void FuncEngineNTCurrentPositionDidChange(IntPtr client, int posPPQ15360Tick, uint tempo);

    /// <summary>
    /// MarshalAs U1 reads the flag as one byte; without it bool marshals as a 4-byte Win32 BOOL and
    /// the argument layout would not match a one-byte native bool.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void FuncEngineNTLoopDidChange(IntPtr client, [MarshalAs(UnmanagedType.U1)] bool enabled, VEPPQTickRange tickRange);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void FuncEngineNTNeedReleaseAudioBuffer(IntPtr client, IntPtr audioBufferHandle);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void FuncEngineNTNeedRequestSampleRate(IntPtr client);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void FuncEngineNTPlacementResult(IntPtr client, short type, int requestId, short audioEngineError);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void FuncEngineNTSampleRateDidChange(IntPtr client, uint sampleRate);

    /// <summary>
    /// Unlike the notifications, these two return a value to the engine: a double time from an int
    /// tick position, or the reverse.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate double FuncEngineTickToTime(IntPtr client, int posPPQ15360Tick);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate int FuncEngineTimeToTick(IntPtr client, double time);

    // ミックスダウンの通知コールバック
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void FuncMixdownCompletion(IntPtr client, VEMixdownResult result);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void FuncMixdownProgress(IntPtr client, float progress);

    /// <summary>
    /// 配置データの格納先
    /// </summary>
    public enum PlacementStorageType
    {
        File = 0,
        Memory = 1,
    }

    /// <summary>
    /// オーディオエンジンのエラー
    /// </summary>
    public enum VEAudioEngineError
    {
        Success = 0,
        IsPlaying = 1,
        InvalidMixdownMode = 2,
        SampleRateNotMatch = 3,
        NotFound = 4,
        InvalidAudioDevice = 5,
        CantStartAudioDevice = 6,
        InvalidFilePath = 7,
        IsNotStandAloneMode = 8,
        NoEngineRunning = 9,
        InvalidBus = 10,
        InvalidParameter = 11,
        Undefined = 12,
    }

    /// <summary>
    /// バス情報
    /// </summary>
    public struct VEBusInfo
    {
        /// <summary>
        /// SizeConst fixes this inline array at 4 elements, equal to
        /// VEBusInfoConstant.BusBitsCount, and the ExtBus array at 127, equal to
        /// VEConstant.MaxBusSize; change these together.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public uint[] BusBits;
        public uint ExtBusCount;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 127)]
        public VEExtBusInfo[] ExtBus;
    }

    /// <summary>
    /// オーディオデバイスの種類
    /// </summary>
    public enum VEDeviceType
    {
        ASIO = 0,
        DS = 1,
    }

    /// <summary>
    /// 外部バス情報
    /// </summary>
    public struct VEExtBusInfo
    {
        public uint BusNo;
        public uint ExtBusNo;
    }

    /// <summary>
    /// ミックスダウンの方式
    /// </summary>
    public enum VEMixdownMode
    {
        Play = 0,
        Manual = 1,
        VST = 2,
    }

    /// <summary>
    /// ミックスダウンのパラメータ
    /// </summary>
    public struct VEMixdownParam
    {
        /// <summary>
        /// Fields marshal in declaration order under the default sequential layout; UserKey is
        /// pointer-sized, 4 or 8 bytes by process bitness, which shifts the later offsets.
        /// </summary>
        public IntPtr UserKey;
        public ushort Channels;
        public ushort BitDepthIndex;
        public uint SampleRate;
    }

    /// <summary>
    /// ミックスダウンの結果
    /// </summary>
    public enum VEMixdownResult : short
    {
        /// <summary>
        /// The short base matches the size of the result the mixdown completion callback receives.
        /// </summary>
        Success = 0,
        Error = 1,
        CancelledByUser = 2,
    }

}
