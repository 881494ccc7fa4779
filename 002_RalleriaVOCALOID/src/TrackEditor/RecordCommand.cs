/*
 * Command that toggles real-time recording from the player and view model state. When stopped, it
 * saves the start position and prepares recording. When playing, it ends an active recording, or
 * otherwise prepares recording without stopping.
 */
namespace Ralleria.VOCALOID.TrackEditor
{
	public class RecordCommand : DelegateCommand
	{
		public RecordCommand() : base()
		{
			Set(CanExecuteBody, ExecuteBody);
		}

		private bool CanExecuteBody(object parameter)
		{
			return VSMSequence != null && (App.AudioPlayer != null);
		}

		private void ExecuteBody(object parameter)
		{
			var audioPlayer = App.AudioPlayer;
			var vm = MainVM;
			if (audioPlayer == null || vm == null)
				return;

			// 録音停止状態ならば、録音開始
			if (!audioPlayer.IsPlaying)
			{
				// The start position is saved only on the stopped path, before preparation.
				vm.PlayStartedPosition = vm.SongPosition;
				vm.PrepareRealtimeRecording(isPlaying: audioPlayer.IsPlaying);
			}
			else
			{
				// 録音中なら録音終了
				if (vm.IsRecording)
				{
					vm.PostprocessingRealtimeRecording();
				}
				else
				{
					vm.PrepareRealtimeRecording(isPlaying: audioPlayer.IsPlaying);
				}
			}
		}
	}
}
