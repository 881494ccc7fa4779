/*
 * Moves the playback position one or four bars left or right, landing on the start of a bar, and
 * sends one of four command names to analytics. The constructor stores the direction and amount
 * and registers CanExecuteBody and ExecuteBody. Both methods refuse to act while the main view
 * model reports recording.
 */
using Ralleria.VOCALOID.Analytics;
using Ralleria.VOCALOID.Design;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID
{
    public class MoveSongPositionByBarCommand : DelegateCommand
    {
        private readonly bool toRight;
        private readonly Amount amount;

        /// <summary>
        /// The numeric values are the bar counts that ExecuteBody adds or subtracts, so any new
        /// member must keep that meaning.
        /// </summary>
        public enum Amount
        {
            Single = 1,
            Quadruple = 4,
        }

        public MoveSongPositionByBarCommand(bool toRight, Amount amount)
        {
            this.toRight = toRight;
            this.amount = amount;
            Set(CanExecuteBody, ExecuteBody);
        }

        private bool CanExecuteBody(object parameter)
        {
            if (VSMSequence is null)
            {
                return false;
            }
            // A null MainVM makes this false, because null does not match the false pattern.
            return MainVM?.IsRecording is false;
        }

        private void ExecuteBody(object parameter)
        {
            if (!(VSMSequence is WIVSMSequence sequence && MainVM is MainViewModel mainVM))
            {
                return;
            }
            if (mainVM.IsRecording) { return; }

            int barDiff = (int)amount;
            if (!toRight)
            {
                // Moving left from the middle of a bar, one bar of the move is spent returning to
                // the start of the current bar. At bar 5 beat 2, Single gives 1, then 0, so the
                // target is bar 5. At the exact start of bar 5 the value stays 1, becomes -1, and
                // the target is bar 4.
                if (mainVM.BeatTime.Beat > 0 || mainVM.BeatTime.Clock > 0)
                {
                    barDiff--;
                }
                barDiff = -barDiff;
            }

            // Clamping keeps the target inside the sequence. For example, Quadruple to the left
            // from the exact start of bar 2 gives -2, which lands on bar 0.
            var targetBar = Math.Clamp(mainVM.BeatTime.Bar + barDiff, 0, Design.Sequence.MaxBarCount - 1);
            var targetTick = sequence.GetTickFromBar(targetBar);
            mainVM.SetCurrentPosition(targetTick);

            string commandName;
            if (toRight)
            {
                commandName = amount == Amount.Single ? CommandLibrary.ForwardByBarCommand.Name : CommandLibrary.FastForwardByBarCommand.Name;
            }
            else
            {
                commandName = amount == Amount.Single ? CommandLibrary.RewindByBarCommand.Name : CommandLibrary.FastRewindByBarCommand.Name;
            }

            AnalyticsController.Instance.SendExecuteCommand(commandName);
        }
    }
}
