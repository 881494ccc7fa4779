/*
 * Switches the musical editor to Amplitude mode. The command is enabled only when the active track
 * is a MidiAi track.
 */
using System;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.MusicalEditor
{
    // ---------------------
    // Amplitude モードに変更
    // ---------------------
    public class SetExpressionModeCommand : DelegateCommand
    {
        public SetExpressionModeCommand()
        {
            Set(CanExecuteBody, ExecuteBody);
        }

        /// <summary>
        /// Any other track type, or no active track, keeps the command disabled.
        /// </summary>
        private bool CanExecuteBody(object parameter)
        {
            if (MusicalEditorVM is MusicalEditorViewModel musicalEditorVm &&
                musicalEditorVm.ActiveTrack is WIVSMMidiTrack activeTrack)
            {
                return activeTrack.Type == VSM.VSMTrackType.MidiAi;
            }
            return false;
        }
        private void ExecuteBody(object parameter)
        {
            if (MusicalEditorVM is MusicalEditorViewModel musicalEditorVm &&
                musicalEditorVm.EditorMode.Mode != EditModeME.Amplitude)
            {
                musicalEditorVm.EditorMode.ChangeMode(EditModeME.Amplitude);
            }
        }
    }
}
