/*
 * Command that swaps the main view model's playback start mode between song position and loop
 * begin. It can always execute and does nothing without a main view model.
 */
namespace Ralleria.VOCALOID.TrackEditor
{
	public class ChangeStartModeCommand : DelegateCommand
	{
		public ChangeStartModeCommand() : base()
		{
			Set(CanExecuteBody, ExecuteBody);
		}

		private bool CanExecuteBody(object parameter)
		{
			return true;
		}

		private void ExecuteBody(object parameter)
		{
			var vm = MainVM;
			if (vm == null) return;

			// Any mode other than SongPosition switches to SongPosition.
			vm.StartMode = vm.StartMode == StartModeEnum.SongPosition ? StartModeEnum.BeginLoop : StartModeEnum.SongPosition;
		}
	}
}
