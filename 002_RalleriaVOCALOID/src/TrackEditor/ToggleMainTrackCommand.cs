/*
 * Command that folds or unfolds the master volume track and keeps the view model's show flag as
 * the inverse of the fold state.
 */
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.TrackEditor
{
	public class ToggleMainTrackCommand : DelegateCommand
	{

		public ToggleMainTrackCommand() : base()
		{
			Set(ExecuteBody);
		}

		private void ExecuteBody(object parameter)
		{
			var sequence = VSMSequence;
			var vm = TrackEditorVM;
			if (sequence == null || vm == null)
				return;
			sequence.IsMasterVolumeTrackFolded = !sequence.IsMasterVolumeTrackFolded;
			vm.IsShowMasterTrack = !sequence.IsMasterVolumeTrackFolded;

			// Marks the sequence as modified outside edit history, then asks the view to update
			// the master track height.
			sequence.IsModifiedOutsideOfEditHistory = true;
			vm.DoUpdateView(this, UpdateViewTypeFlag.MasterTrackHeightChanged);
		}
	}
}
