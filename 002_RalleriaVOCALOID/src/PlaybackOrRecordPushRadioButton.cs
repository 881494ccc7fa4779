/*
 * Defines a RadioButton with icon properties shared with PushButton, an attached IsChecked
 * property, and one event raised for both left and right mouse presses. Setting the attached value
 * on any ToggleButton, this class included, runs OnChanged, which copies the bool into the
 * button's own IsChecked. On other objects the value is only stored. Left and right presses first
 * run the base RadioButton handling and then invoke PlaybackOrRecordPushRadioButtonDelegate, whose
 * handlers can tell them apart by the event data's ChangedButton.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Ralleria.VOCALOID
{
    /// <summary>
    /// PlaybackOrRecordModeSelectorViewで使うPushRadioButtonを表します
    /// </summary>
    public class PlaybackOrRecordPushRadioButton : RadioButton
    {
        /// <summary>
        ///  NormalIconに関連する依存性プロパティです
        /// </summary>
        public static readonly DependencyProperty NormalIconProperty = PushButton.NormalIconProperty.AddOwner(typeof(PlaybackOrRecordPushRadioButton));
 
        /// <summary>
        /// PressedIconに関連する依存性プロパティです
        /// </summary>
        public static readonly DependencyProperty PressedIconProperty = PushButton.PressedIconProperty.AddOwner(typeof(PlaybackOrRecordPushRadioButton));
 
        /// <summary>
        /// IsCheckedに関連する依存性プロパティです
        /// </summary>
        public static readonly DependencyProperty IsCheckedProperty = DependencyProperty.RegisterAttached(
            "IsChecked", typeof(bool), typeof(PlaybackOrRecordPushRadioButton), new PropertyMetadata(OnChanged));
 
        /// <summary>
        /// PlaybackOrRecordPushRadioButtonの左クリック右クリック時の処理を通知するデリゲートを表します
        /// </summary>
        public event EventHandler<MouseButtonEventArgs> PlaybackOrRecordPushRadioButtonDelegate;

        /// <summary>
        /// ボタンが未選択状態を表します
        /// </summary>
        public object NormalIcon
        {
            get { return GetValue(NormalIconProperty); }
            set { SetValue(NormalIconProperty, value); }
        }
 
        /// <summary>
        /// ボタンが選択状態を表します
        /// </summary>
        public object PressedIcon
        {
            get { return GetValue(PressedIconProperty); }
            set { SetValue(PressedIconProperty, value); }
        }
 
        /// <summary>
        /// 指定したオブジェクトの押下状態を取得します
        /// </summary>
        /// <param name="obj">依存関係プロパティの値をサポートしているオブジェクト</param>
        /// <returns>押下中の場合trueを返す</returns>
        public static bool GetIsChecked(DependencyObject obj)
        {
            // A null object reads as unchecked instead of throwing.
            if (obj == null)
            {
                return false;
            }

            // When unset, the value is false, the default of bool, because the metadata gives no
            // default.
            return (bool)obj.GetValue(IsCheckedProperty);
        }
 
        /// <summary>
        /// 指定したオブジェクトに押下状態を設定します
        /// </summary>
        /// <param name="obj">依存関係プロパティの値をサポートしているオブジェクト</param>
        /// <param name="value">押下状態</param>
        public static void SetIsChecked(DependencyObject obj, bool value)
        {
            // Null is ignored. Because this is a dependency property, OnChanged runs only when the
            // new value differs from the current one.
            obj?.SetValue(IsCheckedProperty, value);
        }
 
        /// <summary>
        /// 押下状態を消すイベント変更時のイベントハンドラーです
        /// </summary>
        /// <param name="o">依存関係プロパティの値をサポートしているオブジェクト</param>
        /// <param name="e">依存関係プロパティの値が変更されたときに発生するイベントのイベント データを提供する</param>
        private static void OnChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            if (o is ToggleButton tb)
            {
                // Synchronisation runs one way only, from the attached value to IsChecked.
                // Clicking the button changes IsChecked but does not update the attached value.
                tb.IsChecked = (bool)e.NewValue;
            }
        }

        /// <summary>
        /// static初期化
        /// </summary>
        static PlaybackOrRecordPushRadioButton()
        {
            // Points the style lookup at this class so it gets its own default style rather than
            // RadioButton's.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(PlaybackOrRecordPushRadioButton),
                new FrameworkPropertyMetadata(typeof(PlaybackOrRecordPushRadioButton)));
        }

        /// <inheritdoc/>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);

            // Raised only after the base class has finished handling the left press.
            this.PlaybackOrRecordPushRadioButtonDelegate?.Invoke(this, e);
        }

        /// <inheritdoc/>
        protected override void OnMouseRightButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseRightButtonDown(e);

            this.PlaybackOrRecordPushRadioButtonDelegate?.Invoke(this, e);
        }
    }
}
