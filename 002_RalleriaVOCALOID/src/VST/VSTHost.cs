/*
 * Forwards a space key press to the host application that loaded the plugin. The constructor
 * detects the host once: it matches the current process's main module name against known names and
 * keeps the process id and host kind. SendKeyDownToHost first posts WM_KEYDOWN for VK_SPACE to the
 * window handle last given to NotifyParent. If that handle is unset or invalid, or the post fails,
 * it walks all top-level windows and posts to the first visible window of this process whose class
 * name contains the host's known class name. A rate check drops calls that come too close
 * together.
 */
namespace Ralleria.VOCALOID.VST;

using System.Runtime.InteropServices;
using System.Text;
using System.Diagnostics;

public class VSTHost
{
    public enum HostDAW
    {
        Cubase,
        Nuendo,
        StudioOne,
        FLStudio,
        Live,
        Reason,
        Unknown
    }

    /// <summary>
    /// Shared with the static enumeration callback through a pinned GCHandle passed as lParam. Pid
    /// is the current process id, which window owners are compared against.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public class HostContext
    {
        public int Pid { get; set; }
        public HostDAW HostDAWKind { get; set; }
    }

    /// <summary>
    /// Null only when GetHostContext gets no current process; an unrecognised host still gives a
    /// context, with kind Unknown.
    /// </summary>
    private readonly HostContext? context;

    public VSTHost()
    {
        context = GetHostContext();
    }

    /// <summary>
    /// The handle is not checked here; SendKeyDownToHost tries it first and filters a stale one
    /// with IsWindow.
    /// </summary>
    public void NotifyParent(IntPtr ptr)
    {
        pluginWindowHandle = ptr;
    }

    public void SendKeyDownToHost()
    {
        // Two calls less than 20 ms apart send nothing. The controller still records the time, so
        // a steady stream of fast calls stays blocked.
        if (vstKeyDownController.IsInfiniteLoop())
            return;

        int result = 0;

        var hWnd = pluginWindowHandle;

        // PostMessage returns nonzero on success. result therefore stays 0 when there is no
        // handle, the window is gone or the post failed, and any of these starts the fallback
        // below.
        if (hWnd != IntPtr.Zero && IsWindow(hWnd) != 0)
            result = PostMessageSpaceKeyDown(hWnd);

        if (result == 0 && context != null && context.HostDAWKind != HostDAW.Unknown)
        {
            // Pinning lets the static callback recover the context from lParam. EnumWindows runs
            // the callback synchronously, so the handle can be freed as soon as it returns.
            var handle = GCHandle.Alloc(context, GCHandleType.Pinned);
            var handlePtr = GCHandle.ToIntPtr(handle);
            EnumWindows(new EnumWindowsDelegate(EnumWindowCallback), handlePtr);
            handle.Free();
        }
    }

    /// <summary>
    /// With no context, support is assumed; otherwise the answer depends only on the detected host
    /// kind.
    /// </summary>
    public bool CanSupportVSTWithReWire()
    {
        if (context == null)
            return true;
        return CanSupportVSTWithReWire(context.HostDAWKind);
    }

    public static int PostMessageSpaceKeyDown(IntPtr hWnd)
    {
        // A zero lParam carries no repeat count or scan code. The result is PostMessage's, nonzero
        // when the message was queued.
        IntPtr wParam = new IntPtr(VK_SPACE);
        IntPtr lParam = IntPtr.Zero;
        int result = PostMessage(hWnd, WM_KEYDOWN, wParam, lParam);
        return result;
    }

    private static HostContext? GetHostContext()
    {
        var context = new HostContext();

        Process? process = Process.GetCurrentProcess();
        if (process == null)
            return null;
        context.Pid = process.Id;

        // If the main module can't be read, the name is empty, matches nothing and leaves the kind
        // as Unknown.
        var moduleName = process?.MainModule?.ModuleName ?? string.Empty;

        // Members are tried in declaration order, each as a substring of the lowered module name,
        // and the first hit wins. Unknown maps to an empty string and is skipped.
        foreach (HostDAW val in Enum.GetValues(typeof(HostDAW)))
        {
            var valString = HostDAWModuleName(val);
            if (string.IsNullOrEmpty(valString))
                continue;

            if (moduleName.ToLower().IndexOf(valString) != -1)
            {
                context.HostDAWKind = val;
                return context;
            }

        }
        context.HostDAWKind = HostDAW.Unknown;
        return context;
    }

    private static string HostDAWModuleName(HostDAW hostDAW)
    {
        string name = string.Empty;
        switch (hostDAW)
        {
            case HostDAW.Cubase:
                name = "Cubase";
                break;
            case HostDAW.Nuendo:
                name = "Nuendo";
                break;
            case HostDAW.StudioOne:
                name = "Studio One";
                break;
            case HostDAW.FLStudio:
                name = "FL";
                break;
            case HostDAW.Live:
                name = "Ableton Live";
                break;
            case HostDAW.Reason:
                name = "Reason";
                break;

        }
        // Lowered to compare against the lowered module name; kinds without a case, such as
        // Unknown, give an empty string.
        return name.ToLower();
    }

    /// <summary>
    /// Both sides are lowered and matched by substring. An empty result makes EnumWindowCallback
    /// skip posting, so that host kind gets no fallback send.
    /// </summary>
    private static string HostDAWClassName(HostDAW hostDAW)
    {
        string className = string.Empty;
        switch (hostDAW)
        {
            case HostDAW.Cubase:
                className = "SmtgMain MenuWindowClass";
                break;
            case HostDAW.Nuendo:
                className = "SmtgMain MenuWindowClass";
                break;
            case HostDAW.StudioOne:
                className = "CCLWindowClass";
                break;
            case HostDAW.FLStudio:
                className = "TFruityLoopsMainForm";
                break;
            case HostDAW.Live:
                className = "Afx";
                break;
            case HostDAW.Reason:
                break;
        }
        return className.ToLower();
    }

    private static bool CanSupportVSTWithReWire(HostDAW hostDAW)
    {
        if (hostDAW == HostDAW.Reason)
            return false;

        return true;
    }

    /// <summary>
    /// The return value follows EnumWindows: nonzero keeps enumerating and zero stops it. The walk
    /// stops once a post succeeds, so at most one window gets the key. Hidden windows and windows
    /// of other processes are passed over.
    /// </summary>
    private static int EnumWindowCallback(IntPtr hWnd, IntPtr lParam)
    {
        var gch = GCHandle.FromIntPtr(lParam);
        var context = gch.Target as HostContext;
        if (context == null)
            return 0;

        var pid = 0;
        GetWindowThreadProcessId(hWnd, out pid);

        if (context.Pid == pid && IsWindowVisible(hWnd) != 0)
        {
            var classname = new StringBuilder(256);
            // GetClassName writes at most Capacity characters and truncates longer class names.
            GetClassName(hWnd, classname, classname.Capacity);
            var hostDAWClassName = HostDAWClassName(context.HostDAWKind);
            if (!string.IsNullOrEmpty(hostDAWClassName))
            {
                if (SendKeyDownToDAW(hWnd, classname, hostDAWClassName) == 0)
                    return 0;
            }
        }
        return 1;
    }

    /// <summary>
    /// Returns 0 only when the class matches and the post succeeded, which is the callback's stop
    /// signal; every other case returns 1 so the walk goes on.
    /// </summary>
    private static int SendKeyDownToDAW(IntPtr hWnd, StringBuilder classname, string hostDAWClassName)
    {
        if (classname.ToString().ToLower().IndexOf(hostDAWClassName) != -1)
        {
            if (PostMessageSpaceKeyDown(hWnd) != 0)
            {
                return 0;
            }
        }
        return 1;
    }

    /// <summary>
    /// EnumWindows calls back with the stdcall convention, so the delegate declares the same one.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    private delegate int EnumWindowsDelegate(IntPtr hWnd, System.IntPtr lParam);

    [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
    private static extern int PostMessage(
        IntPtr hWnd,      // 送信先のウィンドウハンドル
        uint msg,         // メッセージ
        IntPtr wParam,    // パラメータ1
        IntPtr lParam     // パラメータ2
    );

    [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
    private static extern int SendMessage(
        IntPtr hWnd,      // ウィンドウプロシージャへの送信先のウィンドウのハンドル
        uint msg,         // メッセージ
        IntPtr wParam,    // メッセージの最初のパラメータ
        IntPtr lParam     // メッセージの 2 番目のパラメータ
    );

    [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
    private static extern int EnumWindows(
        EnumWindowsDelegate lpEnumFunc,
        IntPtr lParam
    );

    [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
    private static extern int GetClassName(
        IntPtr hWnd,
        StringBuilder lpClassName,
        int nMaxCount
    );

    [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
    private static extern int GetWindowThreadProcessId(
        IntPtr hWnd,
        out int lpdwProcessId
    );

    [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
    private static extern int IsWindowVisible(IntPtr hwnd);

    [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
    private static extern int IsWindow(IntPtr hwnd);


    private const int WM_KEYDOWN = 0x0100;
    private const int VK_SPACE = 0x20;
    /// <summary>
    /// Keeps the time of the previous send attempt across calls on this instance.
    /// </summary>
    private readonly VSTKeyDownController vstKeyDownController = new VSTKeyDownController();

    private IntPtr pluginWindowHandle { get; set; } = IntPtr.Zero;
}
