/*
 * Base for the MIDI event wrappers: it keeps the native event pointer in CppObjPtr and forwards
 * reads of type, position, value and value range to the vmm library. Subclasses reuse its
 * constructors and pointer. Other wrappers hand an event back to native code through its explicit
 * IntPtr conversion, which turns null into a zero pointer. MinValue and MaxValue are fetched in
 * separate calls from Value, and nothing here clamps Value into that range.
 */
#pragma warning disable IDE1006, CA2101

using System;
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.VMM
{
    /// <summary>
    /// MidiEventクラスの基底クラス
    /// </summary>
    public class MidiEventBase
    {
        /// <summary>
        /// VIS_VMM_MidiEventBase
        /// MIDIイベントの種別取得
        /// </summary>
        /// <param name="midiEvent">MidiEventBaseへのポインタ</param>
        /// <returns>MIDIイベントの種別</returns>
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern VMMMidiControllerType VIS_VMM_MidiEventBase_type(IntPtr midiEvent);

        /// <summary>
        /// VIS_VMM_MidiEventBase
        /// MIDIイベントの位置取得
        /// </summary>
        /// <param name="midiEvent">MidiEventBaseへのポインタ</param>
        /// <param name="pos">MIDIイベントの位置(ティック)</param>
        /// <returns>成功ならtrue</returns>
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VMM_MidiEventBase_pos(IntPtr midiEvent, out int pos);

        /// <summary>
        /// VIS_VMM_MidiEventBase
        /// MIDIイベントの値取得
        /// </summary>
        /// <param name="midiEvent">MidiEventBaseへのポインタ</param>
        /// <returns>MIDIイベントの値</returns>
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern int VIS_VMM_MidiEventBase_value(IntPtr midiEvent);

        /// <summary>
        /// VIS_VMM_MidiEventBase
        /// MIDIイベント値の最小値取得
        /// </summary>
        /// <param name="midiEvent">MidiEventBaseへのポインタ</param>
        /// <returns>MIDIイベント値の最小値</returns>
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern int VIS_VMM_MidiEventBase_minValue(IntPtr midiEvent);

        /// <summary>
        /// VIS_VMM_MidiEventBase
        /// MIDIイベント値の最大値取得
        /// </summary>
        /// <param name="midiEvent">MidiEventBaseへのポインタ</param>
        /// <returns>MIDIイベント値の最大値</returns>
        [DllImport("vmm", CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern int VIS_VMM_MidiEventBase_maxValue(IntPtr midiEvent);

        /// <summary>
        /// VMMオブジェクトのポインタ
        /// </summary>
        protected IntPtr CppObjPtr { get; set; } = IntPtr.Zero;

        /// <summary>
        /// MidiEventBaseクラス明示型変換
        /// </summary>
        /// <param name="obj">obj</param>
        public static explicit operator IntPtr(MidiEventBase obj)
        {
            // Returning the stored pointer lets this wrapper be passed to native calls that expect
            // the raw event, as MutableMidiController.HasEvent does.
            if (obj != null)
            {
                return obj.CppObjPtr;
            }
            else
            {
                return IntPtr.Zero;
            }
        }

        /// <summary>
        /// MidiEventBaseの指定ポインタ先に格納しているメモリアドレスを取得し
        /// 返されたポインタを使用して生成を行います。
        /// </summary>
        /// <param name="pMidiEvent">MidiEventBaseへのポインタ</param>
        internal MidiEventBase(IntPtr pMidiEvent)
        {
            // A zero pointer is rejected, so a wrapper created from a native result always starts
            // with a nonzero pointer. Callers that may receive zero test for it first and return
            // null.
            if (pMidiEvent == IntPtr.Zero)
            {
                throw new ArgumentException("アンマネージオブジェクトではない");
            }
            // The wrapper only records the pointer. It neither copies nor releases the native
            // event.
            this.CppObjPtr = pMidiEvent;
        }

        /// <summary>
        /// MidiEventBaseクラスのコピーコンストラクタ
        /// </summary>
        /// <param name="midiEvent">MidiEventBaseオブジェクトのインスタンス</param>
        protected MidiEventBase(MidiEventBase midiEvent)
        {
            // A null source throws ArgumentNullException with the parameter name, instead of a
            // NullReferenceException on the next line.
            if (midiEvent == null)
            {
                throw new ArgumentNullException("midiEvent", "オブジェクトがnull");
            }
            // The copy shares the same native event, so a move or value change made through either
            // wrapper is seen by both.
            this.CppObjPtr = midiEvent.CppObjPtr;
        }

        /// <summary>
        /// MIDIイベントの種別プロパティ
        /// </summary>
        public VMMMidiControllerType Type { get { return VIS_VMM_MidiEventBase_type(this.CppObjPtr); } }

        /// <summary>
        /// MIDIイベントの位置プロパティ
        /// </summary>
        public int Position
        {
            get
            {
                // pos is written by the native call through the out parameter and is read only
                // after checking the success flag.
                int pos;

                // The native call reports success apart from the tick it writes, so the result is
                // checked before pos is trusted.
                if (VIS_VMM_MidiEventBase_pos(this.CppObjPtr, out pos) == false)
                {
                    // On failure the position reads as 0, the same value returned for an event
                    // that really sits at tick 0.
                    return 0;
                }
                else
                {
                    return pos;
                }
            }
        }

        /// <summary>
        /// MIDIイベントの値プロパティ
        /// </summary>
        public int Value { get { return VIS_VMM_MidiEventBase_value(this.CppObjPtr); } }

        /// <summary>
        /// MIDIイベント値の最小値プロパティ
        /// </summary>
        public int MinValue { get { return VIS_VMM_MidiEventBase_minValue(this.CppObjPtr); } }

        /// <summary>
        /// MIDIイベント値の最大値プロパティ
        /// </summary>
        public int MaxValue { get { return VIS_VMM_MidiEventBase_maxValue(this.CppObjPtr); } }
    }
}
