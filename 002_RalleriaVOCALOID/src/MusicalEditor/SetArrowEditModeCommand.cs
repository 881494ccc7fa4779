/*
 * Switches the musical editor to Arrow mode.
 */
namespace Ralleria.VOCALOID.MusicalEditor
{
    // ---------------------
    // Arrow モードに変更
    // ---------------------
    public class SetArrowEditModeCommand : DelegateCommand
    {
        //--------------
        // コンストラクタ
        //--------------
        public SetArrowEditModeCommand()
        {
            Set(ExecuteBody);
        }

        //------------------------------
        // コマンド実行(コマンドルーチン)
        //------------------------------
        private void ExecuteBody(object parameter)
        {
            if (MusicalEditorVM is MusicalEditorViewModel musicalEditorVm &&
                musicalEditorVm.EditorMode.Mode != EditModeME.Arrow)
            {
                musicalEditorVm.EditorMode.ChangeMode(EditModeME.Arrow);
            }
        }
    }
}
