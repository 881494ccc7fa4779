/*
 * Switches the main view model's auto-scroll mode between On and Off. Nothing happens without a
 * MainViewModel.
 */
namespace Ralleria.VOCALOID
{
    /// <summary>
    /// ToggleAutoScroll コマンド
    /// </summary>
    public class ToggleAutoScrollCommand : DelegateCommand
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ToggleAutoScrollCommand()
        {
            Set(ExecuteBody);
        }

        /// <summary>
        /// 本体処理
        /// </summary>
        private void ExecuteBody(
            object? parameter)
        {
            if (!(MainVM is MainViewModel mainVM))
                return;

            // Only On counts as enabled, so every other value of the mode is switched to On.
            if (mainVM.AutoScrollMode == AutoScrollMode.On)
            {
                mainVM.AutoScrollMode = AutoScrollMode.Off;
            }
            else
            {
                mainVM.AutoScrollMode = AutoScrollMode.On;
            }
        }
    }
}
