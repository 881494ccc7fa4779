using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID
{
    /// <summary>
    /// Win32 RECT: edges in pixels, right and bottom exclusive.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    [System.Serializable]
    public struct RECT
    {
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;
    }

    /// <summary>
    /// Win32 WINDOWPLACEMENT, as filled by GetWindowPlacement. Length must be set to the struct
    /// size before the call.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    [System.Serializable]
    public struct WINDOWPLACEMENT
    {
        public int Length;
        public int Flags;
        public int ShowCmd;
        public POINT MinPosition;
        public POINT MaxPosition;
        public RECT NormalPosition;
    }

    /// <summary>
    /// DwmGetWindowAttribute attribute ids; only the one that yields a RECT is used here.
    /// </summary>
    public enum DWMWINDOWATTRIBUTE
    {
        DWMWA_EXTENDED_FRAME_BOUNDS = 9,
    }
}
