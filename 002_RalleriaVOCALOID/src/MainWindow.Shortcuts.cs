using System.Windows;
using System.Windows.Input;

namespace Ralleria.VOCALOID
{
    /// <summary>
    /// ショートカットキー。押されたキーに割り当てられたコマンドを、フォーカスのある要素から実行します。
    /// </summary>
    public partial class MainWindow
    {
        /// <summary>
        /// メインウィンドウの中で最後にキーボードフォーカスを持った要素 (別の窓からのキー入力を送る先)
        /// </summary>
        public IInputElement LastFocusedElement { get; private set; }

        partial void HookShortcutKeys()
        {
            // Preview events are used, so the focus target is recorded before any child handles
            // the event.
            PreviewGotKeyboardFocus += (s, e) => LastFocusedElement = e.NewFocus;
            PreviewKeyDown += (s, e) =>
            {
                // Keys typed into a text box stay with the text box and never trigger a shortcut.
                if (Keyboard.FocusedElement is System.Windows.Controls.Primitives.TextBoxBase)
                {
                    return;
                }
                ExecuteShortcutKey(e, Keyboard.FocusedElement);
            };
        }

        /// <summary>
        /// キーに割り当てられたコマンドを target から実行します。実行したら e.Handled を立てます。
        /// </summary>
        public void ExecuteShortcutKey(KeyEventArgs e, IInputElement target)
        {
            // While Alt is held, WPF reports Key.System and puts the real key in SystemKey.
            var key = e.Key == Key.System ? e.SystemKey : e.Key;
            if (App.CurrentShortcutManager?.Command(key, Keyboard.Modifiers) is not RoutedUICommand command)
            {
                return;
            }
            // With no focused element, the command is routed from the window itself.
            var commandTarget = target ?? this;
            if (command.CanExecute(null, commandTarget))
            {
                command.Execute(null, commandTarget);
                // Handled is set only when the command ran, so unassigned or disabled keys pass
                // on.
                e.Handled = true;
            }
        }
    }
}
