using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.VSM
{
    /// <summary>
    /// C#側で作ったアップデートオブザーヴァ。シーケンスに登録すると、モデルが変わるたびに
    /// Notified が呼ばれる。通知されたネイティブオブジェクトは種類ごとのラッパーに包んで渡す。
    /// </summary>
    public class WIVSMUpdateObserver : IDisposable
    {
        /// <summary>
        /// 通知されたオブジェクトや親オブジェクトの種類。ネイティブ側と値を合わせること。
        /// </summary>
        [System.CLSCompliant(false)]
        public enum VSMObjectType
        {
            /// <summary>
            /// Values are positional from 0. Inserting or reordering a member shifts every later
            /// value and breaks the match with the native numbers.
            /// </summary>
            Unknown = 0,
            Sequence,
            MidiTrack,
            AudioTrack,
            MidiPart,
            AudioPart,
            Note,
            Tempo,
            TimeSig,
            MasterVolume,
            TrackVolume,
            Panpot,
            MidiController,
            VibratoEvent,
            Dvqm,
            AudioEffect,
            MidiEffect,
            EffectValue
        };

        // 通知のコールバック。objects は numObjects 個のネイティブオブジェクトへのポインタの配列。
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void VSMUpdateObserverCallbackNotified(
            IntPtr client,
            VSMNotifyType notifyType,
            VSMObjectType objectType,
            IntPtr objects,
            UIntPtr numObjects);

        /// <summary>
        /// Sequential layout keeps the native field order: the client handle first, then the
        /// function pointer.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct VSMUpdateObserverContext
        {
            public IntPtr Client;
            [MarshalAs(UnmanagedType.FunctionPtr)]
            public VSMUpdateObserverCallbackNotified Notified;
        }

        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern IntPtr VIS_VSM_WIVSMUpdateObserver_create([In] ref VSMUpdateObserverContext context);

        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern void VIS_VSM_WIVSMUpdateObserver_destroy(IntPtr cppobjptr);

        /// <summary>
        /// モデルの変更通知
        /// </summary>
        public event UpdateObserverNotifyEventHandler Notified;

        /// <summary>
        /// The delegate is kept in a field: native code holds its function pointer for as long as
        /// the observer lives.
        /// </summary>
        private VSMUpdateObserverCallbackNotified callbackNotified;

        private IntPtr cppObjPtr = IntPtr.Zero;

        public WIVSMUpdateObserver()
        {
            // The delegate is stored before the context is built, so it outlives the marshaled
            // function pointer.
            callbackNotified = new VSMUpdateObserverCallbackNotified(OnNotified);
            VSMUpdateObserverContext context = new VSMUpdateObserverContext
            {
                Client = IntPtr.Zero,
                Notified = callbackNotified
            };
            // On failure the constructor throws with cppObjPtr still zero, and the finalizer then
            // skips the native destroy.
            IntPtr ptr = VIS_VSM_WIVSMUpdateObserver_create(ref context);
            if (ptr == IntPtr.Zero)
            {
                throw new System.ApplicationException("アップデートオブザーヴァアンマネージオブジェクトの生成に失敗した");
            }
            cppObjPtr = ptr;
        }

        /// <summary>
        /// A null observer converts to IntPtr.Zero.
        /// </summary>
        public static explicit operator IntPtr(WIVSMUpdateObserver obj)
        {
            return (obj != null) ? obj.cppObjPtr : IntPtr.Zero;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                Notified = null;
            }
            // The native observer is destroyed before callbackNotified is released, so no callback
            // can arrive through a released delegate.
            if (cppObjPtr != IntPtr.Zero)
            {
                VIS_VSM_WIVSMUpdateObserver_destroy(cppObjPtr);
                cppObjPtr = IntPtr.Zero;
            }
            callbackNotified = null;
        }

        ~WIVSMUpdateObserver()
        {
            Dispose(false);
        }

        /// <summary>
        /// 種類に対応するラッパーの型。種類が分からなければ typeof(object)。
        /// </summary>
        public static Type ToWrapperType(VSMObjectType objectType)
        {
            // Must list the same kinds as ToWrapper. Unknown and unlisted values give
            // typeof(object), and ToWrapper gives null for them.
            switch (objectType)
            {
                case VSMObjectType.Sequence: return typeof(WIVSMSequence);
                case VSMObjectType.MidiTrack: return typeof(WIVSMMidiTrack);
                case VSMObjectType.AudioTrack: return typeof(WIVSMAudioTrack);
                case VSMObjectType.MidiPart: return typeof(WIVSMMidiPart);
                case VSMObjectType.AudioPart: return typeof(WIVSMAudioPart);
                case VSMObjectType.Note: return typeof(WIVSMNote);
                case VSMObjectType.Tempo: return typeof(WIVSMTempo);
                case VSMObjectType.TimeSig: return typeof(WIVSMTimeSig);
                case VSMObjectType.MasterVolume: return typeof(WIVSMMasterVolume);
                case VSMObjectType.TrackVolume: return typeof(WIVSMTrackVolume);
                case VSMObjectType.Panpot: return typeof(WIVSMPanpot);
                case VSMObjectType.MidiController: return typeof(WIVSMMidiController);
                case VSMObjectType.VibratoEvent: return typeof(WIVSMVibratoEvent);
                case VSMObjectType.Dvqm: return typeof(WIVSMDvqm);
                case VSMObjectType.AudioEffect: return typeof(WIVSMAudioEffect);
                case VSMObjectType.MidiEffect: return typeof(WIVSMMidiEffect);
                case VSMObjectType.EffectValue: return typeof(WIVSMEffectValue);
                default: return typeof(object);
            }
        }

        /// <summary>
        /// ネイティブオブジェクトを種類に対応するラッパーで包む。種類が分からなければ null。
        /// </summary>
        private static object ToWrapper(VSMObjectType objectType, IntPtr ptr)
        {
            switch (objectType)
            {
                // The notified sequence is wrapped with false, whereas sequences made by
                // WIVSMSequenceManager get true.
                case VSMObjectType.Sequence: return new WIVSMSequence(ptr, false);
                case VSMObjectType.MidiTrack: return new WIVSMMidiTrack(ptr);
                case VSMObjectType.AudioTrack: return new WIVSMAudioTrack(ptr);
                case VSMObjectType.MidiPart: return new WIVSMMidiPart(ptr);
                case VSMObjectType.AudioPart: return new WIVSMAudioPart(ptr);
                case VSMObjectType.Note: return new WIVSMNote(ptr);
                case VSMObjectType.Tempo: return new WIVSMTempo(ptr);
                case VSMObjectType.TimeSig: return new WIVSMTimeSig(ptr);
                case VSMObjectType.MasterVolume: return new WIVSMMasterVolume(ptr);
                case VSMObjectType.TrackVolume: return new WIVSMTrackVolume(ptr);
                case VSMObjectType.Panpot: return new WIVSMPanpot(ptr);
                case VSMObjectType.MidiController: return new WIVSMMidiController(ptr);
                case VSMObjectType.VibratoEvent: return new WIVSMVibratoEvent(ptr);
                case VSMObjectType.Dvqm: return new WIVSMDvqm(ptr);
                case VSMObjectType.AudioEffect: return new WIVSMAudioEffect(ptr);
                case VSMObjectType.MidiEffect: return new WIVSMMidiEffect(ptr);
                case VSMObjectType.EffectValue: return new WIVSMEffectValue(ptr);
                default: return null;
            }
        }

        private void OnNotified(IntPtr client, VSMNotifyType notifyType, VSMObjectType objectType, IntPtr objects, UIntPtr numObjects)
        {
            // A new list is built for each notification, so handlers may keep it.
            var list = new List<object>();
            ulong count = numObjects;
            for (ulong i = 0; i < count; ++i)
            {
                // Entry i is read at byte offset i times the pointer size. On 64-bit, entry 3 is
                // at offset 24.
                IntPtr ptr = Marshal.ReadIntPtr(objects, (int)(i * (ulong)IntPtr.Size));
                // Null entries and kinds without a wrapper are skipped, so the list can be shorter
                // than numObjects, or empty.
                if (ptr == IntPtr.Zero)
                {
                    continue;
                }
                object wrapper = ToWrapper(objectType, ptr);
                if (wrapper != null)
                {
                    list.Add(wrapper);
                }
            }
            // The event is raised even when the list is empty.
            Notified?.Invoke(new UpdateObserverNotifyEventArgs(notifyType, ToWrapperType(objectType), list));
        }
    }
}
