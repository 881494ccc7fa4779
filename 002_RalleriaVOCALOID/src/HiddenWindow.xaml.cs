/*
 * Hooks this window's Win32 message handling. On each WM_TIMER whose timer ID matches the one the
 * audio engine reports, it runs the engine's ReWire idle processing.
 */
using Ralleria.VOCALOID.VAE;
using System;
using System.Windows;
using System.Windows.Interop;

namespace Ralleria.VOCALOID
{
    /// <summary>
    /// HiddenWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class HiddenWindow : Window
    {
        private const int WM_TIMER = 0x0113;
        private long reWireIdleTimerEventID;

        public HiddenWindow()
        {
            InitializeComponent();
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            // The ID is read before the hook is added, so WndProc always compares against the
            // engine's value.
            this.reWireIdleTimerEventID = VEAudioEngine.GetReWireIdleTimerID();

            #region 各 Windows メッセージを監視する

            base.OnSourceInitialized(e);
            if (PresentationSource.FromVisual(this) is HwndSource hwnd)
            {
                hwnd.AddHook(WndProc);
            }

            #endregion
        }


        private IntPtr WndProc(IntPtr hwnd, Int32 msg, IntPtr wParam, IntPtr lParam, ref Boolean handled)
        {
            if (msg == WM_TIMER && (long)wParam == this.reWireIdleTimerEventID)
            {
                VEAudioEngine.ReWireOnIdle();
            }

            // handled is never set and zero is returned, so WPF still processes every message as
            // usual.
            return IntPtr.Zero;
        }
    }
}
