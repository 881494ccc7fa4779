/*
 * Wraps GetDpiForMonitor, which fills dpiX and dpiY for a monitor handle and DPI kind.
 */
using System;
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID
{
    // Windows8.1以降の機能であるが
    // Win7以前では動かない
    public static class SHCore
    {
        /// <summary>
        /// The System32 search path limits loading to the system folder; PreserveSig false turns a
        /// failing HRESULT into an exception.
        /// </summary>
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [DllImport("SHCore.dll", SetLastError = false, CharSet = CharSet.Unicode, PreserveSig = false, EntryPoint = "GetDpiForMonitor")]
        public static extern void GetDpiForMonitor(IntPtr hmonitor, MonitorDpiType dpiType, ref UInt32 dpiX, ref UInt32 dpiY);
    }
}
