using System.Windows;

namespace Ralleria.VOCALOID.MusicalEditor
{
    // -------------------------------------
    // ノート編集時のガイド音の再生を切り替え
    // -------------------------------------
    public class TogglePlaybackGuideSoundCommand : DelegateCommand
    {
        public TogglePlaybackGuideSoundCommand()
        {
            Set(ExecuteBody);
        }

        private void ExecuteBody(object parameter)
        {
            if (MusicalEditorVM is not MusicalEditorViewModel musicalEditorVm)
            {
                return;
            }
            bool enabled = !musicalEditorVm.IsPlaybackGuideSoundEnabled;
            musicalEditorVm.IsPlaybackGuideSoundEnabled = enabled;
            // The setting is kept for the next start, and the toolbar button follows a change made
            // from the keyboard.
            UserSettings.Instance.RegisterPlaybackGuideSound(enabled);
            (Application.Current?.MainWindow as MainWindow)?.xMusicalEditorDiv?.UpdatePlaybackGuideSoundToggleButton();
        }
    }
}
