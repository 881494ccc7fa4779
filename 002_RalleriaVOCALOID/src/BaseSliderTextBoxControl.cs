/*
 * Base for user controls that pair a MouseChasableSlider with a TextBox and expose a single Value.
 * It turns raw slider and text box events into two routed events: ValuePreviewChanged while the
 * slider's thumb is captured, and ValueChanged once a change is committed. A subclass calls
 * Initialize with its parts and wires the PART_ and TextBox_ handlers to their events; OnLoaded
 * then asks FindActualTrackObject for the track. The isUserOperation flag lets only user-driven
 * changes through, and isRefreshUI silences values pushed in by RefreshUI. tempSliderValue
 * remembers the last committed value, so mouse-up can raise a ValueChanged that was not raised
 * earlier.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Ralleria.VOCALOID
{
    /// <summary>
    /// Subclasses must implement FindActualTrackObject. They should call Initialize before Loaded,
    /// because OnLoaded reads InnerSlider at that point.
    /// </summary>
    public abstract class BaseSliderTextBoxControl : UserControl
    {
        /// <summary>
        /// Valueプロパティの値を変更するイベントの名前
        /// </summary>
        public static readonly string ValueChangedUserEventName = "ValueChanged";

        /// <summary>
        /// Valueプロパティのプレビュー値を変更するイベントの名前
        /// </summary>
        public static readonly string ValuePreviewChangedUserEventName = "ValuePreviewChanged";

        /// <summary>
        /// Valueプロパティ
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(double), typeof(BaseSliderTextBoxControl));

        /// <summary>
        /// ControlDefaultValueプロパティ
        /// </summary>
        public static readonly DependencyProperty ControlDefaultValueProperty =
            DependencyProperty.Register("ControlDefaultValue", typeof(double), typeof(BaseSliderTextBoxControl), new PropertyMetadata(0.0));

        /// <summary>
        /// Last value known to be committed, either reported through ValueChanged or confirmed by
        /// RefreshUI. PART_Slider_PreviewMouseUp compares Value against it.
        /// </summary>
        private double tempSliderValue;
        /// <summary>
        /// Set by Escape in TextBox_KeyDown, then read and reset by TextBox_LostFocus, so it
        /// applies only to the next focus loss.
        /// </summary>
        private bool isEsc;

        /// <summary>
        /// ユーザ操作を受け付けているかどうかを表すフラグ
        /// TextChanged/ValueChangedはコード上でも変更されるため、ユーザ操作によるものか期待しない変化なのかを判断するためのフラグです
        /// </summary>
        private bool isUserOperation;

        /// <summary>
        /// UIを再描画するかどうかを表します
        /// UIの再描画はどうあるべきかを試行した際に見つかったフラグ
        /// </summary>
        private bool isRefreshUI;

        /// <summary>
        /// TextBoxのLostFocusで呼び出すメソッドです
        /// コントロールの初期化を行うときに渡してください
        /// </summary>
        private Action<object, TextBoxLostFocusEventArgs> delegateLostFocusTextBox;

        /// <summary>
        /// BaseControl.OnLoaded時に
        /// 対象のオブジェクトを見つける処理を行いたい場合は定義してください。
        /// SliderのThumbをドラッグ時にTextChangedを発生させないための処理を実装するには、
        /// ドラッグ対象のTrackを探す必要があります。
        /// サブクラスで見つける場合は継承元のメソッドでは見つけられないためOnLoadedで対象を探すように実装する必要があります
        /// </summary>
        protected abstract FrameworkElement FindActualTrackObject();

        /// <summary>
        /// Valueプロパティを取得/設定します
        /// </summary>
        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        /// <summary>
        /// ControlDefaultValueプロパティを取得/設置します
        /// </summary>
        public double ControlDefaultValue
        {
            get { return (double)GetValue(ControlDefaultValueProperty); }
            set { SetValue(ControlDefaultValueProperty, value); }
        }

        /// <summary>
        /// ユーザ操作によってSliderのThumbがドラッグされているかどうかを取得します
        /// </summary>
        public bool IsDragging
        {
            get
            {
                // Returns false when Initialize has not supplied a slider.
                var slider = this.InnerSlider;
                if (slider != null)
                {
                    return slider.IsDragging;
                }

                return false;
            }
        }

        /// <summary>
        /// 子クラスで使用するMouseChasableSlider型のインスタンスを取得/設定します。
        /// Initializeメソッドによって以下の値が設定されていると評価し、
        /// 子クラスで使われる、サブコントロールのSliderの値/子クラスのParentInstrumentを設定する時に使用されます
        /// </summary>
        protected MouseChasableSlider InnerSlider { get; private set; }

        /// <summary>
        /// 子クラスで使用するTextBox型のインスタンスを取得/設定します。
        /// Initializeメソッドによって以下の値が設定されていると評価し、
        /// 子クラスで使われる、サブコントロールのTextBoxの値が設定されていない場合に設定されます
        /// </summary>
        protected TextBox InnerTextBox { get; private set; }

        /// <summary>
        /// 値が変更されたイベントを追加/削除します
        /// </summary>
        public event RoutedEventHandler ValueChanged
        {
            add { AddHandler(ValueChangedUserEvent, value); }
            remove { RemoveHandler(ValueChangedUserEvent, value); }
        }

        /// <summary>
        /// プレビューされた値が変更されたイベントを追加/削除します
        /// </summary>
        public event RoutedEventHandler ValuePreviewChanged
        {
            add { AddHandler(ValuePreviewChangedUserEvent, value); }
            remove { RemoveHandler(ValuePreviewChangedUserEvent, value); }
        }

        /// <summary>
        /// 値が変更されたことを通知するルーティングイベントを表します
        /// </summary>
        public static readonly RoutedEvent ValueChangedUserEvent = EventManager.RegisterRoutedEvent(ValueChangedUserEventName, RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(BaseSliderTextBoxControl));

        /// <summary>
        /// プレビュー値が変更されたことを通知するルーティングイベントを表します
        /// </summary>
        public static readonly RoutedEvent ValuePreviewChangedUserEvent = EventManager.RegisterRoutedEvent(ValuePreviewChangedUserEventName, RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(BaseSliderTextBoxControl));

        /// <summary>
        /// BaseSliderTextBoxControlのコンストラクタです
        /// </summary>
        protected BaseSliderTextBoxControl()
        {
            // The track lookup is put off until Loaded, when the visual tree has been built.
            this.Loaded += OnLoaded;
        }

        /// <summary>
        /// BaseSliderTextBoxControlの初期化時の処理を行います
        /// </summary>
        /// <param name="sender">送信元</param>
        /// <param name="e">イベントの引数</param>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // If no slider has come from Initialize by this time, no track is looked up.
            if (this.InnerSlider != null)
            {
                this.InnerSlider.ActualTrackObject = this.FindActualTrackObject();
            }
        }

        /// <summary>
        /// コントロールの初期化を行います。
        /// </summary>
        /// <param name="slider">このコントロール上にあるSlider</param>
        /// <param name="textBox">このコントロール上にあるTextBox</param>
        /// <param name="delegateLostFocusTextBox">このコントロール上にあるTextBoxがLostFocusが呼ばれたとき実行するメソッド（取得時の値が異なるため）</param>
        protected void Initialize(MouseChasableSlider slider, TextBox textBox, Action<object, TextBoxLostFocusEventArgs> delegateLostFocusTextBox)
        {
            // Only stores the parts and the delegate. It does not subscribe to any events; the
            // subclass must wire them to the protected handlers.
            this.InnerSlider = slider;
            this.InnerTextBox = textBox;
            this.delegateLostFocusTextBox = delegateLostFocusTextBox;
        }

        /// <summary>
        /// UIを再描画します
        /// </summary>
        /// <param name="value">SliderのValue/TextBoxのTextの値</param>
        /// <param name="vsmValueCommited">VSMの値が画面に反映されたかどうか</param>
        public void RefreshUI(double value, bool vsmValueCommited)
        {
            // isRefreshUI is true only while Value is being set. Any ValueChanged handler that
            // runs during this set ignores the change, and IssueRoutedEvent raises nothing.
            this.isRefreshUI = true;
            this.Value = value;
            if (vsmValueCommited)
            {
                // When the value is confirmed as committed, tempSliderValue follows it so the next
                // mouse-up does not report it again. Example: with 0.5 committed, RefreshUI(0.7,
                // false) leaves tempSliderValue at 0.5, so a later mouse-up raises ValueChanged
                // for 0.7.
                this.tempSliderValue = this.Value;
            }

            this.isRefreshUI = false;
        }

        private void IssueRoutedEvent(RoutedEvent routedEvent)
        {
            // Events are dropped before the control has loaded and during RefreshUI, so updates
            // made from code do not reach listeners through this path.
            if (this.IsLoaded && !this.isRefreshUI)
            {
                var args = new RoutedEventArgs(routedEvent);
                this.RaiseEvent(args);
            }
        }

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            if (e == null)
            {
                return;
            }

            // Any left press inside the control, on the slider or the text box, marks what follows
            // as a user operation. The preview event tunnels here before the children see it.
            this.isUserOperation = true;

            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                e.Handled = true;
                // Ctrl-click resets Value to ControlDefaultValue. The press is marked handled so
                // the slider does not act on it, and Value is set only when it differs.
                if (this.Value != this.ControlDefaultValue)
                {
                    this.Value = this.ControlDefaultValue;
                }
            }
        }

        /// <summary>
        /// Sliderの値が変更され画面に反映された時に発行されます。
        /// 他にも様々な原因によりValueChangedが発行されます。
        /// リアルタイムに値を変化させるか、値が画面に反映された時に処理を実行させるか、以下の知見で判断します。
        /// 
        /// オーディオファイルの再生状態を変更するときはVSMValueChangedを
        /// VSMの値をトレイルUIに反映するときはVSMValueChangedを発行させる必要があります
        ///
        /// 再生位置はスライダーのトラックをドラッグし続けるとドラッグが一時停止したのと同じ扱いになってしまい、
        /// スライダーを動かすのをやめたように認識されるため、VSMParameterValueChangedを発行すると
        /// トラックをクリックし続けると、ある一定時間(SliderのInterval乗算したインターバル)で再生位置更新の命令が発行されてしまう。
        /// </summary>
        /// <param name="sender">発行元オブジェクト</param>
        /// <param name="e">引数</param>
        protected void PART_Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Changes are ignored before loading, during RefreshUI, or when no user operation is
            // pending.
            if (!this.IsLoaded || this.isRefreshUI || !this.isUserOperation)
            {
                return;
            }

            // While the thumb is captured, a change is only a preview. Otherwise, for example
            // after a track click or a keyboard step, the change is committed, recorded in
            // tempSliderValue, and the user operation ends.
            if (this.InnerSlider != null &&
                this.InnerSlider.HasCapturedThumb)
            {
                this.IssueRoutedEvent(BaseSliderTextBoxControl.ValuePreviewChangedUserEvent);
            }
            else
            {
                this.IssueRoutedEvent(BaseSliderTextBoxControl.ValueChangedUserEvent);
                this.tempSliderValue = this.Value;
                this.isUserOperation = false;
            }
        }

        /// <summary>
        /// Sliderのマウスを上げたときに実行されるイベントです
        /// </summary>
        /// <param name="sender">発行元オブジェクト</param>
        /// <param name="e">イベントの引数</param>
        protected void PART_Slider_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (this.InnerSlider == null)
            {
                return;
            }

            // 発行されないイベントの対策
            if (this.tempSliderValue != this.Value)
            {
                // During a drag only previews are raised, so the drag's final value is committed
                // here when it differs from the last committed one.
                this.tempSliderValue = this.Value;
                this.IssueRoutedEvent(BaseSliderTextBoxControl.ValueChangedUserEvent);
            }

            // The user operation ends on every mouse-up, even when nothing changed.
            this.isUserOperation = false;
        }

        /// <summary>
        /// Sliderにマウスホイールを移動したときに実行されるイベントです
        /// </summary>
        /// <param name="sender">発行元オブジェクト</param>
        /// <param name="e">イベントの引数</param>
        protected void PART_Slider_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (this.InnerSlider == null || e == null)
            {
                return;
            }

            // One SmallChange per notch, whatever the size of Delta; a Delta of 0 counts as
            // downward. Example: Value 0.95, SmallChange 0.1 and Maximum 1 give 1.0. A further
            // upward notch clamps to 1.0 again and changes nothing.
            var direction = e.Delta > 0 ? this.InnerSlider.SmallChange : -this.InnerSlider.SmallChange;
            var directionValue = Math.Clamp(this.Value + direction, this.InnerSlider.Minimum, this.InnerSlider.Maximum);

            if (directionValue != this.Value)
            {
                // The flag is set before Value changes. If the slider's ValueChanged follows this
                // set, it then treats the change as a user one and commits it.
                this.isUserOperation = true;
                this.Value = directionValue;
            }

            // Handled even at either end of the range, so the wheel never falls through to scroll
            // an enclosing container.
            e.Handled = true;
        }

        /// <summary>
        /// TextBoxでキーを押した時によばれます
        /// </summary>
        /// <param name="sender">発行元オブジェクト</param>
        /// <param name="e">イベントの引数</param>
        protected void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e == null || this.InnerTextBox == null)
            {
                return;
            }

            // Tab and Return move focus on, which ends editing through TextBox_LostFocus.
            if (e.Key == Key.Tab || e.Key == Key.Return)
            {
                this.InnerTextBox.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            }
            else if (e.Key == Key.Escape)
            {
                // isEsc is set before focus moves, so the LostFocus that follows reports
                // ByEscapeKey as true.
                this.isEsc = true;
                this.InnerTextBox.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            }
        }

        /// <summary>
        /// Sliderのつまみを押しながらキーボードを押したときによばれます
        /// </summary>
        /// <param name="sender">発行元オブジェクト</param>
        /// <param name="e">イベントの引数</param>
        protected void PART_Slider_ThumbPreviewKeyDown(object sender, RoutedEventArgs e)
        {
            if (this.InnerSlider == null)
            {
                return;
            }

            // Marks a keyboard step on the thumb as a user operation, so the ValueChanged it
            // causes is not ignored.
            this.isUserOperation = true;
        }

        /// <summary>
        /// Sliderのつまみを押しながらキーボードを離したときによばれます
        /// </summary>
        /// <param name="sender">発行元オブジェクト</param>
        /// <param name="e">イベントの引数</param>
        protected void PART_Slider_ThumbPreviewKeyUp(object sender, RoutedEventArgs e)
        {
            // Releasing the key ends the user operation, even if no ValueChanged arrived to clear
            // it.
            if (this.InnerSlider == null)
            {
                return;
            }

            // VSMValueCommitedを要求する処理のため
            this.isUserOperation = false;
        }

        /// <summary>
        /// フォーカスを外した時によばれます
        /// </summary>
        /// <param name="sender">発行元オブジェクト</param>
        /// <param name="e">イベントの引数</param>
        protected void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // The delegate receives the original RoutedEvent and Source, plus whether Escape
            // caused the focus loss, and decides what to do with the text.
            if (this.delegateLostFocusTextBox != null &&
                e != null)
            {
                // 例外的処理
                // このメソッド自体にisUserOperationによる条件分岐が必要な原因は
                // 手動操作による値の変更→フォーカスを外す→値がなにかしらのUI依存処理により無操作で変更される
                // という流れになったとき、ユーザ操作と判定できるようにするため。
                // 無操作だと判定した場合他の処理中の変更操作を阻害するケースを目撃したため、値更新が衝突しないようにするためのフラグ
                this.isUserOperation = true;

                this.delegateLostFocusTextBox.Invoke(sender, new TextBoxLostFocusEventArgs(e.RoutedEvent, e.Source, this.isEsc));

                // The flag stays true only for the length of the delegate call. Value changes the
                // delegate makes count as user ones, and later automatic changes do not.
                this.isUserOperation = false;
            }

            // Reset on every focus loss, with or without a delegate, so a stale Escape is not
            // carried over to the next edit.
            this.isEsc = false;
        }

        /// <summary>
        /// TextBox_LostFocusイベントから独自に呼び出すイベントの引数クラスです
        /// </summary>
        public class TextBoxLostFocusEventArgs : RoutedEventArgs
        {
            /// <summary>
            /// TextBoxLostFocusEventArgsのコンストラクタです
            /// </summary>
            /// <param name="e">標準のLostFocus引数eのRoutedEvent</param>
            /// <param name="source">標準のLostFocus引数eのSource</param>
            /// <param name="isEsc">ESCキーを押してフォーカスを外したかどうか</param>
            public TextBoxLostFocusEventArgs(RoutedEvent e, object source, bool isEsc)
                : base(e, source)
            {
                this.ByEscapeKey = isEsc;
            }

            /// <summary>
            /// ESCキーでTextBoxからフォーカスを外されたかどうか
            /// </summary>
            public bool ByEscapeKey { get; }
        }
    }
}
