/*
 * Wraps a reference-counted native audio buffer from the vsm library behind IDisposable. A wrapper
 * either creates a new native buffer from a sample pointer and a count, or adopts an existing
 * pointer and adds one reference to it. On both paths, Dispose or the finalizer releases one
 * reference and sets CppObjPtr to zero. Samples and NumSamples query the native object on each
 * access and return zero once the pointer is zero.
 */
using System;
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.VSM {
    /// <summary>
    /// VSM::IVSMAudioBuffer のC#ラッパークラス。
    /// </summary>
    public class WIVSMAudioBuffer : IDisposable {
        /// <summary>
        /// Cdecl entry points in the vsm library; UserDirectories makes the loader search
        /// directories that were added to the process DLL search path, for example with
        /// AddDllDirectory.
        /// </summary>
        [DllImport("vsm",CallingConvention=CallingConvention.Cdecl)]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        private static extern IntPtr VIS_VSM_WIVSMAudioBuffer_create(
            IntPtr samples,
            UInt64 numSamples);

        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        private static extern UInt64 VIS_VSM_WIVSMAudioBuffer_numSamples(IntPtr cppobjptr);

        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        private static extern IntPtr VIS_VSM_WIVSMAudioBuffer_samples(IntPtr cppobjptr);

        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        private static extern int VIS_VSM_WIVSMAudioBuffer_addRef(IntPtr cppobjptr);

        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        private static extern int VIS_VSM_WIVSMAudioBuffer_release(IntPtr cppobjptr);

        /// <summary>
        /// Zero means there is no native object, either because a zero pointer was adopted or
        /// because Dispose ran; every accessor below checks it first.
        /// </summary>
        public IntPtr CppObjPtr { get; private set; } = System.IntPtr.Zero;

        /// <summary>
        /// 他 (オーディオエンジン) が持っていた参照を 1 つ放す
        /// </summary>
        public static void Release(IntPtr pIVSMAudioBuffer) {
            // A zero pointer is ignored, and the count returned by release is not used.
            if(pIVSMAudioBuffer != IntPtr.Zero) {
                VIS_VSM_WIVSMAudioBuffer_release(pIVSMAudioBuffer);
            }
        }

        public WIVSMAudioBuffer(IntPtr pIVSMAudioBuffer) {
            // Adopting zero leaves an empty wrapper instead of throwing, so its accessors return
            // zero.
            if(pIVSMAudioBuffer == System.IntPtr.Zero) {
                return;
            }
            CppObjPtr = pIVSMAudioBuffer;
            // The added reference is the one Dispose later releases, so the native buffer stays
            // alive while this wrapper holds it.
            VIS_VSM_WIVSMAudioBuffer_addRef(CppObjPtr);
        }

        /// <summary>
        /// 引数チェックを行い、バッファ構造体を生成する
        /// </summary>
        /// <param name="samples">サンプル列先頭の配列</param>
        /// <param name="numSamples">サンプル数</param>
        public WIVSMAudioBuffer(IntPtr samples, UInt64 numSamples) {
            IntPtr ptrAudioBuffer = VIS_VSM_WIVSMAudioBuffer_create(samples, numSamples);

            // Zero from create is the only failure signal, and it surfaces as an ArgumentException
            // for bad arguments or lack of memory.
            if(ptrAudioBuffer == System.IntPtr.Zero) {
                throw new System.ArgumentException("引数が不正またはメモリ不足");
            }

            // No addRef here: the reference returned by create is the one Dispose releases.
            CppObjPtr = ptrAudioBuffer;
        }

        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        bool disposed = false;
        /// <summary>
        /// disposing is not consulted, so the finalizer also releases the native reference; the
        /// disposed flag makes repeated calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing) {
            if(!disposed) {
                if(CppObjPtr != IntPtr.Zero) {
                    VIS_VSM_WIVSMAudioBuffer_release(CppObjPtr);
                    CppObjPtr = IntPtr.Zero;
                }

                disposed = true;
            }
        }

        ~WIVSMAudioBuffer() {
            Dispose(false);
        }

        public IntPtr Samples {
            get {
                if(CppObjPtr == IntPtr.Zero) {
                    return IntPtr.Zero;
                } else {
                    return VIS_VSM_WIVSMAudioBuffer_samples(CppObjPtr);
                }
            }
        }

        public ulong NumSamples {
            get {
                if(CppObjPtr == IntPtr.Zero) {
                    return 0;
                } else {
                    return VIS_VSM_WIVSMAudioBuffer_numSamples(CppObjPtr);
                }
            }
        }
    }
}
