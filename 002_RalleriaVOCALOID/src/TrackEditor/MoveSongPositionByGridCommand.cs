/*
 * Command that moves the song position one quantize grid step, left or right as fixed at
 * construction. It is disabled while recording, when quantize is Off, or when the sequence or a
 * view model is missing. ExecuteBody repeats these checks before it moves the position and reports
 * to analytics.
 */
using System.Linq;
using Ralleria.VOCALOID.Analytics;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.TrackEditor
{
	public class MoveSongPositionByGridCommand : DelegateCommand
	{
		readonly bool toRight;
		public MoveSongPositionByGridCommand(bool toRight)
			: base()
		{
			this.toRight = toRight;
			Set(CanExecuteBody, ExecuteBody);
		}

		private bool CanExecuteBody(object parameter)
		{
			var sequence = VSMSequence;
			var vm = MainVM;
			var trackeditorVM = TrackEditorVM;
			if (sequence == null || vm == null || trackeditorVM == null)
				return false;

			return !vm.IsRecording
				&& trackeditorVM.Quantize != QuantizeTypeEnum.Off;
		}
		private void ExecuteBody(object parameter)
		{
			var sequence = VSMSequence;
			var vm = MainVM;
			var musicalEditorVM = TrackEditorVM;
			if (sequence == null || vm == null || musicalEditorVM == null)
				return;

			if (vm.IsRecording)
				return;

			if (musicalEditorVM.Quantize == QuantizeTypeEnum.Off)
				return;

			VSMAbsTick newPosition;
			if (toRight)
			{
				// The right limit is the last grid line before the end of MaxBarCount bars: the
				// tick just before that bar's start, rounded down.
				VSMAbsTick sequenceEnd = sequence.GetQuantizedTick(sequence.GetTickFromBar(Design.Sequence.MaxBarCount) - 1, QuantizeStrategy.Down, musicalEditorVM.Quantize);
				// Adding one tick before rounding up moves an on-grid position to the next line
				// instead of keeping it; e.g. with a 480-tick grid, 960 goes to 1440.
				newPosition = VSMAbsTick.Min(sequence.GetQuantizedTick(vm.SongPosition + 1, QuantizeStrategy.Up, musicalEditorVM.Quantize), sequenceEnd);
			}
			else
			{
				// Subtracting one tick before rounding down moves 960 to 480 on the same grid.
				newPosition = sequence.GetQuantizedTick(vm.SongPosition - 1, QuantizeStrategy.Down, musicalEditorVM.Quantize);
			}

			vm.SetCurrentPosition(newPosition);
			AnalyticsController.Instance.SendExecuteCommand(toRight ? CommandLibrary.ForwardByGridCommand.Name : CommandLibrary.RewindByGridCommand.Name);
		}
	}
}
