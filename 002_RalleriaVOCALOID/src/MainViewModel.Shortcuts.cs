namespace Ralleria.VOCALOID
{
    /// <summary>
    /// メインウィンドウが受け持つコマンドのうち、ショートカットキーのカスタマイズ。
    /// </summary>
    public partial class MainViewModel
    {
        /// <summary>
        /// One instance, created with the type and shared; the main window binds this same object
        /// to the library command.
        /// </summary>
        public static DelegateCommand CustomizeShortcutsCommand { get; private set; } = new CustomizeShortcutsCommand();
    }
}
