/*
 * A modal dialog that receives a list of file paths in its constructor, stores it in a dependency
 * property for display, and closes with a true result when OK is clicked.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace Ralleria.VOCALOID
{
    /// <summary>
    /// 見つからないWAVファイル一覧ウィンドウクラス
    /// (ユーザープロジェクトデータのプロパティダイアログで使用)
    /// </summary>
    public partial class NotFoundAudioFilesDlg : DialogBase
    {
        public static readonly DependencyProperty WavFileNameListProperty = DependencyProperty.Register(
            nameof(WavFileNameList), typeof(List<string>), typeof(NotFoundAudioFilesDlg), new PropertyMetadata(new List<string>()));

        /// <summary>
        /// 見つからないWAVファイルパスのリスト
        /// (外部からこのパラメータを利用する)
        /// </summary>
        public List<string> WavFileNameList
        {
            get { return (List<string>)GetValue(WavFileNameListProperty); }
            private set { SetValue(WavFileNameListProperty, value); }
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public NotFoundAudioFilesDlg(List<string> wavFileNames)
        {
            // A null list is rejected with ArgumentException before the markup is loaded, so no
            // window content is built for it.
            if (wavFileNames == null)
            {
                throw new ArgumentException("引数がnull");
            }
            InitializeComponent();
            // The caller's list is stored by reference and replaces the shared empty default, so
            // the caller's later changes to it show through this property.
            WavFileNameList = wavFileNames;
            Icon = Assets.Icon;
        }

        /// <summary>
        /// OKボタン押下時
        /// </summary>
        /// <param name="sender">イベント発行元</param>
        /// <param name="e">イベント引数</param>
        private void OnClickOKButton(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
