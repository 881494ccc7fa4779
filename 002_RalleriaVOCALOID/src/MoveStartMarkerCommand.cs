/*
 * Sets the loop range from the current song position through the sequence's CalcLoopRange and
 * sends it to the host through the main view model. It then keeps the loop on/off flag in step
 * with whether the resulting range is empty.
 */
namespace Ralleria.VOCALOID
{
    /// <summary>
    /// MoveStartMarkerコマンド
    /// </summary>
    public class MoveStartMarkerCommand : DelegateCommand
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public MoveStartMarkerCommand()
        {
            Set(ExecuteBody);
        }

        /// <summary>
        /// 本体処理
        /// </summary>
        private void ExecuteBody(
            object? parameter)
        {
            if (!(VSMSequence is VSM.WIVSMSequence sequence) ||
                !(MainVM is MainViewModel mainVM))
                return;

            var loopRange = sequence.CalcLoopRange(true, (int)(long)mainVM.SongPosition, true);
            mainVM.SetLoopRange(loopRange, LoopUpdateTypeEnum.SendToHost);

            // An empty range (begin equal to end) means looping is off. SetLoopOn is called only
            // when this result differs from the current flag.
            var loopOn = sequence.LoopRange.Begin != sequence.LoopRange.End;
            if (sequence.IsLoopOn != loopOn)
            {
                mainVM.SetLoopOn(loopOn);
            }
        }
    }
}
