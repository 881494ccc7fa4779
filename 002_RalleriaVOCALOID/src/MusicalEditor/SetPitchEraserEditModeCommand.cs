/*
 * Switches the musical editor to Pitch Eraser mode.
 */
namespace Ralleria.VOCALOID.MusicalEditor
{
    // ---------------------
    // Pitch Eraser モードに変更
    // ---------------------
    public class SetPitchEraserEditModeCommand : DelegateCommand
    {
        //--------------
        // コンストラクタ
        //--------------
        public SetPitchEraserEditModeCommand()
        {
            Set(CanExecuteBody, ExecuteBody);
        }

        //--------------------------------
        // コマンド実行可能チェック(コマンドルーチン)
        //--------------------------------
        private bool CanExecuteBody(object parameter)
        {
            // The property pattern fails both when there is no view model and when there is no
            // active track.
            return MusicalEditorVM is { ActiveTrack: not null };
        }
        //------------------------------
        // コマンド実行(コマンドルーチン)
        //------------------------------
        private void ExecuteBody(object parameter)
        {
            // The null-conditional call does nothing when there is no view model.
            MusicalEditorVM?.SetPitchEraserMode();
        }
    }
}
