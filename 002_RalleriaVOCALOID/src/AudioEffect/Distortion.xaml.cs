/*
 * Hosts the panel for a distortion audio effect with four parameters: a drive amount, a lo-fi type
 * picked from four push radio buttons, a lo-fi amount and an output level. Values flow two ways.
 * Slider and button edits send live previews straight to the effect block through
 * SetParameterValue, and final values are committed to the VSM through CommitVsmValue.
 * OnUpdateAudioEffectValue pushes stored or notified values back into the controls. Initialize
 * must run first, since it fills the parameter dictionary, the button list and the slider
 * converters; Terminate undoes those steps and detaches the update observer.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Ralleria.VOCALOID.VEM;
using Ralleria.VOCALOID.VSM;
using Ralleria.VOCALOID.AudioEffect;
using Ralleria.SYVENIX.AudioEffect;

namespace Ralleria.VOCALOID.AudioEffect
{
    //
    // Distortion.xaml の相互作用ロジック
    //
    public partial class Distortion
    {
        private const WEffectController.Type effectType = WEffectController.Type.DISTORTION;
        /// <summary>
        /// Looked up once per instance and returned unchanged by EffectGuid, so every
        /// SetParameterValue call from this panel names the same effect identifier.
        /// </summary>
        private readonly string effectGuid = WEffectController.GetGuid(WEffectController.Type.DISTORTION);
        public override WEffectController.Type EffectType
        {
            get { return WEffectController.Type.DISTORTION; }
        }
        public override string EffectGuid
        {
            get { return effectGuid; }
        }

        /// <summary>
        /// Member order gives the parameter indices used throughout: DRIVE is 0, LOFITYPE 1,
        /// LOFIAMOUNT 2 and OUTPUT 3. Initialize registers these same four numbers and iterates
        /// this enum to load the stored values.
        /// </summary>
        public enum ParamIndex
        {
            DRIVE,
            LOFITYPE,
            LOFIAMOUNT,
            OUTPUT,
        }

        /// <summary>
        /// Plain values of the LOFITYPE parameter; each number is also the position of its button
        /// in typeButton.
        /// </summary>
        public enum LoFiType
        {
            OFF   = 0,
            TYPE1 = 1,
            TYPE2 = 2,
            TYPE3 = 3,
        }

        /// <summary>
        /// Filled by Initialize in the order off, type 1, type 2, type 3. A LOFITYPE plain value
        /// therefore indexes straight into it, and a button's position is the value to commit; for
        /// example, plain 2 checks xTypeBtn2.
        /// </summary>
        private readonly List<PushRadioButton> typeButton = new List<PushRadioButton>();

        //AmountValuePreview 依存関係プロパティ
        public double AmountValuePreview
        {
            get { return (double)GetValue(AmountValuePreviewProperty); }
            set { SetValue(AmountValuePreviewProperty, value); }
        }
        /// <summary>
        /// Live lo-fi amount as a normalized value; each change is cast to float and sent to the
        /// effect block only, without writing to the VSM.
        /// </summary>
        public static readonly DependencyProperty AmountValuePreviewProperty =
            DependencyProperty.Register("AmountValuePreview", typeof(double), typeof(Distortion),
            new PropertyMetadata(0.0, (d, e) => { Distortion self = d as Distortion; if (self != null) self.AmountValuePreviewPropertyChanged(e); }));

        //AmountValue 依存関係プロパティ
        public double AmountValue
        {
            get { return (double)GetValue(AmountValueProperty); }
            set { SetValue(AmountValueProperty, value); }
        }
        /// <summary>
        /// Committed normalized lo-fi amount; a change is written to the VSM only when it differs
        /// from the value already stored there.
        /// </summary>
        public static readonly DependencyProperty AmountValueProperty =
            DependencyProperty.Register("AmountValue", typeof(double), typeof(Distortion),
            new PropertyMetadata(0.0, (d, e) => { Distortion self = d as Distortion; if (self != null) self.AmountValuePropertyChanged(e); }));

        //OutputValuePreview 依存関係プロパティ
        public double OutputValuePreview
        {
            get { return (double)GetValue(OutputValuePreviewProperty); }
            set { SetValue(OutputValuePreviewProperty, value); }
        }
        /// <summary>
        /// Output counterpart of AmountValuePreviewProperty: changes go to the effect block only.
        /// </summary>
        public static readonly DependencyProperty OutputValuePreviewProperty =
            DependencyProperty.Register("OutputValuePreview", typeof(double), typeof(Distortion),
            new PropertyMetadata(0.0, (d, e) => { Distortion self = d as Distortion; if (self != null) self.OutputValuePreviewPropertyChanged(e); }));

        //OutputValue 依存関係プロパティ
        public double OutputValue
        {
            get { return (double)GetValue(OutputValueProperty); }
            set { SetValue(OutputValueProperty, value); }
        }
        /// <summary>
        /// Output counterpart of AmountValueProperty: changes are committed to the VSM when they
        /// differ from it.
        /// </summary>
        public static readonly DependencyProperty OutputValueProperty =
            DependencyProperty.Register("OutputValue", typeof(double), typeof(Distortion),
            new PropertyMetadata(0.0, (d, e) => { Distortion self = d as Distortion; if (self != null) self.OutputValuePropertyChanged(e); }));

        //PresetSelectedIndex 依存関係プロパティ
        public static readonly DependencyProperty PresetSelectedIndexProperty =
            DependencyProperty.Register("PresetSelectedIndex", typeof(int), typeof(Distortion),
            new PropertyMetadata(-1, (d, e) => { Distortion self = d as Distortion; if (self != null) self.PresetSelectedIndexPropertyChanged(e); }));

        //
        // コンストラクタ
        //
        public Distortion()
        {
            // The text boxes of the amount and output sliders share one lost-focus handler, which
            // tells them apart by sender. The drive slider is wired for both preview and committed
            // changes.
            InitializeComponent();
            this.xAmountSlider.ValueTextBoxLostFocus += OnLostFocusTextBox;
            this.xOutputSlider.ValueTextBoxLostFocus += OnLostFocusTextBox;
            this.xDriveSlider.ValuePreviewChanged += OnDriveValuePreviewChanged;
            this.xDriveSlider.ValueChanged += OnDriveValueChanged;
        }

        //
        // 初期化処理
        //
        public override void Initialize(WIVSMAudioEffect vsmEffect)
        {
            this.AudioEffect = vsmEffect;

            this.Expander              = xDistortionExpander;
            this.PresetComboBox        = PresetPullDown;

            Initialize();

            // VEM用分離パラメータ辞書に登録
            AddParameterDictionary(0);
            // All four parameter indices are registered so GetParameterName can resolve a VEM name
            // for each; the preview handlers skip sending when that name is null.
            AddParameterDictionary(1);
            AddParameterDictionary(2);
            AddParameterDictionary(3);

            //リストにボタンを追加
            typeButton.Add(xTypeBtnOff);
            typeButton.Add(xTypeBtn1);
            typeButton.Add(xTypeBtn2);
            typeButton.Add(xTypeBtn3);

            // スライダーのTextBoxConverterの設定
            this.xAmountSlider.ValueTextboxConverter = new EffectParameterValueConverter(this, (int)ParamIndex.LOFIAMOUNT);
            // The amount and output sliders work on normalized values, so their defaults are taken
            // normalized and their text boxes go through converters keyed by parameter index.
            if (EffectController != null)
            {
                this.xAmountSlider.ControlDefaultValue = EffectController.DefaultParamNormalized((ulong)ParamIndex.LOFIAMOUNT);
            }
            this.xOutputSlider.ValueTextboxConverter = new EffectParameterValueConverter(this, (int)ParamIndex.OUTPUT);
            if (EffectController != null)
            {
                this.xOutputSlider.ControlDefaultValue = EffectController.DefaultParamNormalized((ulong)ParamIndex.OUTPUT);
                // The drive slider works in plain units instead, so its default is converted from
                // normalized to plain, and its bounds are the plain values at normalized 0 and 1.
                this.xDriveSlider.ControlDefaultValue = EffectController.NormalizedParamToPlain
                        ((ulong)ParamIndex.DRIVE, (float)EffectController.DefaultParamNormalized((ulong)ParamIndex.DRIVE));
                // The drive slider's range is the parameter's plain range.
                this.xDriveSlider.Minimum = EffectController.NormalizedParamToPlain((ulong)ParamIndex.DRIVE, 0.0f);
                this.xDriveSlider.Maximum = EffectController.NormalizedParamToPlain((ulong)ParamIndex.DRIVE, 1.0f);
            }

            //VSMの値を取得
            foreach (int paramIndex in Enum.GetValues(typeof(ParamIndex)))
            {
                // Runs after the buttons, converters and ranges are in place, because the LOFITYPE
                // case indexes typeButton and the drive case refreshes a slider that now has its
                // range.
                OnUpdateAudioEffectValue(paramIndex, GetVsmNormalizedValue(paramIndex));
            }

            // 更新通知受信オブザーバーを設定
            if (UpdateObserver != null)
            {
                // Subscribed last; Terminate removes this same handler.
                UpdateObserver.Notified +=OnUpdateObserverNotified;
            }
        }

        //
        // 終了処理
        //
        protected override void Terminate()
        {
            // Reverses Initialize: the observer is detached, parameter names are cleared, the
            // button list is emptied and the converters are released, so a later Initialize adds
            // the buttons to an empty list.
            if (UpdateObserver != null)
            {
                UpdateObserver.Notified -= OnUpdateObserverNotified;
            }
            ClearParameterDictionary();
            typeButton.Clear();
            xAmountSlider.ValueTextboxConverter = null;
            xOutputSlider.ValueTextboxConverter = null;
        }

        // 更新通知受信イベントハンドラー
        protected override void OnUpdateAudioEffectValue(int index, float valueNormalized)
        {
            // Maps a normalized value from the VSM to the matching control. Drive and type are
            // converted to plain values first and are skipped when EffectController is null, while
            // amount and output keep the normalized value.
            switch (index)
            {
                case (int)ParamIndex.DRIVE:
                    // ドライブ
                    if (EffectController != null)
                    {
                        this.xDriveSlider.RefreshUI(EffectController.NormalizedParamToPlain((ulong)index, valueNormalized), true);
                    }
                    break;

                case (int)ParamIndex.LOFITYPE:
                    // LoFiType
                    if (EffectController != null)
                    {
                        // The plain value is cast to int and used as the list index, so plain 3
                        // checks xTypeBtn3.
                        this.typeButton[(int)EffectController.NormalizedParamToPlain((ulong)index, valueNormalized)].IsChecked = true;
                    }
                    break;

                // Setting AmountValue or OutputValue runs its change callback; when
                // valueNormalized is the stored VSM value, the callback finds the two equal and
                // commits nothing back.
                case (int)ParamIndex.LOFIAMOUNT:
                    // LoFiAmount
                    AmountValue = valueNormalized;
                    break;

                case (int)ParamIndex.OUTPUT:
                    // Output
                    OutputValue = valueNormalized;
                    break;

                default:
                    break;
            }
        }

        // スライダーのTextBoxへのフォーカスを失ったイベント ハンドラー
        private void OnLostFocusTextBox(object sender, RoutedEventArgs e)
        {
            // Only text boxes belonging to the amount or output slider are handled; any other
            // sender makes the handler return early.
            TextBox textbox = sender as TextBox;
            if (textbox == null)
            {
                return;
            }

            int index;
            if (xAmountSlider.LostFocusTextBoxEquals(textbox))
            {
                index = (int)ParamIndex.LOFIAMOUNT;
            }
            else if (xOutputSlider.LostFocusTextBoxEquals(textbox))
            {
                index = (int)ParamIndex.OUTPUT;
            }
            else
            {
                return;
            }

            string text = textbox.Text;
            float floatValue;
            // LostFocusTextBox parses the typed text for this index. On success the value goes
            // through AmountValue or OutputValue, whose change callback commits it to the VSM. On
            // failure the text box is reset to the current parameter string.
            if (LostFocusTextBox(index, text, out floatValue))
            {
                switch (index)
                {
                    case (int)ParamIndex.LOFIAMOUNT:
                        AmountValue = floatValue;
                        break;
                    case (int)ParamIndex.OUTPUT:
                        OutputValue = floatValue;
                        break;
                }
            }
            else
            {
                // テキストボックスに元の値を上書き
                textbox.Text = GetParameterString(index);
            }
        }

        //PrevewValueの変更があった時
        private void OnDriveValuePreviewChanged(object sender, RoutedEventArgs e)
        {
            // Sends the drive value to the effect block live without committing; it needs the
            // sender to be a DistSliderControl and both the controller and the block to exist.
            DistSliderControl sourceSlider = sender as DistSliderControl;
            if (sourceSlider == null || EffectController == null || EffectBlock == null)
            {
                return;
            }

            int index = (int)ParamIndex.DRIVE;
            // VEMパラメータ名を取得
            string vemParameterName = GetParameterName(index);
            if (vemParameterName == null)
            {
                return;
            }

            // The slider value is truncated to an int before conversion, so a slider at 37.8 sends
            // the normalized form of plain 37.
            float valueNormalized = EffectController.PlainParamToNormalized((ulong)index, (int)sourceSlider.Value);
            // VEMにパラメータ値を送信
            EffectBlock.SetParameterValue(EffectGuid, vemParameterName, valueNormalized);
        }

        //Valueの変更があった時
        private void OnDriveValueChanged(object sender, RoutedEventArgs e)
        {
            DistSliderControl sourceSlider = sender as DistSliderControl;
            if (sourceSlider == null)
            {
                return;
            }

            // Truncated the same way as the preview, then committed as a plain value only when it
            // differs from the VSM's plain value, so an unchanged value writes nothing.
            int valuePlain = (int)sourceSlider.Value;
            int index = (int)ParamIndex.DRIVE;
            if (valuePlain != GetVsmPlainValue(index))
            {
                CommitVsmValue(index, valuePlain);
            }
        }

        //Typeが切り替わった時
        private void OnCheckedTypeBtn(object sender, RoutedEventArgs e)
        {
            // Finds the sender's position in typeButton and commits it as the LOFITYPE plain value
            // when the VSM holds a different one; a button not in the list commits nothing.
            PushRadioButton srcType = sender as PushRadioButton;
            if (srcType == null)
            {
                return;
            }

            int index = (int)ParamIndex.LOFITYPE;
            for (int i=0 ; i< typeButton.Count; i++)
            {
                if (srcType.Equals(typeButton[i]))
                {
                    if (GetVsmPlainValue(index) != i)
                    {
                        CommitVsmValue(index, i);
                    }
                    break;
                }
            }
        }

        //AmountValuePreviewの変更があった時
        private void AmountValuePreviewPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            // Both values are narrowed to float before comparing, so doubles that round to the
            // same float count as no change and are not sent.
            float oldValue = (float)(double)e.OldValue;
            float newValue = (float)(double)e.NewValue;
            if (oldValue != newValue)
            {
                int index = (int)ParamIndex.LOFIAMOUNT;
                if (EffectBlock != null)
                {
                    // VEMパラメータ名を取得
                    string vemParameterName = GetParameterName(index);
                    if (vemParameterName != null)
                    {
                        // VEMにパラメータ値を送信
                        EffectBlock.SetParameterValue(EffectGuid, vemParameterName, newValue);
                    }
                }
            }
        }

        //AmountValueの変更があった時
        private void AmountValuePropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            // Compared as a normalized float with the stored VSM value; an equal value, such as
            // one just set from OnUpdateAudioEffectValue, is not committed again.
            float newValue = (float)(double)e.NewValue;
            int index = (int)ParamIndex.LOFIAMOUNT;
            if (GetVsmNormalizedValue(index) != newValue)
            {
                CommitVsmValue(index, newValue);
            }
        }

        //OutputValuePreviewの変更があった時
        private void OutputValuePreviewPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            // Same float narrowing and comparison as for the amount preview, then sent for the
            // OUTPUT parameter.
            float oldValue = (float)(double)e.OldValue;
            float newValue = (float)(double)e.NewValue;
            if (oldValue != newValue)
            {
                int index = (int)ParamIndex.OUTPUT;
                if (EffectBlock != null)
                {
                    // VEMパラメータ名を取得
                    string vemParameterName = GetParameterName(index);
                    if (vemParameterName != null)
                    {
                        // VEMにパラメータ値を送信
                        EffectBlock.SetParameterValue(EffectGuid, vemParameterName, newValue);
                    }
                }
            }
        }

        //OutputValueの変更があった時
        private void OutputValuePropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            // Same commit rule as for the amount: written to the VSM only when the normalized
            // float differs.
            float newValue = (float)(double)e.NewValue;
            int index = (int)ParamIndex.OUTPUT;
            if (GetVsmNormalizedValue(index) != newValue)
            {
                CommitVsmValue(index, newValue);
            }
        }

        //PresetSelectedIndexの変更があった時
        private void PresetSelectedIndexPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            // PresetSelectedIndex starts at -1 by its metadata; only a new index that differs from
            // the old one is passed on to PresetSelectedIndexDidChange.
            int oldValue = (int)e.OldValue;
            int newValue = (int)e.NewValue;
            if (oldValue != newValue)
            {
                PresetSelectedIndexDidChange(newValue);
            }
        }
    }
}
