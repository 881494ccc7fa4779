/*
 * Sets the loop range to the active part's absolute tick range, sends it to the host and turns
 * looping on. The command can run only while there is an active part.
 */
using System;
using Ralleria.VOCALOID.Analytics;
using Ralleria.VOCALOID.VSM;
using Ralleria.VOCALOID.Design;

namespace Ralleria.VOCALOID.WaveEditor
{
    public class SetMarkersToSelectedPartsCommand : DelegateCommand
    {
        public SetMarkersToSelectedPartsCommand()
        {
            Set(CanExecuteBody, ExecuteBody);
        }

        private bool CanExecuteBody(object? parameter)
        {
            return WaveEditorViewModel.ActivePart != null;
        }

        private void ExecuteBody(object? parameter)
        {
            if (MainVM is not { } vm
                || WaveEditorViewModel.ActivePart is not { } part)
                return;

            var partime = part.AbsTickRange;
            if (partime.IsEmpty)
                return;

            // A loop is never shorter than minLoopDuration: when End is below Begin +
            // minLoopDuration, End becomes Begin + minLoopDuration.
            long adjustedEnd = Math.Max(partime.End.Value, partime.Begin.Value + Design.Sequence.minLoopDuration);
            VSMTickRange tickRange = new(partime.Begin.Value, adjustedEnd);
            vm.SetLoopRange(tickRange, LoopUpdateTypeEnum.SendToHost);
            vm.SetLoopOn(true);
        }
    }

}
