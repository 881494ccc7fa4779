/*
 * A dialog that loads its markup and sets the shared application icon, and closes with a true
 * result when the allow button is clicked.
 */
using Ralleria.VOCALOID.Properties;
using System.Diagnostics;
using System.Windows;

namespace Ralleria.VOCALOID
{
    /// <summary>
    /// DataUseDlg.xaml の相互作用ロジック
    /// </summary>
    public partial class DataUseDlg : DialogBase
    {
        public DataUseDlg()
        {
            InitializeComponent();
            Icon = Assets.Icon;
        }

        private void OnClickPrivacyPolicy(object sender, RoutedEventArgs e)
        {
            // UseShellExecute hands the privacy-policy address from resources to the system's
            // default handler, so it is not started as an executable.
            Process.Start(new ProcessStartInfo(Properties.Resources.PrivacyPolicy_URL) { UseShellExecute = true });
        }

        private void OnClickAllowance(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
