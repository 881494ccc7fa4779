/*
 * Holds a native voice-change renderer from the WaveOfflineRenderer library. The constructor
 * creates it, and Dispose or the finalizer destroys it. RenderAudioFile passes input, output and
 * model file paths, an npIndex, a pitch shift and an optional observer to the native render, and
 * returns its WORError. CancelRenderer forwards a cancel request for the same native object. An
 * assigned RendererObserver is disposed together with this renderer.
 */
using System;
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.WOR
{
    public class VoiceChangeRenderer : IDisposable
    {
        #region DLLImports

        [DllImport("WaveOfflineRenderer", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr VIS_WOR_VoiceChange_create();

        [DllImport("WaveOfflineRenderer", CallingConvention = CallingConvention.Cdecl)]
        private static extern void VIS_WOR_VoiceChange_destroy(IntPtr cppobjptr);

        /// <returns>wor::WORError</returns>
        [DllImport("WaveOfflineRenderer", CallingConvention = CallingConvention.Cdecl)]
        private static extern WORError VIS_WOR_VoiceChange_renderAudioFile(
            IntPtr cppobjptr,
            [In, MarshalAs(UnmanagedType.LPWStr)] String inFilePath,
            [In, MarshalAs(UnmanagedType.LPWStr)] String outFilePath,
            [In, MarshalAs(UnmanagedType.LPWStr)] String modelFilePath,
            int npIndex,
            float pitchShift,
            IntPtr observer);

        [DllImport("WaveOfflineRenderer", CallingConvention = CallingConvention.Cdecl)]
        private static extern void VIS_WOR_VoiceChange_cancelRenderer(IntPtr cppobjptr);

        #endregion

        #region プロパティ

        /// <summary>
        /// Ownership passes to the renderer: Dispose disposes this observer and clears the
        /// property.
        /// </summary>
        public RendererObserver? RendererObserver { get; set; }

        #endregion

        #region 演算子オーバーロード

        public static explicit operator IntPtr(VoiceChangeRenderer obj)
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

        public VoiceChangeRenderer()
        {
            // A zero pointer throws ApplicationException, so a constructed renderer starts with a
            // native object.
            IntPtr ptr = VIS_WOR_VoiceChange_create();
            if (ptr == IntPtr.Zero)
            {
                throw new System.ApplicationException("VoiceChangerアンマネージオブジェクトの生成に失敗した");
            }
            cppObjPtr = ptr;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// All three paths are marshalled as UTF-16 strings. npIndex and pitchShift go to the
        /// native call unchanged, with no validation here.
        /// </summary>
        public WORError RenderAudioFile(String inFilePath, String outFilePath, String modelFilePath, int npIndex, float pitchShift)
        {
            IntPtr observerPtr = this.RendererObserver != null ? (IntPtr)this.RendererObserver : IntPtr.Zero;
            return VIS_WOR_VoiceChange_renderAudioFile(cppObjPtr, inFilePath, outFilePath, modelFilePath, npIndex, pitchShift, observerPtr);
        }

        /// <summary>
        /// Calls the native cancel for this renderer's object. It uses the same handle as
        /// RenderAudioFile.
        /// </summary>
        public void CancelRenderer()
        {
            VIS_WOR_VoiceChange_cancelRenderer(cppObjPtr);
        }

        #endregion

        #region protected:

        /// <summary>
        /// The observer is disposed before the native renderer is destroyed. The handle is zeroed
        /// so repeated Dispose calls skip the destroy.
        /// </summary>
        protected virtual void Dispose(Boolean disposing)
        {
            RendererObserver?.Dispose();
            RendererObserver = null;

            if (cppObjPtr != IntPtr.Zero)
            {
                VIS_WOR_VoiceChange_destroy(cppObjPtr);
                cppObjPtr = IntPtr.Zero;
            }
        }

        ~VoiceChangeRenderer()
        {
            Dispose(false);
        }

        #endregion
    }
}
