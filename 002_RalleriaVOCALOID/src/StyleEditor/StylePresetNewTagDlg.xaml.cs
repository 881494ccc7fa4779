/*
 * Modal dialog that asks for a new tag name. OK accepts the text only if it is non-empty and does
 * not begin with a half-width or full-width space; it then stores the text in NewTagName and sets
 * DialogResult to true. Otherwise a message box appears and the dialog stays open. Callers read
 * NewTagName after ShowDialog returns true.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Ralleria.VOCALOID.StyleEditor
{
    /// <summary>
    /// StylePresetNewTagDlg.xaml の相互作用ロジック
    /// </summary>
    public partial class StylePresetNewTagDlg : ModalDialogBase
    {
        public string NewTagName { get; set; } = string.Empty;

        public StylePresetNewTagDlg()
        {
            InitializeComponent();
            xNewTagTextBox.MaxLength = Ralleria.VOCALOID.Design.Sequence.maxStyleTagTextLength;
            base.Icon = Assets.Icon;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            this.xNewTagTextBox.Focus();
        }

        private void OnClickedAddNewTagOKButton(object sender, RoutedEventArgs e)
        {
            if (String.IsNullOrEmpty(this.xNewTagTextBox?.Text))
            {
                MessageBoxDeliverer.GeneralInformation(this, Properties.Resources.MsgBox_Name_Null);
                return;
            }
            if (this.xNewTagTextBox.Text.StartsWith(" ", StringComparison.InvariantCulture) ||
                this.xNewTagTextBox.Text.StartsWith("　", StringComparison.InvariantCulture))
            {
                MessageBoxDeliverer.GeneralInformation(this, Properties.Resources.MsgBox_Name_Invalid);
                return;
            }
            // NewTagName stays empty unless this line is reached.
            NewTagName = this.xNewTagTextBox.Text;
            DialogResult = true;
        }
    }
}
