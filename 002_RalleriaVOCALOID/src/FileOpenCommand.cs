using System;
using System.IO;
using Microsoft.Win32;
using Ralleria.VOCALOID.Properties;

namespace Ralleria.VOCALOID {
    /// <summary>
    /// 「ファイル」 → 「開く」 メニューコマンド
    /// </summary>
    public class FileOpenCommand : DelegateCommand {

        public FileOpenCommand() {
            Set(ExecuteBody);
        }

        /// <summary>
        /// 開くファイルを尋ね、保存の確認のあと、開いているシーケンスを閉じてそのファイルを開きます。
        /// </summary>
        private void ExecuteBody(object? parameter) {
            var mainVM = MainVM;
            var docu = App.Shared?.Document;
            if (mainVM == null || docu == null) {
                return;
            }
            mainVM.ClearTemporarySettings();

            // Directory.Exists is false for null, so a document without a last directory opens the
            // dialog in My Documents.
            var lastDirectory = docu.LastDirectoryUri?.LocalPath;
            var dialog = new OpenFileDialog {
                Filter = Resources.FileDlg_Openable_Filter,
                InitialDirectory = Directory.Exists(lastDirectory) ? lastDirectory : Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
            };
            if (dialog.ShowDialog(mainVM.MainWindow) != true) {
                return;
            }
            // The file is chosen before the save question, so cancelling the file dialog leaves
            // the open sequence untouched and unasked.
            if (!mainVM.ConfirmSaveBeforeClose()) {
                return;
            }
            mainVM.Close();

            var app = App.Shared;
            if (app != null) {
                app.Document = new Document();
                // The file always loads into a fresh Document after Close; the previous one is not
                // reused.
                app.Document.Load(dialog.FileName);
            }
            mainVM.Refresh();
        }
    }
}
