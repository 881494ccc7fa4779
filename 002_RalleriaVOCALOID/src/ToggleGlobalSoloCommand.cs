/*
 * Toggles global solo through the mixer view model, reading the current state from the ruler
 * header's global solo button, and reports the command to analytics. CanExecute requires only the
 * track editor view model.
 */
using Ralleria.VOCALOID.Analytics;
using Ralleria.VOCALOID.Mixer;
using Ralleria.VOCALOID.TrackEditor;

namespace Ralleria.VOCALOID
{
    /// <summary>
    /// ToggleGlobalSoloコマンド。
    /// </summary>
    public class ToggleGlobalSoloCommand : DelegateCommand
    {
        /// <summary>
        /// コンストラクタ。
        /// </summary>
        public ToggleGlobalSoloCommand()
        {
            Set(CanExecuteBody, ExecuteBody);
        }

        /// <summary>
        /// CanExecute本体処理。
        /// </summary>
        private bool CanExecuteBody(object? parameter)
        {
            return TrackEditorVM is not null;
        }

        /// <summary>
        /// 本体処理。
        /// </summary>
        private void ExecuteBody(
            object? parameter)
        {
            // If any link in the header chain is null, or IsChecked is null, the pattern fails and
            // nothing is changed or reported.
            if (!(MixerVM is MixerViewModel mixerVM &&
                TrackEditorDiv?.xRulerHeaderView?.xGlobalSoloButton?.IsChecked is bool isGlobalSolo))
                return;

            mixerVM.SetGlobalSolo(!isGlobalSolo);

            var commandName = CommandLibrary.ToggleGlobalSoloCommand.Name;
            AnalyticsController.Instance.SendExecuteCommand(commandName);
        }
    }
}
