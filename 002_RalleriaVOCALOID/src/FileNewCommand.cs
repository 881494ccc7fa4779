using System.Windows;

namespace Ralleria.VOCALOID {
    /// <summary>
    /// 「ファイル」 → 「新規プロジェクト」 メニューコマンド
    /// </summary>
    public class FileNewCommand : DelegateCommand {

        public FileNewCommand() {
            Set(ExecuteBody);
        }

        /// <summary>
        /// 保存の確認のあと、開いているシーケンスを閉じて白紙のシーケンスにします。
        /// </summary>
        private void ExecuteBody(object? parameter) {
            var mainVM = MainVM;
            if (mainVM == null) {
                return;
            }
            // Temporary tool and quantize changes are dropped first, even if the user then cancels
            // the save question.
            mainVM.ClearTemporarySettings();
            if (!mainVM.ConfirmSaveBeforeClose()) {
                return;
            }
            // The old sequence is closed before a new Document replaces it. Refresh runs even
            // without an App, rebinding whatever document is current.
            mainVM.Close();

            var app = App.Shared;
            if (app != null) {
                app.Document = new Document();
                app.Document.New();
            }
            mainVM.Refresh();
        }
    }
}
