using System.Globalization;
using System.Windows;

namespace Ralleria.VOCALOID.MusicalEditor
{
    /// <summary>
    /// 選択したノートにまとめて入れる歌詞を入力するダイアログです。
    /// 呼び出し側が DataContext にミュージカルエディタの ViewModel を、Lyrics に今の歌詞を渡します。
    /// </summary>
    public partial class InsertLyricsDlg : ModalDialogBase
    {
        public InsertLyricsDlg()
        {
            InitializeComponent();
            this.xLyricsTextBox.MaxLength = Design.Sequence.maxInsertLyricsTextLength;
        }

        /// <summary>
        /// 入力欄の歌詞
        /// </summary>
        public string Lyrics
        {
            get => this.xLyricsTextBox.Text;
            set => this.xLyricsTextBox.Text = value;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // The count is of the notes the lyrics will be spread over.
            int count = (this.DataContext as MusicalEditorViewModel)?.ActivePart?.StraightSelectedNote?.Count ?? 0;
            this.xNumNoteText.Text = count.ToString(CultureInfo.CurrentCulture);
            this.xLyricsTextBox.Focus();
        }

        private void OnOkButtonClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
