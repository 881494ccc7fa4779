using System;
using System.Windows;
using System.Windows.Input;

namespace Ralleria.VOCALOID
{
    /// <summary>
    /// 実行処理と実行可否判定をデリゲートで受け取るコマンドの基底クラスです。
    /// 派生クラスはコンストラクタで Set を呼び、処理を登録します。
    /// </summary>
    public partial class DelegateCommand : ICommand
    {
        private Func<object?, bool> canExecute;

        private Action<object?> execute;

        /// <summary>
        /// メインウィンドウのビューモデル
        /// </summary>
        protected static MainViewModel MainVM => Application.Current?.MainWindow?.DataContext as MainViewModel;

        /// <summary>
        /// メインウィンドウの中でフォーカスを持つ要素
        /// </summary>
        protected static IInputElement FocusedElementInMainWindow
            => Application.Current?.MainWindow is { } window ? FocusManager.GetFocusedElement(window) : null;

        /// <summary>
        /// 実行可否が変わったかもしれないときに発生します (WPF の再評価要求に従います)。
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        /// <summary>
        /// 実行可否判定と実行処理を登録します。
        /// </summary>
        protected void Set(Func<object?, bool> canExecute, Action<object?> execute)
        {
            this.canExecute = canExecute;
            this.execute = execute;
        }

        /// <summary>
        /// 常に実行可能な実行処理を登録します。
        /// </summary>
        protected void Set(Action<object?> execute)
            => Set(null, execute);

        /// <summary>
        /// 実行可能か判定します。判定処理が無ければ実行可能です。
        /// </summary>
        public bool CanExecute(object? parameter)
            => canExecute?.Invoke(parameter) ?? true;

        /// <summary>
        /// 実行処理を呼びます。
        /// </summary>
        public void Execute(object? parameter)
            => execute?.Invoke(parameter);
    }
}
