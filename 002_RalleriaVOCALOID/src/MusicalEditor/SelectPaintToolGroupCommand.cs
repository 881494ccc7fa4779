/*
 * Switches the musical editor to the mode stored as the paint tool group's current mode.
 */
namespace Ralleria.VOCALOID.MusicalEditor
{
    // ---------------------------
    // ペイントツールグループ選択
    // ---------------------------
    public class SelectPaintToolGroupCommand : DelegateCommand
    {
        //--------------
        // コンストラクタ
        //--------------
        public SelectPaintToolGroupCommand()
        {
            Set(ExecuteBody);
        }

        //------------------------------
        // コマンド実行(コマンドルーチン)
        //------------------------------
        private void ExecuteBody(object parameter)
        {
            if (MusicalEditorVM is MusicalEditorViewModel musicalEditorVm)
            {
                // The mode is read from the editor mode object and passed back to it, so the group
                // opens on its stored tool.
                musicalEditorVm.EditorMode.ChangeMode(musicalEditorVm.EditorMode.PaintToolGroupMode);
            }
        }
    }
}
