/*
 * Switches the editor to the pitch tool group's stored mode. It does this only when the active
 * track is a WIVSMMidiTrack.
 */
using System;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.MusicalEditor
{
    // ---------------------------
    // ピッチツールグループ選択
    // ---------------------------
    public class SelectPitchToolGroupCommand : DelegateCommand
    {
        //--------------
        // コンストラクタ
        //--------------
        public SelectPitchToolGroupCommand()
        {
            Set(ExecuteBody);
        }

        //------------------------------
        // コマンド実行(コマンドルーチン)
        //------------------------------
        private void ExecuteBody(object parameter)
        {
            if (MusicalEditorVM is MusicalEditorViewModel musicalEditorVm &&
                musicalEditorVm.ActiveTrack is WIVSMMidiTrack activeTrack)
            {
                // Starts from the mode the pitch tool group has stored, so the group opens on its
                // stored tool.
                var mode = musicalEditorVm.EditorMode.PitchToolGroupMode;
                // Standard tracks do not offer the plain Pitch tool, so that group's mode is swapped to
                // PitchPencil there.
                if (activeTrack.Type == VSMTrackType.Midi)
                {
                    if (mode is EditModeME.Pitch)
                    {
                        mode = EditModeME.PitchPencil;
                    }
                }
                // For any other stored mode, or any other track type, the stored mode is used as
                // it is.
                musicalEditorVm.EditorMode.ChangeMode(mode);
            }
        }
    }
}
