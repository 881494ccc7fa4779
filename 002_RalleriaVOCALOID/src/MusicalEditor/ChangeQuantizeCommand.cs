/*
 * Handles commands that change the editor's quantize grid. A command can step the grid one place
 * finer or coarser, jump straight to a fixed value, switch between straight and triplet grids, or
 * turn quantize off. Each instance is built for one kind of change and keeps it. When a temporary
 * quantize is active, the command reads and writes the saved value instead of the live one, so the
 * temporary grid stays in effect. Every run also reports the command's name to analytics.
 */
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
            /// <summary>
            /// Next and Previous are worked out from the current grid, ToggleTriplet maps it to its
            /// counterpart, and the rest select a fixed grid.
            /// </summary>
            Next, Previous,
            One, Half, Quarter, Eighth, Sixteenth, ThirtySecond, SixtyFourth, ToggleTriplet, Off
        }
        private readonly QuantizeChange quantizeChange;                         //変更方向
        /// <summary>
        /// Holds an entry for every QuantizeChange member, so the indexer lookup in ExecuteBody
        /// always finds a name; a new member needs an entry here too.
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
        /// <summary>
        /// Straight grids ordered from coarse to fine, with Off last, so stepping forward runs from
        /// One down to SixtyFourth and then to Off.
        /// </summary>
        private static readonly List<QuantizeTypeEnum> quantizeList = [
            QuantizeTypeEnum.One,
            QuantizeTypeEnum.Half,
            QuantizeTypeEnum.Quarter,
            QuantizeTypeEnum.Eighth,
            QuantizeTypeEnum.Sixteenth,
            QuantizeTypeEnum.ThirtySecond,
            QuantizeTypeEnum.SixtyFourth,
            QuantizeTypeEnum.Off,
        ];
        /// <summary>
        /// Triplet grids in the same coarse-to-fine order; there is no triplet One, so this list
        /// starts at Half.
        /// </summary>
        private static readonly List<QuantizeTypeEnum> tripletList = [
            QuantizeTypeEnum.Half_Triplet,
            QuantizeTypeEnum.Quarter_Triplet,
            QuantizeTypeEnum.Eighth_Triplet,
            QuantizeTypeEnum.Sixteenth_Triplet,
            QuantizeTypeEnum.ThirtySecond_Triplet,
            QuantizeTypeEnum.SixtyFourth_Triplet,
        ];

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
                // While a temporary quantize is on, the live Quantize holds the temporary grid, so
                // stepping is based on the grid that will come back afterwards.
                var current = vm.IsTemporaryQuantize ? vm.PrevQuantizeType : vm.Quantize;
                var next = quantizeChange switch
                {
                    QuantizeChange.Next => GetNextQuantize(current),
                    QuantizeChange.Previous => GetPreviousQuantize(current),
                    QuantizeChange.One => QuantizeTypeEnum.One,
                    QuantizeChange.Half => QuantizeTypeEnum.Half,
                    QuantizeChange.Quarter => QuantizeTypeEnum.Quarter,
                    QuantizeChange.Eighth => QuantizeTypeEnum.Eighth,
                    QuantizeChange.Sixteenth => QuantizeTypeEnum.Sixteenth,
                    QuantizeChange.ThirtySecond => QuantizeTypeEnum.ThirtySecond,
                    QuantizeChange.SixtyFourth => QuantizeTypeEnum.SixtyFourth,
                    QuantizeChange.ToggleTriplet => ToggleTriplet(current),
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

                // Analytics is sent only when a view model exists, which is also the only case
                // where a change is made.
                AnalyticsController.Instance.SendExecuteCommand(commandNameDict[quantizeChange]);
            }
        }
        //----------------
        // トリプレットか
        //----------------
        private static bool IsTriplet(QuantizeTypeEnum type)
        {
            return tripletList.Contains(type);
        }
        private static QuantizeTypeEnum GetNextQuantize(QuantizeTypeEnum current)
        {
            // Straight grids clamp at both ends: Quarter (index 2) steps to Eighth (3), and Off
            // (the last index) stays Off.
            var index = quantizeList.IndexOf(current);
            if (index != -1)
            {
                return quantizeList[Math.Min(index + 1, quantizeList.Count - 1)];
            }
            var tripletIndex = tripletList.IndexOf(current);
            if (tripletIndex != -1)
            {
                var nextTripletIndex = tripletIndex + 1;
                // Stepping past the finest triplet gives Off; SixtyFourth_Triplet (index 5) is the
                // last entry and leads to Off.
                return nextTripletIndex == tripletList.Count ? QuantizeTypeEnum.Off : tripletList[nextTripletIndex];
            }
            // A grid in neither list is returned as it is.
            return current;
        }
        private static QuantizeTypeEnum GetPreviousQuantize(QuantizeTypeEnum current)
        {
            var index = quantizeList.IndexOf(current);
            if (index != -1)
            {
                // One (index 0) stays One, and Off steps back to SixtyFourth.
                return quantizeList[Math.Max(index - 1, 0)];
            }
            var tripletIndex = tripletList.IndexOf(current);
            if (tripletIndex != -1)
            {
                // The coarsest triplet, Half_Triplet, steps back to the straight One because the
                // triplet list has no coarser entry.
                return tripletIndex == 0 ? QuantizeTypeEnum.One : tripletList[tripletIndex - 1];
            }
            return current;
        }
        private static QuantizeTypeEnum ToggleTriplet(QuantizeTypeEnum current)
        {
            // Off has no triplet counterpart, so toggling it does nothing.
            if (current is QuantizeTypeEnum.Off)
            {
                return QuantizeTypeEnum.Off;
            }

            if (IsTriplet(current))
            {
                // A triplet maps to the straight grid whose GetDenom is two thirds of its own; for
                // example, a triplet with denominator 12 matches a straight grid with 8, since
                // 12*2 = 8*3. With no match the grid is left unchanged.
                var index = quantizeList.FindIndex(quantize => current.GetDenom() * 2 == quantize.GetDenom() * 3);
                return index != -1 ? quantizeList[index] : current;
            }
            else
            {
                if (quantizeList.Contains(current))
                {
                    // The reverse of the triplet mapping: a straight grid with denominator 8
                    // matches a triplet with 12. One has no triplet in tripletList, so it normally
                    // stays as it is.
                    var index = tripletList.FindIndex(triplet => (current.GetDenom() * 3) == (triplet.GetDenom() * 2));
                    return index != -1 ? tripletList[index] : current;
                }
            }
            return current;
        }
    }
}
