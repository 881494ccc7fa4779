using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Ralleria.VOCALOID.Analytics;
using Ralleria.VOCALOID.MusicalEditor;

namespace Ralleria.VOCALOID.MusicalEditor
{
    // --------------------------------------------
    // Quantizeをasc、desc方向に1ステップ変更する
    // --------------------------------------------
    public class ChangeQuantizeCommand : DelegateCommand
    {
        //--------
        // 変数
        //--------
        public enum QuantizeChange
        {
            Next, Previous,
            One, Half, Quarter, Eighth, Sixteenth, ThirtySecond, SixtyFourth, ToggleTriplet, Off
        }
        private readonly QuantizeChange quantizeChange;                         //変更方向
        /// <summary>
        /// Maps each command variant to the name sent to analytics. Half maps to the
        /// half-quantize-notes command name, not a quantize-size command name.
        /// </summary>
        static private readonly Dictionary<QuantizeChange, String> commandNameDict = new Dictionary<QuantizeChange, string>(){
                {QuantizeChange.Next , CommandLibrary.QuantizeNextCommand.Name},
                {QuantizeChange.Previous , CommandLibrary.QuantizePreviousCommand.Name},
                {QuantizeChange.One , CommandLibrary.Quantize1Command.Name},
                {QuantizeChange.Half , CommandLibrary.HalfQuantizeNotesCommand.Name},
                {QuantizeChange.Quarter , CommandLibrary.Quantize4Command.Name},
                {QuantizeChange.Eighth , CommandLibrary.Quantize8Command.Name},
                {QuantizeChange.Sixteenth , CommandLibrary.Quantize16Command.Name},
                {QuantizeChange.ThirtySecond , CommandLibrary.Quantize32Command.Name},
                {QuantizeChange.SixtyFourth , CommandLibrary.Quantize64Command.Name},
                {QuantizeChange.ToggleTriplet , CommandLibrary.QuantizeTripletCommand.Name},
                {QuantizeChange.Off , CommandLibrary.QuantizeOffCommand.Name},
        };
        public ChangeQuantizeCommand(QuantizeChange quantizeChange)
        {
            Set(ExecuteBody);
            this.quantizeChange = quantizeChange;
        }
        //------------------------------
        // コマンド実行(コマンドルーチン)
        //------------------------------
        private void ExecuteBody(object parameter)
        {
            var vm = MusicalEditorVM;
            if (vm is not null)
            {
                // While a temporary quantize is active, the saved value is the one stepped and
                // written back, so the temporary value is left untouched until it ends.
                var current = vm.IsTemporaryQuantize ? vm.PrevQuantizeType : vm.Quantize;
                var next = quantizeChange switch
                {
                    QuantizeChange.Next => QuantizeSteps.Next(current),
                    QuantizeChange.Previous => QuantizeSteps.Previous(current),
                    QuantizeChange.One => QuantizeTypeEnum.One,
                    QuantizeChange.Half => QuantizeTypeEnum.Half,
                    QuantizeChange.Quarter => QuantizeTypeEnum.Quarter,
                    QuantizeChange.Eighth => QuantizeTypeEnum.Eighth,
                    QuantizeChange.Sixteenth => QuantizeTypeEnum.Sixteenth,
                    QuantizeChange.ThirtySecond => QuantizeTypeEnum.ThirtySecond,
                    QuantizeChange.SixtyFourth => QuantizeTypeEnum.SixtyFourth,
                    QuantizeChange.ToggleTriplet => QuantizeSteps.ToggleTriplet(current),
                    QuantizeChange.Off => QuantizeTypeEnum.Off,
                    _ => current,
                };

                if (vm.IsTemporaryQuantize)
                {
                    vm.PrevQuantizeType = next;
                }
                else
                {
                    vm.Quantize = next;
                }

                // Every QuantizeChange value must have an entry in commandNameDict, or this lookup
                // throws KeyNotFoundException after the quantize has already been changed.
                AnalyticsController.Instance.SendExecuteCommand(commandNameDict[quantizeChange]);
            }
        }
    }
}
