/*
 * A modal dialog with one setting, whether tempo and time-signature information is imported (true
 * by default), that closes with DialogResult true on OK or false on Cancel so the caller can read
 * the setting afterwards.
 */
using System.Windows;

// Import 対話ウィンドウ
namespace Ralleria.VOCALOID
{
    /// <summary>
    /// ImportSettingsDlg.xaml の相互作用ロジック
    /// </summary>
    public partial class ImportSettingsDlg : DialogBase
    {
        /// <summary>
        /// AIにテンポ情報／拍子情報を反映する値
        /// (外部からこのパラメータを利用する)
        /// </summary>
        public bool ShouldImportTempoAndTimeSig
        {
            get { return (bool)GetValue(ShouldImportTempoAndTimeSigProperty); }
            set { SetValue(ShouldImportTempoAndTimeSigProperty, value); }
        }

        /// <summary>
        /// Registered on this dialog type, apart from the like-named property of
        /// ImportSMFSettingsDlg, so each dialog keeps its own value.
        /// </summary>
        public static readonly DependencyProperty ShouldImportTempoAndTimeSigProperty = DependencyProperty.Register(
            nameof(ShouldImportTempoAndTimeSig), typeof(bool), typeof(ImportSettingsDlg), new PropertyMetadata(true));

        public ImportSettingsDlg() : base()
        {
            InitializeComponent();
        }

        /// <summary>
        /// OKボタン押下時
        /// </summary>
        /// <param name="sender">イベント発行元</param>
        /// <param name="e">イベント引数</param>
        private void OnClickOkButton(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        /// <summary>
        /// Cancel ボタン押下時
        /// </summary>
        /// <param name="sender">イベント発行元</param>
        /// <param name="e">イベント引数</param>
        private void OnClickCancelButton(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
