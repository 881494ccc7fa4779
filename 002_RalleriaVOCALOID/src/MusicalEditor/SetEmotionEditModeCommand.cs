/*
 * Switches the musical editor to Emotion mode. The command is enabled only for Midi-type tracks
 * and only when no text box has focus.
 */
using System;
using System.Windows.Controls;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.MusicalEditor
{
    // ---------------------
    // Emotion モードに変更
    // ---------------------
    public class SetEmotionEditModeCommand : DelegateCommand
    {
        //--------------
        // コンストラクタ
        //--------------
        public SetEmotionEditModeCommand()
        {
            Set(CanExecuteBody, ExecuteBody);
        }

        //--------------------------------
        // コマンド実行可能チェック(コマンドルーチン)
        //--------------------------------
        private bool CanExecuteBody(object parameter)
        {
            if (MusicalEditorVM is MusicalEditorViewModel musicalEditorVm &&
                musicalEditorVm.ActiveTrack is WIVSMMidiTrack activeTrack)
            {
                // テキストボックスにフォーカスがあるときは、
                // テキストボックスのテキスト編集コマンドを優先させる
                if (FocusedElementInMainWindow is TextBox)
                {
                    return false;
                }
                // Other track types, MidiAi among them, keep the command disabled.
                return activeTrack.Type == VSM.VSMTrackType.Midi;
            }
            return false;
        }
        //------------------------------
        // コマンド実行(コマンドルーチン)
        //------------------------------
        private void ExecuteBody(object parameter)
        {
            if (MusicalEditorVM is MusicalEditorViewModel musicalEditorVm)
            {
                // Track type is not checked here; that check is in CanExecuteBody.
                musicalEditorVm.EditorMode.ChangeMode(EditModeME.Emotion);
            }
        }
    }
}
