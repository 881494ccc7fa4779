using static Ralleria.VOCALOID.EnumExtension;
using System;

namespace Ralleria.VOCALOID
{
    /// <summary>選択状態でオブジェクトを指定する場合の型を示します。</summary>
    public enum SelectionObjectType
    {
      /// <summary>トラックです。</summary>
      Track,
      /// <summary>パートです。</summary>
      Part,
      /// <summary>ノートです。</summary>
      Note
    }

    /// <summary>選択状態の変化を通知します。</summary>
    public delegate void SelectionStateDidChangeDelegate(Sequence sequence);

    /// <summary>
    /// The bits may be combined: SWP_NOSIZE | SWP_NOMOVE gives 0x0003, which keeps both the size
    /// and the position.
    /// </summary>
    [Flags]
    public enum SetWindowPosFlags : int
    {
        SWP_NOSIZE = 0x0001,
        SWP_NOMOVE = 0x0002,
        SWP_NOZORDER = 0x0004,
        SWP_NOREDRAW = 0x0008,
        SWP_NOACTIVATE = 0x0010,
        SWP_FRAMECHANGED = 0x0020, /* The frame changed: send WM_NCCALCSIZE */
        SWP_SHOWWINDOW = 0x0040,
        SWP_NOOWNERZORDER = 0x0200, /* Don't do owner Z ordering */
        SWP_NOSENDCHANGING = 0x0400, /* Don't send WM_WINDOWPOSCHANGING */
        SWP_ASYNCWINDOWPOS = 0x4000 /* If the calling thread and the thread that owns the window are attached, post the request. Otherwise, send the request. */
    }

    // WindowsMessageの一覧は
    // Windows SDKの WinUser.h に記載されている。
    // 新しいOSで動かすなら新しいSDKを入手して参照するとよいだろう
    // WM_INITMENU については 以下を参照
    // https://msdn.microsoft.com/ja-jp/library/windows/desktop/ms646322(v=vs.85).aspx
    public enum WindowsMessages : uint
    {
        WM_NCHITTEST = 0x0084,
        WM_MOUSEHWHEEL = 0x20E,
        WM_INITMENU = 0x0116,
        WM_NCLBUTTONDOWN = 0x00A1,
        WM_DWMCOLORIZATIONCOLORCHANGED = 0x0320,
        WM_WININICHANGE = 0x001A,
        /// <summary>
        /// This is an alias, so both names are 0x001A and a switch cannot have a separate case for
        /// each.
        /// </summary>
        WM_SETTINGCHANGE = WM_WININICHANGE,
        WM_DPICHANGED = 0x02E0,
    }

    public enum WindowLongFlags
    {
        /// <summary>
        /// The offsets are negative, so the enum must keep a signed int backing.
        /// </summary>
        GWL_STYLE = -16,
        GWL_EXSTYLE = -20,
    }

    public enum StylePresetChangeMode
    {
        /// <summary>
        /// The ItemName strings, not the member names, give the text form of each mode.
        /// </summary>
        [ItemName("check")] Confirm,
        [ItemName("keep")] None,
    }

    public enum StartModeEnum
    {
        SongPosition,
        BeginLoop,
    }

    // 起動直後の背景レンダリング用パラメータ
    public enum TimingType
    {
        /// <summary>
        /// Numbering starts at 1, so default(TimingType), which is 0, matches no member.
        /// </summary>
        Commit = 1,
        Rendering,
    }
}
