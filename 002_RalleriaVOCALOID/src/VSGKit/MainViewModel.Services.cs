namespace Ralleria.VOCALOID
{
    /// <summary>
    /// メインウィンドウが受け持つコマンドのうち、アップデートの確認とコンテンツのダウンロード。
    /// </summary>
    public partial class MainViewModel
    {
        /// <summary>
        /// This is static, so every binding shares the one command instance created when the type
        /// is first used.
        /// </summary>
        public static DelegateCommand CheckUpdateCommand { get; private set; } = new CheckUpdateCommand();
        public static DelegateCommand DownloadContentsCommand { get; private set; } = new DownloadContentsCommand();
    }
}
