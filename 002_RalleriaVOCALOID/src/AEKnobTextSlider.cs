/*
 * Extends a WPF Slider into a drag knob with a value text box, and keeps a live ValuePreview apart
 * from the committed Value. Dragging the template's PART_DrugRLEDThumb recomputes ValuePreview
 * from Value plus the drag offset and raises ValuePreviewChanged. Mouse-up, key-up, wheel and
 * Ctrl-click go through JudgeValueChange, which copies ValuePreview into Value. Every change to
 * Value, from these paths or from outside, is written back into ValuePreview by the overridden
 * Value metadata. The text box is only known after OnApplyTemplate, and a converter assigned
 * earlier is stored and bound to it then.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Ralleria.VOCALOID.Design;

namespace Ralleria.VOCALOID
{
    /// <summary>
    /// AEでのノブ＋テキストボックスを想定したSliderコントロールクラス。
    /// Designにて以下の制限を行っている。
    /// - スライダーの背景色変更禁止
    /// - スライダーの形状変更禁止
    /// </summary>
    [TemplatePart(Name = nameDrugRLEDThumb, Type = typeof(Thumb))]
    [TemplatePart(Name = nameValueTextbox, Type = typeof(TextBox))]
    public class AEKnobTextSlider : Slider
    {
        #region 定数定義

        // 部品の名前
        private const string nameDrugRLEDThumb = "PART_DrugRLEDThumb";
        /// <summary>
        /// Both names must match the part names in the control template. A part that is missing, or
        /// is of another type, stays null and the features that use it are skipped.
        /// </summary>
        private const string nameValueTextbox = "PART_ValueTextbox";

        #endregion 定数定義

        #region メンバー

        // プロパティバインディング用変数
        private Thumb thumbDrugRThumb;
        /// <summary>
        /// Null until OnApplyTemplate finds PART_ValueTextbox, and null again if a later template
        /// lacks it.
        /// </summary>
        private TextBox valueTextbox;
        /// <summary>
        /// Kept in a plain field rather than a dependency property so the setter can rebind the
        /// text box itself. It also survives a template reapplication and is rebound in
        /// OnApplyTemplate.
        /// </summary>
        private IValueConverter valueTextboxConverter;

        #endregion メンバー

        #region 依存性
        /// <summary>
        /// スライダーの値プレビューを表すDependencyProperty
        /// </summary>
        public static readonly DependencyProperty ValuePreviewProperty =
            DependencyProperty.Register("ValuePreview", typeof(double), typeof(AEKnobTextSlider));

        /// <summary>
        /// スライダーの感度
        /// </summary>
        public static readonly DependencyProperty SensitivityProperty =
            DependencyProperty.Register("Sensitivity", typeof(double), typeof(AEKnobTextSlider));

        /// <summary>
        /// スライダーの解像度
        /// </summary>
        public static readonly DependencyProperty ResolutionProperty =
            DependencyProperty.Register("Resolution", typeof(double), typeof(AEKnobTextSlider));

        /// <summary>
        /// スライダーのニードル色プロパティ
        /// </summary>
        public static readonly DependencyProperty NeedleColorProperty =
            DependencyProperty.Register("NeedleColor", typeof(Color), typeof(AEKnobTextSlider));

        /// <summary>
        /// コントロールのデフォルト値（リセットした時の値）
        /// </summary>
        public static readonly DependencyProperty ControlDefaultValueProperty =
            DependencyProperty.Register("ControlDefaultValue", typeof(double), typeof(AEKnobTextSlider), new PropertyMetadata(0.0));

        /// <summary>
        /// スライダーの値プレビュー変更イベント
        /// </summary>
        public event RoutedEventHandler ValuePreviewChanged
        {
            // Handlers attach to the bubbling routed event, so elements higher in the tree can
            // also listen for ValuePreviewChanged.
            add { AddHandler(ValuePreviewChangedUserEvent, value); }
            remove { RemoveHandler(ValuePreviewChangedUserEvent, value); }
        }

        /// <summary>
        /// 値テキストボックスのフォーカスが外れたときのイベント
        /// </summary>
        public event RoutedEventHandler ValueTextBoxLostFocus;

        /// <summary>
        /// 値プレビュー変更イベントの実体
        /// </summary>
        public static readonly RoutedEvent ValuePreviewChangedUserEvent =
            EventManager.RegisterRoutedEvent("ValuePreviewChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(AEKnobTextSlider));
        /// <summary>
        /// スライダーの値プレビュー
        /// </summary>
        public double ValuePreview
        {
            // No coercion is registered for ValuePreview, so the property system does not keep it
            // within Minimum..Maximum. The drag and wheel handlers clamp it themselves.
            get { return (double)GetValue(ValuePreviewProperty); }
            set { SetValue(ValuePreviewProperty, value); }
        }

        /// <summary>
        /// スライダーの感度
        /// </summary>
        public double Sensitivity
        {
            get { return (double)GetValue(SensitivityProperty); }
            set { SetValue(SensitivityProperty, value); }
        }

        /// <summary>
        /// スライダーの解像度
        /// </summary>
        public double Resolution
        {
            // Resolution 0 means no snapping. Any other value makes drag offsets and wheel steps
            // whole multiples of it.
            get { return (double)GetValue(ResolutionProperty); }
            set { SetValue(ResolutionProperty, value); }
        }

        /// <summary>
        /// スライダーのニードル色
        /// </summary>
        public Color NeedleColor
        {
            get { return (Color)GetValue(NeedleColorProperty); }
            set { SetValue(NeedleColorProperty, value); }
        }

        /// <summary>
        /// Control初期化時に適用されるデフォルト値（RESETボタンを押したとき等）
        /// </summary>
        public double ControlDefaultValue
        {
            // Ctrl-click loads this into ValuePreview and commits it. Its metadata makes it 0.0
            // until set.
            get { return (double)GetValue(ControlDefaultValueProperty); }
            set { SetValue(ControlDefaultValueProperty, value); }
        }

        /// <summary>
        /// ノブの上部テキストボックスに表示されるテキストを数値から変換するコンバーター
        /// </summary>
        public IValueConverter ValueTextboxConverter
        {
            get { return valueTextboxConverter; }
            set
            {
                valueTextboxConverter = value;

                // Before the template is applied there is no text box to bind to. The stored
                // converter is bound later in OnApplyTemplate.
                if (valueTextbox == null)
                {
                    return;
                }

                // Clearing first drops the binding made with the previous converter. Assigning
                // null therefore leaves Text unbound, showing its last text.
                BindingOperations.ClearAllBindings(valueTextbox);
                if (valueTextboxConverter != null)
                {
                    // The binding walks up from the text box to the nearest AEKnobTextSlider and
                    // formats ValuePreview through the converter. TextBox.Text binds two-way by
                    // default, so edited text is passed back through the converter toward
                    // ValuePreview when the box loses focus.
                    Binding binding = new Binding("ValuePreview")
                    {
                        RelativeSource = new RelativeSource { AncestorType = typeof(AEKnobTextSlider) },
                        Converter = valueTextboxConverter,
                    };
                    BindingOperations.SetBinding(valueTextbox, TextBox.TextProperty, binding);
                }
            }
        }

        /// <summary>
        /// テキストボックスに強制的に任意のテキストを表示させるためのプロパティ。
        /// VSMの値とノブのValueはズレることがあるため、それを強制修正するときに使用する。
        /// </summary>
        public string ForceText
        {
            // Reads as an empty string, and ignores writes, while no text box exists.
            get { return valueTextbox?.Text ?? string.Empty; }
            set
            {
                if (valueTextbox != null)
                {
                    // Writing Text directly keeps the binding in place. The forced text shows
                    // until ValuePreview changes again and the binding overwrites it.
                    valueTextbox.Text = value;
                }
            }
        }
        #endregion 依存性

        #region コンストラクタ/デストラクタ
        /// <summary>
        /// static初期化
        /// </summary>
        static AEKnobTextSlider()
        {
            // スタイルの継承を行うようにしている
            DefaultStyleKeyProperty.OverrideMetadata(typeof(AEKnobTextSlider),
                new FrameworkPropertyMetadata(typeof(AEKnobTextSlider)));

            // 値変更イベントのオーバーライド
            ValueProperty.OverrideMetadata(typeof(AEKnobTextSlider), new FrameworkPropertyMetadata(
                new PropertyChangedCallback((d, e) =>
                {
                    var slider = d as AEKnobTextSlider;
                    if (slider != null)
                    {
                        // Every Value change, whether from JudgeValueChange, from the base Slider
                        // or from an outside binding, lands in ValuePropertyChanged and resets
                        // ValuePreview to it.
                        slider.ValuePropertyChanged(e);
                    }
                })));
        }
        #endregion コンストラクタ/デストラクタ

        #region メソッド
        /// <summary>
        /// コントロールテンプレート適用時に一回だけ行われる内部コントロールへの
        /// 諸々の参照取得。これがないとUI部品を正しく作用させることができない
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // A template can be applied more than once. Handlers are detached from the previous
            // parts so that old parts stop driving this control.
            if (thumbDrugRThumb != null)
            {
                thumbDrugRThumb.DragDelta -= new DragDeltaEventHandler(Thumb_DragDelta);
                thumbDrugRThumb.PreviewKeyUp -= new KeyEventHandler(this.ThumbPreviewKeyUp);
                thumbDrugRThumb.PreviewMouseUp -= new MouseButtonEventHandler(this.Slider_PreviewMouseUp);
                thumbDrugRThumb.PreviewMouseWheel -= new MouseWheelEventHandler(this.Slider_PreviewMouseWheel);
            }
            thumbDrugRThumb = GetTemplateChild(nameDrugRLEDThumb) as Thumb;
            if (thumbDrugRThumb != null)
            {
                // Dragging only updates the preview. Mouse-up and key-up on the thumb commit it,
                // and the wheel both changes and commits it.
                thumbDrugRThumb.DragDelta += new DragDeltaEventHandler(Thumb_DragDelta);
                thumbDrugRThumb.PreviewKeyUp += new KeyEventHandler(this.ThumbPreviewKeyUp);
                thumbDrugRThumb.PreviewMouseUp += new MouseButtonEventHandler(this.Slider_PreviewMouseUp);
                thumbDrugRThumb.PreviewMouseWheel += new MouseWheelEventHandler(this.Slider_PreviewMouseWheel);
            }

            if (valueTextbox != null)
            {
                valueTextbox.KeyDown -= new KeyEventHandler(this.OnValueTextBoxKeyDown);
                valueTextbox.LostFocus -= OnValueTextBoxLostFocus;
                BindingOperations.ClearAllBindings(valueTextbox);
            }

            valueTextbox = GetTemplateChild(nameValueTextbox) as TextBox;
            if (valueTextbox != null)
            {
                valueTextbox.KeyDown += new KeyEventHandler(this.OnValueTextBoxKeyDown);
                valueTextbox.LostFocus += new RoutedEventHandler(OnValueTextBoxLostFocus);
                valueTextbox.MouseDoubleClick += OnValueTextBoxMouseDoubleClick;
                // Limits how many characters can be typed, using the Design.Sequence constant.
                valueTextbox.MaxLength = Design.Sequence.maxEffectControlTextLength;
            }

            // Rebinds a converter assigned before any text box existed, or re-creates the binding
            // that was cleared from the previous text box.
            if (valueTextboxConverter != null)
            {
                Binding binding = new Binding("ValuePreview")
                {
                    RelativeSource = new RelativeSource { AncestorType = typeof(AEKnobTextSlider) },
                    Converter = valueTextboxConverter,
                };
                BindingOperations.SetBinding(valueTextbox, TextBox.TextProperty, binding);
            }
        }

        /// <summary>
        /// Ctrlキーを押しながらクリックしたとき、値をデフォルト値に戻す
        /// </summary>
        /// <param name="e">マウスのイベント状態を含んだ引数</param>
        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            if (e == null)
            {
                return;
            }

            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                // Marking the preview press handled keeps it from going on to the usual press
                // handling. ValuePreview jumps to ControlDefaultValue and is committed at once.
                e.Handled = true;
                this.ValuePreview = this.ControlDefaultValue;
                this.JudgeValueChange();
            }
        }


        /// <summary>
        /// スライダーを移動したときごとに呼ばれる
        /// </summary>
        /// <param name="sender">スライダー操作を行ったオブジェクト</param>
        /// <param name="e">スライダーの移動量が入った引数</param>
        protected void Thumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            if (e == null)
            {
                return;
            }

            // とりあえず100 = 1.0であればよい、という前提
            double sensitivityDelta = 0.01;
            // Dragging up and dragging right both increase the value, because an upward drag gives
            // a negative VerticalChange and it is negated. Example: 30 px up and 10 px right give
            // inputDelta 40, which is 0.4 at 0.01 per pixel.
            double inputDelta = -e.VerticalChange + e.HorizontalChange;

            // 解像度が0のときはそのままの値、0以上のときは解像度相当に秒視する
            if (this.Resolution == 0)
            {
                // The offset is added to Value, not to ValuePreview. Value only changes when the
                // interaction is committed, so each DragDelta recomputes the preview from the same
                // committed base instead of compounding.
                this.ValuePreview = this.Value + inputDelta * sensitivityDelta;
            }
            else
            {
                // Snaps the offset to whole Resolution steps using Math.Round's default banker's
                // rounding. Example: an offset of 0.4 with Resolution 0.25 gives 1.6, which rounds
                // to 2, so 0.5 is added. An offset of 0.125 gives 0.5, which rounds to 0, so
                // nothing is added.
                double math = Math.Round((inputDelta * sensitivityDelta) / this.Resolution) * this.Resolution;
                this.ValuePreview = this.Value + math;
            }

            // Styletトリガのために必要
            this.ValuePreview = Math.Min(this.Maximum, Math.Max(this.Minimum, this.ValuePreview));

            // The event is raised after clamping, so listeners only see values within
            // Minimum..Maximum. Value itself stays unchanged until mouse-up or key-up.
            RoutedEventArgs args = new RoutedEventArgs(ValuePreviewChangedUserEvent);
            RaiseEvent(args);
        }

        /// <summary>
        /// スライダーを移動を終えたとき（キー入力）に呼ばれる
        /// </summary>
        /// <param name="sender">スライダー操作を行ったオブジェクト</param>
        /// <param name="e">キー入力に関する情報</param>
        private void ThumbPreviewKeyUp(object sender, RoutedEventArgs e)
        {
            // Releasing any key on the thumb commits the preview, not just the arrow keys.
            this.JudgeValueChange();
        }

        /// <summary>
        /// スライダーを移動を終えたとき（マウス入力）に呼ばれる
        /// </summary>
        /// <param name="sender">スライダー操作を行ったオブジェクト</param>
        /// <param name="e">マウスの状態に関する情報</param>
        private void Slider_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Ends a drag by turning the last preview reached during DragDelta into Value.
            this.JudgeValueChange();
        }

        /// <summary>
        /// マウスのホイール移動すると呼ばれる
        /// </summary>
        /// <param name="sender">スライダー操作を行ったオブジェクト</param>
        /// <param name="e">マウスの状態（ホイール回転量）に関する情報</param>
        private void Slider_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (e == null)
            {
                return;
            }

            // Marking the wheel event handled keeps it from also scrolling an enclosing
            // ScrollViewer.
            e.Handled = true;

            // One notch is always one step, whatever the size of Delta. Only its sign matters, and
            // a Delta of 0 counts as downward.
            int scrollItem = 1;

            double change;
            if (this.Resolution == 0)
            {
                // With no Resolution the step is a fixed 0.01.
                change = scrollItem * 0.01;
            }
            else
            {
                // With Resolution 0.05 Round(0.2) = 0, so at least one Resolution step is used.
                change = Math.Max(1.0, Math.Round((scrollItem * 0.01) / this.Resolution)) * this.Resolution;
            }

            // Unlike dragging, the step is added to ValuePreview and the result is committed at
            // once. Example: Resolution 0.001 gives Round(10) = 10 steps, so 0.01 per notch. At
            // 0.995 with Maximum 1, an upward notch clamps to 1.
            double direction = e.Delta > 0 ? change : -change;
            this.ValuePreview = Math.Clamp(this.ValuePreview + direction, this.Minimum, this.Maximum);

            this.JudgeValueChange();
        }

        /// <summary>
        /// Return/ESCキー入力に反応してフォーカスをTextBoxから外す
        /// </summary>
        /// <param name="sender">キー入力の起こったオブジェクト</param>
        /// <param name="e">キー入力に関する情報</param>
        private void OnValueTextBoxKeyDown(object sender, KeyEventArgs e)
        {
            if (sender is not TextBox textbox)
            {
                return;
            }

            // Return and Escape act the same way here: both only move focus on. That ends editing
            // and fires LostFocus, and the typed text is left as is.
            if (e.Key == Key.Return || e.Key == Key.Escape)
            {
                textbox.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            }
        }

        private void OnValueTextBoxLostFocus(object sender, RoutedEventArgs e)
        {
            // The text box is passed as sender, so handlers can recognise it with
            // LostFocusTextBoxEquals.
            this.ValueTextBoxLostFocus?.Invoke(sender, e);
        }

        /// <summary>
        /// 値テキストボックスがダブルクリックされたとき、全文を選択する
        /// </summary>
        /// <param name="sender">イベントの発生源</param>
        /// <param name="e">マウスボタンのイベントデータ</param>
        private void OnValueTextBoxMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (sender is TextBox textBox)
            {
                // SelectAll is queued on the dispatcher so that it runs after the double-click's
                // own handling has placed the caret.
                base.Dispatcher.InvokeAsync(new Action(() =>
                {
                    // 1度待たないと何故か全文選択できない
                    // （中で非同期にキャレットの位置が更新されている？）
                    Task.Delay(0);
                    textBox.SelectAll();
                }));
            }
        }

        /// <summary>
        /// 親の値変更を反映する
        /// </summary>
        /// <param name="e">変更イベントの引数</param>
        private void ValuePropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            // e.NewValue is the Value after the base Slider's range coercion, so ValuePreview ends
            // up inside Minimum..Maximum.
            this.ValuePreview = (double)e.NewValue;
        }

        /// <summary>
        /// ノブが移動したとき（WPF上）のみ親（VSM）に移動したら値を更新する
        /// </summary>
        private void JudgeValueChange()
        {
            // Comparing first avoids setting Value to itself. When the two differ, the set
            // triggers ValuePropertyChanged, which writes the same number back into ValuePreview.
            if (this.Value != this.ValuePreview)
            {
                // 親の値更新
                this.Value = this.ValuePreview;
            }
        }

        /// <summary>
        /// 値が変更されたテキストボックスがAEKnobのテキストボックスであるかどうか判定する
        /// </summary>
        /// <param name="textBox">判定するテキストボックス</param>
        public bool LostFocusTextBoxEquals(TextBox textBox)
        {
            // Returns false for null and for any text box other than the current template part.
            // After a template change, the old text box no longer matches.
            return textBox != null && textBox.Equals(this.valueTextbox);
        }
        #endregion メソッド
    }
}
