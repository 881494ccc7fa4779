/*
 * Sets the lyric input mode to Letter.
 */
namespace Ralleria.VOCALOID.MusicalEditor
{
    // -------------------------------------
    // LyricInputMode を Letter に設定コマンド
    // -------------------------------------
    public class SetLyricInputModeLetterCommand : DelegateCommand
    {
        //--------------
        // コンストラクタ
        //--------------
        public SetLyricInputModeLetterCommand()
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
                // The property is set only when it differs, so choosing Letter again does nothing.
                if (musicalEditorVm.LyricInputMode != LyricInputModeEnum.Letter)
                {
                    musicalEditorVm.LyricInputMode = LyricInputModeEnum.Letter;
                }
            }
        }
    }
}
