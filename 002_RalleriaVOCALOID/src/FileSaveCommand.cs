using Ralleria.VOCALOID.Properties;

namespace Ralleria.VOCALOID {
    /// <summary>
    /// 「ファイル」 → 「保存」 メニューコマンド
    /// </summary>
    public class FileSaveCommand : DelegateCommand {

        /// <summary>
        /// 「ファイル」 → 「保存」 メニューコマンド のコンストラクタ
        /// </summary>
        public FileSaveCommand() {
            Set(CanExecuteBody, ExecuteBody);
        }

        /// <summary>
        /// シーケンスが存在し、Overwritable プロパティが真か
        /// </summary>
        /// <returns>CanExecuteBodyテストに対する結果</returns>
        private bool CanExecuteBody(object? parameter) {
            // Both the document's sequence must allow overwriting and a current sequence must
            // exist; a missing document counts as false.
            return (App.Shared?.Document?.Sequence?.Overwritable ?? false) && VSMSequence != null;
        }

        /// <summary>
        /// 「ファイル」 → 「保存」 メニューコマンド のメイン処理
        /// </summary>
        private void ExecuteBody(object? parameter) {
            var mainVM = MainVM;
            if (mainVM == null) {
                return;
            }
            mainVM.ClearTemporarySettings();
            // The displayed name is updated only after a successful save.
            if (mainVM.Save()) {
                mainVM.UpdateSequenceName();
            }
        }
    }
}
