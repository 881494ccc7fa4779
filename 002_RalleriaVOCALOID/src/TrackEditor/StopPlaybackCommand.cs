/*
 * Command that stops playback through the main view model and passes on the command parameter. It
 * is enabled only when a sequence and an audio player exist.
 */
namespace Ralleria.VOCALOID.TrackEditor
{
	public class StopPlaybackCommand : DelegateCommand
	{
		public StopPlaybackCommand() : base()
		{
			Set(CanExecuteBody, ExecuteBody);
		}

		private bool CanExecuteBody(object parameter)
		{
			return VSMSequence != null && (App.AudioPlayer != null);
		}

		private void ExecuteBody(object parameter)
		{
			MainVM?.StopPlay(parameter);
		}
	}
}
