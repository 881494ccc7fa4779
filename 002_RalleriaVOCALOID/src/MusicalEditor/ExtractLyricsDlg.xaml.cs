using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;

namespace Ralleria.VOCALOID.MusicalEditor
{
    public partial class ExtractLyricsDlg : ModalDialogBase
    {
        public ExtractLyricsDlg(string lyrics = "")
        {
            InitializeComponent();

            xLyricTextBox.Text = lyrics;

            // The text box is filled first, so the lyrics are shown even when the clipboard copy
            // fails.
            try
            {
                // 文字化けしないように変換して格納
                byte[] byteArraySB = Encoding.UTF8.GetBytes(lyrics);
                Clipboard.SetText(Encoding.UTF8.GetString(byteArraySB));
            }
            catch (ArgumentException)
            {
                // Set, WriteText, SetTextで、渡す歌詞文字列によっては、Clipboardの操作に失敗して原因不明のArgumentExceptionが発生する。
                // TextBoxは表示できているので、ArgumentExceptionを発生したら、Copy処理はスキップとする。
                return;
            }
            catch (COMException)
            {
                // Another process holding the clipboard open makes the copy fail; the lyrics are
                // still shown in the text box.
            }
        }

        private void OnOkButtonClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
