/*
 * A dialog that shows two lists of install-status rows, one for the editor and one for the AR
 * effect, and closes with a true result when OK is clicked.
 */
using Ralleria;
using System.Windows;
using System.Windows.Controls;

namespace Ralleria.VOCALOID
{
    /// <summary>
    /// Interaction logic for CheckInstallStatusDlg.xaml
    /// </summary>
    public partial class CheckInstallStatusDlg : DialogBase
    {
        public CheckInstallStatus[] CheckInstallStatusEditor { get; set; }

        public CheckInstallStatus[] CheckInstallStatusAREffect { get; set; }

        public CheckInstallStatusDlg()
        {
            InitializeComponent();
            this.Icon = Assets.Icon;
        }

        private void OnCheckInstallStatusDlgLoaded(object sender, RoutedEventArgs e)
        {
            // This is set in the Loaded handler, not the constructor, so arrays the caller assigns
            // after construction are still bound.
            this.xCheckInstallStatusEditorListView.DataContext = CheckInstallStatusEditor;
            this.xCheckInstallStatusAREffectListView.DataContext = CheckInstallStatusAREffect;
        }

        private void OnOKButtonClick(object sender, RoutedEventArgs e)
        {
            // On a dialog opened with ShowDialog, this closes it and makes ShowDialog return true.
            DialogResult = true;
        }
    }
}
