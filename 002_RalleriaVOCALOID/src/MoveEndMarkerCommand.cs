/*
 * Moves the loop end marker based on the current song position, sends the new range to the host,
 * and keeps the loop on/off flag consistent with whether the range is empty.
 */
namespace Ralleria.VOCALOID {
    /// <summary>
    /// 「繰り返しの終わりマーカーを移動」メニューコマンド
    /// </summary>
    public class MoveEndMarkerCommand : DelegateCommand {

        /// <summary>
        /// 「繰り返しの終わりマーカーを移動」メニューコマンド のコンストラクタ
        /// </summary>
        public MoveEndMarkerCommand() {
            Set(ExecuteBody);
        }

        /// <summary>
        /// 「繰り返しの終わりマーカーを移動」メニューコマンド のメイン処理
        /// </summary>
        /// <param name="parameter">呼出し時のパラメータにより影響を受けない</param>
        private void ExecuteBody(object? parameter) {
            var sequence = VSMSequence;
            if (sequence == null) {
                return;
            }
            var mainVM = MainVM;
            if (mainVM == null) {
                return;
            }
            // The song position is cast to int, so any fractional part is truncated before the
            // range is calculated.
            var newRange = sequence.CalcLoopRange(false, (int)mainVM.SongPosition, true);
            mainVM.SetLoopRange(newRange, LoopUpdateTypeEnum.SendToHost);
            // This reads sequence.LoopRange after SetLoopRange. For example, a range of 480–480
            // counts as empty and switches looping off.
            var isNotEmptyLoopRange = sequence.LoopRange.Begin != sequence.LoopRange.End;
            // SetLoopOn is called only when the flag actually needs to change.
            if (sequence.IsLoopOn != isNotEmptyLoopRange) {
                mainVM.SetLoopOn(isNotEmptyLoopRange);
            }
        }
    }
}
