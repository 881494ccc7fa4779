namespace Ralleria.VOCALOID.VAE
{
    /// <summary>
    /// Audio Engineの最大バス数、バッファサイズなどVAEのサイズ定義を提供します。
    /// </summary>
    public static class VEConstant
    {
        /// <summary>
        /// 外部バスを持たない場合のサイズです。
        /// </summary>
        public const uint DefaultBusSize = 0U;

        /// <summary>
        /// 最大バス数です。
        /// </summary>
        public const uint MaxBusSize = 127;

        /// <summary>
        /// 最大外部バス数です。
        /// </summary>
        public const uint MaxExtBusSize = 16;

        /// <summary>
        /// バッファサイズです。
        /// </summary>
        public const uint BufferSize = 8192U;

        /// <summary>
        /// ReWire出力時のバッファサイズです。
        /// </summary>
        public const uint ReWireBufferSize = 16 * 1024;

        /// <summary>
        /// 初期のサンプルレートです。
        /// </summary>
        public const uint DefaultSampleRate = 44100U;

        /// <summary>
        /// 開くことができるファイルの最大件数です。
        /// </summary>
        public const uint MaxOpenFileCount = 2048U;

        /// <summary>
        /// リアルタイム専有バス数です。
        /// </summary>
        public const uint RealtimeBusSize = 3;

        /// <summary>
        /// トータルバス数です。
        /// </summary>
        public const uint TotalBusSize = 130;
    }

    /// <summary>
    /// バス情報のサイズ定義を提供します。
    /// </summary>
    public static class VEBusInfoConstant
    {
        /// <summary>
        /// バスのビット列の要素数です。
        /// </summary>
        public const int BusBitsCount = 4;
    }

    /// <summary>
    /// オーディオデバイス設定のサイズ定義を提供します。
    /// </summary>
    public static class VEDeviceConfigConstant
    {
        /// <summary>
        /// These are element counts for fixed-size arrays in the native device configuration, so
        /// changing one changes the struct layout. Data4Count is 8, the length of a GUID's trailing
        /// byte array.
        /// </summary>
        public const int Data4Count = 8;
        public const int AudioDeviceSampleRateSize = 16;
        public const int AudioDeviceChannelSize = 32;
        /// <summary>
        /// The description buffer holds a fixed 256 elements, so longer text cannot fit.
        /// </summary>
        public const int AudioDeviceDescSize = 256;
        public const int AudioDeviceChannelNameSize = 32;
    }


}
