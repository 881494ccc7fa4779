/*
 * Moves a WPF window to the bottom or top of the Windows z-order through the Win32 SetWindowPos
 * call, leaving its size and position alone.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID
{
    public class WindowHelper
    {
        private static readonly IntPtr HWND_TOP = new IntPtr(0);
        private static readonly IntPtr HWND_BOTTOM = new IntPtr(1);
        /// <summary>
        /// Together these flags make SetWindowPos ignore the zero x, y, cx and cy arguments, so
        /// only the z-order changes.
        /// </summary>
        private const UInt32 SWP_NOSIZE = 0x0001;
        private const UInt32 SWP_NOMOVE = 0x0002;
        [DllImport("user32.dll")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
        private static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, 
            int x, int y, int cx, int cy, UInt32 uFlags);

        public static void SendWpfWindowBack(Window window)
        {
            // Handle is zero until the window's native handle exists, so call this only after the
            // window has been shown.
            IntPtr hwnd = new WindowInteropHelper(window).Handle;
            SetWindowPos(hwnd, HWND_BOTTOM, 0, 0, 0, 0, SWP_NOSIZE | SWP_NOMOVE);
        }
        public static void SendWpfWindowTop(Window window)
        {
            IntPtr hwnd = new WindowInteropHelper(window).Handle;
            SetWindowPos(hwnd, HWND_TOP, 0, 0, 0, 0, SWP_NOSIZE | SWP_NOMOVE);
        }
    }
}
