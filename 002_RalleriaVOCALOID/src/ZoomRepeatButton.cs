/*
 * A repeat button with no style override that raises ZoomRepeatButtonMouseDownDelegate on each
 * left or right press after the base handling. The event fires once per press, not once per
 * repeated click.
 */
using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Ralleria.VOCALOID {
    /// <summary>
    /// ZoomRepeatButton
    /// </summary>
    public class ZoomRepeatButton : RepeatButton {
   
        #region Event
        /// <summary>
        /// ZoomRepeatButtonMouseDownイベント
        /// </summary>
        public event EventHandler<MouseButtonEventArgs> ZoomRepeatButtonMouseDownDelegate;
        #endregion // Event

        #region Overrides

        /// <summary>
        /// マウス左ボタンダウンオーバーライド
        /// </summary>
        /// <param name="e">マウスボタンイベントデータ</param>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e) {
            // The base runs first, so subscribers hear of the press after the button has taken it.
            base.OnMouseLeftButtonDown(e);
            ZoomRepeatButtonMouseDownDelegate?.Invoke(this, e);
        }

        /// <summary>
        /// マウス右ボタンダウンオーバーライド
        /// </summary>
        /// <param name="e">マウスボタンイベントデータ</param>
        protected override void OnMouseRightButtonDown(MouseButtonEventArgs e) {
            // A right press raises the same event; subscribers tell the two buttons apart with
            // e.ChangedButton.
            base.OnMouseRightButtonDown(e);
            ZoomRepeatButtonMouseDownDelegate?.Invoke(this, e);
        }
        #endregion // Overrides
    }
}
