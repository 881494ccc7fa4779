/*
 * Clears the main view model's temporary settings, then opens the manual address stored in the
 * resources through the system shell, which UseShellExecute enables for a URL. Without a
 * MainViewModel, nothing happens.
 */
using System.Diagnostics;
using Ralleria.VOCALOID.Properties;

namespace Ralleria.VOCALOID
{
    /// <summary>
    /// OpenManual コマンドです。
    /// </summary>
    public class OpenManualCommand : DelegateCommand
    {
        /// <summary>
        /// コンストラクタです。
        /// </summary>
        public OpenManualCommand()
        {
            Set(ExecuteBody);
        }

        /// <summary>
        /// 実行本体です。
        /// </summary>
        private void ExecuteBody(
            object? parameter)
        {
            if (!(MainVM is MainViewModel mainVM))
                return;

            mainVM.ClearTemporarySettings();
            Process.Start(new ProcessStartInfo(Resources.String_OpenManualURL) { UseShellExecute = true });
        }
    }
}
