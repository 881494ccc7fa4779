/*
 * WIVSMVibratoEvent.cs
 */
using System;
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.VSM {

    /// <summary>
    /// VSM::IVSMVibratoEvent のC#ラッパークラス。
    /// </summary>
    public class WIVSMVibratoEvent {

        /// <summary>
        /// Cdecl imports from vsm; UserDirectories limits the DLL search to directories added to
        /// the process search path.
        /// </summary>
        [DllImport("vsm", CallingConvention=CallingConvention.Cdecl)]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        private static extern VSMResult VIS_VSM_WIVSMVibratoEvent_lastError(IntPtr cppobjptr);

        [DllImport("vsm", CallingConvention=CallingConvention.Cdecl)]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        private static extern IntPtr VIS_VSM_WIVSMVibratoEvent_sequence(IntPtr cppobjptr);

        [DllImport("vsm", CallingConvention=CallingConvention.Cdecl)]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        private static extern IntPtr VIS_VSM_WIVSMVibratoEvent_parent(IntPtr cppobjptr);

        [DllImport("vsm", CallingConvention=CallingConvention.Cdecl)]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        private static extern IntPtr VIS_VSM_WIVSMVibratoEvent_next(IntPtr cppobjptr);

        [DllImport("vsm", CallingConvention=CallingConvention.Cdecl)]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        private static extern IntPtr VIS_VSM_WIVSMVibratoEvent_prev(IntPtr cppobjptr);

        [DllImport("vsm", CallingConvention=CallingConvention.Cdecl)]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool VIS_VSM_WIVSMVibratoEvent_isSelected(IntPtr cppobjptr);

        [DllImport("vsm", CallingConvention=CallingConvention.Cdecl)]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        private static extern void VIS_VSM_WIVSMVibratoEvent_select(
            IntPtr cppobjptr,
            [MarshalAs(UnmanagedType.I1)] bool select);

        [DllImport("vsm", CallingConvention=CallingConvention.Cdecl)]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        private static extern int VIS_VSM_WIVSMVibratoEvent_posTick(IntPtr cppobjptr);

        [DllImport("vsm", CallingConvention=CallingConvention.Cdecl)]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        private static extern int VIS_VSM_WIVSMVibratoEvent_value(IntPtr cppobjptr);

        [DllImport("vsm", CallingConvention=CallingConvention.Cdecl)]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool VIS_VSM_WIVSMVibratoEvent_setValue(
            IntPtr cppobjptr,
            int value);

        // キャスト演算子
        public static explicit operator IntPtr(WIVSMVibratoEvent obj) {
            // Null converts to IntPtr.Zero, so a missing event is passed to native calls as a zero
            // pointer.
            if(obj != null) {
                return obj.CppObjPtr;
            } else {
                return IntPtr.Zero;
            }
        }

        // 比較演算子
        public override bool Equals(Object obj) {
            if(obj == null) {
                return false;
            }

            WIVSMVibratoEvent other = obj as WIVSMVibratoEvent;
            if(other == null) {
                return false;
            }

            // Equal when both wrappers hold the same native pointer, so a copy made by the copy
            // constructor equals its source.
            return CppObjPtr == other.CppObjPtr;
        }

        public override int GetHashCode() {
            // Keeps the low 32 bits of the pointer on 64-bit processes; equal pointers give equal
            // hashes, which matches Equals.
            return (int)CppObjPtr.ToInt64();
        }

        /// <summary>
        /// No reference counting: this class neither adds nor releases a native reference, and
        /// nothing in it changes the pointer after construction.
        /// </summary>
        protected IntPtr CppObjPtr { get; set; } = System.IntPtr.Zero;

        internal WIVSMVibratoEvent(IntPtr pVibratoEvent) {
            // A zero pointer is rejected, so every instance built here holds a non-zero pointer.
            if(pVibratoEvent == System.IntPtr.Zero) {
                throw new System.ArgumentException("アンマネージオブジェクトではない");
            }
            CppObjPtr = pVibratoEvent;
        }

        /// <summary>
        /// The copy shares the same native pointer rather than creating a new native event, so
        /// changes through either wrapper affect the same object.
        /// </summary>
        public WIVSMVibratoEvent(WIVSMVibratoEvent vibratoEvent) {
            if(vibratoEvent == null) {
                throw new System.ArgumentNullException("vibratoEvent", "オブジェクトがnull");
            }

            CppObjPtr = vibratoEvent.CppObjPtr;
        }

        // 最後に発生したエラーを読みだす
        public VSMResult LastError
        {
            get { return VIS_VSM_WIVSMVibratoEvent_lastError(CppObjPtr); }
        }

        public WIVSMSequence Sequence {
            get {
                IntPtr ret = VIS_VSM_WIVSMVibratoEvent_sequence(CppObjPtr);
                // Zero maps to null; otherwise every read builds a new WIVSMSequence wrapper.
                if(ret != IntPtr.Zero) {
                    return new WIVSMSequence(ret, false);
                } else {
                    return null;
                }
            }
        }

        public WIVSMNote Parent {
            get {
                IntPtr ret = VIS_VSM_WIVSMVibratoEvent_parent(CppObjPtr);
                // The owning note comes back as a new WIVSMNote on each read, or as null when the
                // native side returns zero.
                if(ret != IntPtr.Zero) {
                    return new WIVSMNote(ret);
                } else {
                    return null;
                }
            }
        }

        /// <summary>
        /// 選択中であるか。読み書き可能。
        /// </summary>
        public bool Selected {
            get { return VIS_VSM_WIVSMVibratoEvent_isSelected(CppObjPtr); }
            // Writing forwards to the native select call instead of storing the flag here, so the
            // getter always reflects the native state.
            set { VIS_VSM_WIVSMVibratoEvent_select(CppObjPtr, value); }
        }

        public WIVSMVibratoEvent Next {
            get {
                IntPtr ret = VIS_VSM_WIVSMVibratoEvent_next(CppObjPtr);
                // Zero becomes null, which ends a walk along Next; each non-zero step yields a
                // fresh wrapper that compares equal to any other wrapper of the same event.
                if(ret != IntPtr.Zero) {
                    return new WIVSMVibratoEvent(ret);
                } else {
                    return null;
                }
            }
        }

        public WIVSMVibratoEvent Prev {
            get {
                IntPtr ret = VIS_VSM_WIVSMVibratoEvent_prev(CppObjPtr);
                // Mirrors Next in the other direction, returning null when the native side returns
                // zero.
                if(ret != IntPtr.Zero) {
                    return new WIVSMVibratoEvent(ret);
                } else {
                    return null;
                }
            }
        }

        public VSMRelTick RelPosTick {
            // The native tick is an int, wrapped in a VSMRelTick on every read.
            get { return new VSMRelTick(VIS_VSM_WIVSMVibratoEvent_posTick(CppObjPtr)); }
        }

        /// <summary>
        /// Both reading and writing go to the native event; unlike WIVSMBreakPoint.Value, this
        /// property is not virtual and its setter does not throw.
        /// </summary>
        public int Value {
            get { return VIS_VSM_WIVSMVibratoEvent_value(CppObjPtr); }
            // The bool returned by setValue is not kept, because a property setter has no way to
            // return it.
            set { VIS_VSM_WIVSMVibratoEvent_setValue(CppObjPtr, value); }
        }
    }
}
