namespace Ralleria.VOCALOID
{
    /// <summary>
    /// メインウィンドウが受け持つコマンドのうち、エディタやミキサーに働くもの。
    /// </summary>
    public partial class MainViewModel
    {
        /// <summary>
        /// C# leaves the order of static initializers across partial declarations of one class
        /// unspecified, so none of these may rely on another being built first.
        /// </summary>
        public static DelegateCommand NormalizeWaveCommand { get; private set; } = new NormalizeWaveCommand();
        public static DelegateCommand ToggleControlParameterAreaCommand { get; private set; } = new ToggleControlParameterAreaCommand();
        public static DelegateCommand ToggleMuteCommand { get; private set; } = new ToggleMuteCommand();
        public static DelegateCommand ToggleSoloCommand { get; private set; } = new ToggleSoloCommand();
        public static DelegateCommand ZoomInHorizontallyCommand { get; private set; } = new ZoomInHorizontallyCommand();
        public static DelegateCommand ZoomOutHorizontallyCommand { get; private set; } = new ZoomOutHorizontallyCommand();
        public static DelegateCommand ZoomInVerticallyCommand { get; private set; } = new ZoomInVerticallyCommand();
        public static DelegateCommand ZoomOutVerticallyCommand { get; private set; } = new ZoomOutVerticallyCommand();
    }
}
