using System.Windows;

namespace Ralleria.VOCALOID {
    /// <summary>
    /// ダイアログベースクラス。
    /// </summary>
    public class DialogBase : System.Windows.Window {
        /// <summary>
        /// Escキーを処理するためにPreviewKeyDownイベントを登録する。
        /// </summary>
        public DialogBase() {
            // Preview runs in the tunnelling phase, so Escape closes the dialog even when a
            // focused child control would handle the key itself.
            this.PreviewKeyDown += this.OnPreviewKeyDown;
        }

        /// <summary>
        /// preview key downイベント。
        /// </summary>
        /// <param name="sender">送信者。</param>
        /// <param name="e">キーボードイベントのパラメータ。</param>
        private void OnPreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e) {
            if (e.Key == System.Windows.Input.Key.Escape) {
                // Escape closes the dialog without setting DialogResult.
                this.Close();
            }
        }
    }
}
