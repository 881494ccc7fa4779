/*
 * Switches the musical editor to Pitch Pencil mode.
 */
namespace Ralleria.VOCALOID.MusicalEditor
{
    // ---------------------
    // Pitch Pencil モードに変更
    // ---------------------
    public class SetPitchPencilEditModeCommand : DelegateCommand
    {
        //--------------
        // コンストラクタ
        //--------------
        public SetPitchPencilEditModeCommand()
        {
            Set(CanExecuteBody, ExecuteBody);
        }

        //--------------------------------
        // コマンド実行可能チェック(コマンドルーチン)
        //--------------------------------
        private bool CanExecuteBody(object parameter)
        {
            // False both when there is no view model and when no track is active.
            return MusicalEditorVM is { ActiveTrack: not null };
        }

        //------------------------------
        // コマンド実行(コマンドルーチン)
        //------------------------------
        private void ExecuteBody(object parameter)
        {
            // The null-conditional call does nothing if the view model is gone when the command
            // runs.
            MusicalEditorVM?.SetPitchPencilMode();
        }
    }
}
