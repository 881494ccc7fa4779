/*
 * Opens the add track dialog through the track editor view model. It is enabled only when the
 * database manager and a sequence exist, at least one voice bank of either kind is present, the
 * track count is below MaxNumTrack, and the sequence can take a MIDI or an audio track.
 */
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.TrackEditor
{
    /// <summary>
    /// トラック追加ダイアログを開く
    /// </summary>
    public class ShowAddTrackDialogCommand
    : DelegateCommand
    {
        public ShowAddTrackDialogCommand()
            => Set(CanExecuteBody, ExecuteBody);

        private bool CanExecuteBody(object? parameter)
        {
            var db = App.DatabaseManager;
            var seq = VSMSequence;
            if (db is null || seq is null) return false;
            if (0 == db.NumAiVoiceBanks
                && 0 == db.NumVoiceBanks)
                return false;
            if (0 >= seq.MaxNumTrack - seq.NumTrack)
                return false;
            if (!seq.CanAddMidiTrack
                && !seq.CanAddAudioTrack)
                return false;
            return true;
        }

        private void ExecuteBody(object? parameter)
            => TrackEditorVM?.ShowAddTrackDialog();
    }
}
