using System;
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.VSM
{
    /// <summary>
    /// C#側で作ったレンダラオブザーバ(パートレンダリング)。シーケンスに登録し、
    /// WIVSMSequence.InvokeRendererObserver で溜まった通知を受け取る。
    /// </summary>
    public class WIVSMRendererObserver : IDisposable
    {
        /// <summary>
        /// Each native call passes cppObjPtr, which is IntPtr.Zero before creation succeeds and
        /// after Dispose.
        /// </summary>
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern IntPtr VIS_VSM_WIVSMRendererObserver_create([In] ref VSMRendererObserverContext context);

        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern void VIS_VSM_WIVSMRendererObserver_destroy(IntPtr cppobjptr);

        public event EventHandler<RendererObserverStartEventArgs> Started;
        public event EventHandler<RendererObserverBlockRenderingEventArgs> BlockRendered;
        public event EventHandler<RendererObserverProgressEventArgs> Progressed;
        public event EventHandler<RendererObserverCompleteEventArgs> Completed;
        public event EventHandler<RendererObserverCancelEventArgs> Canceled;

        /// <summary>
        /// The delegates stay referenced here for as long as native code can call them.
        /// </summary>
        private VSMRendererObserverCallbackStarted callbackStarted;
        private VSMRendererObserverCallbackBlockRendered callbackBlockRendered;
        private VSMRendererObserverCallbackProgressed callbackProgressed;
        private VSMRendererObserverCallbackCompleted callbackCompleted;
        private VSMRendererObserverCallbackCanceled callbackCanceled;

        private IntPtr cppObjPtr = IntPtr.Zero;

        public WIVSMRendererObserver()
        {
            // The delegates are stored in fields before being marshaled. If only the local context
            // held them, the GC could collect them while native code still calls through their
            // function pointers.
            callbackStarted = new VSMRendererObserverCallbackStarted(OnStarted);
            callbackBlockRendered = new VSMRendererObserverCallbackBlockRendered(OnBlockRendered);
            callbackProgressed = new VSMRendererObserverCallbackProgressed(OnProgressed);
            callbackCompleted = new VSMRendererObserverCallbackCompleted(OnCompleted);
            callbackCanceled = new VSMRendererObserverCallbackCanceled(OnCanceled);

            VSMRendererObserverContext context = new VSMRendererObserverContext
            {
                // The callbacks are bound to this instance, so no client handle is needed.
                Client = IntPtr.Zero,
                Started = callbackStarted,
                BlockRendered = callbackBlockRendered,
                Progressed = callbackProgressed,
                Completed = callbackCompleted,
                Canceled = callbackCanceled
            };
            // If this throws, cppObjPtr stays zero, so the finalizer's Dispose(false) skips the
            // native destroy.
            IntPtr ptr = VIS_VSM_WIVSMRendererObserver_create(ref context);
            if (ptr == IntPtr.Zero)
            {
                throw new System.ApplicationException("レンダラーオブザーバーアンマネージオブジェクトの生成に失敗した");
            }
            cppObjPtr = ptr;
        }

        public static explicit operator IntPtr(WIVSMRendererObserver obj)
        {
            // A null observer converts to IntPtr.Zero, so callers can pass an optional observer to
            // native calls without a null check.
            return (obj != null) ? obj.cppObjPtr : IntPtr.Zero;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Handlers are dropped only on an explicit Dispose, not from the finalizer.
            if (disposing)
            {
                Started = null;
                BlockRendered = null;
                Progressed = null;
                Completed = null;
                Canceled = null;
            }
            // The native object is destroyed before the delegates are released, so native code
            // cannot call back through a pointer whose delegate is gone. Zeroing the pointer makes
            // a second Dispose skip the destroy.
            if (cppObjPtr != IntPtr.Zero)
            {
                VIS_VSM_WIVSMRendererObserver_destroy(cppObjPtr);
                cppObjPtr = IntPtr.Zero;
            }
            callbackStarted = null;
            callbackBlockRendered = null;
            callbackProgressed = null;
            callbackCompleted = null;
            callbackCanceled = null;
        }

        ~WIVSMRendererObserver()
        {
            Dispose(false);
        }

        /// <summary>
        /// A zero part handle becomes null, so every event args type can carry a null part.
        /// </summary>
        private static WIVSMMidiPart ToMidiPart(IntPtr partHandle)
        {
            return (partHandle != IntPtr.Zero) ? new WIVSMMidiPart(partHandle) : null;
        }

        /// <summary>
        /// client is always IntPtr.Zero here, so handlers tell observers apart by the sender.
        /// </summary>
        private void OnStarted(IntPtr client, IntPtr partHandle)
        {
            Started?.Invoke(this, new RendererObserverStartEventArgs(ToMidiPart(partHandle)));
        }

        private void OnBlockRendered(IntPtr client, IntPtr partHandle, VSMRendererProgress progress, IntPtr audioBufferListHandle, IntPtr scoreListHandle)
        {
            BlockRendered?.Invoke(this, new RendererObserverBlockRenderingEventArgs(ToMidiPart(partHandle), progress, new WIVSMAudioBufferList(audioBufferListHandle)));
        }

        private void OnProgressed(IntPtr client, IntPtr partHandle, VSMRendererProgress progress)
        {
            Progressed?.Invoke(this, new RendererObserverProgressEventArgs(ToMidiPart(partHandle), progress));
        }

        private void OnCompleted(IntPtr client, IntPtr partHandle, VSMRendererProgress progress)
        {
            Completed?.Invoke(this, new RendererObserverCompleteEventArgs(ToMidiPart(partHandle), progress));
        }

        private void OnCanceled(IntPtr client, IntPtr partHandle, VSMRenderCancelReason cancelReason)
        {
            Canceled?.Invoke(this, new RendererObserverCancelEventArgs(ToMidiPart(partHandle), cancelReason));
        }
    }
}
