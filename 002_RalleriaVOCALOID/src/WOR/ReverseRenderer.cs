/*
 * Holds a native reverse renderer from the WaveOfflineRenderer library. The constructor creates
 * it, and Dispose or the finalizer destroys it. RenderAudioFile passes input and output paths, an
 * insertSilentSample count and an optional observer pointer to the native render, and returns its
 * WORError. An assigned RendererObserver receives progress and completion callbacks and is
 * disposed together with this renderer.
 */
using System;
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.WOR
{
    public class ReverseRenderer : IDisposable
    {
        #region DLLImports

        [DllImport("WaveOfflineRenderer", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr VIS_WOR_Reverse_create();

        /// <remarks>WORReverseRenderer* を渡す</remarks>
        [DllImport("WaveOfflineRenderer", CallingConvention = CallingConvention.Cdecl)]
        private static extern void VIS_WOR_Reverse_destroy(IntPtr cppobjptr);

        /// <remarks>WORReverseRenderer*、IN char*(UTF-16) IN char*(UTF-16)、int64_t、WORRendererObserver* を渡す</remarks>
        [DllImport("WaveOfflineRenderer", CallingConvention = CallingConvention.Cdecl)]
        private static extern WORError VIS_WOR_Reverse_renderAudioFile(
            IntPtr cppobjptr,
            [In, MarshalAs(UnmanagedType.LPWStr)] String inFilePath,
            [In, MarshalAs(UnmanagedType.LPWStr)] String outFilePath,
            Int64 insertSilentSample,
            IntPtr observer);

        #endregion

        #region プロパティ

        /// <summary>
        /// The renderer takes ownership: its Dispose disposes this observer and sets the property
        /// to null.
        /// </summary>
        public RendererObserver? RendererObserver { get; set; }

        #endregion

        #region 演算子オーバーロード

        public static explicit operator IntPtr(ReverseRenderer obj)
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

        public ReverseRenderer()
        {
            // A zero pointer throws ApplicationException, so a constructed renderer starts with a
            // native object.
            IntPtr ptr = VIS_WOR_Reverse_create();
            if (ptr == IntPtr.Zero)
            {
                throw new System.ApplicationException("ReverseRendererアンマネージオブジェクトの生成に失敗した");
            }
            cppObjPtr = ptr;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// insertSilentSample is passed unchanged as a 64-bit value. No range or sign check is done
        /// here.
        /// </summary>
        public WORError RenderAudioFile(String inFilePath, String outFilePath, Int64 insertSilentSample)
        {
            IntPtr observerPtr = this.RendererObserver != null ? (IntPtr)this.RendererObserver : IntPtr.Zero;
            return VIS_WOR_Reverse_renderAudioFile(cppObjPtr, inFilePath, outFilePath, insertSilentSample, observerPtr);
        }

        #endregion

        #region protected:

        /// <summary>
        /// The order is the observer first, then the native renderer. The handle is zeroed so
        /// repeated calls skip the destroy.
        /// </summary>
        protected virtual void Dispose(Boolean disposing)
        {
            RendererObserver?.Dispose();
            RendererObserver = null;

            if (cppObjPtr != IntPtr.Zero)
            {
                VIS_WOR_Reverse_destroy(cppObjPtr);
                cppObjPtr = IntPtr.Zero;
            }
        }

        ~ReverseRenderer()
        {
            Dispose(false);
        }

        #endregion
    }
}
