/*
 * Shifts the lyrics of the selected notes right through the view model's LyricMoveRight. It is
 * enabled only when notes are selected in a single part and the active part has a straight
 * selection.
 */
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.MusicalEditor

{
    /// <summary>
    /// 選択歌詞右シフトコマンドを実装したクラスです。
    /// </summary>
    public class ShiftLyricsRightCommand : DelegateCommand
    {
        public ShiftLyricsRightCommand()
        {
            Set(CanExecuteBody, ExecuteBody);
        }

        private bool CanExecuteBody(object parameter)
        {
            if (Sequence is not { } sequence ||
                MusicalEditorVM?.ActivePart is not { } activePart)
            {
                return false;
            }

            // A note selection spanning several parts disables the command even if the active part
            // qualifies.
            return !sequence.IsNoteSelectedInMultipleParts() &&
                activePart.HasStraightSelectedNote;
        }

        private void ExecuteBody(object parameter)
        {
            MusicalEditorVM?.LyricMoveRight();
        }
    }
}
