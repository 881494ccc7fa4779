namespace Ralleria.VOCALOID
{
    /// <summary>
    /// メインウィンドウが受け持つコマンド (ファイル、表示、再生位置、ヘルプ ...)。
    /// </summary>
    public partial class MainViewModel
    {
        public static DelegateCommand FileNewCommand { get; private set; } = new FileNewCommand();
        public static DelegateCommand FileOpenCommand { get; private set; } = new FileOpenCommand();
        public static DelegateCommand FileOpenRecentCommand { get; private set; } = new FileOpenRecentCommand();
        public static DelegateCommand FileSaveCommand { get; private set; } = new FileSaveCommand();
        public static DelegateCommand FileSaveAsCommand { get; private set; } = new FileSaveAsCommand();
        public static DelegateCommand FileRevertCommand { get; private set; } = new FileRevertCommand();
        public static DelegateCommand ImportTempoAndTimeSigCommand { get; private set; } = new ImportTempoAndTimeSigCommand();
        public static DelegateCommand ProjectSettingCommand { get; private set; } = new ProjectSettingCommand();
        public static DelegateCommand AppExitCommand { get; private set; } = new AppExitCommand();
        public static DelegateCommand PartAudioMixdownCommand { get; private set; } = new PartAudioMixdownCommand();
        public static DelegateCommand NormalizeWaveCommand { get; private set; } = new NormalizeWaveCommand();
        public static DelegateCommand ToggleAudioPlayCommand { get; private set; } = new ToggleAudioPlayCommand();
        public static DelegateCommand ToggleAutoScrollCommand { get; private set; } = new ToggleAutoScrollCommand();
        public static DelegateCommand SetStartMarkerCommand { get; private set; } = new MoveStartMarkerCommand();
        public static DelegateCommand SetEndMarkerCommand { get; private set; } = new MoveEndMarkerCommand();
        public static DelegateCommand RewindByBarCommand { get; private set; } = new MoveSongPositionByBarCommand(false, MoveSongPositionByBarCommand.Amount.Single);
        public static DelegateCommand ForwardByBarCommand { get; private set; } = new MoveSongPositionByBarCommand(true, MoveSongPositionByBarCommand.Amount.Single);
        public static DelegateCommand FastRewindByBarCommand { get; private set; } = new MoveSongPositionByBarCommand(false, MoveSongPositionByBarCommand.Amount.Quadruple);
        public static DelegateCommand FastForwardByBarCommand { get; private set; } = new MoveSongPositionByBarCommand(true, MoveSongPositionByBarCommand.Amount.Quadruple);
        public static DelegateCommand ToggleLowerZoneCommand { get; private set; } = new ToggleLowerZoneCommand();
        public static DelegateCommand ToggleControlParameterAreaCommand { get; private set; } = new ToggleControlParameterAreaCommand();
        public static DelegateCommand ToggleMuteCommand { get; private set; } = new ToggleMuteCommand();
        public static DelegateCommand ToggleSoloCommand { get; private set; } = new ToggleSoloCommand();
        public static DelegateCommand ToggleGlobalMuteCommand { get; private set; } = new ToggleGlobalMuteCommand();
        public static DelegateCommand ToggleGlobalSoloCommand { get; private set; } = new ToggleGlobalSoloCommand();
        public static DelegateCommand ZoomInHorizontallyCommand { get; private set; } = new ZoomInHorizontallyCommand();
        public static DelegateCommand ZoomOutHorizontallyCommand { get; private set; } = new ZoomOutHorizontallyCommand();
        public static DelegateCommand ZoomInVerticallyCommand { get; private set; } = new ZoomInVerticallyCommand();
        public static DelegateCommand ZoomOutVerticallyCommand { get; private set; } = new ZoomOutVerticallyCommand();
        public static DelegateCommand PreferencesCommand { get; private set; } = new PreferencesCommand();
        public static DelegateCommand ShowAboutCommand { get; private set; } = new ShowAboutCommand();
        public static DelegateCommand OpenManualCommand { get; private set; } = new OpenManualCommand();
        public static DelegateCommand OpenTutorialCommand { get; private set; } = new OpenTutorialCommand();
        public static DelegateCommand OpenNewsCommand { get; private set; } = new OpenNewsCommand();
        public static DelegateCommand OpenOfficialSiteCommand { get; private set; } = new OpenOfficialSiteCommand();
        public static DelegateCommand ShowVoiceBanksVersionCommand { get; private set; } = new ShowVoiceBanksVersionCommand();
    }
}
