/*
 * Code-behind for a compressor effect panel that keeps four sliders, three knee buttons, a
 * transfer graph and a gain-reduction meter in step with the effect's normalized parameters.
 * Initialize sets the base-class fields, registers the five parameter indices, installs the text
 * converters and slider defaults, loads the current values and subscribes to change notifications;
 * Terminate undoes these steps. Each slider has two dependency properties. The Preview one sends
 * its value straight to EffectBlock. The committed one goes through CommitVsmValue, and only when
 * it differs from the stored value. Threshold and ratio changes also redraw CompGraph, and a 33 ms
 * timer refreshes the meter while the panel is loaded.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using Ralleria.VOCALOID.VEM;
using Ralleria.VOCALOID.VSM;
using Ralleria.SYVENIX.AudioEffect;

namespace Ralleria.VOCALOID.AudioEffect
{
    public partial class Compressor : EffectBase
    {
        public override WEffectController.Type EffectType
        {
            get { return WEffectController.Type.COMP; }
        }

        public override string EffectGuid
        {
            get { return effectGuid; }
        }

        private const WEffectController.Type effectType = WEffectController.Type.COMP;

        /// <summary>
        /// Looked up once per instance from the controller for the COMP type, then returned by
        /// EffectGuid for every EffectBlock call.
        /// </summary>
        private readonly string effectGuid = WEffectController.GetGuid(WEffectController.Type.COMP);

        #region Enums

        /// <summary>
        /// Member order matters: OnUpdateAudioEffectValue casts the plain knee value to this enum,
        /// and OnCheckedKneeBtn compares against it, so plain 0, 1 and 2 mean CURVE1, CURVE2 and
        /// CURVE3.
        /// </summary>
        public enum KneeType                     // ニー
        {
            CURVE1,
            CURVE2,
            CURVE3,
        }

        /// <summary>
        /// The integer values 0..4 are passed as parameter indices to the controller and the
        /// parameter dictionary. Reordering the members changes which parameter each slider drives.
        /// </summary>
        public enum ParamIndex
        {
            Threshold,
            Attack,
            Release,
            Ratio,
            Knee,
        }

        #endregion
        // ______________________________________________________________________________________________

        #region Dependency properties

        public double ThresholdValuePreview
        {
            get { return (double)GetValue(ThresholdValuePreviewProperty); }
            set { SetValue(ThresholdValuePreviewProperty, value); }
        }

        /// <summary>
        /// Preview change handler: it pushes the value to EffectBlock and redraws the graph, but
        /// commits nothing.
        /// </summary>
        public static readonly DependencyProperty ThresholdValuePreviewProperty = DependencyProperty.Register(
            "ThresholdValuePreview", typeof(double), typeof(Compressor),
            new PropertyMetadata(0.0, (d, e) =>
            {
                var ctrl = d as Compressor;
                if (ctrl != null)
                {
                    ctrl.ThresholdValuePreviewPropertyChanged(e);
                }
            })
        );

        public double ThresholdValue
        {
            get { return (double)GetValue(ThresholdValueProperty); }
            set { SetValue(ThresholdValueProperty, value); }
        }

        /// <summary>
        /// Committed change handler: it stores the value through CommitVsmValue when it differs
        /// from the stored one.
        /// </summary>
        public static readonly DependencyProperty ThresholdValueProperty = DependencyProperty.Register(
            "ThresholdValue", typeof(double), typeof(Compressor),
            new PropertyMetadata(0.0, (d, e) =>
            {
                var ctrl = d as Compressor;
                if (ctrl != null)
                {
                    ctrl.ThresholdValuePropertyChanged(e);
                }
            })
        );

        public double AttackValuePreview
        {
            get { return (double)GetValue(AttackValuePreviewProperty); }
            set { SetValue(AttackValuePreviewProperty, value); }
        }

        public static readonly DependencyProperty AttackValuePreviewProperty = DependencyProperty.Register(
            "AttackValuePreview", typeof(double), typeof(Compressor),
            new PropertyMetadata(0.0, (d, e) =>
            {
                var ctrl = d as Compressor;
                if (ctrl != null)
                {
                    ctrl.AttackValuePreviewPropertyChanged(e);
                }
            })
        );
        
        public double AttackValue
        {
            get { return (double)GetValue(AttackValueProperty); }
            set { SetValue(AttackValueProperty, value); }
        }

        public static readonly DependencyProperty AttackValueProperty = DependencyProperty.Register(
            "AttackValue", typeof(double), typeof(Compressor),
            new PropertyMetadata(0.0, (d, e) =>
            {
                var ctrl = d as Compressor;
                if (ctrl != null)
                {
                    ctrl.AttackValuePropertyChanged(e);
                }
            })
        );

        public double ReleaseValuePreview
        {
            get { return (double)GetValue(ReleaseValuePreviewProperty); }
            set { SetValue(ReleaseValuePreviewProperty, value); }
        }

        public static readonly DependencyProperty ReleaseValuePreviewProperty = DependencyProperty.Register(
            "ReleaseValuePreview", typeof(double), typeof(Compressor),
            new PropertyMetadata(0.0, (d, e) =>
            {
                var ctrl = d as Compressor;
                if (ctrl != null)
                {
                    ctrl.ReleaseValuePreviewPropertyChanged(e);
                }
            })
        );

        public double ReleaseValue
        {
            get { return (double)GetValue(ReleaseValueProperty); }
            set { SetValue(ReleaseValueProperty, value); }
        }

        public static readonly DependencyProperty ReleaseValueProperty = DependencyProperty.Register(
            "ReleaseValue", typeof(double), typeof(Compressor),
            new PropertyMetadata(0.0, (d, e) =>
            {
                var ctrl = d as Compressor;
                if (ctrl != null)
                {
                    ctrl.ReleaseValuePropertyChanged(e);
                }
            })
        );

        public double RatioValuePreview
        {
            get { return (double)GetValue(RatioValuePreviewProperty); }
            set { SetValue(RatioValuePreviewProperty, value); }
        }

        public static readonly DependencyProperty RatioValuePreviewProperty = DependencyProperty.Register(
            "RatioValuePreview", typeof(double), typeof(Compressor),
            new PropertyMetadata(0.0, (d, e) =>
            {
                var ctrl = d as Compressor;
                if (ctrl != null)
                {
                    ctrl.RatioValuePreviewPropertyChanged(e);
                }
            })
        );
        
        public double RatioValue
        {
            get { return (double)GetValue(RatioValueProperty); }
            set { SetValue(RatioValueProperty, value); }
        }

        public static readonly DependencyProperty RatioValueProperty = DependencyProperty.Register(
            "RatioValue", typeof(double), typeof(Compressor),
            new PropertyMetadata(0.0, (d, e) =>
            {
                var ctrl = d as Compressor;
                if (ctrl != null)
                {
                    ctrl.RatioValuePropertyChanged(e);
                }
            })
        );
        
        public double GainReduction
        {
            get { return (double)GetValue(GainReductionProperty); }
            set { SetValue(GainReductionProperty, value); }
        }

        /// <summary>
        /// Meter height in pixels, recomputed on every timer tick from the effect's reduction
        /// value. Until the first tick it holds 1.0.
        /// </summary>
        public static readonly DependencyProperty GainReductionProperty = DependencyProperty.Register(
            "GainReduction", typeof(double), typeof(Compressor),
            new PropertyMetadata(1.0)
        );

        /// <summary>
        /// Changes are forwarded to PresetSelectedIndexDidChange, and only when the index actually
        /// differs. The default of -1 means no preset is selected.
        /// </summary>
        public static readonly DependencyProperty PresetSelectedIndexProperty = DependencyProperty.Register(
            "PresetSelectedIndex", typeof(int), typeof(Compressor),
            new PropertyMetadata(-1, (d, e) =>
            {
                var ctrl = d as Compressor;
                if (ctrl != null)
                {
                    ctrl.PresetSelectedIndexPropertyChanged(e);
                }
            })
        );

        #endregion
        // ______________________________________________________________________________________________

        public Compressor()
        {
            // Must come first, because the x-prefixed controls used below are created by it.
            InitializeComponent();

            // One handler serves all four text boxes and tells them apart by asking each slider
            // whether the box is its own.
            xAttackSlider.ValueTextBoxLostFocus += OnLostFocusTextBox;
            xReleaseSlider.ValueTextBoxLostFocus += OnLostFocusTextBox;
            xThresholdSlider.ValueTextBoxLostFocus += OnLostFocusTextBox;
            xRatioSlider.ValueTextBoxLostFocus += OnLostFocusTextBox;

            // A 33 ms interval gives about 30 meter refreshes per second. The timer is started by
            // Initialize and OnLoaded, not here.
            gainReductionMeterTimer = new System.Windows.Threading.DispatcherTimer();
            gainReductionMeterTimer.Interval = TimeSpan.FromMilliseconds(33);
            gainReductionMeterTimer.Tick += OnUpdateGainReductionMeter;

            this.Loaded += OnLoaded;
            this.Unloaded += OnUnloaded;
        }

        public override void Initialize(WIVSMAudioEffect vsmEffect)
        {
            // These base-class fields are assigned before the parameterless Initialize and the
            // dictionary setup that follow.
            AudioEffect = vsmEffect;
            Expander = xCompExpander;
            PresetComboBox = xPresetPullDown;

            Initialize();
            AddParameterDictionary((int)ParamIndex.Threshold);
            AddParameterDictionary((int)ParamIndex.Attack);
            AddParameterDictionary((int)ParamIndex.Release);
            AddParameterDictionary((int)ParamIndex.Ratio);
            AddParameterDictionary((int)ParamIndex.Knee);

            // setup textbox conveter
            xAttackSlider.ValueTextboxConverter = new EffectParameterValueConverter(this, (int)ParamIndex.Attack);
            // A slider's default is set only when a controller exists; the text converter is
            // installed either way.
            if (EffectController != null)
            {
                xAttackSlider.ControlDefaultValue = EffectController.DefaultParamNormalized((uint)ParamIndex.Attack);
            }
            xReleaseSlider.ValueTextboxConverter = new EffectParameterValueConverter(this, (int)ParamIndex.Release);
            if (EffectController != null)
            {
                xReleaseSlider.ControlDefaultValue = EffectController.DefaultParamNormalized((uint)ParamIndex.Release);
            }
            xThresholdSlider.ValueTextboxConverter = new EffectParameterValueConverter(this, (int)ParamIndex.Threshold);
            if (EffectController != null)
            {
                xThresholdSlider.ControlDefaultValue = EffectController.DefaultParamNormalized((uint)ParamIndex.Threshold);
            }
            xRatioSlider.ValueTextboxConverter = new EffectParameterValueConverter(this, (int)ParamIndex.Ratio);
            if (EffectController != null)
            {
                xRatioSlider.ControlDefaultValue = EffectController.DefaultParamNormalized((uint)ParamIndex.Ratio);
            }

            // 現在の値をコントロールに反映
            foreach (ParamIndex index in Enum.GetValues(typeof(ParamIndex)))
            {
                // Setting the Value properties from the stored values triggers their change
                // handlers. Those handlers compare with GetVsmNormalizedValue, find the values
                // equal and commit nothing, which is why this path redraws the graph itself.
                OnUpdateAudioEffectValue((int)index, GetVsmNormalizedValue((int)index));
            }

            // 値変更通知依頼
            if (UpdateObserver != null)
            {
                UpdateObserver.Notified += OnUpdateObserverNotified;
            }

            // Started here as well as in OnLoaded, so the meter runs whether or not Loaded has
            // already fired.
            gainReductionMeterTimer?.Start();
        }

        protected override void Terminate()
        {
            if (UpdateObserver != null)
            {
                // Unsubscribing stops stored-value notifications from reaching a panel that has
                // been torn down.
                UpdateObserver.Notified -= OnUpdateObserverNotified;
            }

            ClearParameterDictionary();
            gainReductionMeterTimer?.Stop();

            // The converters hold a reference back to this panel, so they are cleared when it is
            // torn down.
            xAttackSlider.ValueTextboxConverter = null;
            xReleaseSlider.ValueTextboxConverter = null;
            xThresholdSlider.ValueTextboxConverter = null;
            xRatioSlider.ValueTextboxConverter = null;
        }

        // ______________________________________________________________________________________________

        #region Common events

        protected override void OnUpdateAudioEffectValue(int index, float valueNormalized)
        {
            switch ((ParamIndex)index)
            {
                case ParamIndex.Attack:
                    AttackValue = valueNormalized;
                    break;
                case ParamIndex.Release:
                    ReleaseValue = valueNormalized;
                    break;
                case ParamIndex.Threshold:
                    ThresholdValue = valueNormalized;
                    // Needed because ThresholdValuePropertyChanged skips its own redraw when the
                    // value already matches the stored one.
                    RedrawGraph(index, valueNormalized);
                    break;
                case ParamIndex.Ratio:
                    RatioValue = valueNormalized;
                    RedrawGraph(index, valueNormalized);
                    break;
                case ParamIndex.Knee:
                    {
                        // Turning the normalized knee value into a plain number needs the
                        // controller; without one the buttons stay as they are.
                        if (EffectController == null)
                            break;

                        // For example, plain 1 becomes CURVE2 and checks xKneeBtn2. A value
                        // outside 0..2 matches no case and leaves the buttons unchanged.
                        KneeType type = (KneeType)EffectController.NormalizedParamToPlain((uint)index, valueNormalized);
                        switch (type)
                        {
                            case KneeType.CURVE1:
                                xKneeBtn1.IsChecked = true;
                                break;
                            case KneeType.CURVE2:
                                xKneeBtn2.IsChecked = true;
                                break;
                            case KneeType.CURVE3:
                                xKneeBtn3.IsChecked = true;
                                break;
                        }
                    }
                    break;
            }
        }

        #endregion
        // ______________________________________________________________________________________________

        #region Local events

        private void OnLostFocusTextBox(object sender, RoutedEventArgs e)
        {
            TextBox textbox = sender as TextBox;
            if (textbox == null)
                return;

            int index;
            if (xThresholdSlider.LostFocusTextBoxEquals(textbox))
            {
                index = (int)ParamIndex.Threshold;
            }
            else if (xAttackSlider.LostFocusTextBoxEquals(textbox))
            {
                index = (int)ParamIndex.Attack;
            }
            else if (xReleaseSlider.LostFocusTextBoxEquals(textbox))
            {
                index = (int)ParamIndex.Release;
            }
            else if (xRatioSlider.LostFocusTextBoxEquals(textbox))
            {
                index = (int)ParamIndex.Ratio;
            }
            else
            {
                return;
            }

            string valueString = textbox.Text;

            // On a successful parse, setting the Value property runs its change handler, which
            // commits the value and, for threshold and ratio, redraws the graph. On failure, the
            // text is reset to the current parameter's string.
            if (LostFocusTextBox(index, valueString, out float valueNormalized))
            {
                switch ((ParamIndex)index)
                {
                    case ParamIndex.Threshold:
                        ThresholdValue = valueNormalized;
                        break;
                    case ParamIndex.Attack:
                        AttackValue = valueNormalized;
                        break;
                    case ParamIndex.Release:
                        ReleaseValue = valueNormalized;
                        break;
                    case ParamIndex.Ratio:
                        RatioValue = valueNormalized;
                        break;
                }
            }
            else
            {
                textbox.Text = GetParameterString(index);
            }
        }

        private void OnCheckedKneeBtn(object sender, RoutedEventArgs e)
        {
            KneeType type;
            if (xKneeBtn1.Equals(sender))
            {
                type = KneeType.CURVE1;
            }
            else if (xKneeBtn2.Equals(sender))
            {
                type = KneeType.CURVE2;
            }
            else if (xKneeBtn3.Equals(sender))
            {
                type = KneeType.CURVE3;
            }
            else
            {
                return;
            }

            int index = (int)ParamIndex.Knee;
            // Committing only on a difference keeps a button that already matches the stored plain
            // value from being written again.
            if (GetVsmPlainValue(index) != (int)type)
            {
                CommitVsmValue(index, (int)type);
            }
        }

        private void OnUpdateGainReductionMeter(object sender, EventArgs e)
        {
            float gainReductionValue = GetGainReductionValue(0);
            // Turns the reduction value into a meter height. For example, 0.75 on a 200-pixel
            // panel gives 50, 1 gives 0 and 0 gives the full height.
            GainReduction = (1.0f - gainReductionValue) * xGainReductionPanel.ActualHeight;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Restarts the meter after an unload stopped it.
            gainReductionMeterTimer?.Start();
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            gainReductionMeterTimer?.Stop();
        }

        #endregion
        // ______________________________________________________________________________________________

        #region Graph view
        
        private void RedrawGraph(int index, float value)
        {
            switch ((ParamIndex)index)
            {
                case ParamIndex.Threshold:
                    // Threshold goes to the graph as the value from ParamNormalizedToRealValue,
                    // not as the normalized slider value.
                    xCompGraph.CompGphThreshold = ParamNormalizedToRealValue(index, value);
                    break;
                case ParamIndex.Ratio:
                    if (value >= 1.0f)  // ∞は1.0
                    {
                        xCompGraph.CompGphRatio = Double.PositiveInfinity;
                    }
                    else
                    {
                        // Ratios below 1.0 are taken from the controller's display string, parsed
                        // with the invariant culture, so a string such as "4.0" becomes 4 whatever
                        // the UI language. An unparsable string is drawn as infinite.
                        if (EffectController == null)
                            break;

                        string paramString;
                        EffectController.ParamNormalizedToString((uint)index, value, out paramString);

                        double ratio;
                        if (Double.TryParse(paramString, NumberStyles.Float, CultureInfo.InvariantCulture, out ratio))
                        {
                            xCompGraph.CompGphRatio = ratio;
                        }
                        else
                        {
                            xCompGraph.CompGphRatio = Double.PositiveInfinity;
                        }
                    }
                    break;
            }
        }

        #endregion
        // ______________________________________________________________________________________________

        #region Binding handler

        private void ThresholdValuePreviewPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            // The values are narrowed to float to match the effect interface. A change too small
            // to survive the narrowing is ignored.
            float oldValue = (float)(double)e.OldValue;
            float newValue = (float)(double)e.NewValue;

            if (oldValue != newValue)
            {
                int index = (int)ParamIndex.Threshold;
                if (EffectBlock != null)
                {
                    string paramName = GetParameterName(index);
                    if (paramName != null)
                    {
                        // If the block rejects the value, the graph is left as it was. If there is
                        // no block or no parameter name, the graph is still redrawn.
                        if (!EffectBlock.SetParameterValue(EffectGuid, paramName, newValue))
                        {
                            return;
                        }
                    }
                }

                RedrawGraph(index, newValue);
            }
        }

        private void ThresholdValuePropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            float newValue = (float)(double)e.NewValue;

            int index = (int)ParamIndex.Threshold;
            // A commit happens only when the value differs from the stored one. This stops values
            // loaded from storage, or echoed back by notifications, from being committed again.
            if (GetVsmNormalizedValue(index) != newValue)
            {
                CommitVsmValue(index, newValue);
                RedrawGraph(index, newValue);
            }
        }

        private void AttackValuePreviewPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            float oldValue = (float)(double)e.OldValue;
            float newValue = (float)(double)e.NewValue;

            // Attack has no graph, so the preview only reaches the block, and a rejected value is
            // simply ignored.
            if (oldValue != newValue && EffectBlock != null)
            {
                string paramName = GetParameterName((int)ParamIndex.Attack);
                if (paramName != null)
                {
                    EffectBlock.SetParameterValue(EffectGuid, paramName, newValue);
                }
            }
        }

        private void AttackValuePropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            float newValue = (float)(double)e.NewValue;

            int index = (int)ParamIndex.Attack;
            // Like the threshold handler, but with nothing to redraw.
            if (GetVsmNormalizedValue(index) != newValue)
            {
                CommitVsmValue(index, newValue);
            }
        }

        private void ReleaseValuePreviewPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            float oldValue = (float)(double)e.OldValue;
            float newValue = (float)(double)e.NewValue;

            // Same pattern as the attack preview, for release.
            if (oldValue != newValue && EffectBlock != null)
            {
                string paramName = GetParameterName((int)ParamIndex.Release);
                if (paramName != null)
                {
                    EffectBlock.SetParameterValue(EffectGuid, paramName, newValue);
                }
            }
        }

        private void ReleaseValuePropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            float newValue = (float)(double)e.NewValue;

            int index = (int)ParamIndex.Release;
            // Commits release only when it differs from the stored value.
            if (GetVsmNormalizedValue(index) != newValue)
            {
                CommitVsmValue(index, newValue);
            }
        }

        private void RatioValuePreviewPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            float oldValue = (float)(double)e.OldValue;
            float newValue = (float)(double)e.NewValue;

            // Mirrors the threshold preview: a rejected value leaves the graph unchanged, and a
            // missing block still redraws.
            if (oldValue != newValue)
            {
                int index = (int)ParamIndex.Ratio;
                if (EffectBlock != null)
                {
                    string paramName = GetParameterName(index);
                    if (paramName != null)
                    {
                        if (!EffectBlock.SetParameterValue(EffectGuid, paramName, newValue))
                        {
                            return;
                        }
                    }
                }

                RedrawGraph(index, newValue);
            }
        }
        
        private void RatioValuePropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            float newValue = (float)(double)e.NewValue;

            int index = (int)ParamIndex.Ratio;
            // A redraw happens only together with a commit. Loads from storage redraw through
            // OnUpdateAudioEffectValue instead.
            if (GetVsmNormalizedValue(index) != newValue)
            {
                CommitVsmValue(index, newValue);
                RedrawGraph(index, newValue);
            }
        }

        private void PresetSelectedIndexPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            int oldValue = (int)e.OldValue;
            int newValue = (int)e.NewValue;

            if (oldValue != newValue)
            {
                PresetSelectedIndexDidChange(newValue);
            }
        }
        #endregion
        // ______________________________________________________________________________________________

        #region Local variables
        private readonly System.Windows.Threading.DispatcherTimer gainReductionMeterTimer;
        #endregion
    }
}
