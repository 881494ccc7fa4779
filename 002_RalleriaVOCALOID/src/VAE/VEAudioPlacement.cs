using System;
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.VAE
{
    /// <summary>
    /// オーディオエンジンに配置する音声(ファイルまたはメモリ上のバッファ列)。
    /// UserKey は配置元(パートやトラック)のポインタで、配置の識別に使う。
    /// 生成したネイティブオブジェクトは AddOrReplaceAudioPlacement でエンジンに渡し、以後はエンジンが持つ。
    /// </summary>
    public class VEAudioPlacement
    {
        [DllImport("VAE", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        static private extern IntPtr VAECreateAudioPlacementWithFile([MarshalAs(UnmanagedType.LPWStr)] string filePath, VETimeRange timeRange, double offsetSec, IntPtr userKey);

        [DllImport("VAE", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        static private extern IntPtr VAECreateAudioPlacementWithAudioBufferList(IntPtr audioBufferListHandle, VETimeRange timeRange, double offsetSec, IntPtr userKey);

        public IntPtr Handle { get; private set; }
        public IntPtr UserKey { get; private set; }
        public uint BusNo { get; private set; }
        public VETimeRange TimeRange { get; private set; }

        /// <exception cref="ArgumentException">ファイルパスが空、またはエンジンが配置を作れなかった</exception>
        public VEAudioPlacement(string filePath, VETimeRange timeRange, double offsetSec, IntPtr userKey, uint busNo)
        {
            // An empty path is rejected before the engine is called, so no native object is
            // created for it.
            if (string.IsNullOrEmpty(filePath))
            {
                throw new ArgumentException("ファイルパスが空", nameof(filePath));
            }
            // A failure in the engine shows up as a zero handle, which Initialize turns into the
            // exception.
            Initialize(VAECreateAudioPlacementWithFile(filePath, timeRange, offsetSec, userKey), timeRange, offsetSec, userKey, busNo);
        }

        /// <exception cref="ArgumentException">バッファ列が無い、またはエンジンが配置を作れなかった</exception>
        public VEAudioPlacement(IntPtr audioBufferListHandle, VETimeRange timeRange, double offsetSec, IntPtr userKey, uint busNo)
        {
            if (audioBufferListHandle == IntPtr.Zero)
            {
                throw new ArgumentException("オーディオバッファリストが無い", nameof(audioBufferListHandle));
            }
            Initialize(VAECreateAudioPlacementWithAudioBufferList(audioBufferListHandle, timeRange, offsetSec, userKey), timeRange, offsetSec, userKey, busNo);
        }

        /// <summary>
        /// Throws on a zero handle, so every constructed instance holds a non-zero Handle.
        /// </summary>
        private void Initialize(IntPtr handle, VETimeRange timeRange, double offsetSec, IntPtr userKey, uint busNo)
        {
            if (handle == IntPtr.Zero)
            {
                throw new ArgumentException("オーディオ配置の生成に失敗した");
            }
            Handle = handle;
            TimeRange = timeRange;
            // UserKey is kept only as an identifier; nothing here dereferences it.
            UserKey = userKey;
            BusNo = busNo;
        }
    }
}
