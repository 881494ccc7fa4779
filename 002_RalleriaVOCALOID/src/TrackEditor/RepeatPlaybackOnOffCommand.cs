/*
 * Command that turns loop playback on or off through the main view model. It is enabled only when
 * the player, sequence and main view model exist and the player allows loop editing.
 */
namespace Ralleria.VOCALOID.TrackEditor
{
	public class RepeatPlaybackOnOffCommand : DelegateCommand
	{
		public RepeatPlaybackOnOffCommand() : base()
		{
			Set(CanExecuteBody, ExecuteBody);
		}

		private bool CanExecuteBody(object parameter)
		{
			var audioPlayer = App.AudioPlayer;
			if (audioPlayer == null || VSMSequence == null || MainVM == null)
				return false;

			return audioPlayer.CanEditLoop;
		}

		private void ExecuteBody(object parameter)
		{
			var audioPlayer = App.AudioPlayer;
			var vm = VSMSequence;
			var mainVM = MainVM;

			if (audioPlayer == null || vm == null || mainVM == null)
				return;

			if (audioPlayer.CanEditLoop)
			{
				// The new state is the opposite of the sequence's current IsLoopOn.
				mainVM.SetLoopOn(!vm.IsLoopOn);
			}
		}
	}
}
