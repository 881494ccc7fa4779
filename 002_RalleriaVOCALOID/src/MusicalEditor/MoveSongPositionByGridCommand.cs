/*
 * Moves the song position one grid line left or right using the current quantize. The command is
 * disabled while recording or when quantize is off, and ExecuteBody checks both again before
 * acting. Moving right is capped at the last grid line before the end of MaxBarCount bars. The
 * target tick is sent to the main view model, and the direction is reported to analytics.
 */
using Ralleria.VOCALOID.Analytics;
using Ralleria.VOCALOID.Design;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.MusicalEditor
{
    // -------------------------------------------
    // GridによるSongPositionの移動コマンド
    // -------------------------------------------
    public class MoveSongPositionByGridCommand : DelegateCommand
    {
        //--------
        // 変数
        //--------
        private readonly bool toRight;  // 右方向に移動するか。trueなら右へ、falseなら左へ移動

        public MoveSongPositionByGridCommand(bool toRight)
        {
            this.toRight = toRight;
            // ExecuteBody checks recording and quantize again because it can run without
            // CanExecuteBody being asked first.
            Set(CanExecuteBody, ExecuteBody);
        }

        //--------------------------------
        // コマンド実行可能チェック(コマンドルーチン)
        //--------------------------------
        private bool CanExecuteBody(object parameter)
        {
            return VSMSequence is not null &&
                   MainVM is MainViewModel mainVm &&
                   MusicalEditorVM is MusicalEditorViewModel musicalEditorVm &&
                   !mainVm.IsRecording &&
                   musicalEditorVm.Quantize != QuantizeTypeEnum.Off;
        }
        //------------------------------
        // コマンド実行(コマンドルーチン)
        //------------------------------
        private void ExecuteBody(object parameter)
        {
            if (VSMSequence is { } vsmSequence &&
                MainVM is { } mainVm &&
                MusicalEditorVM is { } musicalEditorVm)
            {
                if (mainVm.IsRecording)
                {
                    return;
                }
                if (musicalEditorVm.Quantize == QuantizeTypeEnum.Off)
                {
                    return;
                }

                // 右方向の場合は譜面端までに制限
                VSMAbsTick tick;
                if (toRight)
                {
                    // One tick before the first tick past the last bar, rounded down, gives the
                    // last grid line still inside the score.
                    VSMAbsTick sequenceMaxTick = vsmSequence.GetQuantizedTick(vsmSequence.GetTickFromBar(Design.Sequence.MaxBarCount) - 1, QuantizeStrategy.Down, musicalEditorVm.Quantize);
                    // Searching from SongPosition + 1 and rounding up always moves forward, even
                    // when the position is already on a grid line. With a 480-tick grid, 960 goes
                    // to 1440 and 1000 goes to 1440.
                    tick = VSMAbsTick.Min(vsmSequence.GetQuantizedTick(mainVm.SongPosition + 1, QuantizeStrategy.Up, musicalEditorVm.Quantize), sequenceMaxTick);
                }
                else
                {
                    // Searching from SongPosition - 1 and rounding down always moves back. With a
                    // 480-tick grid, 960 goes to 480 and 1000 goes to 960.
                    tick = vsmSequence.GetQuantizedTick(mainVm.SongPosition - 1, QuantizeStrategy.Down, musicalEditorVm.Quantize);
                }
                mainVm.SetCurrentPosition(tick);
                AnalyticsController.Instance.SendExecuteCommand(toRight ? CommandLibrary.ForwardByGridCommand.Name : CommandLibrary.RewindByGridCommand.Name);
            }
        }
    }
}
