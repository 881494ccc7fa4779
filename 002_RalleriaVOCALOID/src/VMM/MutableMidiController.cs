/*
 * Writable view of a MIDI controller lane: it reuses the pointer from MidiControllerBase and adds
 * native calls to reach the owning part, remove the lane, and fetch, test and insert events.
 * Events come back as MutableMidiEvent wrappers and go in through the event's explicit IntPtr
 * conversion. Each lookup that can fail gives null for a zero native pointer instead of throwing.
 * Remove is a property whose getter runs the native remove call each time it is read.
 */
#pragma warning disable IDE1006, CA2101

using System;
using System.Runtime.InteropServices;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.VMM
{
    /// <summary>
    /// MidiController変更可能クラス
    /// </summary>
    public class MutableMidiController : MidiControllerBase
    {
        /// <summary>
        /// VIS_VMM_MutableMidiController
        /// 親MIDIパートの取得
        /// </summary>
        /// <param name="mutableMidiController">MutableMidiControllerへのポインタ</param>
        /// <returns>親MIDIパートへのポインタ</returns>
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern IntPtr VIS_VMM_MutableMidiController_parent(IntPtr mutableMidiController);

        /// <summary>
        /// VIS_VMM_MutableMidiController
        /// 削除
        /// </summary>
        /// <param name="mutableMidiController">MutableMidiControllerへのポインタ</param>
        /// <returns>成功ならtrue</returns>
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VMM_MutableMidiController_remove(IntPtr mutableMidiController);

        /// <summary>
        /// VIS_VMM_MutableMidiController
        /// MIDIイベント取得
        /// </summary>
        /// <param name="mutableMidiController">MutableMidiControllerへのポインタ</param>
        /// <param name="index">取得するMomentaryMidiEventのインデックス</param>
        /// <returns>MomentaryMidiEventへのポインタ</returns>
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern IntPtr VIS_VMM_MutableMidiController_event(IntPtr mutableMidiController, UIntPtr index);

        /// <summary>
        /// VIS_VMM_MutableMidiController
        /// 指定MIDIイベントが含まれているか
        /// </summary>
        /// <param name="mutableMidiController">MutableMidiControllerへのポインタ</param>
        /// <param name="mutableMidiEvent">MutableMidiEventへのポインタ</param>
        /// <returns>含まれていたらtrue</returns>
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VMM_MutableMidiController_hasEvent(IntPtr mutableMidiController, IntPtr mutableMidiEvent);

        /// <summary>
        /// VIS_VMM_MutableMidiController
        /// MutableMidiEventの挿入を行います
        /// </summary>
        /// <param name="mutableMidiController">MutableMidiControllerへのポインタ</param>
        /// <param name="pos">MutableMidiEventの挿入点(ティック)</param>
        /// <param name="value">MutableMidiEventの値</param>
        /// <returns>挿入したオブジェクト</returns>
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern IntPtr VIS_VMM_MutableMidiController_insertEvent(IntPtr mutableMidiController, int pos, int value);

        /// <summary>
        /// MutableMidiControllerクラスのコンストラクタ
        /// </summary>
        /// <param name="pMutableMidiController">MutableMidiController構造体へのポインタ</param>
        internal MutableMidiController(IntPtr pMutableMidiController) : base(pMutableMidiController) { }

        /// <summary>
        /// MutableMidiControllerクラスのコンストラクタ
        /// </summary>
        /// <param name="mutableMidiController">MutableMidiControllerクラスのインスタンス</param>
        public MutableMidiController(MutableMidiController mutableMidiController) : base(mutableMidiController) { }

        /// <summary>
        /// 親MIDIパートプロパティ
        /// </summary>
        public MutableMidiPart Parent
        {
            // The owning part is wrapped as a MutableMidiPart, which keeps the navigation from
            // controller to part in the writable types.
            get
            {
                // The parent is asked for on every read and is not cached. Each non-null result is
                // a new wrapper over whatever pointer the native side returns.
                var ptr = VIS_VMM_MutableMidiController_parent(this.CppObjPtr);
                // The zero check comes before wrapping, so a missing parent is reported as null.
                if (ptr != IntPtr.Zero)
                    return new MutableMidiPart(ptr);
                else
                    return null;
            }
        }

        /// <summary>
        /// 削除プロパティ
        /// </summary>
        public bool Remove { get { return VIS_VMM_MutableMidiController_remove(this.CppObjPtr); } }

        /// <summary>
        /// MIDIイベント
        /// </summary>
        /// <param name="index">取得するMomentaryMidiEventのインデックス</param>
        /// <returns>MutableMidiEventオブジェクト</returns>
        public MutableMidiEvent GetEvent(ulong index)
        {
            // The ulong index is converted to UIntPtr so it crosses the boundary as a native
            // size_t.
            var ptr = VIS_VMM_MutableMidiController_event(this.CppObjPtr, (UIntPtr)index);
            // Zero means no event was returned and becomes null. Any other pointer is wrapped in a
            // fresh MutableMidiEvent.
            if (ptr != IntPtr.Zero)
                return new MutableMidiEvent(ptr);
            else
                return null;
        }

        /// <summary>
        /// 指定MIDIイベントが含まれているか
        /// </summary>
        /// <param name="mutableMidiEvent">MutableMidiEventオブジェクト</param>
        /// <returns>含まれていたらtrue</returns>
        public bool HasEvent(MutableMidiEvent mutableMidiEvent)
        {
            // The explicit conversion turns a null argument into a zero pointer, so the native
            // call receives zero instead of the managed side throwing.
            return VIS_VMM_MutableMidiController_hasEvent(this.CppObjPtr, (IntPtr)mutableMidiEvent);
        }

        /// <summary>
        /// MutableMidiEventの挿入を行います
        /// </summary>
        /// <param name="insertTick">MutableMidiEventの挿入点(ティック)</param>
        /// <param name="value">MutableMidiEventの値</param>
        /// <returns>MutableMidiEvent</returns>
        public MutableMidiEvent InsertEvent(VSMRelTick insertTick, int value)
        {
            // The tick value is cast to int before the call, because the native signature takes an
            // int position together with the int value.
            var ptr = VIS_VMM_MutableMidiController_insertEvent(this.CppObjPtr, (int)insertTick.Value, value);
            // A zero pointer means the native side returned no event, and it is reported as null.
            // Otherwise the inserted event is wrapped so the caller can move it or change its
            // value.
            if (ptr != IntPtr.Zero)
                return new MutableMidiEvent(ptr);
            else
                return null;
        }
    }
}
