using System.Windows.Input;

namespace Ralleria.VOCALOID
{
    /// <summary>
    /// メインウィンドウが受け持つコマンドを CommandLibrary のコマンドに結び付けます。
    /// 区画が受け持つコマンドは、それぞれの区画が結び付けます。
    /// </summary>
    public partial class MainWindow
    {
        partial void BindCommands()
        {
            var commandLibrary = CommandLibrary.Instance;
            (RoutedUICommand, DelegateCommand)[] commands =
            [
                (CommandLibrary.FileNewCommand, MainViewModel.FileNewCommand),
                (CommandLibrary.FileOpenCommand, MainViewModel.FileOpenCommand),
                (CommandLibrary.FileOpenRecentCommand, MainViewModel.FileOpenRecentCommand),
                (CommandLibrary.FileSaveCommand, MainViewModel.FileSaveCommand),
                (CommandLibrary.FileSaveAsCommand, MainViewModel.FileSaveAsCommand),
                (CommandLibrary.FileRevertCommand, MainViewModel.FileRevertCommand),
                (CommandLibrary.ImportTempoAndTimeSigCommand, MainViewModel.ImportTempoAndTimeSigCommand),
                (CommandLibrary.ProjectSettingCommand, MainViewModel.ProjectSettingCommand),
                (CommandLibrary.AppExitCommand, MainViewModel.AppExitCommand),
                (CommandLibrary.ToggleAudioPlayCommand, MainViewModel.ToggleAudioPlayCommand),
                (CommandLibrary.ToggleAutoScrollCommand, MainViewModel.ToggleAutoScrollCommand),
                (CommandLibrary.SetStartMarkerCommand, MainViewModel.SetStartMarkerCommand),
                (CommandLibrary.SetEndMarkerCommand, MainViewModel.SetEndMarkerCommand),
                (CommandLibrary.RewindByBarCommand, MainViewModel.RewindByBarCommand),
                (CommandLibrary.ForwardByBarCommand, MainViewModel.ForwardByBarCommand),
                (CommandLibrary.FastRewindByBarCommand, MainViewModel.FastRewindByBarCommand),
                (CommandLibrary.FastForwardByBarCommand, MainViewModel.FastForwardByBarCommand),
                (CommandLibrary.ToggleLowerZoneCommand, MainViewModel.ToggleLowerZoneCommand),
                (CommandLibrary.ToggleControlParameterAreaCommand, MainViewModel.ToggleControlParameterAreaCommand),
                (CommandLibrary.ToggleMuteCommand, MainViewModel.ToggleMuteCommand),
                (CommandLibrary.ToggleSoloCommand, MainViewModel.ToggleSoloCommand),
                (CommandLibrary.ToggleGlobalMuteCommand, MainViewModel.ToggleGlobalMuteCommand),
                (CommandLibrary.ToggleGlobalSoloCommand, MainViewModel.ToggleGlobalSoloCommand),
                (CommandLibrary.ZoomInHorizontallyCommand, MainViewModel.ZoomInHorizontallyCommand),
                (CommandLibrary.ZoomOutHorizontallyCommand, MainViewModel.ZoomOutHorizontallyCommand),
                (CommandLibrary.ZoomInVerticallyCommand, MainViewModel.ZoomInVerticallyCommand),
                (CommandLibrary.ZoomOutVerticallyCommand, MainViewModel.ZoomOutVerticallyCommand),
                (CommandLibrary.PreferencesCommand, MainViewModel.PreferencesCommand),
                (CommandLibrary.ShowAboutCommand, MainViewModel.ShowAboutCommand),
                (CommandLibrary.OpenManualCommand, MainViewModel.OpenManualCommand),
                (CommandLibrary.OpenTutorialCommand, MainViewModel.OpenTutorialCommand),
                (CommandLibrary.OpenNewsCommand, MainViewModel.OpenNewsCommand),
                (CommandLibrary.OpenOfficialSiteCommand, MainViewModel.OpenOfficialSiteCommand),
                (CommandLibrary.ShowVoiceBanksVersionCommand, MainViewModel.ShowVoiceBanksVersionCommand),
            ];
            foreach ((RoutedUICommand appCommand, DelegateCommand bindingCommand) in commands)
            {
                CommandBindings.Add(commandLibrary.MakeCommandBinding(appCommand, bindingCommand));
            }
        }
    }
}
