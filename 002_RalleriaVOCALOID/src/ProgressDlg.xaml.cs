/*
 * Runs a progress window for a batch of mixdown jobs. It removes the system menu and swallows
 * Alt+F4 and system close commands, so the user cannot close it directly and code must call
 * ForceClose. Callers report each finished job through IncrementNumCompleted, which recomputes
 * ProgressValue as a whole percentage. The Cancel button disables itself and notifies the
 * delegate, which decides when to close the window.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace Ralleria.VOCALOID;

public partial class ProgressDlg : Window
{
    public static readonly DependencyProperty ProgressValueProperty = DependencyProperty.Register(nameof(ProgressValue), typeof(double), typeof(ProgressDlg));

    public double ProgressValue
    {
        get => (double)GetValue(ProgressValueProperty);
        set => SetValue(ProgressValueProperty, value);
    }

    public int NumCompleted { get; private set; }

    public int NumMixdown { get; private set; } = 1;

    /// <summary>
    /// True only when the counts match exactly; incrementing past NumMixdown makes it false again.
    /// </summary>
    public bool IsCompleted => NumMixdown == NumCompleted;

    [DllImport("user32.dll", EntryPoint = "GetWindowLong")]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

    [DllImport("user32.dll", EntryPoint = "SetWindowLong")]
    [DefaultDllImportSearchPaths(DllImportSearchPath.UserDirectories)]
    private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

    public const int WM_SYSKEYDOWN = 0x0104;
    public const int WM_SYSCOMMAND = 0x0112;
    public const long VK_F4 = 0x0073;
    public const long SC_CLOSE = 0xF060;
    public const int GWL_STYLE = -16;
    public const int WS_SYSMENU = 0x00080000;

    private readonly IProgressDlgDelegate progressDlgDelegate;

    public ProgressDlg(string title, int numMixdown, IProgressDlgDelegate progressDlgDelegate)
    {
        InitializeComponent();

        this.progressDlgDelegate = progressDlgDelegate;

        Title = title;

        // A count of zero or less becomes 1, so the division in IncrementNumCompleted never
        // divides by zero.
        NumMixdown = numMixdown > 0 ? numMixdown : 1;
        NumCompleted = 0;

        ProgressValue = 0;

        Icon = Assets.Icon;
    }

    protected override void OnSourceInitialized(EventArgs e)
    {
        base.OnSourceInitialized(e);

        // The window handle and HwndSource exist only from this point on, so the style change and
        // the hook cannot be done in the constructor.
        IntPtr handle = new WindowInteropHelper(this).Handle;

        int style = GetWindowLong(handle, GWL_STYLE);
        // Clearing WS_SYSMENU hides the title-bar close button and the system menu.
        style &= ~WS_SYSMENU; // システムメニューを無効
        SetWindowLong(handle, GWL_STYLE, style);

        HwndSource source = HwndSource.FromHwnd(handle);

        source.AddHook(new HwndSourceHook(WndProc));
    }

    private static IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
    {
        switch (msg)
        {
            case WM_SYSKEYDOWN:
                {
                    // Alt+F4 arrives as WM_SYSKEYDOWN with VK_F4; marking it handled stops the
                    // default close.
                    if (wParam == (IntPtr)VK_F4)
                    {
                        handled = true;
                    }
                    break;
                }
            case WM_SYSCOMMAND:
                {
                    if (wParam == (IntPtr)SC_CLOSE)
                    {
                        handled = true;
                    }
                    break;
                }
        }

        return IntPtr.Zero;
    }

    public void ForceClose(bool result)
    {
        try
        {
            // Setting DialogResult throws InvalidOperationException unless the window was shown
            // with ShowDialog, and that exception is swallowed.
            if (IsVisible)
            {
                DialogResult = result;
            }
        }
        catch (InvalidOperationException)
        {
        }
    }

    public void IncrementNumCompleted()
    {
        NumCompleted++;

        // Example: 2 of 3 gives 0.6667, which becomes Math.Floor(66.67) = 66; 3 of 3 gives 100.
        var progressValue = (float)NumCompleted / NumMixdown;

        ProgressValue = Math.Floor(progressValue * 100);
    }

    private void OnClickCancelButton(object sender, RoutedEventArgs e)
    {
        // Disabling the button stops repeated cancel notifications while the delegate shuts work
        // down.
        cancelButton.IsEnabled = false;

        progressDlgDelegate?.CancelledByUser(this);
    }
}
