/*
 * Command that flips the editor view model's lyric input mode between letter and phonetic-symbol
 * entry on each run, and does nothing when no view model is available.
 */
namespace Ralleria.VOCALOID.MusicalEditor
{
    public class ChangeInputtingModeCommand:
        DelegateCommand
    {
        public ChangeInputtingModeCommand() : base()
        {
            Set(ExecuteBody);
        }
        private void ExecuteBody(object parameter)
        {
            // Read once into a local so the null check and the toggle use the same instance.
            var vm = MusicalEditorVM;
            if (vm is null)
            {
                return;
            }
            // Toggles between the two modes; any other value becomes Letter.
            vm.LyricInputMode = vm.LyricInputMode == LyricInputModeEnum.Letter ?
                LyricInputModeEnum.PhoneticSymbol : LyricInputModeEnum.Letter;
        }
    }
}
