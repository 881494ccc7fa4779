using System;
using System.Runtime.InteropServices;


namespace Ralleria.VOCALOID.VSM {
    /// <summary>
    /// VSM::IVSMVolume のC#ラッパークラス。マスターボリュームとトラックボリュームの共通部分。
    /// Identity is the native pointer held by the base class; this wrapper owns nothing.
    /// </summary>
    public class WIVSMVolume : WIVSMBreakPoint {
        /// <summary>
        /// The native setter's bool result is a one-byte value (U1).
        /// </summary>
        [DllImport(
            "vsm",
            CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VSM_WIVSMVolume_setValue(
            [MarshalAs(UnmanagedType.SysInt)]
            IntPtr cppobjptr,
            [MarshalAs(UnmanagedType.I4)]
            int value);

        /// <summary>
        /// Min, max and default take no object pointer. They are the same for master and track
        /// volumes.
        /// </summary>
        [DllImport(
            "vsm",
            CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs(UnmanagedType.I4)]
        private static extern int VIS_VSM_WIVSMVolume_minValue();

        [DllImport(
            "vsm",
            CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs(UnmanagedType.I4)]
        private static extern int VIS_VSM_WIVSMVolume_maxValue();

        [DllImport(
            "vsm",
            CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        [return: MarshalAs(UnmanagedType.I4)]
        private static extern int VIS_VSM_WIVSMVolume_defaultValue();


        internal WIVSMVolume(IntPtr pVolume)
            : base(pVolume)
        {
        }


        /// <summary>
        /// Only the setter is overridden; reading goes through the base class getter.
        /// </summary>
        public override int Value
        {
            set
            {
                // Writes through the pointer held by the base class. This wrapper neither owns nor
                // frees it.
                VIS_VSM_WIVSMVolume_setValue(this.CppObjPtr, value);
            }
        }


        /// <summary>
        /// 最小値
        /// </summary>
        public static int MinValue
        {
            get
            {
                // Every read calls into native code. No value is cached here.
                return VIS_VSM_WIVSMVolume_minValue();
            }
        }


        /// <summary>
        /// 最大値
        /// </summary>
        public static int MaxValue
        {
            get
            {
                return VIS_VSM_WIVSMVolume_maxValue();
            }
        }


        /// <summary>
        /// デフォルト値
        /// </summary>
        public static int DefaultValue
        {
            get
            {
                return VIS_VSM_WIVSMVolume_defaultValue();
            }
        }
    }
}
