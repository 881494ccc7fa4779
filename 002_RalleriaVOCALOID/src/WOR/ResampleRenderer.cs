/*
 * Holds a native resample renderer from the WaveOfflineRenderer library. The constructor creates
 * it, and Dispose or the finalizer destroys it. Each RenderAudioFile overload returns the native
 * WORError. The short overload passes only the two paths. The long overload also passes sample
 * rate and bits per sample as uint32_t. An assigned RendererObserver is handed to every render and
 * disposed with the renderer.
 */
using System;
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.WOR
{
    public class ResampleRenderer : IDisposable
    {
        #region DLLImports

        [DllImport("WaveOfflineRenderer", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr VIS_WOR_Resample_create();

        /// <remarks>WORResampleRenderer* を渡す</remarks>
        [DllImport("WaveOfflineRenderer", CallingConvention = CallingConvention.Cdecl)]
        private static extern void VIS_WOR_Resample_destroy(IntPtr cppobjptr);

        /// <returns>wor::WORError</returns>
        /// <remarks>WORResampleRenderer*、IN char*(UTF-16) IN char*(UTF-16)、WORRendererObserver* を渡す</remarks>
        [DllImport("WaveOfflineRenderer", CallingConvention = CallingConvention.Cdecl)]
        private static extern WORError VIS_WOR_Resample_renderAudioFile(
            IntPtr cppobjptr,
            [In, MarshalAs(UnmanagedType.LPWStr)] String inFilePath,
            [In, MarshalAs(UnmanagedType.LPWStr)] String outFilePath,
            IntPtr observer);

        /// <returns>wor::WORError</returns>
        /// <remarks>WORResampleRenderer*、IN char*(UTF-16) IN char*(UTF-16)、uint32_t、uint32_t、WORRendererObserver* を渡す</remarks>
        [DllImport("WaveOfflineRenderer", CallingConvention = CallingConvention.Cdecl)]
        private static extern WORError VIS_WOR_Resample_renderAudioFile_AppendArguments(
            IntPtr cppobjptr,
            [In, MarshalAs(UnmanagedType.LPWStr)] String inFilePath,
            [In, MarshalAs(UnmanagedType.LPWStr)] String outFilePath,
            UInt32 sampleRate,
            UInt32 bitsPerSample,
            IntPtr observer);

        #endregion

        #region プロパティ

        /// <summary>
        /// Ownership passes to this renderer: Dispose disposes the observer and clears the
        /// property.
        /// </summary>
        public RendererObserver? RendererObserver { get; set; }

        #endregion

        #region 演算子オーバーロード

        public static explicit operator IntPtr(ResampleRenderer obj)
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

        public ResampleRenderer()
        {
            // A zero result throws ApplicationException, so construction never leaves cppObjPtr at
            // zero.
            IntPtr ptr = VIS_WOR_Resample_create();
            if (ptr == IntPtr.Zero)
            {
                throw new System.ApplicationException("ResampleRendererアンマネージオブジェクトの生成に失敗した");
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
            // IntPtr.Zero is passed when no observer is set.
            IntPtr observerPtr = this.RendererObserver != null ? (IntPtr)this.RendererObserver : IntPtr.Zero;
            return VIS_WOR_Resample_renderAudioFile(cppObjPtr, inFilePath, outFilePath, observerPtr);
        }

        /// <summary>
        /// sampleRate and bitsPerSample go to the native call unchanged, for example 44100 and 16.
        /// No validation happens here.
        /// </summary>
        public WORError RenderAudioFile(String inFilePath, String outFilePath, UInt32 sampleRate, UInt32 bitsPerSample)
        {
            IntPtr observerPtr = this.RendererObserver != null ? (IntPtr)this.RendererObserver : IntPtr.Zero;
            return VIS_WOR_Resample_renderAudioFile_AppendArguments(cppObjPtr, inFilePath, outFilePath, sampleRate, bitsPerSample, observerPtr);
        }

        #endregion

        #region protected:

        /// <summary>
        /// Disposes the observer first, then destroys the native renderer. Zeroing the handle makes
        /// a later Dispose skip the destroy.
        /// </summary>
        protected virtual void Dispose(Boolean disposing)
        {
            RendererObserver?.Dispose();
            RendererObserver = null;

            if (cppObjPtr != IntPtr.Zero)
            {
                VIS_WOR_Resample_destroy(cppObjPtr);
                cppObjPtr = IntPtr.Zero;
            }
        }

        ~ResampleRenderer()
        {
            Dispose(false);
        }

        #endregion
    }
}
