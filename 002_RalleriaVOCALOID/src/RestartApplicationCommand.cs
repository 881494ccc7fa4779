namespace Ralleria.VOCALOID
{
    /// <summary>
    /// RestartApplication コマンド
    /// </summary>
    public class RestartApplicationCommand : DelegateCommand
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public RestartApplicationCommand()
        {
            Set(CanExecuteBody, ExecuteBody);
        }

        /// <summary>
        /// CanExecute 本体処理
        /// </summary>
        private bool CanExecuteBody(object? parameter)
        {
            // This command is always disabled, so the empty body never runs from the UI.
            return false;
        }

        /// <summary>
        /// 本体処理
        /// </summary>
        private void ExecuteBody(
            object? parameter)
        {
        }
    }
}
