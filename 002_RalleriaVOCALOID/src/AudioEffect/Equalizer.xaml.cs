/*
 * Editor panel for an equalizer audio effect. It keeps eleven parameters (a high-pass switch plus
 * frequency, gain and Q settings for several bands) in step between WPF dependency properties, the
 * stored VSM effect, the live effect block and a response graph. Initialize must run before use:
 * it registers each parameter, gives each slider its converter and default value, and loads the
 * stored values. It then subscribes to the update observer, and Terminate undoes that work. Each
 * band value has two properties. The preview one only pushes to the live effect and the graph. The
 * committed one writes to VSM and redraws the graph.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Ralleria.VOCALOID.VEM;
using Ralleria.VOCALOID.VSM;
using Ralleria.SYVENIX.AudioEffect;

namespace Ralleria.VOCALOID.AudioEffect
{
    public partial class Equalizer : EffectBase
    {
        // EffectType
        private const WEffectController.Type effectType = WEffectController.Type.EQ;
        /// <summary>
        /// Fixed to the EQ type, so every instance reports the same effect kind to the base class
        /// and to callers.
        /// </summary>
        public override WEffectController.Type EffectType { get { return effectType; } }

        // EffectGuid
        private readonly String effectGuid = WEffectController.GetGuid(WEffectController.Type.EQ);
        /// <summary>
        /// Read once per instance from the EQ type. It is the key that every preview handler passes
        /// to EffectBlock.SetParameterValue, so the live block can find this effect.
        /// </summary>
        public override String EffectGuid { get { return this.effectGuid; } }

        // ParamIndex
        public enum ParamIndex : int
        {
            /// <summary>
            /// Each member's number is the parameter index used everywhere: it is cast to int for
            /// the base helpers and to UInt64 for EffectController. The values are HPSwitch 0,
            /// HSHFreq 1, HSHGain 2, LMFreq 3, LMGain 4, LMQ 5, HMFreq 6, HMGain 7, HMQ 8, LSHFreq
            /// 9 and LSHGain 10. Reordering members changes which stored parameter each slider and
            /// graph field reads or writes.
            /// </summary>
            HPSwitch,
            HSHFreq,
            HSHGain,
            LMFreq,
            LMGain,
            LMQ,
            HMFreq,
            HMGain,
            HMQ,
            /// <summary>
            /// The low-shelf pair (9 and 10) is listed last, although its sliders are the xLow
            /// ones. Enum.GetValues also returns this numeric order, so the low shelf is registered
            /// and loaded last.
            /// </summary>
            LSHFreq,
            LSHGain,
        }

        // Dependency Properties
        public static readonly DependencyProperty HPSwitchProperty = DependencyProperty.Register(
            "HPSwitch", typeof(bool), typeof(Equalizer),
            new PropertyMetadata(false, (d, e) => { if (d is Equalizer self) self.HPSwitchPropertyChanged(e); }));
        /// <summary>
        /// The only bool parameter and the only one with no preview twin or text box. Its change
        /// handler commits a 0 or 1 plain value straight away.
        /// </summary>
        public bool HPSwitch
        {
            get { return (bool)GetValue(HPSwitchProperty); }
            set { SetValue(HPSwitchProperty, value); }
        }

        /// <summary>
        /// Preview values move the live effect and the graph without committing to VSM. Because the
        /// callback compares old and new after converting to float, changes smaller than float
        /// precision are dropped.
        /// </summary>
        public static readonly DependencyProperty HSHFreqValuePreviewProperty = DependencyProperty.Register(
            "HSHFreqValuePreview", typeof(double), typeof(Equalizer),
            new PropertyMetadata(0d, (d, e) => { if (d is Equalizer self) self.HSHFreqValuePreviewPropertyChanged(e); }));
        public double HSHFreqValuePreview
        {
            get { return (double)GetValue(HSHFreqValuePreviewProperty); }
            set { SetValue(HSHFreqValuePreviewProperty, value); }
        }

        /// <summary>
        /// The committed normalized value for the high shelf frequency. Setting it, whether from a
        /// text box, a binding or OnUpdateAudioEffectValue, goes through
        /// HSHFreqValuePropertyChanged. That handler writes to VSM only when the stored value
        /// differs.
        /// </summary>
        public static readonly DependencyProperty HSHFreqValueProperty = DependencyProperty.Register(
            "HSHFreqValue", typeof(double), typeof(Equalizer),
            new PropertyMetadata(0d, (d, e) => { if (d is Equalizer self) self.HSHFreqValuePropertyChanged(e); }));
        public double HSHFreqValue
        {
            get { return (double)GetValue(HSHFreqValueProperty); }
            set { SetValue(HSHFreqValueProperty, value); }
        }

        public static readonly DependencyProperty HSHGainValuePreviewProperty = DependencyProperty.Register(
            "HSHGainValuePreview", typeof(double), typeof(Equalizer),
            new PropertyMetadata(0d, (d, e) => { if (d is Equalizer self) self.HSHGainValuePreviewPropertyChanged(e); }));
        public double HSHGainValuePreview
        {
            get { return (double)GetValue(HSHGainValuePreviewProperty); }
            set { SetValue(HSHGainValuePreviewProperty, value); }
        }

        public static readonly DependencyProperty HSHGainValueProperty = DependencyProperty.Register(
            "HSHGainValue", typeof(double), typeof(Equalizer),
            new PropertyMetadata(0d, (d, e) => { if (d is Equalizer self) self.HSHGainValuePropertyChanged(e); }));
        public double HSHGainValue
        {
            get { return (double)GetValue(HSHGainValueProperty); }
            set { SetValue(HSHGainValueProperty, value); }
        }

        public static readonly DependencyProperty LMFreqValuePreviewProperty = DependencyProperty.Register(
            "LMFreqValuePreview", typeof(double), typeof(Equalizer),
            new PropertyMetadata(0d, (d, e) => { if (d is Equalizer self) self.LMFreqValuePreviewPropertyChanged(e); }));
        public double LMFreqValuePreview
        {
            get { return (double)GetValue(LMFreqValuePreviewProperty); }
            set { SetValue(LMFreqValuePreviewProperty, value); }
        }

        public static readonly DependencyProperty LMFreqValueProperty = DependencyProperty.Register(
            "LMFreqValue", typeof(double), typeof(Equalizer),
            new PropertyMetadata(0d, (d, e) => { if (d is Equalizer self) self.LMFreqValuePropertyChanged(e); }));
        public double LMFreqValue
        {
            get { return (double)GetValue(LMFreqValueProperty); }
            set { SetValue(LMFreqValueProperty, value); }
        }

        public static readonly DependencyProperty LMGainValuePreviewProperty = DependencyProperty.Register(
            "LMGainValuePreview", typeof(double), typeof(Equalizer),
            new PropertyMetadata(0d, (d, e) => { if (d is Equalizer self) self.LMGainValuePreviewPropertyChanged(e); }));
        public double LMGainValuePreview
        {
            get { return (double)GetValue(LMGainValuePreviewProperty); }
            set { SetValue(LMGainValuePreviewProperty, value); }
        }

        /// <summary>
        /// Like the other committed properties, it defaults to 0d until Initialize loads the stored
        /// VSM value. Before that point, the graph and controls show 0 rather than the effect's
        /// real setting.
        /// </summary>
        public static readonly DependencyProperty LMGainValueProperty = DependencyProperty.Register(
            "LMGainValue", typeof(double), typeof(Equalizer),
            new PropertyMetadata(0d, (d, e) => { if (d is Equalizer self) self.LMGainValuePropertyChanged(e); }));
        public double LMGainValue
        {
            get { return (double)GetValue(LMGainValueProperty); }
            set { SetValue(LMGainValueProperty, value); }
        }

        public static readonly DependencyProperty LMQValuePreviewProperty = DependencyProperty.Register(
            "LMQValuePreview", typeof(double), typeof(Equalizer),
            new PropertyMetadata(0d, (d, e) => { if (d is Equalizer self) self.LMQValuePreviewPropertyChanged(e); }));
        public double LMQValuePreview
        {
            get { return (double)GetValue(LMQValuePreviewProperty); }
            set { SetValue(LMQValuePreviewProperty, value); }
        }

        public static readonly DependencyProperty LMQValueProperty = DependencyProperty.Register(
            "LMQValue", typeof(double), typeof(Equalizer),
            new PropertyMetadata(0d, (d, e) => { if (d is Equalizer self) self.LMQValuePropertyChanged(e); }));
        public double LMQValue
        {
            get { return (double)GetValue(LMQValueProperty); }
            set { SetValue(LMQValueProperty, value); }
        }

        public static readonly DependencyProperty HMFreqValuePreviewProperty = DependencyProperty.Register(
            "HMFreqValuePreview", typeof(double), typeof(Equalizer),
            new PropertyMetadata(0d, (d, e) => { if (d is Equalizer self) self.HMFreqValuePreviewPropertyChanged(e); }));
        public double HMFreqValuePreview
        {
            get { return (double)GetValue(HMFreqValuePreviewProperty); }
            set { SetValue(HMFreqValuePreviewProperty, value); }
        }

        public static readonly DependencyProperty HMFreqValueProperty = DependencyProperty.Register(
            "HMFreqValue", typeof(double), typeof(Equalizer),
            new PropertyMetadata(0d, (d, e) => { if (d is Equalizer self) self.HMFreqValuePropertyChanged(e); }));
        public double HMFreqValue
        {
            get { return (double)GetValue(HMFreqValueProperty); }
            set { SetValue(HMFreqValueProperty, value); }
        }

        public static readonly DependencyProperty HMGainValuePreviewProperty = DependencyProperty.Register(
            "HMGainValuePreview", typeof(double), typeof(Equalizer),
            new PropertyMetadata(0d, (d, e) => { if (d is Equalizer self) self.HMGainValuePreviewPropertyChanged(e); }));
        public double HMGainValuePreview
        {
            get { return (double)GetValue(HMGainValuePreviewProperty); }
            set { SetValue(HMGainValuePreviewProperty, value); }
        }

        public static readonly DependencyProperty HMGainValueProperty = DependencyProperty.Register(
            "HMGainValue", typeof(double), typeof(Equalizer),
            new PropertyMetadata(0d, (d, e) => { if (d is Equalizer self) self.HMGainValuePropertyChanged(e); }));
        public double HMGainValue
        {
            get { return (double)GetValue(HMGainValueProperty); }
            set { SetValue(HMGainValueProperty, value); }
        }

        public static readonly DependencyProperty HMQValuePreviewProperty = DependencyProperty.Register(
            "HMQValuePreview", typeof(double), typeof(Equalizer),
            new PropertyMetadata(0d, (d, e) => { if (d is Equalizer self) self.HMQValuePreviewPropertyChanged(e); }));
        public double HMQValuePreview
        {
            get { return (double)GetValue(HMQValuePreviewProperty); }
            set { SetValue(HMQValuePreviewProperty, value); }
        }

        public static readonly DependencyProperty HMQValueProperty = DependencyProperty.Register(
            "HMQValue", typeof(double), typeof(Equalizer),
            new PropertyMetadata(0d, (d, e) => { if (d is Equalizer self) self.HMQValuePropertyChanged(e); }));
        public double HMQValue
        {
            get { return (double)GetValue(HMQValueProperty); }
            set { SetValue(HMQValueProperty, value); }
        }

        public static readonly DependencyProperty LSHFreqValuePreviewProperty = DependencyProperty.Register(
            "LSHFreqValuePreview", typeof(double), typeof(Equalizer),
            new PropertyMetadata(0d, (d, e) => { if (d is Equalizer self) self.LSHFreqValuePreviewPropertyChanged(e); }));
        public double LSHFreqValuePreview
        {
            get { return (double)GetValue(LSHFreqValuePreviewProperty); }
            set { SetValue(LSHFreqValuePreviewProperty, value); }
        }

        /// <summary>
        /// The low shelf frequency is shown by xLowFreqSlider and drawn as the graph's
        /// LowFreqValue. The "LSH" prefix and the "Low" slider name refer to the same parameter.
        /// </summary>
        public static readonly DependencyProperty LSHFreqValueProperty = DependencyProperty.Register(
            "LSHFreqValue", typeof(double), typeof(Equalizer),
            new PropertyMetadata(0d, (d, e) => { if (d is Equalizer self) self.LSHFreqValuePropertyChanged(e); }));
        public double LSHFreqValue
        {
            get { return (double)GetValue(LSHFreqValueProperty); }
            set { SetValue(LSHFreqValueProperty, value); }
        }

        public static readonly DependencyProperty LSHGainValuePreviewProperty = DependencyProperty.Register(
            "LSHGainValuePreview", typeof(double), typeof(Equalizer),
            new PropertyMetadata(0d, (d, e) => { if (d is Equalizer self) self.LSHGainValuePreviewPropertyChanged(e); }));
        public double LSHGainValuePreview
        {
            get { return (double)GetValue(LSHGainValuePreviewProperty); }
            set { SetValue(LSHGainValuePreviewProperty, value); }
        }

        public static readonly DependencyProperty LSHGainValueProperty = DependencyProperty.Register(
            "LSHGainValue", typeof(double), typeof(Equalizer),
            new PropertyMetadata(0d, (d, e) => { if (d is Equalizer self) self.LSHGainValuePropertyChanged(e); }));
        public double LSHGainValue
        {
            get { return (double)GetValue(LSHGainValueProperty); }
            set { SetValue(LSHGainValueProperty, value); }
        }

        /// <summary>
        /// Has no CLR wrapper, so it changes only through SetValue or a binding. The default of -1
        /// means the first selection of index 0 or higher counts as a change and reaches
        /// PresetSelectedIndexDidChange.
        /// </summary>
        public static readonly DependencyProperty PresetSelectedIndexProperty = DependencyProperty.Register(
            "PresetSelectedIndex", typeof(int), typeof(Equalizer),
            new PropertyMetadata(-1, (d, e) => { if (d is Equalizer self) self.PresetSelectedIndexPropertyChanged(e); }));

        /// <summary>
        /// Wires every band slider's text box to one shared lost-focus handler, which works out
        /// which parameter was edited by asking each slider in turn. The HP switch has no slider
        /// and is not wired here.
        /// </summary>
        public Equalizer()
        {
            // Must come first, so that the x-named sliders exist before any handler is attached to
            // them.
            InitializeComponent();

            // set event handlers
            xLowFreqSlider.ValueTextBoxLostFocus += OnLostFocusTextBox;
            xLowGainSlider.ValueTextBoxLostFocus += OnLostFocusTextBox;
            xLowMidFreqSlider.ValueTextBoxLostFocus += OnLostFocusTextBox;
            xLowMidGainSlider.ValueTextBoxLostFocus += OnLostFocusTextBox;
            xLowMidQSlider.ValueTextBoxLostFocus += OnLostFocusTextBox;
            xHighMidFreqSlider.ValueTextBoxLostFocus += OnLostFocusTextBox;
            xHighMidGainSlider.ValueTextBoxLostFocus += OnLostFocusTextBox;
            xHighMidQSlider.ValueTextBoxLostFocus += OnLostFocusTextBox;
            xHighFreqSlider.ValueTextBoxLostFocus += OnLostFocusTextBox;
            xHighGainSlider.ValueTextBoxLostFocus += OnLostFocusTextBox;
        }

        /// <summary>
        /// Initializes the Equalizer effect editor. Registers the associated VSM effect and wires up all controls.
        /// </summary>
        /// <param name="vsmEffect">The corresponding VSM audio effect.</param>
        public override void Initialize(WIVSMAudioEffect vsmEffect)
        {
            // The VSM effect is stored first. The assignments that follow, and the parameterless
            // Initialize call, all happen before any parameter is registered or read.
            this.AudioEffect = vsmEffect;

            // Expander
            this.Expander = xEqualizerExpander;

            // PresetComboBox
            this.PresetComboBox = xPresetPullDown;

            // Initialize
            Initialize();

            // ParameterDictionary
            foreach (var i in Enum.GetValues(typeof(ParamIndex))) {
                // Registers all eleven indices, 0 through 10, including HPSwitch. Every later call
                // keyed by index, such as GetParameterName or GetVsmNormalizedValue, expects its
                // index to have been added here.
                AddParameterDictionary((int)i);
            }

            // Controls Properties
            xLowFreqSlider.ValueTextboxConverter = new EffectParameterValueConverter(this, (int)ParamIndex.LSHFreq);
            // With no controller, the slider keeps whatever default it already had. The converter
            // above is still set.
            if (EffectController != null) {
                xLowFreqSlider.ControlDefaultValue = EffectController.DefaultParamNormalized((UInt64)ParamIndex.LSHFreq);
            }

            xLowGainSlider.ValueTextboxConverter = new EffectParameterValueConverter(this, (int)ParamIndex.LSHGain);
            if (EffectController != null) {
                xLowGainSlider.ControlDefaultValue = EffectController.DefaultParamNormalized((UInt64)ParamIndex.LSHGain);
            }

            xLowMidFreqSlider.ValueTextboxConverter = new EffectParameterValueConverter(this, (int)ParamIndex.LMFreq);
            if (EffectController != null) {
                xLowMidFreqSlider.ControlDefaultValue = EffectController.DefaultParamNormalized((UInt64)ParamIndex.LMFreq);
            }

            xLowMidGainSlider.ValueTextboxConverter = new EffectParameterValueConverter(this, (int)ParamIndex.LMGain);
            if (EffectController != null) {
                xLowMidGainSlider.ControlDefaultValue = EffectController.DefaultParamNormalized((UInt64)ParamIndex.LMGain);
            }

            xLowMidQSlider.ValueTextboxConverter = new EffectParameterValueConverter(this, (int)ParamIndex.LMQ);
            if (EffectController != null) {
                xLowMidQSlider.ControlDefaultValue = EffectController.DefaultParamNormalized((UInt64)ParamIndex.LMQ);
            }

            xHighMidFreqSlider.ValueTextboxConverter = new EffectParameterValueConverter(this, (int)ParamIndex.HMFreq);
            if (EffectController != null) {
                xHighMidFreqSlider.ControlDefaultValue = EffectController.DefaultParamNormalized((UInt64)ParamIndex.HMFreq);
            }

            xHighMidGainSlider.ValueTextboxConverter = new EffectParameterValueConverter(this, (int)ParamIndex.HMGain);
            if (EffectController != null) {
                xHighMidGainSlider.ControlDefaultValue = EffectController.DefaultParamNormalized((UInt64)ParamIndex.HMGain);
            }

            xHighMidQSlider.ValueTextboxConverter = new EffectParameterValueConverter(this, (int)ParamIndex.HMQ);
            if (EffectController != null) {
                xHighMidQSlider.ControlDefaultValue = EffectController.DefaultParamNormalized((UInt64)ParamIndex.HMQ);
            }

            // The "High" sliders drive HSHFreq and HSHGain, the high shelf, at indices 1 and 2.
            // This mapping must match the ones in OnLostFocusTextBox and RedrawGraph.
            xHighFreqSlider.ValueTextboxConverter = new EffectParameterValueConverter(this, (int)ParamIndex.HSHFreq);
            if (EffectController != null) {
                xHighFreqSlider.ControlDefaultValue = EffectController.DefaultParamNormalized((UInt64)ParamIndex.HSHFreq);
            }

            xHighGainSlider.ValueTextboxConverter = new EffectParameterValueConverter(this, (int)ParamIndex.HSHGain);
            if (EffectController != null) {
                xHighGainSlider.ControlDefaultValue = EffectController.DefaultParamNormalized((UInt64)ParamIndex.HSHGain);
            }

            // VST Value
            foreach (var i in Enum.GetValues(typeof(ParamIndex))) {
                // Runs every stored normalized value through the same path used for outside
                // updates, so the properties, the HP switch and the graph start from VSM state.
                // Each committed-property callback then finds the value already equal to VSM and
                // does not write it back.
                OnUpdateAudioEffectValue((int)i, GetVsmNormalizedValue((int)i));
            }

            // UpdateObserver
            if (UpdateObserver != null) {
                // Subscribed only after the controls are loaded, so notifications never reach a
                // half-initialized editor. Terminate removes this same handler.
                UpdateObserver.Notified += OnUpdateObserverNotified;
            }
        }

        /// <summary>
        /// Terminates the Equalizer effect editor. Unregisters the update observer and clears parameters.
        /// </summary>
        protected override void Terminate()
        {
            // UpdateObserver
            if (UpdateObserver != null) {
                // Detached with the same method group that Initialize attached, so the observer
                // stops calling into this editor.
                UpdateObserver.Notified -= OnUpdateObserverNotified;
            }

            // ParameterDictionary
            ClearParameterDictionary();

            // Controls Properties
            xLowFreqSlider.ValueTextboxConverter = null;
            // Releases each converter created in Initialize, and with it the converter's reference
            // to this editor. The ControlDefaultValue settings on the sliders are left as they
            // are.
            xLowGainSlider.ValueTextboxConverter = null;
            xLowMidFreqSlider.ValueTextboxConverter = null;
            xLowMidGainSlider.ValueTextboxConverter = null;
            xLowMidQSlider.ValueTextboxConverter = null;
            xHighMidFreqSlider.ValueTextboxConverter = null;
            xHighMidGainSlider.ValueTextboxConverter = null;
            xHighMidQSlider.ValueTextboxConverter = null;
            xHighFreqSlider.ValueTextboxConverter = null;
            xHighGainSlider.ValueTextboxConverter = null;
        }

        /// <summary>
        /// Applies a value that arrived from outside, during loading or from the observer. Band
        /// values are stored in their committed properties. Because each callback compares against
        /// VSM and skips the commit when they match, nothing is written back, so the graph is
        /// redrawn explicitly here.
        /// </summary>
        protected override void OnUpdateAudioEffectValue(int index, float valueNormalized)
        {
            switch ((ParamIndex)index) {
            // HPSwitch
            case ParamIndex.HPSwitch:
                if (EffectController != null) {
                    // The switch is stored as a plain value. Any non-zero plain value turns it on:
                    // a plain result of 1 gives true and 0 gives false. If there is no controller,
                    // the switch is left as it was.
                    HPSwitch = (0 != EffectController.NormalizedParamToPlain((UInt64)index, valueNormalized));
                }
                break;

            // HSHFreq
            case ParamIndex.HSHFreq:
                // The explicit redraw covers two cases: the callback did not redraw because it
                // skipped the commit, or WPF raised no callback because the property already held
                // this value.
                HSHFreqValue = valueNormalized;
                RedrawGraph(index, valueNormalized);
                break;
            // HSHGain
            case ParamIndex.HSHGain:
                HSHGainValue = valueNormalized;
                RedrawGraph(index, valueNormalized);
                break;
            // LMFreq
            case ParamIndex.LMFreq:
                LMFreqValue = valueNormalized;
                RedrawGraph(index, valueNormalized);
                break;
            // LMGain
            case ParamIndex.LMGain:
                LMGainValue = valueNormalized;
                RedrawGraph(index, valueNormalized);
                break;
            // LMQ
            case ParamIndex.LMQ:
                LMQValue = valueNormalized;
                RedrawGraph(index, valueNormalized);
                break;
            // HMFreq
            case ParamIndex.HMFreq:
                HMFreqValue = valueNormalized;
                RedrawGraph(index, valueNormalized);
                break;
            // HMGain
            case ParamIndex.HMGain:
                HMGainValue = valueNormalized;
                RedrawGraph(index, valueNormalized);
                break;
            // HMQ
            case ParamIndex.HMQ:
                HMQValue = valueNormalized;
                RedrawGraph(index, valueNormalized);
                break;
            // LSHFreq
            case ParamIndex.LSHFreq:
                LSHFreqValue = valueNormalized;
                RedrawGraph(index, valueNormalized);
                break;
            // LSHGain
            case ParamIndex.LSHGain:
                LSHGainValue = valueNormalized;
                RedrawGraph(index, valueNormalized);
                break;
            }
        }

        /// <summary>
        /// Commits a value typed into a slider's text box. If the text is rejected, the box goes
        /// back to showing the current parameter value.
        /// </summary>
        private void OnLostFocusTextBox(Object sender, RoutedEventArgs e)
        {
            // TextBox
            var textBox = sender as TextBox;
            // Only TextBox senders are handled. Anything else is ignored and nothing changes.
            if (textBox == null) return;

            // ParamIndex
            ParamIndex index;
            // Checks each slider in turn to find the one that owns the text box. The first match
            // sets the parameter, so each text box must belong to exactly one slider.
            if (xHighFreqSlider.LostFocusTextBoxEquals(textBox)) {
                index = ParamIndex.HSHFreq;
            } else if (xHighGainSlider.LostFocusTextBoxEquals(textBox)) {
                index = ParamIndex.HSHGain;
            } else if (xLowMidFreqSlider.LostFocusTextBoxEquals(textBox)) {
                index = ParamIndex.LMFreq;
            } else if (xLowMidGainSlider.LostFocusTextBoxEquals(textBox)) {
                index = ParamIndex.LMGain;
            } else if (xLowMidQSlider.LostFocusTextBoxEquals(textBox)) {
                index = ParamIndex.LMQ;
            } else if (xHighMidFreqSlider.LostFocusTextBoxEquals(textBox)) {
                index = ParamIndex.HMFreq;
            } else if (xHighMidGainSlider.LostFocusTextBoxEquals(textBox)) {
                index = ParamIndex.HMGain;
            } else if (xHighMidQSlider.LostFocusTextBoxEquals(textBox)) {
                index = ParamIndex.HMQ;
            } else if (xLowFreqSlider.LostFocusTextBoxEquals(textBox)) {
                index = ParamIndex.LSHFreq;
            } else if (xLowGainSlider.LostFocusTextBoxEquals(textBox)) {
                index = ParamIndex.LSHGain;
            } else {
                // A text box owned by no known slider leaves every value and its own text
                // unchanged.
                return;
            }

            // Text
            var text = textBox.Text;

            // Value
            float value;
            // The base helper parses the text for this parameter. On success, the result goes into
            // the committed property, whose callback commits it to VSM and redraws the graph if it
            // differs from the stored value.
            if (LostFocusTextBox((int)index, text, out value)) {
                switch (index) {
                case ParamIndex.HSHFreq: HSHFreqValue = value; break;
                case ParamIndex.HSHGain: HSHGainValue = value; break;
                case ParamIndex.LMFreq: LMFreqValue = value; break;
                case ParamIndex.LMGain: LMGainValue = value; break;
                case ParamIndex.LMQ: LMQValue = value; break;
                case ParamIndex.HMFreq: HMFreqValue = value; break;
                case ParamIndex.HMGain: HMGainValue = value; break;
                case ParamIndex.HMQ: HMQValue = value; break;
                case ParamIndex.LSHFreq: LSHFreqValue = value; break;
                case ParamIndex.LSHGain: LSHGainValue = value; break;
                default: break;
                }
            } else {
                // On a parse failure, the box is refilled with the base class's string for the
                // current parameter, which discards the invalid entry.
                textBox.Text = GetParameterString((int)index);
            }
        }

        /// <summary>
        /// Converts a normalized value into its real value through the base conversion, and gives
        /// it to the matching field of the response graph.
        /// </summary>
        private void RedrawGraph(int index, float value)
        {
            switch ((ParamIndex)index) {
            // Every band index needs its own case here. An index left out would still reach VSM
            // but would never move the graph.
            case ParamIndex.HSHFreq:    xEQGraph.HighFreqValue    = ParamNormalizedToRealValue(index, value); break;
            case ParamIndex.HSHGain:    xEQGraph.HighGainValue    = ParamNormalizedToRealValue(index, value); break;
            case ParamIndex.LMFreq:     xEQGraph.LowMidFreqValue  = ParamNormalizedToRealValue(index, value); break;
            case ParamIndex.LMGain:     xEQGraph.LowMidGainValue  = ParamNormalizedToRealValue(index, value); break;
            case ParamIndex.LMQ:        xEQGraph.LowMidQValue     = ParamNormalizedToRealValue(index, value); break;
            case ParamIndex.HMFreq:     xEQGraph.HighMidFreqValue = ParamNormalizedToRealValue(index, value); break;
            case ParamIndex.HMGain:     xEQGraph.HighMidGainValue = ParamNormalizedToRealValue(index, value); break;
            case ParamIndex.HMQ:        xEQGraph.HighMidQValue    = ParamNormalizedToRealValue(index, value); break;
            case ParamIndex.LSHFreq:    xEQGraph.LowFreqValue     = ParamNormalizedToRealValue(index, value); break;
            case ParamIndex.LSHGain:    xEQGraph.LowGainValue     = ParamNormalizedToRealValue(index, value); break;
            // HPSwitch, and any index outside the enum, falls through, so the graph never shows
            // the high-pass switch.
            default: break;
            }
        }
  
        /// <summary>
        /// Converts the checkbox state to 1 or 0 and commits it only when the stored value differs.
        /// That keeps the commit from echoing when OnUpdateAudioEffectValue sets the switch.
        /// </summary>
        private void HPSwitchPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            // NewValue
            var newValue = (((bool)e.NewValue) ? 1 : 0);

            // CommitVsmValue
            var index = (int)ParamIndex.HPSwitch;
            // The comparison uses the plain value, not the normalized one used by the band
            // parameters. For example, true gives 1, and if VSM already holds 1, nothing is
            // committed.
            if (GetVsmPlainValue(index) != newValue) {
                CommitVsmValue(index, newValue);
            }
        }

        /// <summary>
        /// Sends a dragged, not yet committed value to the live effect block by parameter name,
        /// then redraws. VSM is not touched, so the stored value changes only when the committed
        /// property changes.
        /// </summary>
        private void HSHFreqValuePreviewPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            var oldValue = (float)(double)e.OldValue;
            var newValue = (float)(double)e.NewValue;
            // The values are compared after conversion to float. For example, 0.5 and 0.5 plus one
            // billionth become the same float, so nothing is sent or redrawn.
            if (oldValue != newValue) {
                var index = (int)ParamIndex.HSHFreq;
                if (EffectBlock != null) {
                    var name = GetParameterName(index);
                    // If the block rejects the value, the method returns before redrawing, so the
                    // graph keeps showing what the effect is actually playing.
                    if (name != null && !EffectBlock.SetParameterValue(EffectGuid, name, newValue)) {
                        return;
                    }
                }
                // This line is also reached when there is no effect block or no parameter name, so
                // the graph still follows the preview while the live effect stays where it was.
                RedrawGraph(index, newValue);
            }
        }
        
        /// <summary>
        /// Commits a new high-shelf frequency to VSM and redraws. The check against the stored
        /// normalized value stops echoes when the value came from VSM in the first place.
        /// </summary>
        private void HSHFreqValuePropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            // NewValue
            var newValue = (float)(double)e.NewValue;

            // CommitVsmValue
            var index = (int)ParamIndex.HSHFreq;
            // The property holds a double, but the comparison and the commit use a float. A value
            // set from a float always returns to the same float, so outside updates are recognised
            // as equal.
            if (GetVsmNormalizedValue(index) != newValue) {
                CommitVsmValue(index, newValue);
                RedrawGraph(index, newValue);
            }
        }

        /// <summary>
        /// Same flow as the other preview handlers, applied to the high-shelf gain: send to the
        /// block first, and redraw only if the block accepts the value or no block or name is
        /// present.
        /// </summary>
        private void HSHGainValuePreviewPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            var oldValue = (float)(double)e.OldValue;
            var newValue = (float)(double)e.NewValue;
            if (oldValue != newValue) {
                var index = (int)ParamIndex.HSHGain;
                if (EffectBlock != null) {
                    var name = GetParameterName(index);
                    if (name != null && !EffectBlock.SetParameterValue(EffectGuid, name, newValue)) {
                        return;
                    }
                }
                RedrawGraph(index, newValue);
            }
        }
        
        private void HSHGainValuePropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            // NewValue
            var newValue = (float)(double)e.NewValue;

            // CommitVsmValue
            var index = (int)ParamIndex.HSHGain;
            // The commit and the redraw happen together, so the graph never shows a gain that
            // differs from VSM after a committed change.
            if (GetVsmNormalizedValue(index) != newValue) {
                CommitVsmValue(index, newValue);
                RedrawGraph(index, newValue);
            }
        }

        /// <summary>
        /// Preview for the low-mid frequency. Both this value and the committed one feed
        /// xEQGraph.LowMidFreqValue through RedrawGraph.
        /// </summary>
        private void LMFreqValuePreviewPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            var oldValue = (float)(double)e.OldValue;
            var newValue = (float)(double)e.NewValue;
            if (oldValue != newValue) {
                var index = (int)ParamIndex.LMFreq;
                if (EffectBlock != null) {
                    var name = GetParameterName(index);
                    if (name != null && !EffectBlock.SetParameterValue(EffectGuid, name, newValue)) {
                        return;
                    }
                }
                RedrawGraph(index, newValue);
            }
        }
        
        private void LMFreqValuePropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            // NewValue
            var newValue = (float)(double)e.NewValue;

            // CommitVsmValue
            var index = (int)ParamIndex.LMFreq;
            // If the stored value already matches, for example after OnUpdateAudioEffectValue
            // loaded it, this does nothing at all. The caller is then responsible for any redraw.
            if (GetVsmNormalizedValue(index) != newValue) {
                CommitVsmValue(index, newValue);
                RedrawGraph(index, newValue);
            }
        }

        /// <summary>
        /// Preview for the low-mid gain. A rejected value leaves the graph's LowMidGainValue
        /// unchanged.
        /// </summary>
        private void LMGainValuePreviewPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            var oldValue = (float)(double)e.OldValue;
            var newValue = (float)(double)e.NewValue;
            if (oldValue != newValue) {
                var index = (int)ParamIndex.LMGain;
                if (EffectBlock != null) {
                    var name = GetParameterName(index);
                    if (name != null && !EffectBlock.SetParameterValue(EffectGuid, name, newValue)) {
                        return;
                    }
                }
                RedrawGraph(index, newValue);
            }
        }
        
        private void LMGainValuePropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            // NewValue
            var newValue = (float)(double)e.NewValue;

            // CommitVsmValue
            var index = (int)ParamIndex.LMGain;
            // Commits the low-mid gain only when it differs from the stored normalized value.
            if (GetVsmNormalizedValue(index) != newValue) {
                CommitVsmValue(index, newValue);
                RedrawGraph(index, newValue);
            }
        }

        /// <summary>
        /// Preview for the low-mid Q. It goes by parameter name from the dictionary that Initialize
        /// built, so before Initialize or after Terminate the name may be missing, and then only
        /// the graph moves.
        /// </summary>
        private void LMQValuePreviewPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            var oldValue = (float)(double)e.OldValue;
            var newValue = (float)(double)e.NewValue;
            if (oldValue != newValue) {
                var index = (int)ParamIndex.LMQ;
                if (EffectBlock != null) {
                    var name = GetParameterName(index);
                    if (name != null && !EffectBlock.SetParameterValue(EffectGuid, name, newValue)) {
                        return;
                    }
                }
                RedrawGraph(index, newValue);
            }
        }
        
        private void LMQValuePropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            // NewValue
            var newValue = (float)(double)e.NewValue;

            // CommitVsmValue
            var index = (int)ParamIndex.LMQ;
            // Commits the low-mid Q, which is shown by xLowMidQSlider and drawn as LowMidQValue.
            if (GetVsmNormalizedValue(index) != newValue) {
                CommitVsmValue(index, newValue);
                RedrawGraph(index, newValue);
            }
        }

        /// <summary>
        /// Preview for the high-mid frequency. It works only if the parameter name at index 6 was
        /// registered.
        /// </summary>
        private void HMFreqValuePreviewPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            var oldValue = (float)(double)e.OldValue;
            var newValue = (float)(double)e.NewValue;
            if (oldValue != newValue) {
                var index = (int)ParamIndex.HMFreq;
                if (EffectBlock != null) {
                    var name = GetParameterName(index);
                    if (name != null && !EffectBlock.SetParameterValue(EffectGuid, name, newValue)) {
                        return;
                    }
                }
                RedrawGraph(index, newValue);
            }
        }

        private void HMFreqValuePropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            // NewValue
            var newValue = (float)(double)e.NewValue;

            // CommitVsmValue
            var index = (int)ParamIndex.HMFreq;
            // Commits the high-mid frequency, then redraws HighMidFreqValue from the converted
            // real value.
            if (GetVsmNormalizedValue(index) != newValue) {
                CommitVsmValue(index, newValue);
                RedrawGraph(index, newValue);
            }
        }

        /// <summary>
        /// Preview for the high-mid gain, sent to the block with the same effect GUID as every
        /// other parameter.
        /// </summary>
        private void HMGainValuePreviewPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            var oldValue = (float)(double)e.OldValue;
            var newValue = (float)(double)e.NewValue;
            if (oldValue != newValue) {
                var index = (int)ParamIndex.HMGain;
                if (EffectBlock != null) {
                    var name = GetParameterName(index);
                    if (name != null && !EffectBlock.SetParameterValue(EffectGuid, name, newValue)) {
                        return;
                    }
                }
                RedrawGraph(index, newValue);
            }
        }

        private void HMGainValuePropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            // NewValue
            var newValue = (float)(double)e.NewValue;

            // CommitVsmValue
            var index = (int)ParamIndex.HMGain;
            // Commits the high-mid gain, skipping the write when VSM already holds this exact
            // float.
            if (GetVsmNormalizedValue(index) != newValue) {
                CommitVsmValue(index, newValue);
                RedrawGraph(index, newValue);
            }
        }

        /// <summary>
        /// Preview for the high-mid Q. The float comparison drops changes below float precision.
        /// </summary>
        private void HMQValuePreviewPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            var oldValue = (float)(double)e.OldValue;
            var newValue = (float)(double)e.NewValue;
            if (oldValue != newValue) {
                var index = (int)ParamIndex.HMQ;
                if (EffectBlock != null) {
                    var name = GetParameterName(index);
                    if (name != null && !EffectBlock.SetParameterValue(EffectGuid, name, newValue)) {
                        return;
                    }
                }
                RedrawGraph(index, newValue);
            }
        }

        private void HMQValuePropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            // NewValue
            var newValue = (float)(double)e.NewValue;

            // CommitVsmValue
            var index = (int)ParamIndex.HMQ;
            // Commits the high-mid Q, which is index 8 and comes from xHighMidQSlider.
            if (GetVsmNormalizedValue(index) != newValue) {
                CommitVsmValue(index, newValue);
                RedrawGraph(index, newValue);
            }
        }

        /// <summary>
        /// Preview for the low-shelf frequency (index 9). Despite the LSH name, it drives the
        /// graph's LowFreqValue.
        /// </summary>
        private void LSHFreqValuePreviewPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            var oldValue = (float)(double)e.OldValue;
            var newValue = (float)(double)e.NewValue;
            if (oldValue != newValue) {
                var index = (int)ParamIndex.LSHFreq;
                if (EffectBlock != null) {
                    var name = GetParameterName(index);
                    if (name != null && !EffectBlock.SetParameterValue(EffectGuid, name, newValue)) {
                        return;
                    }
                }
                RedrawGraph(index, newValue);
            }
        }
        
        private void LSHFreqValuePropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            // NewValue
            var newValue = (float)(double)e.NewValue;

            // CommitVsmValue
            var index = (int)ParamIndex.LSHFreq;
            // Commits the low-shelf frequency entered through xLowFreqSlider or loaded from VSM. A
            // load finds the values equal and skips the write.
            if (GetVsmNormalizedValue(index) != newValue) {
                CommitVsmValue(index, newValue);
                RedrawGraph(index, newValue);
            }
        }

        /// <summary>
        /// Preview for the low-shelf gain (index 10), the last parameter. A rejected value leaves
        /// LowGainValue on the graph unchanged.
        /// </summary>
        private void LSHGainValuePreviewPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            var oldValue = (float)(double)e.OldValue;
            var newValue = (float)(double)e.NewValue;
            if (oldValue != newValue) {
                var index = (int)ParamIndex.LSHGain;
                if (EffectBlock != null) {
                    var name = GetParameterName(index);
                    if (name != null && !EffectBlock.SetParameterValue(EffectGuid, name, newValue)) {
                        return;
                    }
                }
                RedrawGraph(index, newValue);
            }
        }
        
        private void LSHGainValuePropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            // NewValue
            var newValue = (float)(double)e.NewValue;

            // CommitVsmValue
            var index = (int)ParamIndex.LSHGain;
            // Commits the low-shelf gain and redraws only when it differs from the stored
            // normalized value.
            if (GetVsmNormalizedValue(index) != newValue) {
                CommitVsmValue(index, newValue);
                RedrawGraph(index, newValue);
            }
        }
  
        /// <summary>
        /// Passes a new preset selection to the base class, which receives only the new index.
        /// </summary>
        private void PresetSelectedIndexPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            // OldValue
            var oldValue = (int)e.OldValue;

            // NewValue
            var newValue = (int)e.NewValue;

            // Passes only real changes on, so setting the same index again does not apply the
            // preset a second time.
            if (oldValue != newValue) {
                PresetSelectedIndexDidChange(newValue);
            }
        }
    }
}
