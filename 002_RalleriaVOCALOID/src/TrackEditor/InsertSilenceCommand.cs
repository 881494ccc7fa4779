/*
 * Inserts silence over the sequence's loop range inside a Transaction whose Result takes the
 * outcome of InsertSilence, then reports the command to analytics. The command is enabled only
 * while a sequence exists and its loop range has a non-zero length.
 */
using Ralleria.VOCALOID.Analytics;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.TrackEditor
{
    /// <summary>
    /// 無音挿入コマンド
    /// </summary>
    public class InsertSilenceCommand : DelegateCommand
    {
        public InsertSilenceCommand()
            => Set(CanExecuteBody, ExecuteBody);

        private bool CanExecuteBody(object? parameter)
        {
            if (VSMSequence is not WIVSMSequence seq
                || 0 == seq.LoopRange.DurationTick
            )
                return false;
            return true;
        }

        private void ExecuteBody(object? parameter)
        {
            // The loop range check is repeated so that a direct Execute call with an empty range
            // also does nothing; Sequence is needed for its CanEditTempo flag.
            if (VSMSequence is not WIVSMSequence seq
                || Sequence is not Sequence vmSeq
                || 0 == seq.LoopRange.DurationTick
            )
                return;

            var range = seq.LoopRange;
            using (var transaction = new Transaction(seq))
            {
                transaction.Result = WIVSMSequenceExtension.InsertSilence(seq, range, vmSeq.CanEditTempo);
            }

            // Sent after the transaction block ends, whatever Result InsertSilence returned.
            AnalyticsController.Instance.SendExecuteCommand(CommandLibrary.InsertSilenceCommand.Name);
        }
    }
}
