/*
 * Command, always enabled, that sets the main view model's playback start mode to BeginLoop; it
 * does nothing without a main view model.
 */
namespace Ralleria.VOCALOID.TrackEditor
{
	public class StartModeBeginLoopCommand : DelegateCommand
	{
		public StartModeBeginLoopCommand() : base()
		{
			Set(CanExecuteBody, ExecuteBody);
		}

		private bool CanExecuteBody(object parameter)
		{
			return true;
		}

		private void ExecuteBody(object parameter)
		{
			if (MainVM is not { } vm) return;
			vm.StartMode = StartModeEnum.BeginLoop;
		}
	}
}
