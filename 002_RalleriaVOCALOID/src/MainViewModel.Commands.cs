namespace Ralleria.VOCALOID
{
    /// <summary>
    /// メインウィンドウが受け持つコマンド (ファイル、再生、表示、ヘルプ)。
    /// </summary>
    public partial class MainViewModel
    {
        /// <summary>
        /// Commands look up MainVM when they run, not here, so creating them before any window
        /// exists is allowed.
        /// </summary>
        public static DelegateCommand FileNewCommand { get; private set; } = new FileNewCommand();
        public static DelegateCommand FileOpenCommand { get; private set; } = new FileOpenCommand();
        public static DelegateCommand FileOpenRecentCommand { get; private set; } = new FileOpenRecentCommand();
        public static DelegateCommand FileSaveCommand { get; private set; } = new FileSaveCommand();
        public static DelegateCommand FileSaveAsCommand { get; private set; } = new FileSaveAsCommand();
        public static DelegateCommand FileRevertCommand { get; private set; } = new FileRevertCommand();
        public static DelegateCommand ImportTempoAndTimeSigCommand { get; private set; } = new ImportTempoAndTimeSigCommand();
        public static DelegateCommand AppExitCommand { get; private set; } = new AppExitCommand();
        public static DelegateCommand ToggleAudioPlayCommand { get; private set; } = new ToggleAudioPlayCommand();
        public static DelegateCommand ToggleAutoScrollCommand { get; private set; } = new ToggleAutoScrollCommand();
        public static DelegateCommand BeginEditSongPositionCommand { get; private set; } = new BeginEditSongPositionCommand();
        /// <summary>
        /// Bindings use these property names (SetStartMarkerCommand), not the class names behind
        /// them.
        /// </summary>
        public static DelegateCommand SetStartMarkerCommand { get; private set; } = new MoveStartMarkerCommand();
        public static DelegateCommand SetEndMarkerCommand { get; private set; } = new MoveEndMarkerCommand();
        public static DelegateCommand ToggleLowerZoneCommand { get; private set; } = new ToggleLowerZoneCommand();
        public static DelegateCommand OpenManualCommand { get; private set; } = new OpenManualCommand();
        public static DelegateCommand OpenTutorialCommand { get; private set; } = new OpenTutorialCommand();
        public static DelegateCommand OpenOfficialSiteCommand { get; private set; } = new OpenOfficialSiteCommand();
    }
}
