/*
 * A user control that pairs PART_Slider with a text box and exposes Value, the range and a
 * Ctrl+click reset value as dependency properties. ValuePreviewChanged fires on every slider value
 * change. ValueChanged fires only when a finished interaction leaves PART_Slider at a different
 * value from the one recorded in tempSliderValue when the press began; such interactions are mouse
 * up, thumb key up, Return or Escape in the text box, or a Ctrl+click reset. Typed text reaches
 * Value only when the text box loses focus.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Ralleria.VOCALOID
{
    /// <summary>
    /// ChorusSpatialSlider.xaml の相互作用ロジック
    /// </summary>
    public partial class ChorusSpatialSliderControl : UserControl
    {
        public static readonly DependencyProperty MaximumProperty = RangeBase.MaximumProperty.AddOwner(typeof(ChorusSpatialSliderControl));
        public static readonly DependencyProperty MinimumProperty = RangeBase.MinimumProperty.AddOwner(typeof(ChorusSpatialSliderControl));
        /// <summary>
        /// Registered without metadata, so Value defaults to 0.0 and has no change callback.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(nameof(Value), typeof(double), typeof(ChorusSpatialSliderControl));
        public static readonly DependencyProperty ControlDefaultValueProperty = DependencyProperty.Register(nameof(ControlDefaultValue), typeof(double), typeof(ChorusSpatialSliderControl), new PropertyMetadata(0.0));

        // 値が更新されたタイミングで発生するイベント
        public static readonly RoutedEvent ValueChangedUserEvent = EventManager.RegisterRoutedEvent("ValueChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ChorusSpatialSliderControl));

        // スライダーを操作中に発生するイベント
        public static readonly RoutedEvent ValuePreviewChangedUserEvent = EventManager.RegisterRoutedEvent("ValuePreviewChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ChorusSpatialSliderControl));

        /// <summary>
        /// Baseline slider value, taken when a mouse press or thumb key press begins and moved
        /// whenever ValueChanged is raised; it starts at 0.0, so a check before any press compares
        /// against 0.
        /// </summary>
        private double tempSliderValue;

        public double Maximum
        {
            get { return (double)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }
        public double Minimum
        {
            get { return (double)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public double ControlDefaultValue
        {
            get { return (double)GetValue(ControlDefaultValueProperty); }
            set { SetValue(ControlDefaultValueProperty, value); }
        }

        public event RoutedEventHandler ValueChanged
        {
            add { AddHandler(ValueChangedUserEvent, value); }
            remove { RemoveHandler(ValueChangedUserEvent, value); }
        }

        public event RoutedEventHandler ValuePreviewChanged
        {
            add { AddHandler(ValuePreviewChangedUserEvent, value); }
            remove { RemoveHandler(ValuePreviewChangedUserEvent, value); }
        }

        public ChorusSpatialSliderControl()
        {
            InitializeComponent();
            this.xTextBox.MaxLength = Design.Sequence.maxEffectControlTextLength;
        }

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            if (e == null)
                return;

            // Reads the keyboard state at the moment of the press, so holding either Ctrl key
            // turns a left click anywhere on the control into a reset.
            bool isLeftControlDown = Keyboard.IsKeyDown(Key.LeftCtrl);
            bool isRightControlDown = Keyboard.IsKeyDown(Key.RightCtrl);
            if (isLeftControlDown || isRightControlDown)
            {
                // Marking the preview event handled also marks the bubbling press handled, so the
                // slider and text box don't act on this click.
                e.Handled = true;
                this.Value = this.ControlDefaultValue;
                JudgeValueChange();
            }
        }

        // スライダー値が更新されたタイミングでイベントを呼び出す.
        // これをしないと下記のシーケンスの際にスライダーイベントが発生する.
        // スライダーを操作 -> プレビュー再生したとする. -> スライダー中にプレビュー値が反映される.
        // −> プレビュー再生停止 -> スライダー中にプレビュー停止値が反映される
        private void PART_Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Raised for every slider change, including changes made from code, with no comparison
            // against tempSliderValue.
            RoutedEventArgs reu = new RoutedEventArgs(ValuePreviewChangedUserEvent);
            this.RaiseEvent(reu);
        }

        /// <summary>
        /// Keyboard moves of the thumb work like a drag: the value at key down is the baseline, and
        /// key up decides whether ValueChanged fires.
        /// </summary>
        private void PART_Slider_ThumbPreviewKeyDown(object sender, RoutedEventArgs e)
        {
            this.tempSliderValue = PART_Slider.Value;
        }

        private void PART_Slider_ThumbPreviewKeyUp(object sender, RoutedEventArgs e)
        {
            JudgeValueChange();
        }

        /// <summary>
        /// Runs in the tunnelling phase, before the slider handles the press, so the baseline is
        /// the value before any movement.
        /// </summary>
        private void PART_Slider_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            this.tempSliderValue = PART_Slider.Value;
        }

        private void PART_Slider_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            JudgeValueChange();
        }

        // テキストボックスがエンターキーダウンされたら、テキストボックス外へフォーカスを移す
        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (sender is not TextBox textBox)
                return;
            // Escape is handled like Return here: both move focus on, which applies the text
            // through TextBox_LostFocus, and then check for a change.
            switch (e.Key)
            {
                case Key.Return:
                case Key.Escape:
                    textBox.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                    JudgeValueChange();
                    break;
            }
        }

        // TextBox外へフォーカスが移った際にテキストボックスとスライダーの値を同期させます。
        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // The TextBox binding never writes back (Explicit), so typed text reaches Value only
            // through this handler.
            string str = this.xTextBox.Text;
            // Blank text puts the current Value back in the box instead of changing it.
            if (string.IsNullOrWhiteSpace(str))
            {
                this.xTextBox.Text = this.Value.ToString(CultureInfo.InvariantCulture);
                return;
            }

            // Parses with the invariant culture, matching the text written back. The local named
            // Value shadows the property; this.Value is the property.
            bool isParsed = double.TryParse(str, NumberStyles.Float, CultureInfo.InvariantCulture, out double Value);
            // Unparsable text also restores the display; for example, "abc" reverts to "0.5" when
            // Value is 0.5.
            if (!isParsed)
            {
                this.xTextBox.Text = this.Value.ToString(CultureInfo.InvariantCulture);
                return;
            }

            // The parsed number is assigned as typed, with no clamping to Minimum or Maximum.
            this.Value = Value;
        }

        private void JudgeValueChange()
        {
            // Exact comparison: with a baseline of 0.5, a release at 0.5 raises nothing, while a
            // release at 0.7 raises ValueChanged once and makes 0.7 the baseline, so a repeat
            // without new movement stays silent.
            if (this.tempSliderValue != PART_Slider.Value)
            {
                this.tempSliderValue = PART_Slider.Value;
                RoutedEventArgs rea = new RoutedEventArgs(ValueChangedUserEvent);
                this.RaiseEvent(rea);
            }
        }
    }
}
