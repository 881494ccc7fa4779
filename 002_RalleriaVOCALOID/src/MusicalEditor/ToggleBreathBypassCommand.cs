using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.MusicalEditor
{
    // -----------------------------------
    // アクティブパートのブレスの有効・無効を切り替え
    // -----------------------------------
    public class ToggleBreathBypassCommand : DelegateCommand
    {
        public ToggleBreathBypassCommand()
        {
            Set(CanExecuteBody, ExecuteBody);
        }

        private bool CanExecuteBody(object parameter)
        {
            return MusicalEditorVM?.ActivePart?.BreathEffect is not null;
        }

        private void ExecuteBody(object parameter)
        {
            // Needs both the sequence and a breath effect on the active part; otherwise returns
            // without opening a transaction.
            if (MusicalEditorVM is not { Sequence: { } sequence, ActivePart: { BreathEffect: { } breathEffect } })
            {
                return;
            }
            using (var tran = new Transaction(sequence))
            {
                // Result is assigned inside the using block, so it is set before the transaction
                // is disposed.
                tran.Result = breathEffect.SetBypass(!breathEffect.IsBypassed);
            }
        }
    }
}
