/*
 * Deletes the selected notes, bars or break points of the active track as one transaction, inside
 * a notifier that reports the selection change to the sequence.
 */
namespace Ralleria.VOCALOID.MusicalEditor

{
    /// <summary>
    /// 削除を行うコマンドを実装したクラスです。
    /// </summary>
    public class EditRemoveCommand : DelegateCommand
    {
        public EditRemoveCommand()
        {
            Set(CanExecuteBody, ExecuteBody);
        }

        private bool CanExecuteBody(object parameter)
        {
            MusicalEditorViewModel mevm = MusicalEditorVM;
            // Without an active track nothing can be removed, whatever bars or break points the
            // view model reports.
            if (mevm?.ActiveTrack is not { } track)
            {
                return false;
            }
            return track.HasSelectedNote ||
                mevm.HasSelectedBar() ||
                mevm.HasSelectedBreakPoint();
        }

        private void ExecuteBody(object parameter)
        {
            if (VSMSequence is not { } vsmSequence ||
                Sequence is not { } sequence ||
                MusicalEditorVM is not { } mevm)
            {
                return;
            }

            // The notifier encloses the transaction, so it is disposed only after the transaction
            // has received the removal result.
            using (new SelectionNotifier(sequence))
            {
                using (Transaction transaction = new Transaction(vsmSequence))
                {
                    transaction.Result = mevm.RemoveSelectedParameter();
                }
            }
        }
    }
}
