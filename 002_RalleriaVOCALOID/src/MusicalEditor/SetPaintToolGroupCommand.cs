namespace Ralleria.VOCALOID.MusicalEditor
{
    // ---------------------------
    // ペイントツールグループ選択(ショートカットキー)
    // ---------------------------
    /// <summary>
    /// Switches the musical editor's tool: each press toggles Pencil and Line; from any other
    /// mode it goes to the group's remembered mode.
    /// </summary>
    public class SetPaintToolGroupCommand : DelegateCommand
    {
        public SetPaintToolGroupCommand()
        {
            Set(ExecuteBody);
        }

        private void ExecuteBody(object parameter)
        {
            if (MusicalEditorVM is not MusicalEditorViewModel musicalEditorVm)
            {
                return;
            }
            switch (musicalEditorVm.EditorMode.Mode)
            {
                case EditModeME.Pencil:
                    musicalEditorVm.EditorMode.ChangeMode(EditModeME.Line);
                    break;
                case EditModeME.Line:
                    musicalEditorVm.EditorMode.ChangeMode(EditModeME.Pencil);
                    break;
                default:
                    musicalEditorVm.EditorMode.ChangeMode(musicalEditorVm.EditorMode.PaintToolGroupMode);
                    break;
            }
        }
    }
}
