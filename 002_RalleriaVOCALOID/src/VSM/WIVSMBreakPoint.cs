/*
 * WIVSMBreakPoint.cs
 */
using System;
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.VSM {
    /// <summary>
    /// VSM::IVSMBreakPoint のC#ラッパークラス。
    /// </summary>
    public class WIVSMBreakPoint : IBreakPoint {

        /// <summary>
        /// Cdecl imports from vsm, searched in directories added to the process DLL search path
        /// (UserDirectories).
        /// </summary>
        [DllImport("vsm",CallingConvention=CallingConvention.Cdecl)]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        private static extern VSMResult VIS_VSM_WIVSMBreakPoint_lastError(IntPtr cppobjptr);

        [DllImport("vsm",CallingConvention=CallingConvention.Cdecl)]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        private static extern IntPtr VIS_VSM_WIVSMBreakPoint_sequence(IntPtr cppobjptr);

        [DllImport("vsm",CallingConvention=CallingConvention.Cdecl)]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool VIS_VSM_WIVSMBreakPoint_isSelected(IntPtr cppobjptr);

        [DllImport("vsm",CallingConvention=CallingConvention.Cdecl)]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        private static extern void VIS_VSM_WIVSMBreakPoint_select(
            IntPtr cppobjptr,
            [MarshalAs(UnmanagedType.I1)] bool select);

        [DllImport("vsm",CallingConvention=CallingConvention.Cdecl)]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        private static extern int VIS_VSM_WIVSMBreakPoint_posTick(IntPtr cppobjptr);

        [DllImport("vsm",CallingConvention=CallingConvention.Cdecl)]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.UserDirectories)]
        private static extern int VIS_VSM_WIVSMBreakPoint_value(IntPtr cppobjptr);

        // 比較演算子
        public override bool Equals(Object obj) {
            // Equality is identity of the native object: two wrappers are equal exactly when they
            // hold the same pointer, and a wrapper of any other type never matches.
            if(obj == null) {
                return false;
            }

            WIVSMBreakPoint other = obj as WIVSMBreakPoint;
            if(other == null) {
                return false;
            }

            return CppObjPtr == other.CppObjPtr;
        }

        public override int GetHashCode() {
            // The 64-bit pointer value is truncated to int, so distinct pointers can collide, but
            // equal pointers always give equal hashes, as Equals requires.
            return (int)CppObjPtr.ToInt64();
        }

        /// <summary>
        /// Set once by the constructor; this class never adds or releases a native reference for
        /// it.
        /// </summary>
        protected IntPtr CppObjPtr { get; set; } = System.IntPtr.Zero;

        internal WIVSMBreakPoint(IntPtr pBreakPoint) {
            // Unlike the audio buffer wrappers, a zero pointer is rejected here, so every instance
            // holds a non-zero pointer.
            if(pBreakPoint == System.IntPtr.Zero) {
                throw new ArgumentException("アンマネージオブジェクトではない");
            }
            CppObjPtr = pBreakPoint;
        }

        // 最後に発生したエラーを読みだす
        public VSMResult LastError{
            get { return VIS_VSM_WIVSMBreakPoint_lastError(CppObjPtr); }
        }

        // このブレークポイント列が属するシーケンス
        public WIVSMSequence Sequence {
            get {
                IntPtr ret = VIS_VSM_WIVSMBreakPoint_sequence(CppObjPtr);
                // A zero result maps to null; otherwise every read builds a new WIVSMSequence
                // wrapper, so separate reads return distinct objects.
                if(ret != IntPtr.Zero) {
                    return new WIVSMSequence(ret, false);
                } else {
                    return null;
                }
            }
        }

        // このブレークポイントが選択中であるか
        public bool IsSelected {
            get { return VIS_VSM_WIVSMBreakPoint_isSelected(CppObjPtr); }
            // Setting forwards to the native select call, which takes the new state as a one-byte
            // bool, so the getter reads back the native state.
            set { VIS_VSM_WIVSMBreakPoint_select(CppObjPtr, value); }
        }

        public VSMRelTick RelPosTick {
            // The raw int tick from the native side is wrapped in a VSMRelTick on each read.
            get { return new VSMRelTick(VIS_VSM_WIVSMBreakPoint_posTick(CppObjPtr)); }
        }

        /// <summary>
        /// Virtual so that derived breakpoint types can make it writable; here the getter reads the
        /// native value and the setter always throws NotImplementedException.
        /// </summary>
        public virtual int Value {
            get
            {
                return VIS_VSM_WIVSMBreakPoint_value(CppObjPtr);
            }

            set
            {
                throw new NotImplementedException("派生クラスで実装する必要があります");
            }
        }
    }
}
