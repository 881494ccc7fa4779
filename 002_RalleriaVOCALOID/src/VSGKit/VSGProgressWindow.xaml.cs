/*
 * Shows install progress in a window with a Cancel button that reports to the delegate.
 */
using System.Windows;
using System.Windows.Controls;

namespace Ralleria.VOCALOID.VSGKit
{
    /// <summary>
    /// VSGProgressWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class VSGProgressWindow : Window
    {
        private readonly IVSGProgressWindowDelegate windowDelegate = null;

        public float Progress
        {
            get
            {
                return (float)progressBar.Value;
            }
            set
            {
                // Takes a fraction from 0 to 1 and shows it as a percentage, so 0.25 sets the bar
                // to 25.
                progressBar.Value = value * 100.0f;
            }
        }

        public VSGProgressWindow(IVSGProgressWindowDelegate windowDelegate)
        {
            this.windowDelegate = windowDelegate;
            InitializeComponent();
        }

        private void ButtonCancel_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Disabled so a cancel is sent only once; the window is left open for its owner to
            // close.
            buttonCancel.IsEnabled = false;
            windowDelegate?.CanceledByUser(this);
        }
    }
}
