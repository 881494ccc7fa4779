/*
 * Writable MIDI event: on top of MidiEventBase's reads, it adds native calls to reach the owning
 * controller, remove the event, move it to another tick and change its value. Each mutating call
 * returns the native success flag as a one-byte bool and leaves the wrapper's pointer unchanged.
 * Remove is a getter that runs the native removal every time it is read.
 */
#pragma warning disable IDE1006, CA2101

using System;
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.VMM
{
    /// <summary>
    /// MidiEvent変更可能クラス
    /// </summary>
    public class MutableMidiEvent : MidiEventBase
    {
        /// <summary>
        /// VIS_VMM_MutableMidiEvent
        /// 親MidiControllerの取得
        /// </summary>
        /// <param name="mutableMidiEvent">MutableMidiEventへのポインタ</param>
        /// <returns>MutableMidiControllerへのポインタ</returns>
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern IntPtr VIS_VMM_MutableMidiEvent_parent(IntPtr mutableMidiEvent);

        /// <summary>
        /// VIS_VMM_MutableMidiEvent
        /// 削除を行います
        /// </summary>
        /// <param name="mutableMidiEvent">MutableMidiEventへのポインタ</param>
        /// <returns>成功ならtrue</returns>
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VMM_MutableMidiEvent_remove(IntPtr mutableMidiEvent);

        /// <summary>
        /// VIS_VMM_MutableMidiEvent
        /// 移動
        /// </summary>
        /// <param name="mutableMidiEvent">MutableMidiEventへのポインタ</param>
        /// <param name="pos">挿入点(ティック)</param>
        /// <returns>成功ならtrue</returns>
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VMM_MutableMidiEvent_move(IntPtr mutableMidiEvent, int pos);

        /// <summary>
        /// VIS_VMM_MutableMidiEvent
        /// 値の設定
        /// </summary>
        /// <param name="mutableMidiEvent">MutableMidiEventへのポインタ</param>
        /// <param name="value">設定する値</param>
        /// <returns>成功ならtrue</returns>
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VMM_MutableMidiEvent_setValue(IntPtr mutableMidiEvent, int value);

        /// <summary>
        /// MutableMidiEventクラスのコンストラクタ
        /// </summary>
        /// <param name="pMutableMidiEvent">MutableMidiEvent構造体へのポインタ</param>
        internal MutableMidiEvent(IntPtr pMutableMidiEvent) : base(pMutableMidiEvent) { }

        /// <summary>
        /// MutableMidiEventclassを初期化する
        /// </summary>
        /// <param name="mutableMidiEvent">MutableMidiEventclassのインスタンス</param>
        public MutableMidiEvent(MutableMidiEvent mutableMidiEvent) : base(mutableMidiEvent) { }

        /// <summary>
        /// 親MidiControllerプロパティ
        /// </summary>
        public MutableMidiController Parent
        {
            // The parent is typed as MutableMidiController, so a caller can go from an event back
            // to its lane and insert or look up further events.
            get
            {
                // A native lookup is made on each read and the result is not cached.
                var ptr = VIS_VMM_MutableMidiEvent_parent(this.CppObjPtr);
                // Zero becomes null. Any other pointer is wrapped in a new MutableMidiController
                // each time, so two reads give different wrapper objects.
                if (ptr != IntPtr.Zero)
                    return new MutableMidiController(ptr);
                else
                    return null;
            }
        }

        /// <summary>
        /// 削除を行います
        /// </summary>
        public bool Remove { get { return VIS_VMM_MutableMidiEvent_remove(this.CppObjPtr); } }

        /// <summary>
        /// 移動
        /// </summary>
        /// <param name="pos">挿入点(ティック)</param>
        /// <returns>成功ならtrue</returns>
        public bool Move(int pos)
        {
            // pos is handed to the native side as given, with no range check here. A refused move
            // shows up only as a false return.
            return VIS_VMM_MutableMidiEvent_move(this.CppObjPtr, pos);
        }

        /// <summary>
        /// 値の設定を行います
        /// </summary>
        /// <param name="value">設定する値</param>
        /// <returns>成功ならtrue</returns>
        public bool SetValue(int value)
        {
            // The value is not clamped against MinValue or MaxValue here. Acceptance is decided
            // natively and reported through the return value.
            return VIS_VMM_MutableMidiEvent_setValue(this.CppObjPtr, value);
        }
    }
}
