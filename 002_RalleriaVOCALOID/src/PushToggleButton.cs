/*
 * A toggle button that shares all three icon properties of PushButton through AddOwner, so the
 * same identifiers apply across the three button classes. It takes the default style keyed to its
 * own type. It raises PushToggleButtonMouseDownDelegate on each left or right press after the base
 * handling.
 */
using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Ralleria.VOCALOID {
    /// <summary>
    /// PushToggleButtonクラス
    /// </summary>
    public class PushToggleButton : ToggleButton {
        #region DependencyProperty
        /// <summary>
        /// NormalIconプロパティ
        /// </summary>
        public static readonly DependencyProperty NormalIconProperty = PushButton.NormalIconProperty.AddOwner(typeof(PushToggleButton));

        /// <summary>
        /// PressedIconプロパティ
        /// </summary>
        public static readonly DependencyProperty PressedIconProperty = PushButton.PressedIconProperty.AddOwner(typeof(PushToggleButton));

        /// <summary>
        /// DisabledIconプロパティ
        /// </summary>
        public static readonly DependencyProperty DisabledIconProperty = PushButton.DisabledIconProperty.AddOwner(typeof(PushToggleButton));
        #endregion // DependencyProperty

        #region Property
        /// <summary>
        /// Normalアイコンゲッタ、セッタ
        /// </summary>
        public object NormalIcon {
            // The wrappers only call GetValue and SetValue; bindings and style setters skip them,
            // so any logic placed here would not run for those paths.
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
        /// PushToggleButtonMouseDownイベント
        /// </summary>
        public event EventHandler<MouseButtonEventArgs> PushToggleButtonMouseDownDelegate;
        #endregion // Event

        #region Constructor
        /// <summary>
        /// Points the default style lookup at this type instead of ToggleButton.
        /// </summary>
        static PushToggleButton() {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(
                typeof(PushToggleButton),
                new FrameworkPropertyMetadata(typeof(PushToggleButton))
            );
        }
        #endregion // Constructor

        #region Overrides

        /// <summary>
        /// マウス左ボタンダウンオーバーライド
        /// </summary>
        /// <param name="e">マウスボタンイベントデータ</param>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e) {
            // The base runs first, so for a left press the pressed state is set when subscribers
            // run. Where the click mode is Press, the toggled IsChecked is also set by then.
            base.OnMouseLeftButtonDown(e);
            PushToggleButtonMouseDownDelegate?.Invoke(this, e);
        }
        
        /// <summary>
        /// マウス右ボタンダウンオーバーライド
        /// </summary>
        /// <param name="e">マウスボタンイベントデータ</param>
        protected override void OnMouseRightButtonDown(MouseButtonEventArgs e) {
            // A right press raises the same event; e.ChangedButton tells the two buttons apart.
            base.OnMouseRightButtonDown(e);
            PushToggleButtonMouseDownDelegate?.Invoke(this, e);
        }
        #endregion // Overrides
    }
}
