namespace Ralleria.VOCALOID {
    /// <summary>
    /// 「ファイル」 → 「名前をつけて保存」 メニューコマンド
    /// </summary>
    public class FileSaveAsCommand : DelegateCommand {

        /// <summary>
        /// 「ファイル」 → 「名前をつけて保存」 メニューコマンド のコンストラクタ
        /// </summary>
        public FileSaveAsCommand() {
            Set(CanExecuteBody, ExecuteBody);
        }

        /// <summary>
        /// 現在のシーケンスがあるか
        /// </summary>
        /// <returns>CanExecuteBodyテストに対する結果</returns>
        private bool CanExecuteBody(object? parameter) {
            // Available whenever a sequence exists, including one that may not be overwritten in
            // place.
            return VSMSequence != null;
        }

        /// <summary>
        /// 「ファイル」 → 「名前をつけて保存」 メニューコマンド のメイン処理
        /// </summary>
        private void ExecuteBody(object? parameter) {
            var mainVM = MainVM;
            if (mainVM == null) {
                return;
            }
            mainVM.ClearTemporarySettings();
            // The sequence name is refreshed only when the save succeeds, since a cancelled dialog
            // leaves the file name unchanged.
            if (mainVM.SaveAs()) {
                mainVM.UpdateSequenceName();
            }
        }
    }
}
