using System;
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.VAE
{
    /// <summary>
    /// 時間範囲[秒]。Pos が開始位置、Len が長さ。ネイティブ側と値渡しする。
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct VETimeRange
    {
        public static readonly VETimeRange Zero = new VETimeRange(0.0, 0.0);

        public VETimeRange(double pos, double len)
        {
            Pos = pos;
            Len = len;
        }

        /// <summary>
        /// Auto-properties still yield two double backing fields in declaration order, Pos then
        /// Len, which is the 16-byte layout passed by value.
        /// </summary>
        public double Pos { get; set; }
        public double Len { get; set; }
    }

    /// <summary>
    /// 分解能 15360 の Tick の範囲(ホストとのループ範囲のやり取りに使う)。
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct VEPPQTickRange
    {
        public VEPPQTickRange(int begin, int end)
        {
            Begin = begin;
            End = end;
        }

        /// <summary>
        /// At 15360 ticks per quarter note, Begin 0 and End 61440 cover one 4/4 bar; an int end
        /// tops out near 139,810 quarter notes.
        /// </summary>
        public int Begin { get; set; }
        public int End { get; set; }
    }

    /// <summary>
    /// オーディオエンジンの接続形態。VSTRequest はエンジンに VST(可能なら ReWire 併用)を求めるときに渡す。
    /// </summary>
    public enum VEConnectMode
    {
        StandAlone = 0,
        ReWireSlave = 1,
        VST = 2,
        VSTWithReWire = 3,
        VSTWithARA = 4,
        VSTRequest = 5,
    }

    /// <summary>
    /// レベルメーターの値。PeakHold は dB、IsLevelOver はクリップしたかどうか。
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct VELevelMeterValue
    {
        public float PeakHold;
        /// <summary>
        /// U1 marshals the bool as one byte; the default four-byte BOOL would change the struct's
        /// size and field offsets.
        /// </summary>
        [MarshalAs(UnmanagedType.U1)]
        public bool IsLevelOver;
    }

    /// <summary>
    /// 処理負荷メーターの値。PeakHold は百分率。
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct VEPerformanceMeterValue
    {
        public float PeakHold;
        /// <summary>
        /// Same one-byte bool as in VELevelMeterValue.
        /// </summary>
        [MarshalAs(UnmanagedType.U1)]
        public bool IsLevelOver;
    }

    /// <summary>
    /// ネイティブ側の GUID と同じ並び。
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct GUID
    {
        public uint Data1;
        public ushort Data2;
        public ushort Data3;
        /// <summary>
        /// Marshaled inline at a fixed length; a default GUID leaves this array null, so Init and
        /// Guid2GUID allocate it at full length.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = VEDeviceConfigConstant.Data4Count)]
        public byte[] Data4;

        /// <summary>
        /// 全て 0 にする(デバイスなし)。
        /// </summary>
        public void Init()
        {
            Data1 = 0;
            Data2 = 0;
            Data3 = 0;
            Data4 = new byte[VEDeviceConfigConstant.Data4Count];
        }

        public static GUID Guid2GUID(Guid guid)
        {
            // ToByteArray stores Data1 to Data3 little-endian and BitConverter reads them in
            // machine order, so on a little-endian machine a Guid whose first group is 00112233
            // yields Data1 0x00112233 again.
            byte[] bytes = guid.ToByteArray();
            GUID result = new GUID();
            result.Data1 = BitConverter.ToUInt32(bytes, 0);
            result.Data2 = BitConverter.ToUInt16(bytes, 4);
            result.Data3 = BitConverter.ToUInt16(bytes, 6);
            result.Data4 = new byte[VEDeviceConfigConstant.Data4Count];
            Array.Copy(bytes, 8, result.Data4, 0, VEDeviceConfigConstant.Data4Count);
            return result;
        }

        public static bool Equals(GUID a, GUID b)
        {
            if (a.Data1 != b.Data1 || a.Data2 != b.Data2 || a.Data3 != b.Data3)
            {
                return false;
            }
            // A null Data4 compares as all zero, so a default GUID equals one cleared by Init.
            byte[] a4 = a.Data4 ?? new byte[VEDeviceConfigConstant.Data4Count];
            byte[] b4 = b.Data4 ?? new byte[VEDeviceConfigConstant.Data4Count];
            return a4.AsSpan().SequenceEqual(b4);
        }
    }

    /// <summary>
    /// 出力チャンネル 1 つ分。ChannelSource は 0 が L、1 が R。
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct VEDeviceChannel
    {
        public uint ChannelIndex;
        public uint ChannelGroupIndex;
        public uint ChannelSource;
        /// <summary>
        /// ByValTStr with the Unicode charset gives a fixed UTF-16 buffer; longer names are cut to
        /// fit when marshaled.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = VEDeviceConfigConstant.AudioDeviceChannelNameSize)]
        public string Name;
    }

    /// <summary>
    /// 使う出力チャンネルの一覧。Channels のうち先頭 ChannelCount 個が有効。
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct VEDeviceChannelInfo
    {
        public uint ChannelCount;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = VEDeviceConfigConstant.AudioDeviceChannelSize)]
        public VEDeviceChannel[] Channels;

        public void Init()
        {
            ChannelCount = 0;
            // Allocated at the full declared size, since the inline array is marshaled at that
            // length whatever ChannelCount says.
            Channels = new VEDeviceChannel[VEDeviceConfigConstant.AudioDeviceChannelSize];
        }
    }

    /// <summary>
    /// デバイスが対応するサンプリングレートの一覧。SampleRates のうち先頭 SampleRateCount 個が有効。
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct VESampleRateInfo
    {
        public uint SampleRateCount;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = VEDeviceConfigConstant.AudioDeviceSampleRateSize)]
        public uint[] SampleRates;

        public void Init()
        {
            SampleRateCount = 0;
            SampleRates = new uint[VEDeviceConfigConstant.AudioDeviceSampleRateSize];
        }
    }

    /// <summary>
    /// オーディオデバイスの設定。ネイティブ側と参照渡しするので並びを変えないこと。
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct VEDeviceConfig
    {
        public VEDeviceType DeviceType;
        public GUID Guid;
        public uint SampleRate;
        public uint BufferSample;
        public VEDeviceChannelInfo ChannelInfo;

        /// <summary>
        /// デバイスなし、レートとバッファサイズは 0 (エンジンに任せる)にする。
        /// </summary>
        public void Init()
        {
            DeviceType = VEDeviceType.ASIO;
            // Nested structs are fields, so Init here fills this instance's copies; without these
            // calls their arrays stay null.
            Guid.Init();
            SampleRate = 0;
            BufferSample = 0;
            ChannelInfo.Init();
        }
    }

    /// <summary>
    /// 列挙されたオーディオデバイス。
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct VEAudioDevice
    {
        public VEDeviceType DeviceType;
        public GUID Guid;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = VEDeviceConfigConstant.AudioDeviceDescSize)]
        public string Desc;
        public VESampleRateInfo SampleRateInfo;

        public void Init()
        {
            DeviceType = VEDeviceType.ASIO;
            Guid.Init();
            Desc = string.Empty;
            SampleRateInfo.Init();
        }
    }

    /// <summary>
    /// ホスト(ReWire/VST)から渡される波形データ要求。中身はエンジンがそのまま解釈する。
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct VocRWWaveDataParams
    {
        public IntPtr Buffers;
        public uint ChannelCount;
        public uint FrameCount;
        public long SamplePosition;
    }
}
