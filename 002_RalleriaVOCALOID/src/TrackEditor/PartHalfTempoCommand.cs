/*
 * Halves the tempo of the selected part by calling PartDoubleHalfTempo with HalfTempoCoef, and
 * shows a general error message when that call returns false. It is enabled only when exactly one
 * MIDI part is selected and that part has at least one note.
 */
using Ralleria.VOCALOID.Properties;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.TrackEditor
{
    /// <summary>
    /// テンポ1/2コマンド 
    /// </summary>
    public class PartHalfTempoCommand
    : DelegateCommand
    {
        public PartHalfTempoCommand()
            => Set(CanExecuteBody, ExecuteBody);

        private bool CanExecuteBody(object? parameter)
        {
            if (VSMSequence is not WIVSMSequence seq) return false;
            var selectedParts = seq.SelectedMidiParts;
            if (selectedParts is null) return false;
            // A selection of two or more parts is treated the same as no selection.
            WIVSMMidiPart? selectedPart = (selectedParts.Count == 1) ? selectedParts[0] : null;
            if (selectedPart is null) return false;
            if (0 >= selectedPart.NumNotes) return false;
            return true;
        }

        private void ExecuteBody(object? parameter)
        {
            if (TrackEditorVM is not TrackEditorViewModel vm) return;
            if (!vm.PartDoubleHalfTempo(TrackEditorViewModel.HalfTempoCoef))
                MessageBoxDeliverer.GeneralError(Resources.MsgBox_HalfTempo_Error);
        }
    }
}
