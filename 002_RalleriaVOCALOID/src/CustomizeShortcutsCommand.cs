namespace Ralleria.VOCALOID
{
    /// <summary>
    /// 設定>ショートカットキーのカスタマイズコマンド
    /// ダイアログで選んだプリセットを、実行中のキー入力に使うプリセットにする
    /// </summary>
    public class CustomizeShortcutsCommand : DelegateCommand
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public CustomizeShortcutsCommand()
        {
            Set(ExecuteBody);
        }

        /// <summary>
        /// 本体処理
        /// </summary>
        private void ExecuteBody(object? parameter)
        {
            if (!(MainWindow is MainWindow mainWindow))
                return;

            var dlg = new CustomizeShortcutsDlg()
            {
                Owner = mainWindow,
            };
            dlg.ShowDialog();

            // On closing, the dialog saved the edited preset or put it back, so its nominee is the
            // preset as stored; with no preset chosen the current one stays.
            var nominee = dlg.NomineeShortcutManager;
            if (nominee != null && !string.IsNullOrEmpty(nominee.PresetID))
            {
                App.CurrentShortcutManager = nominee.Clone();
                UserSettings.Instance.RegisterShortcutKeysPresetID(nominee.PresetID);
            }
        }
    }
}
