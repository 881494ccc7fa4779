/*
 * Command that folds or unfolds the tempo track and keeps the view model's show flag as the
 * inverse of the fold state.
 */
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.TrackEditor
{
	public class ToggleTempoTrackCommand : DelegateCommand
	{

		public ToggleTempoTrackCommand() : base()
		{
			Set(ExecuteBody);
		}

		private void ExecuteBody(object parameter)
		{
			var sequence = VSMSequence;
			var vm = TrackEditorVM;
			if (sequence == null || vm == null)
				return;
			sequence.IsTempoTrackFolded = !sequence.IsTempoTrackFolded;
			vm.IsShowTempoTrack = !sequence.IsTempoTrackFolded;

			// Marks the sequence as modified outside edit history, then asks the view to update
			// the tempo track height.
			sequence.IsModifiedOutsideOfEditHistory = true;
			vm.DoUpdateView(this, UpdateViewTypeFlag.TempoTrackHeightChanged);
		}
	}
}
