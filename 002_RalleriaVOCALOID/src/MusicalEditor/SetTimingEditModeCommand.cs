using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.MusicalEditor
{
    // ---------------------------
    // PhonemeTiming モードに変更
    // ---------------------------
    public class SetTimingEditModeCommand : DelegateCommand
    {
        public SetTimingEditModeCommand()
        {
            // Both the enable test and the action are registered, so the command is disabled on
            // tracks that are not MidiAi.
            Set(CanExecuteBody, ExecuteBody);
        }

        private bool CanExecuteBody(object parameter)
        {
            // Disabled when there is no editor section or when the active track is null or not a
            // WIVSMMidiTrack.
            if (MusicalEditorVM is MusicalEditorViewModel musicalEditorVm &&
                musicalEditorVm.ActiveTrack is WIVSMMidiTrack activeTrack)
            {
                // Phoneme timing mode is offered only on MidiAi tracks.
                return activeTrack.Type == VSMTrackType.MidiAi;
            }
            return false;
        }
        private void ExecuteBody(object parameter)
        {
            // Skipped when PhonemeTiming is already active.
            if (MusicalEditorVM is MusicalEditorViewModel musicalEditorVm &&
                musicalEditorVm.EditorMode.Mode != EditModeME.PhonemeTiming)
            {
                musicalEditorVm.EditorMode.ChangeMode(EditModeME.PhonemeTiming);
            }
        }
    }
}
