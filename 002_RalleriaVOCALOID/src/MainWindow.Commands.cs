using System.Windows.Input;

namespace Ralleria.VOCALOID
{
    /// <summary>
    /// メインウィンドウが受け持つコマンドを CommandLibrary のコマンドに結び付けます。区画が受け持つコマンドは、それぞれの区画が結び付けます。
    /// </summary>
    public partial class MainWindow
    {
        /// <summary>
        /// Only the window-level commands are bound here. Each pane binds the commands it handles
        /// itself.
        /// </summary>
        partial void BindCommands()
        {
            (RoutedUICommand, DelegateCommand)[] commands =
            [
                (CommandLibrary.FileNewCommand, MainViewModel.FileNewCommand),
                (CommandLibrary.FileOpenCommand, MainViewModel.FileOpenCommand),
                (CommandLibrary.FileOpenRecentCommand, MainViewModel.FileOpenRecentCommand),
                (CommandLibrary.FileSaveCommand, MainViewModel.FileSaveCommand),
                (CommandLibrary.FileSaveAsCommand, MainViewModel.FileSaveAsCommand),
                (CommandLibrary.FileRevertCommand, MainViewModel.FileRevertCommand),
                (CommandLibrary.ImportTempoAndTimeSigCommand, MainViewModel.ImportTempoAndTimeSigCommand),
                (CommandLibrary.ImportVprCommand, MainViewModel.ImportVprCommand),
                (CommandLibrary.ImportVsqxCommand, MainViewModel.ImportVsqxCommand),
                (CommandLibrary.ImportPpsfCommand, MainViewModel.ImportPpsfCommand),
                (CommandLibrary.ImportMidiCommand, MainViewModel.ImportMidiCommand),
                (CommandLibrary.ImportAudioCommand, MainViewModel.ImportAudioCommand),
                (CommandLibrary.FileExportMidiCommand, MainViewModel.FileExportMidiCommand),
                (CommandLibrary.EditUndoCommand, MainViewModel.EditUndoCommand),
                (CommandLibrary.EditRedoCommand, MainViewModel.EditRedoCommand),
                (CommandLibrary.AppExitCommand, MainViewModel.AppExitCommand),
                (CommandLibrary.ToggleAudioPlayCommand, MainViewModel.ToggleAudioPlayCommand),
                (CommandLibrary.ToggleAutoScrollCommand, MainViewModel.ToggleAutoScrollCommand),
                (CommandLibrary.BeginEditSongPositionCommand, MainViewModel.BeginEditSongPositionCommand),
                (CommandLibrary.SetStartMarkerCommand, MainViewModel.SetStartMarkerCommand),
                (CommandLibrary.SetEndMarkerCommand, MainViewModel.SetEndMarkerCommand),
                (CommandLibrary.ToggleLowerZoneCommand, MainViewModel.ToggleLowerZoneCommand),
                (CommandLibrary.OpenManualCommand, MainViewModel.OpenManualCommand),
                (CommandLibrary.OpenTutorialCommand, MainViewModel.OpenTutorialCommand),
                (CommandLibrary.OpenOfficialSiteCommand, MainViewModel.OpenOfficialSiteCommand),
            ];
            // Each pair adds one CommandBinding to the window. Bindings are never removed, so this
            // must run once per window.
            foreach ((RoutedUICommand appCommand, DelegateCommand bindingCommand) in commands)
            {
                CommandBindings.Add(CommandLibrary.Instance.MakeCommandBinding(appCommand, bindingCommand));
            }
            // The main bindings go in first, then the dialog bindings, then the editor bindings.
            BindDialogCommands();
            BindEditorCommands();
        }

        /// <summary>
        /// A partial void method with no implementing part is legal. The compiler then drops its
        /// call without an error, so the dialog commands would silently stay unbound.
        /// </summary>
        partial void BindDialogCommands();

        /// <summary>
        /// This follows the same rule. With no implementing part, the editor commands would go
        /// unbound without any error.
        /// </summary>
        partial void BindEditorCommands();
    }
}
