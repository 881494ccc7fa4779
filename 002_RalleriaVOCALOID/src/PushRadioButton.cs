/*
 * A radio button that reuses PushButton's NormalIcon and PressedIcon through AddOwner. The
 * identifiers are therefore the same objects, and a setter naming either owner reaches one
 * property; no DisabledIcon is added here. It takes the default style keyed to its own type. It
 * raises PushRadioButtonMouseDownDelegate for left and right presses after the base handling.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Ralleria.VOCALOID {
    /// <summary>
    /// PushRadioButtonクラス
    /// </summary>
    public class PushRadioButton : RadioButton {
        #region DependencyProperty
        /// <summary>
        /// NormalIconプロパティ
        /// </summary>
        public static readonly DependencyProperty NormalIconProperty = PushButton.NormalIconProperty.AddOwner(typeof(PushRadioButton));

        /// <summary>
        /// PressedIconプロパティ
        /// </summary>
        public static readonly DependencyProperty PressedIconProperty = PushButton.PressedIconProperty.AddOwner(typeof(PushRadioButton));
        #endregion // DependencyProperty

        #region Property
        /// <summary>
        /// Normalアイコンゲッタ、セッタ
        /// </summary>
        public object NormalIcon {
            // The wrappers only call GetValue and SetValue, because bindings and styles set the
            // shared property directly.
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
        #endregion // Property

        #region Event
        /// <summary>
        /// PushRadioButtonMouseDownイベント
        /// </summary>
        public event EventHandler<MouseButtonEventArgs> PushRadioButtonMouseDownDelegate;
        #endregion // Event

        #region Constructor
        /// <summary>
        /// Points the default style lookup at this type instead of RadioButton.
        /// </summary>
        static PushRadioButton() {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(
                typeof(PushRadioButton),
                new FrameworkPropertyMetadata(typeof(PushRadioButton))
            );
        }
        #endregion // Constructor

        #region Overrides

        /// <summary>
        /// マウス左ボタンダウンオーバーライド
        /// </summary>
        /// <param name="e">マウスボタンイベントデータ</param>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e) {
            // The base runs first, so the radio button's own press handling is done before
            // subscribers are told. Left and right presses raise the one event and are told apart
            // by e.ChangedButton.
            base.OnMouseLeftButtonDown(e);
            PushRadioButtonMouseDownDelegate?.Invoke(this, e);
        }

        /// <summary>
        /// マウス右ボタンダウンオーバーライド
        /// </summary>
        /// <param name="e">マウスボタンイベントデータ</param>
        protected override void OnMouseRightButtonDown(MouseButtonEventArgs e) {
            base.OnMouseRightButtonDown(e);
            PushRadioButtonMouseDownDelegate?.Invoke(this, e);
        }
        #endregion // Overrides
    }
}
