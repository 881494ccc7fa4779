/*
 * Wraps a native panpot breakpoint from the vsm library as a managed WIVSMBreakPoint built around
 * the pointer passed to its constructor. Parent, Next and Prev call native functions with that
 * pointer and wrap any nonzero result in a fresh managed object. Identity therefore rests on
 * Equals and GetHashCode comparing pointers, not on object references. The range properties return
 * fixed constants (-64 to 64, default 0), and writes to Value go straight to the native setter.
 */
using System;
using System.Runtime.InteropServices;


namespace Ralleria.VOCALOID.VSM {
    public class WIVSMPanpot : WIVSMBreakPoint {
        /// <summary>
        /// Every import here uses the C calling convention and looks for the vsm library in
        /// user-added DLL directories. Pointers travel as native-sized integers, so the same
        /// declarations fit both 32- and 64-bit processes.
        /// </summary>
        [DllImport(
            "vsm",
            CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs(UnmanagedType.SysInt)]
        private static extern IntPtr VIS_VSM_WIVSMPanpot_parent(
            [MarshalAs(UnmanagedType.SysInt)]
            IntPtr cppobjptr);

        [DllImport(
            "vsm",
            CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs(UnmanagedType.SysInt)]
        private static extern IntPtr VIS_VSM_WIVSMPanpot_next(
            [MarshalAs(UnmanagedType.SysInt)]
            IntPtr cppobjptr);

        [DllImport(
            "vsm",
            CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs(UnmanagedType.SysInt)]
        private static extern IntPtr VIS_VSM_WIVSMPanpot_prev(
            [MarshalAs(UnmanagedType.SysInt)]
            IntPtr cppobjptr);

        [DllImport(
            "vsm",
            CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VSM_WIVSMPanpot_setValue(
            [MarshalAs(UnmanagedType.SysInt)]
            IntPtr cppobjptr,
            [MarshalAs(UnmanagedType.I4)]
            int value);

        [DllImport(
            "vsm",
            CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs(UnmanagedType.I4)]
        private static extern int VIS_VSM_WIVSMPanpot_minValue();

        [DllImport(
            "vsm",
            CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs(UnmanagedType.I4)]
        private static extern int VIS_VSM_WIVSMPanpot_maxValue();

        [DllImport(
            "vsm",
            CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs(UnmanagedType.I4)]
        private static extern int VIS_VSM_WIVSMPanpot_defaultValue();


        /// <summary>
        /// A null wrapper converts to IntPtr.Zero instead of throwing, so a missing panpot can be
        /// handed to native code as a null pointer.
        /// </summary>
        public static explicit operator IntPtr(WIVSMPanpot obj)
        {
            if (obj != null)
            {
                return obj.CppObjPtr;
            }
            return IntPtr.Zero;
        }


        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;
            WIVSMPanpot obj1 = obj as WIVSMPanpot;
            if ((System.Object)obj1 == null)
                return false;
            // Equality rests on the native pointer alone, so two wrappers built separately, for
            // example by reading Next twice, compare equal.
            return (this.CppObjPtr == obj1.CppObjPtr);
        }


        public override int GetHashCode()
        {
            // Keeps only the low 32 bits of the pointer in the default unchecked context, so
            // 0x1_0000_0010 hashes to 0x10. Equal pointers always hash alike, which keeps this
            // consistent with Equals.
            return (int)this.CppObjPtr.ToInt64();
        }



        internal WIVSMPanpot(IntPtr pPanpot)
            : base(pPanpot)
        {
        }


        /// <summary>
		/// パートトラックを取得
		/// </summary>
        public WIVSMTrack? Parent
        {
            get
            {
                IntPtr track_ptr = VIS_VSM_WIVSMPanpot_parent(this.CppObjPtr);
                // A zero pointer from native code means there is no owning track, and it surfaces
                // as null rather than as a wrapper around zero.
                if (track_ptr != IntPtr.Zero)
                {
                    return new WIVSMTrack(track_ptr);
                }
                return null;
            }
        }


        /// <summary>
        /// Get next instance
        /// </summary>
        public WIVSMPanpot? Next
        {
            get
            {
                // Each read builds a new wrapper, and walking the list means following Next until
                // it returns null.
                IntPtr nextptr = VIS_VSM_WIVSMPanpot_next(this.CppObjPtr);
                if (nextptr != IntPtr.Zero)
                {
                    return new WIVSMPanpot(nextptr);
                }
                return null;
            }
        }


        /// <summary>
        /// Get prev instance
        /// </summary>
        public WIVSMPanpot? Prev
        {
            get
            {
                IntPtr prevptr = VIS_VSM_WIVSMPanpot_prev(this.CppObjPtr);
                if (prevptr != IntPtr.Zero)
                {
                    return new WIVSMPanpot(prevptr);
                }
                return null;
            }
        }


        public override int Value
        {
            set
            {
                // Writes go straight to the native object with no range check in this setter.
                VIS_VSM_WIVSMPanpot_setValue(this.CppObjPtr, value);
            }
        }


        /// <summary>
        /// 最小値
        /// </summary>
        new public static int MinValue
        {
            get
            {
                // These are fixed constants. Because `new` hides the base member,
                // WIVSMBreakPoint.MinValue still yields the base class's value.
                return -64;
            }
        }


        /// <summary>
        /// 最大値
        /// </summary>
        new public static int MaxValue
        {
            get
            {
                return 64;
            }
        }


        /// <summary>
        /// デフォルト値
        /// </summary>
        new public static int DefaultValue
        {
            get
            {
                return 0;
            }
        }
    }
}
