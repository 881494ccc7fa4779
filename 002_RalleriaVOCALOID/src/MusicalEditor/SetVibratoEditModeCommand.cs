using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.MusicalEditor
{
    // ---------------------
    // Vibrato モードに変更
    // ---------------------
    public class SetVibratoEditModeCommand : DelegateCommand
    {
        public SetVibratoEditModeCommand()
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
                // Vibrato mode is offered only on MidiAi tracks.
                return activeTrack.Type == VSMTrackType.MidiAi;
            }
            return false;
        }
        private void ExecuteBody(object parameter)
        {
            // Skipped when Vibrato is already active.
            if (MusicalEditorVM is MusicalEditorViewModel musicalEditorVm &&
                musicalEditorVm.EditorMode.Mode != EditModeME.Vibrato)
            {
                musicalEditorVm.EditorMode.ChangeMode(EditModeME.Vibrato);
            }
        }
    }
}
