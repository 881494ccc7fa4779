/*
 * Binds a de-esser effect panel to its effect parameters. Three parameter indices (detection
 * frequency, threshold and monitor) are mirrored in dependency properties, and a timer polls a
 * gain-reduction value to size a meter. Each knob parameter has a pair of properties. The Preview
 * property sends each change straight to EffectBlock by parameter name. The committed property
 * calls CommitVsmValue only when the value differs from what GetVsmNormalizedValue already
 * returns. Values coming from the effect side arrive through OnUpdateAudioEffectValue, at
 * Initialize and afterwards, and that same comparison keeps them from being committed back.
 * Initialize must run before use, and Terminate undoes its subscriptions, timer and parameter
 * dictionary.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Ralleria.VOCALOID.VEM;
using Ralleria.VOCALOID.VSM;
using Ralleria.SYVENIX.AudioEffect;

namespace Ralleria.VOCALOID.AudioEffect
{
    public partial class DeEsser : EffectBase
    {
        /// <summary>
        /// These values are the parameter indices passed to AddParameterDictionary, the VSM getters
        /// and commit calls, and the controller's conversion methods. Initialize iterates over all
        /// three of them to sync their properties.
        /// </summary>
        public enum ParamIndex : int
        {
            DETECT_FREQ = 19,
            THRESHOLD   = 20,
            MONITOR     = 21
        }

        private const WEffectController.Type effectType = WEffectController.Type.DEESSER;

        private readonly string effectGuid = WEffectController.GetGuid(WEffectController.Type.DEESSER);
        /// <summary>
        /// Polls the gain reduction for the meter. Its interval and handler are set in the
        /// constructor. It runs from Initialize or Loaded until Terminate or Unloaded.
        /// </summary>
        private readonly DispatcherTimer gainReductionMeterTimer = new DispatcherTimer();

        public override WEffectController.Type EffectType
        {
            get { return WEffectController.Type.DEESSER; }
        }

        public override string EffectGuid
        {
            get { return this.effectGuid; }
        }

        /// <summary>
        /// Holds a normalized detection frequency while it is being changed. Its callback sends
        /// each new value live to EffectBlock without committing it, unlike DetectFreqValue.
        /// </summary>
        public static readonly DependencyProperty DetectFreqValuePreviewProperty =
            DependencyProperty.Register(
                "DetectFreqValuePreview",
                typeof(double),
                typeof(DeEsser),
                new PropertyMetadata(
                    (double)0.0,
                    (d, e) => {
                        (d as DeEsser)?.DetectFreqValuePreviewPropertyChanged(e);
                    }
                )
            );
        public double DetectFreqValuePreview
        {
            get { return (double)GetValue(DetectFreqValuePreviewProperty); }
            set { SetValue(DetectFreqValuePreviewProperty, value); }
        }

        /// <summary>
        /// The committed normalized detection frequency. Setting it commits to the VSM side when it
        /// differs from the stored value, and OnUpdateAudioEffectValue writes it when that side
        /// changes.
        /// </summary>
        public static readonly DependencyProperty DetectFreqValueProperty =
            DependencyProperty.Register(
                "DetectFreqValue",
                typeof(double),
                typeof(DeEsser),
                new PropertyMetadata(
                    (double)0.0,
                    (d, e) => {
                        (d as DeEsser)?.DetectFreqValuePropertyChanged(e);
                    }
                )
            );
        public double DetectFreqValue
        {
            get { return (double)GetValue(DetectFreqValueProperty); }
            set { SetValue(DetectFreqValueProperty, value); }
        }

        /// <summary>
        /// The live-preview counterpart of ThresholdValue, sent to EffectBlock on each change.
        /// </summary>
        public static readonly DependencyProperty ThresholdValuePreviewProperty =
            DependencyProperty.Register(
                "ThresholdValuePreview",
                typeof(double),
                typeof(DeEsser),
                new PropertyMetadata(
                    (double)0.0,
                    (d, e) => {
                        (d as DeEsser)?.ThresholdValuePreviewPropertyChanged(e);
                    }
                )
            );
        public double ThresholdValuePreview
        {
            get { return (double)GetValue(ThresholdValuePreviewProperty); }
            set { SetValue(ThresholdValuePreviewProperty, value); }
        }

        public static readonly DependencyProperty ThresholdValueProperty =
            DependencyProperty.Register(
                "ThresholdValue",
                typeof(double),
                typeof(DeEsser),
                new PropertyMetadata(
                    (double)0.0,
                    (d, e) => {
                        (d as DeEsser)?.ThresholdValuePropertyChanged(e);
                    }
                )
            );
        public double ThresholdValue
        {
            get { return (double)GetValue(ThresholdValueProperty); }
            set { SetValue(ThresholdValueProperty, value); }
        }

        /// <summary>
        /// The monitor switch as a bool. It defaults to true until OnUpdateAudioEffectValue sets it
        /// from the plain parameter value, and a change commits 1 or 0.
        /// </summary>
        public static readonly DependencyProperty IsMonitorProperty =
            DependencyProperty.Register(
                "IsMonitor",
                typeof(bool),
                typeof(DeEsser),
                new PropertyMetadata(
                    true,
                    (d, e) => {
                        (d as DeEsser)?.IsMonitorPropertyChanged(e);
                    }
                )
            );
        public bool IsMonitor
        {
            get { return (bool)GetValue(IsMonitorProperty); }
            set { SetValue(IsMonitorProperty, value); }
        }

        /// <summary>
        /// Meter width in pixels, written by OnUpdateGainReductionMeter. It has no change callback,
        /// and nothing in this class reads it back.
        /// </summary>
        public static readonly DependencyProperty GainReductionProperty =
            DependencyProperty.Register(
                "GainReduction",
                typeof(double),
                typeof(DeEsser),
                new PropertyMetadata((double)1.0)
            );
        public double GainReduction
        {
            get { return (double)GetValue(GainReductionProperty); }
            set { SetValue(GainReductionProperty, value); }
        }

        /// <summary>
        /// The selected preset index, -1 by default. It has no CLR wrapper here, and its callback
        /// forwards a changed index to PresetSelectedIndexDidChange.
        /// </summary>
        public static readonly DependencyProperty PresetSelectedIndexProperty =
            DependencyProperty.Register(
                "PresetSelectedIndex",
                typeof(int),
                typeof(DeEsser),
                new PropertyMetadata(
                    -1,
                    (d, e) => {
                        (d as DeEsser)?.PresetSelectedIndexPropertyChanged(e);
                    }
                )
            );

        /// <summary>
        /// Wires both knobs' text-box lost-focus events to one handler and sets the meter timer to
        /// 33 ms, about 30 ticks a second. Loaded and Unloaded start and stop the timer as the
        /// control enters and leaves the tree.
        /// </summary>
        public DeEsser()
        {
            InitializeComponent();

            xThresholdKnob.ValueTextBoxLostFocus += OnLostFocusTextBox;
            xDetectFreqKnob.ValueTextBoxLostFocus += OnLostFocusTextBox;

            gainReductionMeterTimer.Interval = TimeSpan.FromMilliseconds(33);
            gainReductionMeterTimer.Tick += OnUpdateGainReductionMeter;

            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }

        /// <summary>
        /// Order matters here. AudioEffect, Expander and PresetComboBox are set before the base
        /// Initialize, and the three indices are added to the parameter dictionary before the knobs
        /// and properties are set up for them. The observer subscription and the timer come last,
        /// once the properties hold current values.
        /// </summary>
        public override void Initialize(WIVSMAudioEffect vsmEffect)
        {
            AudioEffect = vsmEffect;

            // The following properties must be set before using the Initialize method.

            Expander = xDeEsserExpander;
            PresetComboBox = xPresetPullDown;

            Initialize();

            AddParameterDictionary((int)ParamIndex.DETECT_FREQ);
            AddParameterDictionary((int)ParamIndex.THRESHOLD);
            AddParameterDictionary((int)ParamIndex.MONITOR);

            xThresholdKnob.ValueTextboxConverter = new EffectParameterValueConverter(this, (int)ParamIndex.THRESHOLD);
            // Default values are set only when EffectController exists; otherwise the knobs keep
            // their own defaults.
            if (EffectController is not null)
                xThresholdKnob.ControlDefaultValue = EffectController.DefaultParamNormalized((ulong)ParamIndex.THRESHOLD);

            xDetectFreqKnob.ValueTextboxConverter = new EffectParameterValueConverter(this, (int)ParamIndex.DETECT_FREQ);
            if (EffectController is not null)
                xDetectFreqKnob.ControlDefaultValue = EffectController.DefaultParamNormalized((ulong)ParamIndex.DETECT_FREQ);

            // Copies each index's current stored value into its property. The committed-property
            // callbacks compare against the same stored value, so this sync commits nothing back.
            foreach (int item in Enum.GetValues(typeof(ParamIndex)))
                OnUpdateAudioEffectValue(item, GetVsmNormalizedValue(item));

            if (UpdateObserver is not null)
                UpdateObserver.Notified += OnUpdateObserverNotified;

            gainReductionMeterTimer.Start();
        }

        /// <summary>
        /// Reverses Initialize. Unsubscribing first stops further notifications from writing into
        /// the properties while the timer is stopped and the dictionary and converters are
        /// released.
        /// </summary>
        protected override void Terminate()
        {
            if (UpdateObserver is not null)
                UpdateObserver.Notified -= OnUpdateObserverNotified;

            gainReductionMeterTimer.Stop();

            ClearParameterDictionary();
            xThresholdKnob.ValueTextboxConverter = null;
            xDetectFreqKnob.ValueTextboxConverter = null;
        }

        /// <summary>
        /// Maps a normalized value from the effect side into the matching property. Indices outside
        /// the enum are ignored.
        /// </summary>
        protected override void OnUpdateAudioEffectValue(int index, float valueNormalized)
        {
            switch ((ParamIndex)index)
            {
                case ParamIndex.DETECT_FREQ:
                    DetectFreqValue = valueNormalized;
                    break;
                case ParamIndex.THRESHOLD:
                    ThresholdValue = valueNormalized;
                    break;
                case ParamIndex.MONITOR:
                    // MONITOR needs the controller to turn the normalized value into a plain one,
                    // and any nonzero plain value counts as on. Without a controller, IsMonitor
                    // keeps its current value.
                    if (EffectController is null) break;
                    IsMonitor = (EffectController.NormalizedParamToPlain((ulong)index, valueNormalized) != 0);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Handles a knob's text box losing focus. The knob that owns the box decides the index,
        /// and LostFocusTextBox turns the text into a value. If that fails, the text is reset to
        /// GetParameterString's text for that index.
        /// </summary>
        private void OnLostFocusTextBox(object sender, RoutedEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            if (textBox is null) return;

            int index;

            // Boxes that belong to neither knob are ignored.
            if (xDetectFreqKnob.LostFocusTextBoxEquals(textBox))
                index = (int)ParamIndex.DETECT_FREQ;
            else if (xThresholdKnob.LostFocusTextBoxEquals(textBox))
                index = (int)ParamIndex.THRESHOLD;
            else
                return;

            string valueString = textBox.Text;

            if (LostFocusTextBox(index, valueString, out float value))
            {
                switch ((ParamIndex)index)
                {
                    case ParamIndex.DETECT_FREQ:
                        // Setting the committed property rather than the preview one sends the
                        // entered value through the commit path.
                        DetectFreqValue = value;
                        break;
                    case ParamIndex.THRESHOLD:
                        ThresholdValue = value;
                        break;
                    default:
                        break;
                }
            }
            else
            {
                textBox.Text = GetParameterString(index);
            }
        }

        /// <summary>
        /// Scales one minus the polled value by the panel width. A value of 0.25 on a 200-pixel
        /// panel gives 0.75 × 200 = 150, and a value of 1 gives 0.
        /// </summary>
        private void OnUpdateGainReductionMeter(object? sender, EventArgs e)
        {
            var gainReductionValue = GetGainReductionValue(0ul);
            GainReduction = (1.0f - gainReductionValue) * xGainReductionPanel.ActualWidth;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            gainReductionMeterTimer.Start();
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            gainReductionMeterTimer.Stop();
        }

        private void DetectFreqValuePreviewPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            // Comparing as float skips changes smaller than float precision, since the value sent
            // on is a float anyway. For example, 0.5 and 0.5000000001 both become 0.5f, so nothing
            // is sent.
            if ((float)(double)e.OldValue == (float)(double)e.NewValue) return;

            int index = (int)ParamIndex.DETECT_FREQ;

            // Without an EffectBlock or a registered parameter name, the preview value is dropped
            // and the committed value is unaffected.
            if (EffectBlock is not null)
            {
                string? parameterName = GetParameterName(index);
                if (parameterName is not null)
                    EffectBlock.SetParameterValue(EffectGuid, parameterName, (float)(double)e.NewValue);
            }
        }

        /// <summary>
        /// Commits only when the new value differs from GetVsmNormalizedValue, so values that
        /// OnUpdateAudioEffectValue copied from there are not sent back.
        /// </summary>
        private void DetectFreqValuePropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            var valueNormalized = (float)(double)e.NewValue;
            int index = (int)ParamIndex.DETECT_FREQ;

            if (GetVsmNormalizedValue(index) != valueNormalized)
                CommitVsmValue(index, valueNormalized);
        }

        /// <summary>
        /// The same float filter and live send as the detection-frequency preview, applied to
        /// THRESHOLD.
        /// </summary>
        private void ThresholdValuePreviewPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            if ((float)(double)e.OldValue == (float)(double)e.NewValue) return;

            int index = (int)ParamIndex.THRESHOLD;

            if (EffectBlock is not null)
            {
                string? parameterName = GetParameterName(index);
                if (parameterName is not null)
                    EffectBlock.SetParameterValue(EffectGuid, parameterName, (float)(double)e.NewValue);
            }
        }

        /// <summary>
        /// The same commit guard as DetectFreqValuePropertyChanged, applied to THRESHOLD.
        /// </summary>
        private void ThresholdValuePropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            var valueNormalized = (float)(double)e.NewValue;
            int index = (int)ParamIndex.THRESHOLD;

            if (GetVsmNormalizedValue(index) != valueNormalized)
                CommitVsmValue(index, valueNormalized);
        }

        /// <summary>
        /// Compares in plain units (1 for true, 0 for false) against GetVsmPlainValue before
        /// committing. This matches the plain conversion that OnUpdateAudioEffectValue uses.
        /// </summary>
        private void IsMonitorPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            var valuePlain = (bool)e.NewValue ? 1 : 0;
            int index = (int)ParamIndex.MONITOR;

            if (GetVsmPlainValue(index) != valuePlain)
                CommitVsmValue(index, valuePlain);
        }

        /// <summary>
        /// Forwards the new index, which may be -1, to PresetSelectedIndexDidChange only when it
        /// has changed.
        /// </summary>
        private void PresetSelectedIndexPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            int oldValue = (int)e.OldValue;
            int newValue = (int)e.NewValue;

            if (oldValue != newValue) PresetSelectedIndexDidChange(newValue);
        }
    }
}
