/*
 * Wraps a reference-counted native list of audio buffers. The constructor adopts a pointer and
 * adds one reference, which Dispose or the finalizer releases once. A zero pointer yields an empty
 * wrapper whose queries return 0, null or false. Individual buffers are handed out as new
 * WIVSMAudioBuffer wrappers, each holding its own reference, and ThumbWithRange lets the native
 * side fill a caller-supplied VSMAudioThumb for a sample range.
 */
using System;
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.VSM {

    /// <summary>
    /// VSM::IVSMAudioBufferList のC#ラッパークラス。
    /// </summary>
    public class WIVSMAudioBufferList : IDisposable {

        [DllImport("vsm",CallingConvention=CallingConvention.Cdecl)]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        private static extern int VIS_VSM_WIVSMAudioBufferList_numAudioBuffers(IntPtr pIVSMAudioBufferList);

        [DllImport("vsm",CallingConvention=CallingConvention.Cdecl)]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        private static extern IntPtr VIS_VSM_WIVSMAudioBufferList_audioBuffer(
            IntPtr pIVSMAudioBufferList,
            int index);

        [DllImport("vsm",CallingConvention=CallingConvention.Cdecl)]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool VIS_VSM_WIVSMAudioBufferList_thumbWithRange(
            IntPtr pIVSMAudioBufferList,
            Int64 beginSample,
            Int64 endSample,
            ref VSMAudioThumb thumb);

        [DllImport("vsm",CallingConvention=CallingConvention.Cdecl)]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        private static extern UInt64 VIS_VSM_WIVSMAudioBufferList_numSamples(IntPtr pIVSMAudioBufferList);

        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        private static extern int VIS_VSM_WIVSMAudioBufferList_addRef(IntPtr cppobjptr);

        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        private static extern int VIS_VSM_WIVSMAudioBufferList_release(IntPtr cppobjptr);

        /// <summary>
        /// Zero means there is no native list, either because a zero pointer was adopted or because
        /// Dispose released it.
        /// </summary>
        protected IntPtr CppObjPtr { get; set; } = System.IntPtr.Zero;

        public WIVSMAudioBufferList(IntPtr pIVSMAudioBufferList) {
            if(pIVSMAudioBufferList == System.IntPtr.Zero) {
                return;
            }
            CppObjPtr = pIVSMAudioBufferList;
            // This reference is released once in Dispose, which keeps the list alive while it is
            // wrapped.
            WIVSMAudioBufferList.VIS_VSM_WIVSMAudioBufferList_addRef(CppObjPtr);
        }

        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private bool disposed = false;
        /// <summary>
        /// Release runs on both the Dispose and the finalizer paths because disposing is unused;
        /// the disposed flag prevents a second release.
        /// </summary>
        protected virtual void Dispose(bool disposing) {
            if(!disposed) {
                if(CppObjPtr != IntPtr.Zero) {
                    WIVSMAudioBufferList.VIS_VSM_WIVSMAudioBufferList_release(CppObjPtr);
                    CppObjPtr = IntPtr.Zero;
                }

                disposed = true;
            }
        }

        ~WIVSMAudioBufferList() {
            Dispose(false);
        }

        public int NumAudioBuffers {
            get {
                if(CppObjPtr == IntPtr.Zero) {
                    return 0;
                } else {
                    return WIVSMAudioBufferList.VIS_VSM_WIVSMAudioBufferList_numAudioBuffers(CppObjPtr);
                }
            }
        }
        public WIVSMAudioBuffer AudioBuffer(int index) {
            // NumAudioBuffers is 0 for an empty wrapper, so any index returns null there; with 3
            // buffers the valid indexes are 0 to 2, and index 3 returns null.
            if(index<0 || NumAudioBuffers <= index) {
                return null;
            }
            else if(CppObjPtr == IntPtr.Zero) {
                return null;
            }
            else {
                // The buffer constructor adds a reference, so the caller owns this wrapper and
                // should Dispose it; a zero result gives an empty buffer wrapper rather than null.
                return new WIVSMAudioBuffer(VIS_VSM_WIVSMAudioBufferList_audioBuffer(CppObjPtr, index));
            }
        }
        public bool ThumbWithRange(Int64 beginSample, Int64 endSample, ref VSMAudioThumb thumb) {
            // On an empty wrapper, thumb is left untouched and false is returned.
            if(CppObjPtr == IntPtr.Zero) {
                return false;
            }
            // The native call fills thumb through ref for the samples from beginSample to
            // endSample, and its bool result is returned unchanged.
            return VIS_VSM_WIVSMAudioBufferList_thumbWithRange(CppObjPtr, beginSample, endSample, ref thumb);
        }
        public UInt64 NumSamples {
            get {
                if(CppObjPtr != IntPtr.Zero) {
                    return WIVSMAudioBufferList.VIS_VSM_WIVSMAudioBufferList_numSamples(CppObjPtr);
                } else {
                    return 0;
                }
            }
        }
    }
}
