/*
 * A text box that switches the input method on while it holds keyboard focus and off again when
 * focus leaves. IME input is therefore available only while typing in this box.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Ralleria.VOCALOID.Controls;

namespace Ralleria.VOCALOID {
    /// <summary>
    /// IMEを有効にするTextBox
    /// </summary>
    public class EnableIMETextBox : ContextMenuTextBox {

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public EnableIMETextBox() {
            // The true argument registers for handled events too, so the IME switch still happens
            // when another handler has already marked the focus event handled.
            this.AddHandler(GotKeyboardFocusEvent, new KeyboardFocusChangedEventHandler(this.OnGotKeyboardFocus), true);
            this.AddHandler(LostKeyboardFocusEvent, new KeyboardFocusChangedEventHandler(this.OnLostKeyboardFocus), true);
        }

        /// <summary>
        /// キーボードフォーカスを取得したときのイベントハンドラ。
        /// </summary>
        /// <param name="sender">送信者。</param>
        /// <param name="e">キーボードフォーカスが変わったイベントのパラメータ。</param>
        private void OnGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e) {
            //IMEを有効に設定する。
            InputMethod.SetIsInputMethodEnabled(this, true);
        }

        /// <summary>
        /// キーボードフォーカスを失ったときのイベントハンドラ。
        /// </summary>
        /// <param name="sender">送信者。</param>
        /// <param name="e">キーボードフォーカスが変わったイベントのパラメータ。</param>
        private void OnLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e) {
            //IMEを無効に設定する。
            InputMethod.SetIsInputMethodEnabled(this, false);
        }
    }
}
