/*
 * Implements a pitch shift editor made of a slider, plus and minus buttons and a text box, all
 * working on the Value dependency property. The text box is not bound two-way to Value. Instead,
 * typed text is parsed when the box loses focus, and Enter or Escape moves focus away to trigger
 * that parse. The constructor limits the text box input with a regex and a maximum length from
 * Design.Sequence.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Text.RegularExpressions;
using Ralleria.VOCALOID.Design;

namespace Ralleria.VOCALOID.WaveEditor
{
    /// <summary>
    /// PitchShiftControl.xaml の相互作用ロジック
    /// </summary>
    public partial class PitchShiftControl : UserControl
    {
        /// <summary>
        /// テキストボックスの参照（ValueProperty と双方向 Binding を行しないので、 LostFocus イベントなどの登録を行うために使用します)
        /// </summary>
        public TextBox? ValueTextbox { get; set; } = null;
        /// <summary>
        /// Property Value
        /// テキストボックスで入力された値。
        /// </summary>
        public double Value { 
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }
        /// <summary>
        /// Registered without metadata, so Value starts at 0.0 and has no change callback.
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register(
                "Value",
                typeof(double),
                typeof(PitchShiftControl)
            );

        public PitchShiftControl()
        {
            InitializeComponent();

            // TextBox
            this.xTextBox.Regex = new Regex(Design.Sequence.pitchShiftTextRegexPattern);
            this.xTextBox.MaxLength = Design.Sequence.maxPitchShiftTextLength;
            // イベントの登録

            // テキストボックスの LostFocus 
            if (this.ValueTextbox != null)
            {
                this.ValueTextbox.LostFocus -= ValueTextBoxLostFocus;
                // テキストボックスの KeyDown
                this.ValueTextbox.KeyDown -= ValueTextBoxKeyDown;
            }
            // The constructor points ValueTextbox at the text box from the XAML and subscribes the
            // focus and key handlers to it.
            this.ValueTextbox = this.xTextBox;
            if (this.ValueTextbox != null)
            {
                this.ValueTextbox.LostFocus += ValueTextBoxLostFocus;
                // テキストボックスの KeyDown
                this.ValueTextbox.KeyDown += ValueTextBoxKeyDown;
            }
        }

        /// <summary>
        /// スライダーをダブルクリックした場合のイベント
        /// </summary>
        private void OnSliderMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Double-clicking the slider resets it to 0.
            this.Value = 0;
        }

        /// <summary>
        /// テキストボックスで LostFocus した時の処理
        /// </summary>
        private void ValueTextBoxLostFocus(object sender, RoutedEventArgs e)
        {
            // Text that does not parse as a double under the current culture leaves Value as it
            // was, and the text is not restored.
            if (double.TryParse(this.ValueTextbox?.Text, out double resultValue))
            {
                this.Value = resultValue;
            }
        }

        /// <summary>
        /// テキストボックスで KeyDown した時の処理(Enter と Escape でフォーカスを外す）
        /// </summary>
        private void ValueTextBoxKeyDown(object sender, KeyEventArgs e)
        {
            if (e is null) return;
            if (sender is not TextBox textBox) return;
            var focusKeys = new Key[]
            {
                Key.Enter,
                Key.Escape
            };
            // Moving focus raises LostFocus, so Escape commits the typed text in the same way
            // Enter does.
            if (focusKeys.Any(k => e.Key == k))
            {
                textBox.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            }
        }

        private void OnClickPlus(object sender, RoutedEventArgs e)
        {
            // Steps by exactly 1, and only while Value is strictly below the slider's Maximum; the
            // minus button mirrors this at Minimum.
            if (this.PART_Slider.Maximum > this.Value)
            {
                this.Value++;
            }
        }
        private void OnClickMinus(object sender, RoutedEventArgs e)
        {
            if (this.Value > this.PART_Slider.Minimum)
            {
                this.Value--;
            }
        }
    }
}
