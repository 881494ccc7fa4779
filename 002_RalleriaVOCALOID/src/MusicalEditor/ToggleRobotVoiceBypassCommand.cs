using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.MusicalEditor
{
    // -----------------------------------------
    // アクティブパートのロボットボイスの有効・無効を切り替え
    // -----------------------------------------
    public class ToggleRobotVoiceBypassCommand : DelegateCommand
    {
        public ToggleRobotVoiceBypassCommand()
        {
            Set(CanExecuteBody, ExecuteBody);
        }

        private bool CanExecuteBody(object parameter)
        {
            return MusicalEditorVM?.ActivePart?.RobotVoiceEffect is not null;
        }

        private void ExecuteBody(object parameter)
        {
            // Needs both the sequence and a robot voice effect on the active part, matching the
            // CanExecuteBody test.
            if (MusicalEditorVM is not { Sequence: { } sequence, ActivePart: { RobotVoiceEffect: { } robotVoiceEffect } })
            {
                return;
            }
            // The toggle button shows "enabled" as checked, which is the opposite of bypassed.
            using (var tran = new Transaction(sequence))
            {
                // Result is assigned inside the using block, so it is set before the transaction
                // is disposed.
                tran.Result = robotVoiceEffect.SetBypass(!robotVoiceEffect.IsBypassed);
            }
        }
    }
}
