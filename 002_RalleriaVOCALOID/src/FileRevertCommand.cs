/*
 * Reloads the current document from its file on disk and discards in-memory edits. It asks only
 * for OK/Cancel and does not check IsDirty. The menu item is enabled only while the document's
 * local path names an existing file. After confirmation, it follows the same close, new Document,
 * Load and Refresh sequence as opening a recent file.
 */
using System.IO;
using System.Windows;
using Ralleria.VOCALOID.Properties;

namespace Ralleria.VOCALOID {
    /// <summary>
    /// 「ファイル」→「元に戻す」 メニューコマンド
    /// </summary>
    public class FileRevertCommand : DelegateCommand {

        /// <summary>
        /// 「ファイル」→「元に戻す」 メニューコマンド のコンストラクタ
        /// </summary>
        public FileRevertCommand() {
            Set(CanExecuteBody, ExecuteBody);
        }

        /// <summary>
        /// Documentを取得できているならそのファイルが存在する状態か
        /// </summary>
        /// <returns>CanExecuteBodyテストに対する結果</returns>
        private bool CanExecuteBody(object? parameter) {
            // File.Exists returns false for a null path, so a missing Document or DocumentUri
            // disables the command.
            return File.Exists(Document?.DocumentUri?.LocalPath);
        }

        /// <summary>
        /// 「ファイル」→「元に戻す」 メニューコマンド のメイン処理
        /// </summary>
        private void ExecuteBody(object? parameter) {
            var docu = Document;
            if (docu == null) {
                return;
            }
            var mainVM = MainVM;
            if (mainVM == null) {
                return;
            }
            string filename;
            if (docu.DocumentUri?.LocalPath is string s) {
                filename = s;
            } else {
                return;
            }
            // The existence check is repeated here because the file may be deleted between the
            // CanExecute test and execution.
            if (!File.Exists(filename)) {
                return;
            }
            mainVM.ClearTemporarySettings();

            var result = MessageBoxDeliverer.GeneralOKQuestion(Resources.MsgBox_Revert_Confirm);
            // None and Cancel abort. Any other result, such as OK, proceeds with the revert.
            if (result is MessageBoxResult.None or MessageBoxResult.Cancel) {
                return;
            }

            mainVM.Close();

            var app = App.Shared;
            if (app != null) {
                app.Document = new Document();
                app.Document.Load(filename);
            }
            mainVM.Refresh();
        }
    }
}
