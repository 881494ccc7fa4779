/*
 * Dialog for renaming a shortcut key preset. It pre-fills a length-limited text box and focuses it
 * on load. OK and Cancel set DialogResult, and OK stays disabled while the text is blank.
 */
using System.Windows;
using System.Windows.Controls;

namespace Ralleria.VOCALOID
{
    /// <summary>
    /// ショートカットキープリセットのリネームを行うダイアログです。
    /// </summary>
    public partial class RenameShortcutKeyPresetFileDlg : DialogBase
    {
        public RenameShortcutKeyPresetFileDlg(string presetName)
        {
            InitializeComponent();

            xRenameTextBox.MaxLength = Design.Shortcut.maxPresetNameTextLength;
            // A null name becomes an empty box.
            xRenameTextBox.Text = presetName ?? string.Empty;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            xRenameTextBox.Focus();
        }

        private void OnClickOKButton(object sender, RoutedEventArgs e)
        {
            base.DialogResult = true;
        }

        private void OnClickCancelButton(object sender, RoutedEventArgs e)
        {
            base.DialogResult = false;
        }

        private void OnTextChangedRenameTextBox(object sender, TextChangedEventArgs e)
        {
            // Text that is only whitespace, such as "   ", counts as blank and disables OK.
            xOKButton.IsEnabled = ( ! string.IsNullOrWhiteSpace(xRenameTextBox.Text) );
        }
    }
}
