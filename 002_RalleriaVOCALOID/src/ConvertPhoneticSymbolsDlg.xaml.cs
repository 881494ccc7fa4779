/*
 * Modal dialog for picking a language ID from a supplied list: the caller fills LangIDs and reads
 * SelectedLangID once the dialog result is true.
 */
using System.Collections.Generic;
using System.Windows;

namespace Ralleria.VOCALOID
{
    public partial class ConvertPhoneticSymbolsDlg : ModalDialogBase
    {
        /// <summary>
        /// The combo box shows each ID by its language name.
        /// </summary>
        public static readonly DependencyProperty LangIDsProperty =
            DependencyProperty.Register(nameof(LangIDs), typeof(List<int>), typeof(ConvertPhoneticSymbolsDlg));

        public List<int> LangIDs
        {
            get { return (List<int>) GetValue(LangIDsProperty); }
            set { SetValue(LangIDsProperty, value); }
        }

        /// <summary>
        /// Registered without metadata, so the value is 0 until a binding or the caller sets it.
        /// </summary>
        public static readonly DependencyProperty SelectedLangIDProperty =
            DependencyProperty.Register(nameof(SelectedLangID), typeof(int), typeof(ConvertPhoneticSymbolsDlg));

        public int SelectedLangID
        {
            get { return (int) GetValue(SelectedLangIDProperty); }
            set { SetValue(SelectedLangIDProperty, value); }
        }

        public ConvertPhoneticSymbolsDlg()
        {
            this.InitializeComponent();
        }

        private void OnClickOkButton(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window shown with ShowDialog and hands true back to
            // the caller.
            this.DialogResult = true;
        }

        private void OnClickCancelButton(object sender, RoutedEventArgs e)
        {
            // Lets the caller tell a cancelled choice from a confirmed one.
            this.DialogResult = false;
        }
    }
}
