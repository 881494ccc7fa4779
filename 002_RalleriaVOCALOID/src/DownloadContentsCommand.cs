using Ralleria.VOCALOID.VSGKit;

namespace Ralleria.VOCALOID
{
    /// <summary>
    /// DownloadContents コマンドです。コンテンツの一覧を取得し、選んだものをインストールします。
    /// </summary>
    public class DownloadContentsCommand : DelegateCommand
    {
        /// <summary>
        /// コンストラクタです。
        /// </summary>
        public DownloadContentsCommand()
        {
            Set(ExecuteBody);
        }

        /// <summary>
        /// 実行本体です。
        /// </summary>
        private void ExecuteBody(
            object? parameter)
        {
            if (!(MainWindow is MainWindow mainWindow &&
                MainVM is MainViewModel mainVM))
                return;

            mainVM.ClearTemporarySettings();

            new VSGContentsManager().ExecuteContentsDownload(mainWindow);

            // 読み直した歌唱スキルをスタイルの区画の一覧にも渡す
            StyleVM?.ReloadStyleAndSingingSkill();
            mainVM.UpdateViewModel?.Invoke(UpdateViewModelKind.StyleAndSingingSkillChanged, null);
        }
    }
}
