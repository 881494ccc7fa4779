/*
 * Connects one gain parameter of a VSM audio effect to a slider with a text box, keeping the
 * slider and the effect in step both ways. Initialize stores the effect, runs the base setup,
 * registers the parameter, sets the slider range and shows the current value, and only then
 * subscribes to update notifications, which Terminate removes again. While dragging, preview
 * changes send a normalized value straight to the effect block. A final change is committed only
 * when it differs from the stored value. Typed text is converted and clamped, then assigned to the
 * slider, which routes it through the same change handlers.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Ralleria.VOCALOID.VSM;
using Ralleria.VOCALOID.VEM;

namespace Ralleria.VOCALOID.AudioEffect
{
    /// <summary>
    /// Gain.xaml の相互作用ロジック
    /// </summary>
    public partial class Gain : EffectBase
    {
        /// <summary>
        /// One type constant feeds both EffectType and the GUID lookup, so the two cannot disagree.
        /// </summary>
        private const Ralleria.VOCALOID.VEM.WEffectController.Type effectType = Ralleria.VOCALOID.VEM.WEffectController.Type.GAIN;

        public enum ParamIndex
        {
            GAIN = 0,
        }
        public override WEffectController.Type EffectType { get { return Gain.effectType; }}

        /// <summary>
        /// The GUID is looked up once per instance rather than on every access.
        /// </summary>
        private readonly string effectGuid = WEffectController.GetGuid(Gain.effectType);
        public override string EffectGuid { get { return this.effectGuid; } }

        public Gain()
        {
            this.InitializeComponent();

            // Handlers are wired in the constructor, before Initialize, so each handler checks for
            // null effect state itself.
            this.xGainSlider.ValueTextBoxLostFocus += this.OnLostFocusTextBox;
            this.xGainSlider.ValuePreviewChanged += OnGainValuePreviewChanged;
            this.xGainSlider.ValueChanged += OnGainValueChanged;
        }

        public override void Initialize(WIVSMAudioEffect vsmEffect)
        {
            this.AudioEffect = vsmEffect;
            this.Expander = this.xGainExpander;
            // This effect has no preset combo box.
            this.PresetComboBox = null;
            // AudioEffect and Expander are assigned first so that base initialization runs with
            // them in place.
            base.Initialize();

            // パラメータディクショナリに辞書を追加する。
            this.AddParameterDictionary((int)ParamIndex.GAIN);

            // The gain slider works in plain units over the parameter's plain range.
            if (this.EffectController != null)
            {
                // The slider range is the plain value at normalized 0 for the minimum and at
                // normalized 1 for the maximum.
                this.xGainSlider.Minimum = this.EffectController.NormalizedParamToPlain((ulong)ParamIndex.GAIN, 0.0f);
                this.xGainSlider.Maximum = this.EffectController.NormalizedParamToPlain((ulong)ParamIndex.GAIN, 1.0f);
            }

            // パラメータ初期化
            int i = (int)ParamIndex.GAIN;
            // Seeds the slider from the stored value before the observer is attached, so the first
            // display does not wait for a notification.
            this.OnUpdateAudioEffectValue(i, this.GetVsmNormalizedValue(i));

            // 更新オブザーバーを Attach
            if (this.UpdateObserver != null)
                this.UpdateObserver.Notified += this.OnUpdateObserverNotified;
        }

        protected override void Terminate()
        {
            // 更新オブザーバーを Detach
            if (this.UpdateObserver != null)
                this.UpdateObserver.Notified -= this.OnUpdateObserverNotified;

            // パラメータディクショナリ
            this.ClearParameterDictionary();
        }

        protected override void OnUpdateAudioEffectValue(int index, float valueNormalized)
        {
            // Only the gain index is handled, and nothing happens without a controller to convert
            // the value.
            if ((ParamIndex)index == ParamIndex.GAIN && this.EffectController != null)
                this.xGainSlider.RefreshUI(this.EffectController.NormalizedParamToPlain((ulong)index, valueNormalized), true);
        }

        private void OnGainValuePreviewChanged(object sender, RoutedEventArgs e)
        {
            var slider = sender as GainSliderControl;
            if (slider == null || this.EffectBlock == null)
                return;

            if (this.GetParameterName((int)ParamIndex.GAIN) is not string paramName)
                return;

            // The slider value is truncated before conversion, so 3.7 is sent as 3.
            var plainGain = (int)slider.Value;
            var normalizedGain = this.EffectBlock.ToNormalized(this.EffectGuid, paramName, plainGain);
            // Sets the effect block's parameter directly for live preview, without going through
            // CommitVsmValue.
            this.EffectBlock.SetParameterValue(this.EffectGuid, paramName, normalizedGain);
        }

        private void OnGainValueChanged(object sender, RoutedEventArgs e)
        {
            var slider = sender as GainSliderControl;
            if (slider == null)
                return;

            var index = (int)ParamIndex.GAIN;
            var gain = (int)slider.Value;
            // Committing only on a real change avoids a redundant commit when the slider settles
            // on the stored value.
            if (this.GetVsmPlainValue(index) != gain)
                this.CommitVsmValue(index, gain);
        }

        private void OnLostFocusTextBox(object sender, BaseSliderTextBoxControl.TextBoxLostFocusEventArgs e)
        {
            var textBox = sender as TextBox;
            if (textBox == null || e == null)
                return;
            if (!this.xGainSlider.LostFocusTextBoxEquals(textBox))
                return;

            var index = (int)ParamIndex.GAIN;
            var input = textBox.Text;
            // Escape or a failed parse falls through to the else branch, which restores the text
            // from the current parameter.
            if (!e.ByEscapeKey && /* Enter or LostFocus */
                this.LostFocusTextBox(index, input, out var normalizedInput))
            {
                if ((ParamIndex)index == ParamIndex.GAIN) // ゲイン
                {
                    if (this.EffectController == null)
                        return;
                    var plainInput = this.EffectController.NormalizedParamToPlain((ulong)index, normalizedInput);
                    // Clamps to the slider bounds, so with a 0 to 100 range an input that maps to
                    // 120 becomes 100.
                    plainInput = Math.Clamp(plainInput, (int)this.xGainSlider.Minimum, (int)this.xGainSlider.Maximum);
                    // Assigning an equal value raises no change, so the typed text is replaced
                    // directly to show the formatted current value.
                    if (this.xGainSlider.Value == plainInput)
                        textBox.Text = this.GetParameterString(index);
                    else
                        this.xGainSlider.Value = plainInput;
                }
            }
            else
                textBox.Text = this.GetParameterString(index);
        }
    }
}
