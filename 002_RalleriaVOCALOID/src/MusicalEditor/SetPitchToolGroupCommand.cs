/*
 * Cycles through the pitch tools each time the command runs: Pitch to PitchPencil, PitchPencil to
 * PitchEraser, and PitchEraser back to Pitch. From any other mode it opens the group's stored
 * mode. The command is enabled for any active track, but it acts only when that track is a
 * WIVSMMidiTrack.
 */
using System;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.MusicalEditor
{
    // ---------------------
    // ピッチツールグループ選択(ショートカットキー)
    // ---------------------
    public class SetPitchToolGroupCommand : DelegateCommand
    {
        //--------------
        // コンストラクタ
        //--------------
        public SetPitchToolGroupCommand()
        {
            Set(CanExecuteBody, ExecuteBody);
        }

        //--------------------------------
        // コマンド実行可能チェック(コマンドルーチン)
        //--------------------------------
        private bool CanExecuteBody(object parameter)
        {
            if (MusicalEditorVM is MusicalEditorViewModel musicalEditorVm)
            {
                return (musicalEditorVm.ActiveTrack is not null);
            }
            return false;
        }
        //------------------------------
        // コマンド実行(コマンドルーチン)
        //------------------------------
        private void ExecuteBody(object parameter)
        {
            if (MusicalEditorVM is MusicalEditorViewModel musicalEditorVm &&
                musicalEditorVm.ActiveTrack is WIVSMMidiTrack activeTrack)
            {
                // 右クリックメニューで設定する Arrow を除いたピッチツールグループのモード
                var mode = musicalEditorVm.EditorMode.PitchToolGroupMode;
                // Only the current mode decides the next step, so the stored group mode matters
                // only when the editor is outside the pitch tools.
                switch(musicalEditorVm.EditorMode.Mode)
                {
                    case EditModeME.Pitch :
                        mode = EditModeME.PitchPencil;
                        break;
                    case EditModeME.PitchPencil :
                        mode = EditModeME.PitchEraser;
                        break;
                    case EditModeME.PitchEraser :
                        mode = EditModeME.Pitch;
                        break;
                    // Any non-pitch mode leaves mode as the stored group mode.
                    default : break;
                }

                // On standard tracks Pitch is skipped, so there the cycle is only PitchPencil and
                // PitchEraser.
                if (activeTrack.Type == VSM.VSMTrackType.Midi)
                {
                    // On Midi tracks, PitchEraser therefore goes to PitchPencil, and a stored
                    // Pitch also opens as PitchPencil.
                    if (mode is EditModeME.Pitch)
                    {
                        mode = EditModeME.PitchPencil;
                    }
                }

                musicalEditorVm.EditorMode.ChangeMode(mode);
            }
        }
    }
}
