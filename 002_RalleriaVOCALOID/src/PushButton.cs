/*
 * A button with three icon dependency properties for the normal, pressed and disabled looks,
 * registered here with no default value and shared with PushRadioButton and PushToggleButton
 * through AddOwner. It takes the default style keyed to its own type. It raises
 * PushButtonMouseDownDelegate for left and right presses once the base button handling has run.
 * The class stores the icons but never reads them itself.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Ralleria.VOCALOID {
    /// <summary>
    /// PushButtonクラス
    /// </summary>
    public class PushButton : Button {
        #region DependencyProperty
        /// <summary>
        /// NormalIconプロパティ
        /// </summary>
        public static readonly DependencyProperty NormalIconProperty = DependencyProperty.Register("NormalIcon", typeof(object), typeof(PushButton));

        /// <summary>
        /// PressedIconプロパティ
        /// </summary>
        public static readonly DependencyProperty PressedIconProperty = DependencyProperty.Register("PressedIcon", typeof(object), typeof(PushButton));

        /// <summary>
        /// DisabledIconプロパティ
        /// </summary>
        public static readonly DependencyProperty DisabledIconProperty = DependencyProperty.Register("DisabledIcon", typeof(object), typeof(PushButton));
        #endregion // DependencyProperty

        #region Property
        /// <summary>
        /// Normalアイコンゲッタ、セッタ
        /// </summary>
        public object NormalIcon {
            // The wrappers only call GetValue and SetValue; bindings and style setters go to the
            // dependency property directly and skip them, so no logic belongs here.
            get { return GetValue(NormalIconProperty); }
            set { SetValue(NormalIconProperty, value); }
        }

        /// <summary>
        /// Pressedアイコンゲッタ、セッタ
        /// </summary>
        public object PressedIcon {
            get { return GetValue(PressedIconProperty); }
            set { SetValue(PressedIconProperty, value); }
        }
        
        /// <summary>
        /// Disabledアイコンゲッタ、セッタ
        /// </summary>
        public object DisabledIcon {
            get { return GetValue(DisabledIconProperty); }
            set { SetValue(DisabledIconProperty, value); }
        }
        #endregion // Property

        #region Event
        /// <summary>
        /// PushButtonMouseDownイベント
        /// </summary>
        public event EventHandler<MouseButtonEventArgs> PushButtonMouseDownDelegate;
        #endregion // Event

        #region Constructor
        /// <summary>
        /// Points the default style lookup at this type instead of Button.
        /// </summary>
        static PushButton() {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(
                typeof(PushButton),
                new FrameworkPropertyMetadata(typeof(PushButton))
            );
        }
        #endregion // Constructor

        #region Overrides

        /// <summary>
        /// マウス左ボタンダウンオーバーライド
        /// </summary>
        /// <param name="e">マウスボタンイベントデータ</param>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e) {
            // The base runs first, so the button's own press handling, such as mouse capture and
            // the pressed state, is done before subscribers are told.
            base.OnMouseLeftButtonDown(e);
            PushButtonMouseDownDelegate?.Invoke(this, e);
        }
        
        /// <summary>
        /// マウス右ボタンダウンオーバーライド
        /// </summary>
        /// <param name="e">マウスボタンイベントデータ</param>
        protected override void OnMouseRightButtonDown(MouseButtonEventArgs e) {
            // A right press raises the same event; subscribers tell the two buttons apart with
            // e.ChangedButton.
            base.OnMouseRightButtonDown(e);
            PushButtonMouseDownDelegate?.Invoke(this, e);
        }
        #endregion // Overrides
    }
}
