/*
 * Holds a native time-stretch renderer from the WaveOfflineRenderer library. The constructor
 * creates it, and Dispose or the finalizer destroys it. RenderAudioFile passes a tempo factor and
 * a pitch shift, together with the file paths and an optional observer, and returns the native
 * WORError. Four static properties report the native minimum and maximum for both values and need
 * no instance. An assigned RendererObserver is disposed with the renderer.
 */
using System;
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.WOR
{
    public class TimeStretchRenderer : IDisposable
    {
        #region DLLImports

        [DllImport("WaveOfflineRenderer", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr VIS_WOR_TimeStretch_create();

        [DllImport("WaveOfflineRenderer", CallingConvention = CallingConvention.Cdecl)]
        private static extern void VIS_WOR_TimeStretch_destroy(IntPtr cppobjptr);


        /// <remarks>オーディオデータのテンポ変化の最小値を取得。</remarks>
        [DllImport("WaveOfflineRenderer", CallingConvention = CallingConvention.Cdecl)]
        private static extern float VIS_WOR_TimeStretch_minBpmMag();

        /// <remarks>オーディオデータのテンポ変化の最大値を取得。</remarks>
        [DllImport("WaveOfflineRenderer", CallingConvention = CallingConvention.Cdecl)]
        private static extern float VIS_WOR_TimeStretch_maxBpmMag();

        /// <remarks>オーディオデータのピッチシフトの最小値を取得。</remarks>
        [DllImport("WaveOfflineRenderer", CallingConvention = CallingConvention.Cdecl)]
        private static extern float VIS_WOR_TimeStretch_minPitchShift();

        /// <remarks>オーディオデータのピッチシフトの最大値を取得。</remarks>
        [DllImport("WaveOfflineRenderer", CallingConvention = CallingConvention.Cdecl)]
        private static extern float VIS_WOR_TimeStretch_maxPitchShift();


        /// <returns>wor::WORError</returns>
        [DllImport("WaveOfflineRenderer", CallingConvention = CallingConvention.Cdecl)]
        private static extern WORError VIS_WOR_TimeStretch_renderAudioFile(
            IntPtr cppobjptr,
            [In, MarshalAs(UnmanagedType.LPWStr)] String inFilePath,
            [In, MarshalAs(UnmanagedType.LPWStr)] String outFilePath,
            float bpmMag, float pitchShift, IntPtr observer);
        #endregion

        #region プロパティ

        /// <summary>
        /// Disposed by this renderer's Dispose, so it should not be shared with a renderer that
        /// outlives this one.
        /// </summary>
        public RendererObserver? RendererObserver { get; set; }

        #endregion

        #region 演算子オーバーロード

        public static explicit operator IntPtr(TimeStretchRenderer obj)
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

        public TimeStretchRenderer()
        {
            // A zero result throws ApplicationException, so construction never leaves the handle
            // at zero.
            IntPtr ptr = VIS_WOR_TimeStretch_create();
            if (ptr == IntPtr.Zero)
            {
                throw new System.ApplicationException("TimeStretchRendererアンマネージオブジェクトの生成に失敗した");
            }
            cppObjPtr = ptr;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Each read calls into the native library; the values are not cached.
        /// </summary>
        public static float MinBpmMag => VIS_WOR_TimeStretch_minBpmMag();
        public static float MaxBpmMag => VIS_WOR_TimeStretch_maxBpmMag();
        public static float MinPitchShift => VIS_WOR_TimeStretch_minPitchShift();
        public static float MaxPitchShift => VIS_WOR_TimeStretch_maxPitchShift();

        /// <summary>
        /// bpmMag and pitchShift are passed as given. No clamping to the static Min and Max limits
        /// is done here.
        /// </summary>
        public WORError RenderAudioFile(String inFilePath, String outFilePath, float bpmMag, float pitchShift)
        {
            // IntPtr.Zero means the render runs without callbacks.
            IntPtr observerPtr = this.RendererObserver != null ? (IntPtr)this.RendererObserver : IntPtr.Zero;
            return VIS_WOR_TimeStretch_renderAudioFile(cppObjPtr, inFilePath, outFilePath, bpmMag, pitchShift, observerPtr);
        }

        #endregion

        #region protected:

        /// <summary>
        /// Disposes the observer, then destroys the native object and zeroes the handle, so a
        /// second call does nothing native.
        /// </summary>
        protected virtual void Dispose(Boolean disposing)
        {
            RendererObserver?.Dispose();
            RendererObserver = null;

            if (cppObjPtr != IntPtr.Zero)
            {
                VIS_WOR_TimeStretch_destroy(cppObjPtr);
                cppObjPtr = IntPtr.Zero;
            }
        }

        ~TimeStretchRenderer()
        {
            Dispose(false);
        }

        #endregion
    }
}
