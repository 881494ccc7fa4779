/*
 * Handles picking a file from the recent-files menu: the command parameter is the path to open. It
 * needs a current sequence, document and main view model, and stops quietly if any is missing. If
 * the sequence has unsaved changes, the user is asked first, and may save, discard or cancel. The
 * old sequence is then closed, a fresh Document is installed on App.Shared and loaded from the
 * path, and the view model is refreshed.
 */
using System.Windows;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID {
    /// <summary>
    /// 「ファイル」→「最近使ったファイル」 メニューコマンド
    /// </summary>
    public class FileOpenRecentCommand : DelegateCommand {

        /// <summary>
        /// 「ファイル」→「最近使ったファイル」 メニューコマンド のコンストラクタ
        /// </summary>
        public FileOpenRecentCommand() {
            Set(ExecuteBody);
        }

        /// <summary>
        /// 「ファイル」→「最近使ったファイル」 メニューコマンド のメイン処理
        /// </summary>
        /// <param name="parameter">開くファイルのパス</param>
        private void ExecuteBody(object? parameter) {
            // Only a string parameter is treated as a path. Any other value, or null, does
            // nothing.
            if (parameter is not string fileName) {
                return;
            }
            var vsmSequence = VSMSequence;
            if (vsmSequence == null) {
                return;
            }
            var docu = Document;
            if (docu == null) {
                return;
            }
            var mainVM = MainVM;
            if (mainVM == null) {
                return;
            }
            mainVM.ClearTemporarySettings();

            // 現在のシーケンスに保存の必要があるなら
            if (vsmSequence.IsDirty) {
                // "No" discards the changes. "Cancel" or a dismissed dialog (None) aborts. Any
                // other answer tries to save, and a failed save aborts without closing anything.
                switch (MessageBoxDeliverer.GeneralYesNoCancelQuestion(docu.SaveConfirmationMessage)) {
                case MessageBoxResult.No:
                    break;
                case MessageBoxResult.Cancel:
                case MessageBoxResult.None:
                    return;
                default:
                    if (!mainVM.Save()) {
                        return;
                    }
                    break;
                }
            }

            // Close runs only after the save question is settled, so an abort leaves the current
            // sequence open and untouched.
            mainVM.Close();

            var app = App.Shared;
            if (app != null) {
                app.Document = new Document();
                app.Document.Load(fileName);
            }
            // Refresh runs even when App.Shared is null and no new document was loaded.
            mainVM.Refresh();
        }
    }
}
