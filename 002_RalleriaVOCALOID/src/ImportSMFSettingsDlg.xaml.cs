/*
 * A modal settings dialog for importing an SMF file: through dependency properties it exposes
 * whether tempo and time signatures are imported, an encoding chosen from a UTF-8/Shift-JIS list,
 * and a track type. When the window loads, OnLoaded fills the track-type combo box with the types
 * whose bank-select lists from App.DatabaseManager are non-empty. It narrows that choice when
 * IsTrackTypeLocked is set and preselects DefaultTrackType where possible. OK and Cancel set
 * DialogResult, and the caller then reads the chosen values from the public properties.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace Ralleria.VOCALOID
{
    /// <summary>
    /// ImportSMFSettingDlg.xaml の相互作用ロジック
    /// </summary>
    public partial class ImportSMFSettingsDlg : DialogBase
    {
        // テンポ情報／拍子情報の取り込みを行うか
        public static readonly DependencyProperty ShouldImportTempoAndTimeSigProperty = DependencyProperty.Register(
            nameof(ShouldImportTempoAndTimeSig), typeof(bool), typeof(ImportSMFSettingsDlg), new PropertyMetadata(true));

        // エンコードのリスト
        public static readonly DependencyProperty EncodingsProperty = DependencyProperty.Register(
            nameof(Encodings), typeof(List<CodePage>), typeof(ImportSMFSettingsDlg), new PropertyMetadata(
            new List<CodePage> { CodePage.Utf8, CodePage.ShiftJis }));

        // 選択されたエンコード
        public static readonly DependencyProperty SelectedEncodingProperty = DependencyProperty.Register(
            nameof(SelectedEncoding), typeof(CodePage), typeof(ImportSMFSettingsDlg));
        // 追加するトラックタイプのリスト
        public static readonly DependencyProperty TrackTypeProperty = DependencyProperty.Register(
            nameof(TrackType), typeof(List<MidiImportTrackType>), typeof(ImportSMFSettingsDlg), new PropertyMetadata(
            new List<MidiImportTrackType>()));
        // 選択された追加するトラックタイプ
        public static readonly DependencyProperty SelectedTrackTypeProperty = DependencyProperty.Register(
            nameof(SelectedTrackType), typeof(MidiImportTrackType), typeof(ImportSMFSettingsDlg));


        /// <summary>
        /// テンポ情報／拍子情報を取り込むかどうか
        /// (外部からこのパラメータを利用する)
        /// </summary>
        public bool ShouldImportTempoAndTimeSig
        {
            get { return (bool)GetValue(ShouldImportTempoAndTimeSigProperty); }
            set { SetValue(ShouldImportTempoAndTimeSigProperty, value); }
        }

        /// <summary>
        /// 選択可能リストのエンコード
        /// (外部からこのパラメータを利用する)
        /// </summary>
        public List<CodePage> Encodings
        {
            // The default list is created once, at registration, and is the shared default value
            // for every instance of this dialog.
            get { return (List<CodePage>)GetValue(EncodingsProperty); }
            private set { SetValue(EncodingsProperty, value); }
        }

        /// <summary>
        /// 選択中のエンコード
        /// (外部からこのパラメータを利用する)
        /// </summary>
        public CodePage SelectedEncoding
        {
            // The registration gives no default, so until something sets it this returns the
            // default value of the CodePage type.
            get { return (CodePage)GetValue(SelectedEncodingProperty); }
            set { SetValue(SelectedEncodingProperty, value); }
        }

        /// <summary>
        /// 選択可能リストのプレーヤー
        /// (外部からこのパラメータを利用する)
        /// </summary>
        public List<MidiImportTrackType> TrackType
        {
            // Starts as a shared empty list; OnLoaded adds track types to the combo box's own
            // Items, not to this list.
            get { return (List<MidiImportTrackType>)GetValue(TrackTypeProperty); }
            private set { SetValue(TrackTypeProperty, value); }
        }

        /// <summary>
        /// 選択中のプレーヤー
        /// (外部からこのパラメータを利用する)
        /// </summary>
        public MidiImportTrackType SelectedTrackType
        {
            // Assigned by OnLoaded; when no track type can be offered, it keeps the type's default
            // value.
            get { return (MidiImportTrackType)GetValue(SelectedTrackTypeProperty); }
            private set { SetValue(SelectedTrackTypeProperty, value); }
        }

        /// <summary>
        /// プレーヤー選択変更可否フラグ
        /// (外部からこのパラメータを利用する)
        /// </summary>
        public bool IsTrackTypeLocked { get; set; }

        /// <summary>
        /// Read in OnLoaded to filter and preselect the track type, so it and IsTrackTypeLocked
        /// must be set before the dialog loads.
        /// </summary>
        public MidiImportTrackType DefaultTrackType { get; set; }

        public ImportSMFSettingsDlg() : base()
        {
            InitializeComponent();
        }

        /// <summary>
        /// ウィンドウの初期化終了時
        /// </summary>
        /// <param name="sender">イベント発行元</param>
        /// <param name="e">イベント引数</param>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            var databaseManager = App.DatabaseManager;
            // Without a database manager the combo box stays empty but enabled, and no track type
            // is selected.
            if (databaseManager is null)
            {
                return;
            }

            // A track type is offered only when its bank-select list from the database manager has
            // at least one entry.
            var isAiAvailable = databaseManager.GetAvailableAiBankSelectList().Count > 0;
            var isVocaloidAvailable = databaseManager.GetAvailableBankSelectList().Count > 0;

            // Locked: at most the default type is added, and nothing when its bank list is empty
            // or it is neither AI nor VOCALOID.
            if (IsTrackTypeLocked)
            {
                if (DefaultTrackType == MidiImportTrackType.AI && isAiAvailable)
                {
                    xTrackTypeComboBox.Items.Add(MidiImportTrackType.AI);
                }
                else if (DefaultTrackType == MidiImportTrackType.VOCALOID && isVocaloidAvailable)
                {
                    xTrackTypeComboBox.Items.Add(MidiImportTrackType.VOCALOID);
                }
            }
            else
            {
                // Unlocked: AI is added before VOCALOID, so AI becomes the fallback selection when
                // the default is not offered.
                if (isAiAvailable)
                {
                    xTrackTypeComboBox.Items.Add(MidiImportTrackType.AI);
                }

                if (isVocaloidAvailable)
                {
                    xTrackTypeComboBox.Items.Add(MidiImportTrackType.VOCALOID);
                }
            }

            // Example: unlocked, default VOCALOID, and only AI banks present gives items [AI], so
            // AI is selected; locked with the same inputs gives no items.
            if (xTrackTypeComboBox.Items.Contains(DefaultTrackType))
            {
                SelectedTrackType = DefaultTrackType;
            }
            else if (xTrackTypeComboBox.Items.Count > 0)
            {
                SelectedTrackType = (MidiImportTrackType)xTrackTypeComboBox.Items[0];
            }
            else
            {
                // With nothing to choose, the combo box is disabled and SelectedTrackType keeps
                // its earlier value.
                xTrackTypeComboBox.IsEnabled = false;
            }
        }

        /// <summary>
        /// OKボタン押下時
        /// </summary>
        /// <param name="sender">イベント発行元</param>
        /// <param name="e">イベント引数</param>
        private void OnClickOkButton(object sender, RoutedEventArgs e)
        {
            // Closes the modal dialog as accepted; the caller then reads the chosen settings from
            // the public properties.
            DialogResult = true;
        }

        /// <summary>
        /// キャンセルボタン押下時
        /// </summary>
        /// <param name="sender">イベント発行元</param>
        /// <param name="e">イベント引数</param>
        private void OnClickCancelButton(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
