namespace Ralleria.VOCALOID.MusicalEditor
{
    // ----------------------------------------------
    // LyricInputMode を PhoneticSymbol に設定コマンド
    // ----------------------------------------------
    public class SetLyricInputModePhoneticSymbolCommand : DelegateCommand
    {
        //--------------
        // コンストラクタ
        //--------------
        public SetLyricInputModePhoneticSymbolCommand()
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
                // Assigned only when the mode differs, so no change notification fires when it is
                // already PhoneticSymbol.
                if (musicalEditorVm.LyricInputMode != LyricInputModeEnum.PhoneticSymbol)
                {
                    musicalEditorVm.LyricInputMode = LyricInputModeEnum.PhoneticSymbol;
                }
            }
        }
    }
}
