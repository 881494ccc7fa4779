/*
 * Command that sets the loop range to cover every selected part and then turns looping on. It is
 * enabled when at least one selected part is non-null.
 */
using System;
using System.Linq;

namespace Ralleria.VOCALOID.TrackEditor
{
	public class SetMarkersToSelectedPartsCommand : DelegateCommand
	{
		public SetMarkersToSelectedPartsCommand() : base()
		{
			Set(CanExecuteBody, ExecuteBody);
		}

		private bool CanExecuteBody(object parameter)
		{
			return VSMSequence?.SelectedParts is { } parts && parts.Any(part => part != null);
		}

		private void ExecuteBody(object parameter)
		{
			if (VSMSequence?.SelectedParts is not { } parts || MainVM is not { } mainVM)
				return;

			// Null parts are skipped, and the union starts from an empty range.
			var allRange = parts.Where(part => part != null).Aggregate(new VSM.VSMAbsTickRange(), (range, part) => range.Union(part.AbsTickRange));
			if (allRange.IsEmpty)
				return;
			// The loop lasts at least minLoopDuration; e.g. parts spanning 0 to 10 with a minimum
			// of 480 give a loop from 0 to 480.
			var loopEndTick = Math.Max(allRange.End!.Value, allRange.Begin!.Value + Design.Sequence.minLoopDuration);
			var newLoopRange = new VSM.VSMTickRange(allRange.Begin.Value, loopEndTick);
			// The range is set before looping is turned on.
			mainVM.SetLoopRange(newLoopRange);
			mainVM.SetLoopOn(true);
		}
	}
}
