namespace Ralleria.VOCALOID
{
    /// <summary>
    /// ツールバー (ツール、クオンタイズ、再生、位置表示、区画の表示切り替え)。
    /// </summary>
    public partial class MainWindow
    {
        /// <summary>
        /// ツールバー
        /// </summary>
        public TrackToolbarView xToolbar { get; private set; }

        partial void CreateToolbar()
        {
            // xToolbar stays null until this runs, which is why OnZonesChanged checks it.
            xToolbar = new TrackToolbarView();
            xToolbarHost.Content = xToolbar;
        }
    }
}
