namespace Ralleria.VOCALOID.MusicalEditor
{
    // ---------------------
    // 鉛筆ツールへの切り替え
    // ---------------------
    public class SetPencilEditModeCommand : DelegateCommand
    {
        public SetPencilEditModeCommand()
        {
            Set(ExecuteBody);
        }

        private void ExecuteBody(object parameter)
        {
            // SetPencilMode is called even when pencil mode is already active. Nothing happens
            // while no editor section exists.
            if (MusicalEditorVM is MusicalEditorViewModel musicalEditorVm)
            {
                musicalEditorVm.SetPencilMode();
            }
        }
    }
}
