/*
 * Switches the musical editor into line editing mode.
 */
namespace Ralleria.VOCALOID.MusicalEditor
{
    // ---------------------
    // Line モードに変更
    // ---------------------
    public class SetLineEditModeCommand : DelegateCommand
    {
        //--------------
        // コンストラクタ
        //--------------
        public SetLineEditModeCommand()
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
                // The switch is made by SetLineMode on the view model.
                musicalEditorVm.SetLineMode();
            }
        }
    }
}
