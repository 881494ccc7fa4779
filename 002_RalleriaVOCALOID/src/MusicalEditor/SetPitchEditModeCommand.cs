using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.MusicalEditor
{
    // ---------------------
    // Pitch モードに変更
    // ---------------------
    public class SetPitchEditModeCommand : DelegateCommand
    {
        //--------------
        // コンストラクタ
        //--------------
        public SetPitchEditModeCommand()
        {
            Set(CanExecuteBody, ExecuteBody);
        }

        //--------------------------------
        // コマンド実行可能チェック(コマンドルーチン)
        //--------------------------------
        private bool CanExecuteBody(object parameter)
        {
            // The Pitch tool is offered only on MidiAi tracks; Midi tracks use PitchPencil instead.
            return MusicalEditorVM is { ActiveTrack: WIVSMMidiTrack { Type: VSMTrackType.MidiAi } };
        }

        //------------------------------
        // コマンド実行(コマンドルーチン)
        //------------------------------
        private void ExecuteBody(object parameter)
        {
            MusicalEditorVM?.SetPitchMode();
        }
    }
}
