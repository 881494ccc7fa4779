/*
 * Moves the selected notes of the active part toward their nearest grid line. A Full command moves
 * them all the way onto the grid, and a Half command moves them halfway. All moves are made in one
 * transaction, which stops at the first move that fails. Analytics is sent after the transaction
 * whether or not anything moved.
 */
using System;
using System.Collections.Generic;
using Ralleria.VOCALOID.Analytics;
using Ralleria.VOCALOID.Design;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.MusicalEditor
{
    // ----------------------
    // Quantize Notes コマンド
    // ----------------------
    public class QuantizeNotesCommand : DelegateCommand
    {
        //--------
        // 変数
        //--------
        public enum QuantizeNotesType
        {
            /// <summary>
            /// Full uses rate 1 and Half uses rate 0.5 in QuantizeNotes.
            /// </summary>
            Full, Half
        }
        private readonly QuantizeNotesType quantizeNotesType;   // クオンタイズの種類

        public QuantizeNotesCommand(QuantizeNotesType quantizeNotesType)
        {
            Set(CanExecuteBody, ExecuteBody);
            this.quantizeNotesType = quantizeNotesType;
        }

        //--------------------------------
        // コマンド実行可能チェック(コマンドルーチン)
        //--------------------------------
        public bool CanExecuteBody(object parameter)
        {
            // Quantize must be on, because with Off there is no grid to snap to.
            if (MusicalEditorVM is MusicalEditorViewModel musicalEditorVm &&
                musicalEditorVm.ActivePart is WIVSMMidiPart activePart &&
                musicalEditorVm.Quantize != QuantizeTypeEnum.Off)
            {
                return activePart.HasSelectedNote;
            }
            return false;
        }
        //------------------------------
        // コマンド実行(コマンドルーチン)
        //------------------------------
        private void ExecuteBody(object parameter)
        {
            switch (quantizeNotesType)
            {
                case QuantizeNotesType.Full:
                    QuantizeNotes(1);
                    break;
                case QuantizeNotesType.Half:
                    QuantizeNotes(0.5f);
                    break;
            }
        }
        private void QuantizeNotes(float rate)
        {
            if (VSMSequence is { } vsmSequence &&
                Sequence is { } sequence &&
                MusicalEditorVM is MusicalEditorViewModel musicalEditorVm &&
                musicalEditorVm.ActivePart is { } activePart &&
                musicalEditorVm.Quantize != QuantizeTypeEnum.Off)
            {
                List<WIVSMNote> selectedNotes = activePart.SelectedNotes;
                if (selectedNotes.Count == 0)
                {
                    return;
                }
                using (var trnsn = new Transaction(sequence))
                {
                    // Result stays false when every note is already on its target, or when a move
                    // fails.
                    trnsn.Result = false;
                    foreach (WIVSMNote note in selectedNotes)
                    {
                        VSMAbsTick absTick = note.AbsPosTick;
                        VSMAbsTick quantizedTick = vsmSequence.GetQuantizedTick(absTick, QuantizeStrategy.Nearest, musicalEditorVm.Quantize);
                        // Rate scales the distance moved from the note's position toward the grid;
                        // at rate 0.5 a note at 500 with the nearest grid line at 480 lands at
                        // 490.
                        VSMAbsTick destTick = absTick.InterpolateLinear(quantizedTick, rate);
                        if (destTick != absTick)
                        {
                            // MoveNote takes the destination relative to the part's start, so the
                            // absolute target has the part's position subtracted.
                            VSMRelTick relMovement = destTick - activePart.AbsPosTick;
                            trnsn.Result = activePart.MoveNote(relMovement, note);
                            if (!trnsn.Result)
                            {
                                // The first failed move ends the loop, and Result stays false.
                                break;
                            }
                        }
                    }
                }
                // Reported after the transaction has closed, even when no note moved.
                var commandName = (quantizeNotesType == QuantizeNotesType.Full) ? CommandLibrary.FullQuantizeNotesCommand.Name : CommandLibrary.HalfQuantizeNotesCommand.Name;
                AnalyticsController.Instance.SendExecuteCommand(commandName);
            }
        }
    }
}
