namespace Ralleria.VOCALOID
{
    /// <summary>
    /// メインウィンドウが受け持つコマンドのうち、ダイアログを開くもの、操作を記録するもの。
    /// </summary>
    public partial class MainViewModel
    {
        /// <summary>
        /// These are static, so every MainViewModel shares one instance of each command, built when
        /// the type is initialized.
        /// </summary>
        public static DelegateCommand AudioMixdownCommand { get; private set; } = new AudioMixdownCommand();
        public static DelegateCommand ProjectSettingCommand { get; private set; } = new ProjectSettingCommand();
        public static DelegateCommand PreferencesCommand { get; private set; } = new PreferencesCommand();
        public static DelegateCommand ShowAboutCommand { get; private set; } = new ShowAboutCommand();
        public static DelegateCommand ShowVoiceBanksVersionCommand { get; private set; } = new ShowVoiceBanksVersionCommand();
        public static DelegateCommand ShowCheckInstallStatusCommand { get; private set; } = new ShowCheckInstallStatusCommand();
        public static DelegateCommand OpenNewsCommand { get; private set; } = new OpenNewsCommand();
        public static DelegateCommand PartAudioMixdownCommand { get; private set; } = new PartAudioMixdownCommand();
        /// <summary>
        /// The four bar-move commands differ only in direction (the bool) and Amount; the Quadruple
        /// pair are the fast variants.
        /// </summary>
        public static DelegateCommand RewindByBarCommand { get; private set; } = new MoveSongPositionByBarCommand(false, MoveSongPositionByBarCommand.Amount.Single);
        public static DelegateCommand ForwardByBarCommand { get; private set; } = new MoveSongPositionByBarCommand(true, MoveSongPositionByBarCommand.Amount.Single);
        public static DelegateCommand FastRewindByBarCommand { get; private set; } = new MoveSongPositionByBarCommand(false, MoveSongPositionByBarCommand.Amount.Quadruple);
        public static DelegateCommand FastForwardByBarCommand { get; private set; } = new MoveSongPositionByBarCommand(true, MoveSongPositionByBarCommand.Amount.Quadruple);
        public static DelegateCommand ToggleGlobalMuteCommand { get; private set; } = new ToggleGlobalMuteCommand();
        public static DelegateCommand ToggleGlobalSoloCommand { get; private set; } = new ToggleGlobalSoloCommand();
    }
}
