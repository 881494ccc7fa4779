namespace Ralleria.VOCALOID.MusicalEditor
{
    // ---------------------
    // はさみツールへの切り替え
    // ---------------------
    public class SetScissorsEditModeCommand : DelegateCommand
    {
        public SetScissorsEditModeCommand()
        {
            Set(ExecuteBody);
        }

        private void ExecuteBody(object parameter)
        {
            // Does nothing without an editor section. ChangeMode is skipped when scissors mode is
            // already active, so reselecting the tool has no effect.
            if (MusicalEditorVM is MusicalEditorViewModel musicalEditorVm &&
                musicalEditorVm.EditorMode.Mode != EditModeME.Scissors)
            {
                musicalEditorVm.EditorMode.ChangeMode(EditModeME.Scissors);
            }
        }
    }
}
