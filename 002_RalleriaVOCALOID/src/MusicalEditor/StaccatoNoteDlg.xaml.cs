/*
 * Dialog for choosing a staccato strength. The constructor selects the combo-box entry that
 * matches the saved setting, and OK saves the selected strength back to UserSettings.
 */
using System;
using System.Windows;

namespace Ralleria.VOCALOID.MusicalEditor
{
    // Classes --------------------------------------------------------------------------------

    /// <summary>
    /// スタッカート付加ダイアログ
    /// </summary>
    public partial class StaccatoNoteDlg : ModalDialogBase
    {
        // Definition variables -------------------------------

        private const StaccatoInfo.Type StaccatoTypeDef = StaccatoInfo.Type.Medium;

        /// <summary>
        /// Index 1 corresponds to Medium in both SelectedType and GetIndex.
        /// </summary>
        private const int StaccatoIndexDef = 1;

        // Definition properties -------------------------------

        /// <summary>
        /// 長さの大きさリスト
        /// </summary>
        public StaccatoInfo.Type SelectedType => xComboBoxType.SelectedIndex switch
        {
            2 => StaccatoInfo.Type.Weak,
            1 => StaccatoInfo.Type.Medium,
            0 => StaccatoInfo.Type.Strong,
            _ => StaccatoInfo.Type.Medium
        };

        /// <summary>
        /// Inverse of SelectedType, with Strong at 0, Medium at 1 and Weak at 2. Any other type
        /// maps to 1, and any index outside 0–2, such as -1 for no selection, reads back as Medium.
        /// </summary>
        static int GetIndex(StaccatoInfo.Type type)
        {
            return type switch
            {
                StaccatoInfo.Type.Weak => 2,
                StaccatoInfo.Type.Medium => 1,
                StaccatoInfo.Type.Strong => 0,
                _ => 1
            };
        }

        // Public Methods  -------------------------------------

        public StaccatoNoteDlg()
        {
            InitializeComponent();
            xComboBoxType.SelectedIndex = GetIndex(UserSettings.Instance.MusicalStaccatoNote);
        }

        void OnOkButtonClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            UserSettings.Instance.RegisterMusicalStaccatoNote(SelectedType);
        }

        void OnCancelButtonClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
