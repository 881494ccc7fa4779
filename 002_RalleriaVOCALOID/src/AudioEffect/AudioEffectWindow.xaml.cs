/*
 * Hosts the audio effect view in a dialog that hides rather than closes. It sends keystrokes
 * outside text controls on to the main window's shortcut handling. It also forwards its view
 * model's effect updates to the embedded view's model.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Ralleria.VOCALOID.AudioEffect
{
    /// <summary>
    /// AudioEffectWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class AudioEffectWindow : DialogBase
    {
        public AudioEffectWindow()
        {
            InitializeComponent();

            this._vm.UpdateAudioEffect += this.xAudioEffectView._vm.UpdateAudioEffect;
        }

        private void OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            var focusElement = Keyboard.FocusedElement;
            // Keys typed into text controls stay there instead of triggering shortcuts.
            if (focusElement is TextBox || focusElement is TextBlock)
            {
                return;
            }

            if (!(Application.Current.MainWindow is MainWindow vocaloidWindow))
            {
                return;
            }

            vocaloidWindow.ExecuteShortcutKey(e, vocaloidWindow.LastFocusedElement);
        }

        private void OnClosing(object sender, CancelEventArgs e)
        {
            // Cancelling the close keeps this window for reuse. The selector is cleared before
            // hiding.
            e.Cancel = true;
            this._vm.AudioEffectSelector = null;
            this.Hide();
        }
    }
}
