using System.Windows.Input;

namespace Ralleria.VOCALOID
{
    /// <summary>
    /// ダイアログを開くコマンド、操作を記録するコマンドの結び付け。
    /// </summary>
    public partial class MainWindow
    {
        /// <summary>
        /// BindCommands calls this after the main bindings are added.
        /// </summary>
        partial void BindDialogCommands()
        {
            (RoutedUICommand, DelegateCommand)[] commands =
            [
                (CommandLibrary.AudioMixdownCommand, MainViewModel.AudioMixdownCommand),
                (CommandLibrary.ProjectSettingCommand, MainViewModel.ProjectSettingCommand),
                (CommandLibrary.PreferencesCommand, MainViewModel.PreferencesCommand),
                (CommandLibrary.ShowAboutCommand, MainViewModel.ShowAboutCommand),
                (CommandLibrary.CheckUpdateCommand, MainViewModel.CheckUpdateCommand),
                (CommandLibrary.DownloadContentsCommand, MainViewModel.DownloadContentsCommand),
                (CommandLibrary.ShowVoiceBanksVersionCommand, MainViewModel.ShowVoiceBanksVersionCommand),
                (CommandLibrary.CheckInstallStatusCommand, MainViewModel.ShowCheckInstallStatusCommand),
                (CommandLibrary.OpenNewsCommand, MainViewModel.OpenNewsCommand),
                (CommandLibrary.PartAudioMixdownCommand, MainViewModel.PartAudioMixdownCommand),
                (CommandLibrary.CustomizeShortcutsCommand, MainViewModel.CustomizeShortcutsCommand),
                (CommandLibrary.RewindByBarCommand, MainViewModel.RewindByBarCommand),
                (CommandLibrary.ForwardByBarCommand, MainViewModel.ForwardByBarCommand),
                (CommandLibrary.FastRewindByBarCommand, MainViewModel.FastRewindByBarCommand),
                (CommandLibrary.FastForwardByBarCommand, MainViewModel.FastForwardByBarCommand),
                (CommandLibrary.ToggleGlobalMuteCommand, MainViewModel.ToggleGlobalMuteCommand),
                (CommandLibrary.ToggleGlobalSoloCommand, MainViewModel.ToggleGlobalSoloCommand),
            ];
            // Each pair maps the library's routed command to the view model's shared command
            // object. The names differ in one pair, CheckInstallStatusCommand and
            // ShowCheckInstallStatusCommand, and the pairing is what decides which command runs.
            foreach ((RoutedUICommand appCommand, DelegateCommand bindingCommand) in commands)
            {
                // Bindings on the window handle the routed command for any focused element inside
                // it. Nothing removes them, so running this twice adds a second set.
                CommandBindings.Add(CommandLibrary.Instance.MakeCommandBinding(appCommand, bindingCommand));
            }
        }
    }
}
