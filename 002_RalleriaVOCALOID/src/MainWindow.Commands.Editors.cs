using System.Windows.Input;

namespace Ralleria.VOCALOID
{
    /// <summary>
    /// エディタやミキサーに働くコマンドの結び付け。
    /// </summary>
    public partial class MainWindow
    {
        /// <summary>
        /// BindCommands calls this last, after the dialog bindings.
        /// </summary>
        partial void BindEditorCommands()
        {
            (RoutedUICommand, DelegateCommand)[] commands =
            [
                (CommandLibrary.NormalizeWaveCommand, MainViewModel.NormalizeWaveCommand),
                (CommandLibrary.ToggleControlParameterAreaCommand, MainViewModel.ToggleControlParameterAreaCommand),
                (CommandLibrary.ToggleMuteCommand, MainViewModel.ToggleMuteCommand),
                (CommandLibrary.ToggleSoloCommand, MainViewModel.ToggleSoloCommand),
                (CommandLibrary.ZoomInHorizontallyCommand, MainViewModel.ZoomInHorizontallyCommand),
                (CommandLibrary.ZoomOutHorizontallyCommand, MainViewModel.ZoomOutHorizontallyCommand),
                (CommandLibrary.ZoomInVerticallyCommand, MainViewModel.ZoomInVerticallyCommand),
                (CommandLibrary.ZoomOutVerticallyCommand, MainViewModel.ZoomOutVerticallyCommand),
            ];
            // Same pattern as the main bindings, one binding per pair. Calling this again would
            // add a second set.
            foreach ((RoutedUICommand appCommand, DelegateCommand bindingCommand) in commands)
            {
                CommandBindings.Add(CommandLibrary.Instance.MakeCommandBinding(appCommand, bindingCommand));
            }
        }
    }
}
