/*
 * Defines a ToggleButton with its own default style key and three icon properties for the normal,
 * pressed and disabled states. NormalIcon and PressedIcon reuse PushButton's registered properties
 * through AddOwner, so they are the same dependency property objects that PushButton uses;
 * DisabledIcon is registered for this class alone. The class only stores the icons, and nothing in
 * it switches between them.
 */
using System.Windows;
using System.Windows.Controls.Primitives;

namespace Ralleria.VOCALOID
{
    /// <summary>
    /// コントローラーで独自のアイコン表示ができるボタン
    /// </summary>
    public class CustomizeButton : ToggleButton
    {
        /// <summary>
        /// static初期化
        /// </summary>
        static CustomizeButton()
        {
            // Makes WPF look up the theme style keyed by CustomizeButton instead of inheriting
            // ToggleButton's.
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(CustomizeButton),
                new FrameworkPropertyMetadata(typeof(CustomizeButton)));
        }

        /// <summary>
        /// 標準アイコン
        /// </summary>
        public static readonly DependencyProperty NormalIconProperty = PushButton.NormalIconProperty.AddOwner(
            typeof(CustomizeButton));

        /// <summary>
        /// 押下中アイコン
        /// </summary>
        public static readonly DependencyProperty PressedIconProperty = PushButton.PressedIconProperty.AddOwner(
            typeof(CustomizeButton));

        /// <summary>
        /// 非アクティブアイコン
        /// </summary>
        public static readonly DependencyProperty DisabledIconProperty = DependencyProperty.Register(
            "DisabledIcon", typeof(object), typeof(CustomizeButton));

        /// <summary>
        /// 標準アイコン
        /// </summary>
        public object NormalIcon
        {
            // Reads through the property shared with PushButton, so a setter aimed at
            // PushButton.NormalIconProperty sets this same value on a CustomizeButton.
            get { return GetValue(NormalIconProperty); }
            set { SetValue(NormalIconProperty, value); }
        }

        /// <summary>
        /// 押下中アイコン
        /// </summary>
        public object PressedIcon
        {
            get { return GetValue(PressedIconProperty); }
            set { SetValue(PressedIconProperty, value); }
        }

        /// <summary>
        /// 非アクティブアイコン
        /// </summary>
        public object DisabledIcon
        {
            get { return GetValue(DisabledIconProperty); }
            set { SetValue(DisabledIconProperty, value); }
        }
    }
}
