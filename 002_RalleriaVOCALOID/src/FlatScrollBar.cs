/*
 * A scroll bar that takes the default style keyed to its own type and raises
 * FlatScrollBarPreviewMouseDownDelegate on each left or right press. The event fires in the
 * tunneling preview phase, after the base handling, so the owner learns of a press before the
 * bar's inner parts receive the bubbling events.
 */
using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Ralleria.VOCALOID {
    /// <summary>
    /// フラットスクロールバー
    /// </summary>
    public class FlatScrollBar : ScrollBar {
        static FlatScrollBar() {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(
                typeof(FlatScrollBar),
                new FrameworkPropertyMetadata(typeof(FlatScrollBar))
            );
        }
   
        #region Event
        /// <summary>
        /// FlatScrollBarPreviewMouseDownイベント
        /// </summary>
        public event EventHandler<MouseButtonEventArgs> FlatScrollBarPreviewMouseDownDelegate;
        #endregion // Event

        #region Overrides

        /// <summary>
        /// マウス左ボタンダウンオーバーライド
        /// </summary>
        /// <param name="e">マウスボタンイベントデータ</param>
        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e) {
            base.OnPreviewMouseLeftButtonDown(e);
            // Both buttons raise the same event; subscribers tell them apart with e.ChangedButton.
            FlatScrollBarPreviewMouseDownDelegate?.Invoke(this, e);
        }

        /// <summary>
        /// マウス右ボタンダウンオーバーライド
        /// </summary>
        /// <param name="e">マウスイベントデータ</param>
        protected override void OnPreviewMouseRightButtonDown(MouseButtonEventArgs e) {
            base.OnPreviewMouseRightButtonDown(e);
            FlatScrollBarPreviewMouseDownDelegate?.Invoke(this, e);
        }
        #endregion // Overrides
    }
}
