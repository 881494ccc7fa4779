/*
 * Bridges native renderer callbacks to .NET events. The constructor creates the native observer
 * and registers two Cdecl delegates. One forwards progress values to the Progressed event, and the
 * other forwards the final WORError to the Completed event. Renderers obtain the native pointer
 * through the explicit IntPtr conversion and pass it into each render call. Dispose drops the
 * events and delegates and destroys the native observer.
 */
using System;
using Ralleria.VOCALOID.VSM;
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.WOR
{
    public class RendererObserver : IDisposable
    {
        #region DLLImports

        [DllImport("WaveOfflineRenderer", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr VIS_WOR_Observer_create();


        /// <remarks>WORRendererObserver* を渡す</remarks>
        [DllImport("WaveOfflineRenderer", CallingConvention = CallingConvention.Cdecl)]
        private static extern void VIS_WOR_Observer_destroy(IntPtr cppobjptr);


        /// <returns>float型の戻り値</returns>
        /// <remarks>WORRendererObserver* を渡す</remarks>
        [DllImport("WaveOfflineRenderer", CallingConvention = CallingConvention.Cdecl)]
        private static extern float VIS_WOR_Observer_progressInterval(IntPtr cppobjptr);

        /// <remarks>WORRendererObserver* を渡す</remarks>
        [DllImport("WaveOfflineRenderer", CallingConvention = CallingConvention.Cdecl)]
        private static extern void VIS_WOR_Observer_setProgressInterval(IntPtr cppobjptr, float interval);

        /// <remarks>WORRendererObserver* を渡す</remarks>
        [DllImport("WaveOfflineRenderer", CallingConvention = CallingConvention.Cdecl)]
        private static extern void VIS_WOR_Observer_setCallbackFuncAll(IntPtr cppobjptr, [MarshalAs(UnmanagedType.FunctionPtr)] ProgressedUnmanageCallback callbackProgressed, [MarshalAs(UnmanagedType.FunctionPtr)] CompletedUnmanageCallback callbackCompleted);

        #endregion

        #region 演算子オーバーロード

        /// <summary>
        /// Null converts to IntPtr.Zero, which the renderers also pass when there is no observer.
        /// </summary>
        public static explicit operator IntPtr(RendererObserver obj)
        {
            if (obj != null)
            {
                return obj.cppObjPtr;
            }
            return IntPtr.Zero;
        }

        #endregion

        #region 外部公開用のメンバー（プロパティ、メソッド、イベント等）

        /// <summary>
        /// Raised from InvokeProgressEvent with the progress value the native side reports.
        /// </summary>
        public event RendererObserverProgressHandler Progressed;
        /// <summary>
        /// Raised from InvokeCompleteEvent with the WORError status of the render.
        /// </summary>
        public event RendererObserverCompleteHandler Completed;

        #endregion

        #region RendererObserver用の定義

        /// <summary>
        /// Signature of the native progress callback. Cdecl matches the calling convention of the
        /// DllImports.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void ProgressedUnmanageCallback(float progress);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void CompletedUnmanageCallback(WORError status);

        #endregion

        #region フィールド

        private IntPtr cppObjPtr = IntPtr.Zero;

        /// <summary>
        /// Kept in fields so the delegates stay reachable while the native observer holds function
        /// pointers to them. A collected delegate would leave those pointers invalid.
        /// </summary>
        private ProgressedUnmanageCallback callbackProgressed;
        private CompletedUnmanageCallback callbackCompleted;

        #endregion

        #region public

        public RendererObserver()
        {
            // The delegates are created before the native object, so they can be registered as
            // soon as it exists.
            callbackProgressed = new ProgressedUnmanageCallback(InvokeProgressEvent);
            callbackCompleted = new CompletedUnmanageCallback(InvokeCompleteEvent);

            IntPtr ptr = VIS_WOR_Observer_create();
            if (ptr == IntPtr.Zero)
            {
                throw new System.ApplicationException("レンダラーオブザーバーアンマネージオブジェクトの生成に失敗した");
            }
            // The callbacks are registered before the pointer is stored, so the observer never
            // holds a native object without them.
            VIS_WOR_Observer_setCallbackFuncAll(ptr, callbackProgressed, callbackCompleted);
            cppObjPtr = ptr;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public float ProgressInterval()
        {
            return VIS_WOR_Observer_progressInterval(cppObjPtr);
        }

        public void SetProgressInterval(float interval)
        {
            VIS_WOR_Observer_setProgressInterval(cppObjPtr, interval);
        }

        #endregion

        #region protected

        protected virtual void Dispose(Boolean disposing)
        {
            // Managed fields are cleared only when disposing, because a finalizer must not touch
            // other managed objects.
            if (disposing)
            {
                callbackProgressed = null;
                callbackCompleted = null;
                Progressed = null;
                Completed = null;
            }

            // Zeroing the handle after destroy means a second Dispose does not destroy the native
            // object again.
            if (cppObjPtr != IntPtr.Zero)
            {
                VIS_WOR_Observer_destroy(cppObjPtr);
                cppObjPtr = IntPtr.Zero;
            }
        }

        ~RendererObserver()
        {
            Dispose(false);
        }

        #endregion

        #region イベント

        private void InvokeProgressEvent(float progress)
        {
            // If nothing is subscribed, the callback does nothing.
            Progressed?.Invoke(new RendererObserverProgressEventArgs(progress));
        }

        private void InvokeCompleteEvent(WORError status)
        {
            Completed?.Invoke(new RendererObserverCompleteEventArgs(status));
        }

        #endregion
    }
}
