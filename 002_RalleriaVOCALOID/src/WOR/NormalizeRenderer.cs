/*
 * Holds a native normalize renderer from the WaveOfflineRenderer library for the lifetime of this
 * object. The constructor creates the native object. RenderAudioFile hands an input and an output
 * path to it and returns the native WORError. Dispose or the finalizer destroys it. An assigned
 * RendererObserver is passed to each render for progress and completion callbacks, and is disposed
 * together with this renderer.
 */
using System;
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.WOR
{
    public class NormalizeRenderer : IDisposable
    {
        #region DLLImports

        [DllImport("WaveOfflineRenderer", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr VIS_WOR_Normalize_create();

        /// <remarks>WORNormalizeRenderer* を渡す</remarks>
        [DllImport("WaveOfflineRenderer", CallingConvention = CallingConvention.Cdecl)]
        private static extern void VIS_WOR_Normalize_destroy(IntPtr cppobjptr);

        /// <returns>wor::WORError</returns>
        /// <remarks>WORNormalizeRenderer*、IN char*(UTF-16) IN char*(UTF-16)、WORRendererObserver* を渡す</remarks>
        [DllImport("WaveOfflineRenderer", CallingConvention = CallingConvention.Cdecl)]
        private static extern WORError VIS_WOR_Normalize_renderAudioFile(
            IntPtr cppobjptr, [In, MarshalAs(UnmanagedType.LPWStr)] string inFilePath,
            [In, MarshalAs(UnmanagedType.LPWStr)] string outFilePath, IntPtr observer);

        #endregion

        #region プロパティ

        /// <summary>
        /// Any observer set here is disposed by this renderer's Dispose. An observer shared with
        /// another renderer is therefore disposed for both.
        /// </summary>
        public RendererObserver? RendererObserver { get; set; }

        #endregion

        #region 演算子オーバーロード

        public static explicit operator IntPtr(NormalizeRenderer obj)
        {
            if (obj != null)
            {
                return obj.cppObjPtr;
            }
            return IntPtr.Zero;
        }

        #endregion

        #region フィールド

        private IntPtr cppObjPtr = IntPtr.Zero;

        #endregion

        #region public:

        public NormalizeRenderer()
        {
            // Throws ApplicationException when creation returns zero, so a constructed renderer
            // starts with a native object.
            IntPtr ptr = VIS_WOR_Normalize_create();
            if (ptr == IntPtr.Zero)
            {
                throw new System.ApplicationException("NormalizeRendererアンマネージオブジェクトの生成に失敗した");
            }
            cppObjPtr = ptr;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public WORError RenderAudioFile(String inFilePath, String outFilePath)
        {
            // When no observer is set, IntPtr.Zero is passed and the render runs without
            // callbacks.
            IntPtr observerPtr = this.RendererObserver != null ? (IntPtr)this.RendererObserver : IntPtr.Zero;
            return VIS_WOR_Normalize_renderAudioFile(cppObjPtr, inFilePath, outFilePath, observerPtr);
        }

        #endregion

        #region protected:

        /// <summary>
        /// The observer is disposed first, then the native renderer is destroyed. The handle is
        /// zeroed afterwards, so repeated Dispose calls skip the native destroy.
        /// </summary>
        protected virtual void Dispose(Boolean disposing)
        {
            RendererObserver?.Dispose();
            RendererObserver = null;

            if (cppObjPtr != IntPtr.Zero)
            {
                VIS_WOR_Normalize_destroy(cppObjPtr);
                cppObjPtr = IntPtr.Zero;
            }
        }

        ~NormalizeRenderer()
        {
            Dispose(false);
        }

        #endregion

    }
}
