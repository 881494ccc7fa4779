/*
 * Connects a chorus effect panel's controls to the parameters of one audio effect instance.
 * Initialize hands the effect and controls to the base class, registers every ParamIndex, gives
 * the text sliders converters and default values, replays each stored normalized value through
 * OnUpdateAudioEffectValue, and only then subscribes to the update observer; Terminate undoes
 * those steps. Each continuous parameter has two double dependency properties: the Preview one
 * sends its value straight to EffectBlock without committing, while the plain one commits through
 * CommitVsmValue only when the value differs from the stored one. IsNotSelectedChorus2, false only
 * for the Chorus2 type, turns off text conversion on the delay offset and feedback sliders and
 * blanks their text.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using Ralleria.VOCALOID.VEM;
using Ralleria.VOCALOID.VSM;
using Ralleria.SYVENIX.AudioEffect;

namespace Ralleria.VOCALOID.AudioEffect
{
    public partial class Chorus : EffectBase
    {
        /// <summary>
        /// Reported through the EffectType override.
        /// </summary>
        private const WEffectController.Type effectType = WEffectController.Type.CHORUS;
        /// <summary>
        /// Resolved once per instance from the same CHORUS type, and passed as the first argument
        /// to every EffectBlock.SetParameterValue call in this class.
        /// </summary>
        private readonly string effectGuid = WEffectController.GetGuid(WEffectController.Type.CHORUS);
        /// <summary>
        /// Holds the type buttons in the order Chorus, Chorus2, Flanger, so a button's position
        /// equals both the Type value and the plain TypeChange value. OnUpdateAudioEffectValue
        /// indexes it by plain value, and OnCheckedTypeBtn commits the position it finds, so the
        /// order in the constructor must match Type.
        /// </summary>
        private readonly List<PushRadioButton> typeButton = new List<PushRadioButton>();

        /// <summary>
        /// Values 0, 1 and 2 line up with the positions in typeButton; only Chorus2 is compared by
        /// name, to derive IsNotSelectedChorus2.
        /// </summary>
        public enum Type
        {
            Chorus, Chorus2, Flanger
        }

        /// <summary>
        /// Parameter indices passed to the dictionary, the controller and the commit calls.
        /// Initialize walks Enum.GetValues over this enum, so every member listed here is replayed
        /// into the UI; a member with no case in OnUpdateAudioEffectValue is passed through without
        /// effect.
        /// </summary>
        public enum ParamIndex
        {
            LFOFreq = 0,
            LFOPmDepth = 1,
            FeedbackLevel = 2,
            DelayOffset = 3,
            Spatial = 4,
            /// <summary>
            /// Indices 5–8 and 10–15 are not named, so they are never registered or replayed here.
            /// </summary>
            DryWet = 9,

            /// <summary>
            /// Plain value 0 selects the Hz rate slider and 1 selects the tempo rate slider, as
            /// committed by OnCheckedBtnTempoSyncSw.
            /// </summary>
            TempoSyncSw = 16,
            SyncNote = 17,
            TypeChange = 18,
        }

        /// <summary>
        /// InitializeComponent must run first, because it assigns the x-prefixed control fields
        /// that the list and the event subscriptions below read; before it they are null.
        /// </summary>
        public Chorus()
        {
            InitializeComponent();
            // ComboBox type
            typeButton.Add(xTypeChorusBtn);
            // Added in Type order, so Chorus is position 0, Chorus2 is 1 and Flanger is 2.
            typeButton.Add(xTypeChorus2Btn);
            typeButton.Add(xTypeFlangerBtn);

            // The six knob sliders share one lost-focus handler, which works out the parameter
            // from the text box that lost focus. The spatial slider is left out because it reports
            // through its own value-changed handlers.
            xDepthSlider.ValueTextBoxLostFocus += OnLostFocusTextBox;
            xRateHzSlider.ValueTextBoxLostFocus += OnLostFocusTextBox;
            xRateTempoSlider.ValueTextBoxLostFocus += OnLostFocusTextBox;
            xDelayOffsetSlider.ValueTextBoxLostFocus += OnLostFocusTextBox;
            xFeedbackSlider.ValueTextBoxLostFocus += OnLostFocusTextBox;
            xDRYWETSlider.ValueTextBoxLostFocus += OnLostFocusTextBox;
        }

        #region EffectBase

        /// <summary>
        /// Returns the constant CHORUS type.
        /// </summary>
        public override WEffectController.Type EffectType
        {
            get { return effectType; }
        }

        /// <summary>
        /// Returns the GUID cached when the instance was built.
        /// </summary>
        public override string EffectGuid
        {
            get { return effectGuid; }
        }

        /// <summary>
        /// The order of steps matters: effect and controls are handed over before
        /// base.Initialize(), parameters are registered before converters and defaults are read,
        /// and the observer is attached only after the stored values have been replayed, so
        /// replaying does not go through the observer handler.
        /// </summary>
        public override void Initialize(WIVSMAudioEffect vsmEffect)
        {
            AudioEffect = vsmEffect;
            Expander = xChorusExpander;
            PresetComboBox = xPresetPullDown;

            // Runs after AudioEffect, Expander and PresetComboBox are set.
            base.Initialize();

            // parameter index in dictionary
            AddParameterDictionary((int)ParamIndex.LFOFreq);
            // Nine registrations, one for each ParamIndex member; GetParameterName and the commit
            // calls used later look parameters up by these indices.
            AddParameterDictionary((int)ParamIndex.LFOPmDepth);
            AddParameterDictionary((int)ParamIndex.FeedbackLevel);
            AddParameterDictionary((int)ParamIndex.DelayOffset);
            AddParameterDictionary((int)ParamIndex.Spatial);
            AddParameterDictionary((int)ParamIndex.DryWet);
            AddParameterDictionary((int)ParamIndex.TempoSyncSw);
            AddParameterDictionary((int)ParamIndex.SyncNote);
            AddParameterDictionary((int)ParamIndex.TypeChange);

            // knob slider
            xDepthSlider.ValueTextboxConverter = new EffectParameterValueConverter(this, (int)ParamIndex.LFOPmDepth);
            // With no controller the converter is still attached, but the slider keeps whatever
            // default value it already had.
            if (EffectController != null)
            {
                xDepthSlider.ControlDefaultValue = EffectController.DefaultParamNormalized((uint)ParamIndex.LFOPmDepth);
            }
            // The Hz and tempo rate sliders map to different parameters, LFOFreq and SyncNote;
            // TempoSyncSw decides which of the two is visible.
            xRateHzSlider.ValueTextboxConverter = new EffectParameterValueConverter(this, (int)ParamIndex.LFOFreq);
            if (EffectController != null)
            {
                xRateHzSlider.ControlDefaultValue = EffectController.DefaultParamNormalized((uint)ParamIndex.LFOFreq);
            }
            xRateTempoSlider.ValueTextboxConverter = new EffectParameterValueConverter(this, (int)ParamIndex.SyncNote);
            if (EffectController != null)
            {
                xRateTempoSlider.ControlDefaultValue = EffectController.DefaultParamNormalized((uint)ParamIndex.SyncNote);
            }
            
            // Delay offset and feedback get their converters now but their default values only
            // later, after the replay, and only when the restored type is not Chorus2.
            xDelayOffsetSlider.ValueTextboxConverter = new EffectParameterValueConverter(this, (int)ParamIndex.DelayOffset);
            xFeedbackSlider.ValueTextboxConverter = new EffectParameterValueConverter(this, (int)ParamIndex.FeedbackLevel);
            xDRYWETSlider.ValueTextboxConverter = new EffectParameterValueConverter(this, (int)ParamIndex.DryWet);
            if (EffectController != null)
            {
                xDRYWETSlider.ControlDefaultValue = EffectController.DefaultParamNormalized((uint)ParamIndex.DryWet);
                // The spatial slider works in plain units, unlike the knob sliders, which take
                // normalized values. Its default, minimum and maximum are converted to plain, with
                // the minimum taken from normalized 0.0 and the maximum from 1.0.
                xSpatialSlider.ControlDefaultValue = EffectController.NormalizedParamToPlain((uint)ParamIndex.Spatial,
                    EffectController.DefaultParamNormalized((uint)ParamIndex.Spatial));
                xSpatialSlider.Minimum = EffectController.NormalizedParamToPlain((uint)ParamIndex.Spatial, 0.0f);
                xSpatialSlider.Maximum = EffectController.NormalizedParamToPlain((uint)ParamIndex.Spatial, 1.0f);
            }

            // VSM Setting
            foreach (int iVal in Enum.GetValues(typeof(ParamIndex)))
            {
                // Replays every stored parameter into the UI. TypeChange is among the values, so
                // IsNotSelectedChorus2 already reflects the saved type when the check below runs.
                // The continuous values go through the non-Preview properties, whose handlers
                // commit only when the value differs from the stored one, so a replay of stored
                // values does not commit them again.
                OnUpdateAudioEffectValue(iVal, GetVsmNormalizedValue(iVal));
            }

            // Reads the type just restored: with Chorus2 selected the delay offset and feedback
            // sliders get no default value.
            if (EffectController != null && IsNotSelectedChorus2 == true)
            {
                // Default values are given as normalized values, matching the other knob sliders.
                xDelayOffsetSlider.ControlDefaultValue = EffectController.DefaultParamNormalized((uint)ParamIndex.DelayOffset);
                xFeedbackSlider.ControlDefaultValue = EffectController.DefaultParamNormalized((uint)ParamIndex.FeedbackLevel);
            }

            // update observe event handler
            if (UpdateObserver != null)
            {
                // Subscribed last, after all values have been applied.
                UpdateObserver.Notified += OnUpdateObserverNotified;
            }

        }

        /// <summary>
        /// Reverses Initialize: the observer handler is detached first, then the parameter
        /// dictionary and the converters are cleared.
        /// </summary>
        protected override void Terminate()
        {
            if (UpdateObserver != null)
            {
                // Skipped when there is no observer, matching the guarded subscription in
                // Initialize.
                UpdateObserver.Notified -= OnUpdateObserverNotified;
            }

            // clear
            ClearParameterDictionary();

            // Each converter was built with a reference to this panel; clearing them drops those
            // references from the sliders. The spatial slider has no converter, so it is not
            // listed.
            xDepthSlider.ValueTextboxConverter = null;
            xRateHzSlider.ValueTextboxConverter = null;
            xRateTempoSlider.ValueTextboxConverter = null;
            xDelayOffsetSlider.ValueTextboxConverter = null;
            xFeedbackSlider.ValueTextboxConverter = null;
            xDRYWETSlider.ValueTextboxConverter = null;
        }

        #region StateSynchronize : SaveUserPreset in EffectBase

        /// <summary>
        /// Maps one parameter's normalized value onto the controls. Continuous values are written
        /// to the non-Preview properties, whose handlers skip both the commit and the graph redraw
        /// when the value equals the stored one; for that reason the graph cases call RedrawGraph
        /// here directly.
        /// </summary>
        protected override void OnUpdateAudioEffectValue(int index, float valueNormalized)
        {
            switch ((ParamIndex)index)
            {
                // Type change: converts the value to a plain type number, checks the matching
                // button, and sets up delay offset and feedback text for Chorus2 or the other
                // types.
                case ParamIndex.TypeChange:
                {
                    // Plain Value
                    if (EffectController == null)
                    {
                        // Without a controller the plain type cannot be worked out, so the buttons
                        // and flag stay as they are.
                        return;
                    }
                    // The plain value is used as a list index, so it must be 0, 1 or 2, matching
                    // the three entries of typeButton.
                    int iType = EffectController.NormalizedParamToPlain((uint)index, valueNormalized);

                    typeButton[iType].IsChecked = true;

                    // For example, plain 1 is Chorus2 and sets the flag to false; plain 0 or 2
                    // sets it to true.
                    IsNotSelectedChorus2 = (iType != (int)Type.Chorus2);

                    // Repeats the work of IsNotSelectedChorus2PropertyChanged. That handler runs
                    // only when the flag actually changes, so this block also applies when the
                    // same type is restored again. Here ForceText is replaced only when it is
                    // already non-null.
                    bool isConvert = !IsNotSelectedChorus2;
                    if (xDelayOffsetSlider.ValueTextboxConverter is EffectParameterValueConverter delayOffsetConverter)
                    {
                        delayOffsetConverter.StopConvert = isConvert;
                    }
                    if (xDelayOffsetSlider.ForceText != null)
                    {
                        // Chorus2 blanks the text; the other types show the current parameter
                        // string.
                        xDelayOffsetSlider.ForceText = isConvert ? string.Empty
                                                                   : GetParameterString((int)ParamIndex.DelayOffset);
                    }
                    if (xFeedbackSlider.ValueTextboxConverter is EffectParameterValueConverter feedbackConverter)
                    {
                        feedbackConverter.StopConvert = isConvert;
                    }
                    if (xFeedbackSlider.ForceText != null)
                    {
                        xFeedbackSlider.ForceText = isConvert ? string.Empty
                                                                   : GetParameterString((int)ParamIndex.FeedbackLevel);
                    }
                }
                break;

                // Tempo-sync switch: plain 0 shows the Hz slider, and any other value shows the
                // tempo slider. With no controller the else branch runs, so tempo mode is shown.
                case ParamIndex.TempoSyncSw:
                {
                    // Plain Value
                    if (EffectController != null && EffectController.NormalizedParamToPlain((uint)index, valueNormalized) == 0)
                    {
                        xBtnHz.IsChecked = true;
                        xRateHzSlider.Visibility = Visibility.Visible;
                        xRateTempoSlider.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        xBtnTempo.IsChecked = true;
                        xRateHzSlider.Visibility = Visibility.Collapsed;
                        xRateTempoSlider.Visibility = Visibility.Visible;
                    }
                }
                break;

                case ParamIndex.LFOFreq:
                {
                    // Rate [Hz]
                    FreqValue = valueNormalized;
                    // Repeated here because FreqValuePropertyChanged does not redraw when the
                    // value equals the stored one, which is the normal case during a replay.
                    RedrawGraph(index, valueNormalized);
                }
                break;

                case ParamIndex.SyncNote:
                {
                    // Rate [Tempo]
                    SyncNoteValue = valueNormalized;
                    // The 0 is not used: RedrawGraph reads the SyncNote tick value from the stored
                    // parameter rather than from its value argument.
                    RedrawGraph(index, 0);
                }
                break;

                // Depth is redrawn directly for the same reason as the rate.
                case ParamIndex.LFOPmDepth:
                {
                    // Depth
                    DepthValue = valueNormalized;
                    RedrawGraph(index, valueNormalized);
                }
                break;

                // Delay offset has no graph, so setting the property is enough.
                case ParamIndex.DelayOffset:
                {
                    // Offset
                    OffsetValue = valueNormalized;
                }
                // Feedback, like delay offset, only updates its property.
                break;

                case ParamIndex.FeedbackLevel:
                {
                    // Feedback
                    FeedbackValue = valueNormalized;
                }
                break;

                // Spatial values are converted to plain units before reaching the slider, unlike
                // the other sliders, which receive normalized values.
                case ParamIndex.Spatial:
                {
                    // Spatial
                    if (EffectController != null)
                    {
                        // Skipped without a controller, since the conversion needs it.
                        xSpatialSlider.Value = EffectController.NormalizedParamToPlain((uint)index, valueNormalized);
                    }
                }
                break;

                // Dry/wet only updates its property.
                case ParamIndex.DryWet:
                {
                    // DryWet
                    DryWetValue = valueNormalized;
                }
                break;
            }
        }

        #endregion

        #endregion

        #region Event Handlers

        /// <summary>
        /// Works out which knob slider owns the text box that lost focus by asking each slider in
        /// turn; a sender that is not a TextBox, or one that no slider claims, is ignored.
        /// </summary>
        private void OnLostFocusTextBox(object sender, RoutedEventArgs e)
        {
            if (sender is not TextBox target)
            {
                return;
            }

            int index;
            // The first slider that claims the text box decides the parameter index.
            if (xDepthSlider.LostFocusTextBoxEquals(target))
            {
                index = (int)ParamIndex.LFOPmDepth;
            }
            else if (xRateHzSlider.LostFocusTextBoxEquals(target))
            {
                index = (int)ParamIndex.LFOFreq;
            }
            else if (xRateTempoSlider.LostFocusTextBoxEquals(target))
            {
                index = (int)ParamIndex.SyncNote;
            }
            else if (xDelayOffsetSlider.LostFocusTextBoxEquals(target))
            {
                index = (int)ParamIndex.DelayOffset;
            }
            else if (xFeedbackSlider.LostFocusTextBoxEquals(target))
            {
                index = (int)ParamIndex.FeedbackLevel;
            }
            else if (xDRYWETSlider.LostFocusTextBoxEquals(target))
            {
                index = (int)ParamIndex.DryWet;
            }
            else
            {
                return;
            }

            // LostFocusTextBox turns the typed text for this parameter into fval; when it
            // succeeds, fval is the same kind of value as the one OnUpdateAudioEffectValue writes
            // to these properties.
            string tmp = target.Text;
            float fval;
            // On success the matching non-Preview property is set, and its change handler commits
            // the value when it differs from the stored one. On failure the text is put back to
            // the current parameter string.
            if (LostFocusTextBox(index, tmp, out fval))
            {
                // Every index that can reach this point has a case below.
                switch ((ParamIndex)index)
                {
                    case ParamIndex.LFOPmDepth:
                    {
                        DepthValue = fval;
                    }
                    break;
                    case ParamIndex.LFOFreq:
                    {
                        FreqValue = fval;
                    }
                    break;
                    case ParamIndex.SyncNote:
                    {
                        SyncNoteValue = fval;
                    }
                    break;
                    case ParamIndex.DelayOffset:
                    {
                        OffsetValue = fval;
                    }
                    break;
                    case ParamIndex.FeedbackLevel:
                    {
                        FeedbackValue = fval;
                    }
                    break;
                    case ParamIndex.DryWet:
                    {
                        DryWetValue = fval;
                    }
                    break;
                }
            }
            else
            {
                // Rewrites the rejected input with the text for the value that is still stored.
                target.Text = (string)GetParameterString(index);
            }
        }

        // ComboBox type
        private void OnCheckedTypeBtn(object sender, RoutedEventArgs e)
        {
            // A sender that is not a PushRadioButton is ignored.
            if (sender is not PushRadioButton btn)
            {
                return;
            }

            // The sender's position in typeButton is the plain type value. For example, clicking
            // Flanger (position 2) while 0 is stored commits 2 and sets IsNotSelectedChorus2 to
            // true.
            int index = (int)ParamIndex.TypeChange;
            for (int i = 0; i < typeButton.Count; i++)
            {
                if (btn.Equals(typeButton[i]))
                {
                    // Commits only when the stored plain value differs, so re-checking the current
                    // type writes nothing. The flag below is set either way.
                    if (GetVsmPlainValue(index) != i) { CommitVsmValue(index, i); }
                    IsNotSelectedChorus2 = (i != (int)Type.Chorus2);
                    break;
                }
            }
        }

        // ComboBox Tempo
        private void OnCheckedBtnTempoSyncSw(object sender, RoutedEventArgs e)
        {
            // The Hz button commits 0 and the tempo button commits 1; any other sender returns
            // before anything is committed.
            int index = (int)ParamIndex.TempoSyncSw;

            // Every path that reaches the comparison below overwrites the -1.
            int val = -1;
            Visibility hzVisible;
            Visibility tempoVisible;

            if (xBtnHz.Equals(sender))
            {
                val = 0;
                hzVisible = Visibility.Visible;
                tempoVisible = Visibility.Collapsed;
            }
            else if (xBtnTempo.Equals(sender))
            {
                val = 1;
                hzVisible = Visibility.Collapsed;
                tempoVisible = Visibility.Visible;
            }
            else
            {
                return;
            }

            // Visibility is switched only when a commit happens. When the stored value already
            // matches, the sliders keep the visibility that OnUpdateAudioEffectValue set.
            if (GetVsmPlainValue(index) != val)
            {
                CommitVsmValue(index, val);
                xRateHzSlider.Visibility = hzVisible;
                xRateTempoSlider.Visibility = tempoVisible;
            }
        }

        /// <summary>
        /// While the spatial slider changes, sends the value straight to the effect block without
        /// committing it. The slider value is cut to an int plain value (12.7 becomes 12) and
        /// converted to normalized. Nothing happens without a controller or effect block.
        /// </summary>
        private void OnSpatialValuePreviewChanged(object sender, RoutedEventArgs e)
        {
            if (sender is not ChorusSpatialSliderControl slider || EffectController == null || EffectBlock == null)
            {
                return;
            }

            // in plain value
            int plainValue = (int)slider.Value;

            // to normalize
            int index = (int)ParamIndex.Spatial;
            // The converter takes the plain value and returns the normalized float that
            // EffectBlock expects.
            float normalized = EffectController.PlainParamToNormalized((uint)index, plainValue);

            // Binds the name and skips the call when it is null, which means the parameter has no
            // name.
            if (GetParameterName(index) is var paramName && paramName is not null)
            {
                EffectBlock.SetParameterValue(EffectGuid, paramName, normalized);
            }
        }

        /// <summary>
        /// Commits the spatial slider's value as a whole plain number, compared with the stored
        /// plain value so an unchanged value is not written again.
        /// </summary>
        private void OnSpatialValueChanged(object sender, RoutedEventArgs e)
        {
            if (sender is not ChorusSpatialSliderControl slider)
            {
                return;
            }

            // in plain
            int plainValue = (int)slider.Value;

            int index = (int)ParamIndex.Spatial;
            // Uses the plain commit overload, matching the plain value read from the slider.
            if (GetVsmPlainValue(index) != plainValue) { CommitVsmValue(index, plainValue); }
        }

        /// <summary>
        /// Turns a parameter change into a graph property. Rate and depth convert the normalized
        /// value with ParamNormalizedToRealValue. SyncNote ignores value and reads the tick value
        /// of the stored parameter. Other indices change nothing.
        /// </summary>
        private void RedrawGraph(int index, float value)
        {
            switch ((ParamIndex)index)
            {
                case ParamIndex.LFOFreq:
                {
                    // EffectRateHz
                    xChorusGraph.GphRateHz = ParamNormalizedToRealValue(index, value);
                }
                break;

                case ParamIndex.LFOPmDepth:
                {
                    // EffectRateDepth
                    xChorusGraph.GphDepth = ParamNormalizedToRealValue(index, value);
                }
                break;

                case ParamIndex.SyncNote:
                {
                    // EffectTempo
                    xChorusGraph.GphRateTempo = GetTickValue(index);
                }
                break;
            }
        }

        // Property Changed
        
        // FreqValuePreview
        private void FreqValuePreviewPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            // Old value
            float oldValue = (float)(double)e.OldValue;
            // New value
            float newValue = (float)(double)e.NewValue;

            // Both sides are cast to float first, so two doubles that differ only beyond float
            // precision count as equal and nothing happens.
            if (oldValue != newValue)
            {
                int index = (int)ParamIndex.LFOFreq;
                // When SetParameterValue reports failure, the method returns before redrawing.
                // When there is no effect block, the graph is still redrawn.
                if (EffectBlock != null)
                {
                    string paramName = GetParameterName(index);
                    if (paramName != null && !EffectBlock.SetParameterValue(EffectGuid, paramName, newValue))
                    {
                        return;
                    }
                }

                // Redraws from the preview value, which has not been committed.
                RedrawGraph(index, newValue);
            }
        }

        // FreqValue
        private void FreqValuePropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            // New value
            float newValue = (float)(double)e.NewValue;

            int index = (int)ParamIndex.LFOFreq;
            // Commits and redraws only when the value differs from the stored one. A replay of the
            // stored value therefore does neither.
            if (GetVsmNormalizedValue(index) != newValue)
            {
                CommitVsmValue(index, newValue);
                RedrawGraph(index, newValue);
            }
        }

        // SyncNoteValuePreview
        private void SyncNoteValuePreviewPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            // Old value
            float oldValue = (float)(double)e.OldValue;
            // New value
            float newValue = (float)(double)e.NewValue;

            // Same float-cast comparison as the other preview handlers.
            if (oldValue != newValue)
            {
                // EffectBpm
                int index = (int)ParamIndex.SyncNote;

                if (EffectBlock != null)
                {
                    string paramName = GetParameterName(index);
                    // A failed send leaves the tempo graph unchanged.
                    if (paramName != null && !EffectBlock.SetParameterValue(EffectGuid, paramName, newValue))
                    {
                        return;
                    }
                }

                // The preview value has not been committed yet, so the tick value comes from
                // newValue rather than the stored parameter.
                xChorusGraph.GphRateTempo = GetTickValue(index, newValue);
            }
        }

        // SyncNoteValue
        private void SyncNoteValuePropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            // New value
            float newValue = (float)(double)e.NewValue;

            int index = (int)ParamIndex.SyncNote;
            // After the commit, RedrawGraph reads the stored SyncNote value, which now holds
            // newValue.
            if (GetVsmNormalizedValue(index) != newValue)
            {
                CommitVsmValue(index, newValue);
                // EffectBpm
                RedrawGraph(index, 0);
            }
        }

        // DepthValuePreview
        private void DepthValuePreviewPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            // Old value
            float oldValue = (float)(double)e.OldValue;
            // New value
            float newValue = (float)(double)e.NewValue;

            // Same float-cast comparison as the other preview handlers.
            if (oldValue != newValue)
            {
                // EffectDepth
                int index = (int)ParamIndex.LFOPmDepth;
                if (EffectBlock != null)
                {

                    string paramName = GetParameterName(index);
                    // A failed send leaves the depth graph unchanged.
                    if (paramName != null && !EffectBlock.SetParameterValue(EffectGuid, paramName, newValue))
                    {
                        return;
                    }
                }

                // Redraws the depth graph from the uncommitted preview value.
                RedrawGraph(index, newValue);
            }
        }

        // DepthValue
        private void DepthValuePropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            // New value
            float newValue = (float)(double)e.NewValue;
            int index = (int)ParamIndex.LFOPmDepth;
            // Commits and redraws only for a value that differs from the stored one.
            if (GetVsmNormalizedValue(index) != newValue)
            {
                CommitVsmValue(index, newValue);
                RedrawGraph(index, newValue);
            }
        }

        // FeedbackValuePreview
        private void FeedbackValuePreviewPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            // Old value
            float oldValue = (float)(double)e.OldValue;
            // New value
            float newValue = (float)(double)e.NewValue;

            // Feedback has no graph, and the result of SetParameterValue is not checked.
            if (oldValue != newValue)
            {
                // EffectFeedbackline
                int index = (int)ParamIndex.FeedbackLevel;

                if (EffectBlock != null)
                {
                    string paramName = GetParameterName(index);
                    if (paramName != null) { EffectBlock.SetParameterValue(EffectGuid, paramName, newValue); }
                }
            }
        }

        // FeedbackValue
        private void FeedbackValuePropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            // New value
            float newValue = (float)(double)e.NewValue;

            // Commits only a value that differs from the stored one.
            int index = (int)ParamIndex.FeedbackLevel;
            if (GetVsmNormalizedValue(index) != newValue)
            {
                CommitVsmValue(index, newValue);
            }
        }

        // OffsetValuePreview
        private void OffsetValuePreviewPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            // Old value
            float oldValue = (float)(double)e.OldValue;
            // New value
            float newValue = (float)(double)e.NewValue;

            // Same pattern as feedback: send only, no graph and no check of the result.
            if (oldValue != newValue)
            {
                // EffectDelaysetting
                int index = (int)ParamIndex.DelayOffset;

                if (EffectBlock != null)
                {
                    string paramName = GetParameterName(index);
                    if (paramName != null) { EffectBlock.SetParameterValue(EffectGuid, paramName, newValue); }
                }
            }
        }

        // OffsetValue
        private void OffsetValuePropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            // New value
            float newValue = (float)(double)e.NewValue;

            // Commits only a value that differs from the stored one.
            int index = (int)ParamIndex.DelayOffset;
            if (GetVsmNormalizedValue(index) != newValue)
            {
                CommitVsmValue(index, newValue);
            }
        }

        // DryWetValuePreview
        private void DryWetValuePreviewPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            // Old value
            float oldValue = (float)(double)e.OldValue;
            // New value
            float newValue = (float)(double)e.NewValue;

            // Same send-only pattern as feedback and delay offset.
            if (oldValue != newValue)
            {
                // EffectDryWet
                int index = (int)ParamIndex.DryWet;

                if (EffectBlock != null)
                {
                    string paramName = GetParameterName(index);
                    if (paramName != null) { EffectBlock.SetParameterValue(EffectGuid, paramName, newValue); }
                }
            }
        }

        // DryWetValue
        private void DryWetValuePropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            // New value
            float newValue = (float)(double)e.NewValue;

            // Commits only a value that differs from the stored one.
            int index = (int)ParamIndex.DryWet;
            if (GetVsmNormalizedValue(index) != newValue)
            {
                CommitVsmValue(index, newValue);
            }
        }

        // IsNotSelectedChorus2
        private void IsNotSelectedChorus2PropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            // False means Chorus2 is selected: both converters stop converting and both sliders
            // show empty text. True turns conversion back on and shows the current parameter
            // strings. Runs only when the flag actually changes.
            bool isNotSelectedChorus2 = (bool)e.NewValue;

            if (xDelayOffsetSlider.ValueTextboxConverter is EffectParameterValueConverter delayOffsetConverter)
            {
                delayOffsetConverter.StopConvert = !isNotSelectedChorus2;
            }
            if (xFeedbackSlider.ValueTextboxConverter is EffectParameterValueConverter feedbackConverter)
            {
                feedbackConverter.StopConvert = !isNotSelectedChorus2;
            }
            xDelayOffsetSlider.ForceText = !isNotSelectedChorus2 ? string.Empty
                                                                 : GetParameterString((int)ParamIndex.DelayOffset);
            xFeedbackSlider.ForceText = !isNotSelectedChorus2 ? string.Empty
                                                                 : GetParameterString((int)ParamIndex.FeedbackLevel);
        }

        /// <summary>
        /// The property starts at -1. The handler passes each new index to
        /// PresetSelectedIndexDidChange only when it differs from the old one.
        /// </summary>
        private void PresetSelectedIndexPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            int oldValue = (int) e.OldValue;
            int newValue = (int) e.NewValue;
            if (oldValue != newValue)
            {
                PresetSelectedIndexDidChange(newValue);
            }
        }

        #endregion
    
        #region Dependency properties

        /// <summary>
        /// FreqValuePreview Dependency Property
        /// </summary>
        public static readonly DependencyProperty FreqValuePreviewProperty = 
            DependencyProperty.Register("FreqValuePreview", typeof(double), typeof(Chorus), new PropertyMetadata(0d, (d, e) =>
            {
                // The static callback passes the change to this instance's handler; the as-cast
                // with ?. makes it do nothing for any other object type. The default 0 is a
                // double, matching the registered type.
                var control = d as Chorus;
                control?.FreqValuePreviewPropertyChanged(e);
            }));

        /// <summary>
        /// FreqValuePreview
        /// </summary>
        public double FreqValuePreview {
            get {
                return ((double)(this.GetValue(FreqValuePreviewProperty)));
            }
            set {
                this.SetValue(FreqValuePreviewProperty, value);
            }
        }
        
        /// <summary>
        /// FreqValue Dependency Property
        /// </summary>
        public static readonly DependencyProperty FreqValueProperty = 
            DependencyProperty.Register("FreqValue", typeof(double), typeof(Chorus), new PropertyMetadata(0d, (d, e) =>
            {
                // The change handler reached here is the one that commits the value, not the
                // preview one.
                var control = d as Chorus;
                control?.FreqValuePropertyChanged(e);
            }));

        /// <summary>
        /// FreqValue
        /// </summary>
        public double FreqValue {
            get {
                return ((double)(this.GetValue(FreqValueProperty)));
            }
            set {
                this.SetValue(FreqValueProperty, value);
            }
        }
        
        /// <summary>
        /// SyncNoteValuePreview Dependency Property
        /// </summary>
        public static readonly DependencyProperty SyncNoteValuePreviewProperty = 
            DependencyProperty.Register("SyncNoteValuePreview", typeof(double), typeof(Chorus), new PropertyMetadata(0d, (d, e) =>
            {
                // Default 0d; the handler compares old and new values after casting both to float.
                var control = d as Chorus;
                control?.SyncNoteValuePreviewPropertyChanged(e);
            }));

        /// <summary>
        /// SyncNoteValuePreview
        /// </summary>
        public double SyncNoteValuePreview {
            get {
                return ((double)(this.GetValue(SyncNoteValuePreviewProperty)));
            }
            set {
                this.SetValue(SyncNoteValuePreviewProperty, value);
            }
        }
        
        /// <summary>
        /// SyncNoteValue Dependency Property
        /// </summary>
        public static readonly DependencyProperty SyncNoteValueProperty = 
            DependencyProperty.Register("SyncNoteValue", typeof(double), typeof(Chorus), new PropertyMetadata(0d, (d, e) =>
            {
                // Setting this property commits the SyncNote value through its handler when it
                // differs from the stored one.
                var control = d as Chorus;
                control?.SyncNoteValuePropertyChanged(e);
            }));

        /// <summary>
        /// SyncNoteValue
        /// </summary>
        public double SyncNoteValue {
            get {
                return ((double)(this.GetValue(SyncNoteValueProperty)));
            }
            set {
                this.SetValue(SyncNoteValueProperty, value);
            }
        }
        
        /// <summary>
        /// DepthValuePreview Dependency Property
        /// </summary>
        public static readonly DependencyProperty DepthValuePreviewProperty = 
            DependencyProperty.Register("DepthValuePreview", typeof(double), typeof(Chorus), new PropertyMetadata(0d, (d, e) =>
            {
                // Routes depth preview changes to the handler that sends the value and redraws the
                // graph.
                var control = d as Chorus;
                control?.DepthValuePreviewPropertyChanged(e);
            }));

        /// <summary>
        /// DepthValuePreview
        /// </summary>
        public double DepthValuePreview {
            get {
                return ((double)(this.GetValue(DepthValuePreviewProperty)));
            }
            set {
                this.SetValue(DepthValuePreviewProperty, value);
            }
        }
        
        /// <summary>
        /// DepthValue Dependency Property
        /// </summary>
        public static readonly DependencyProperty DepthValueProperty = 
            DependencyProperty.Register("DepthValue", typeof(double), typeof(Chorus), new PropertyMetadata(0d, (d, e) =>
            {
                // Routes depth changes to the handler that commits and redraws.
                var control = d as Chorus;
                control?.DepthValuePropertyChanged(e);
            }));

        /// <summary>
        /// DepthValue
        /// </summary>
        public double DepthValue {
            get {
                return ((double)(this.GetValue(DepthValueProperty)));
            }
            set {
                this.SetValue(DepthValueProperty, value);
            }
        }
        
        /// <summary>
        /// FeedbackValuePreview Dependency Property
        /// </summary>
        public static readonly DependencyProperty FeedbackValuePreviewProperty = 
            DependencyProperty.Register("FeedbackValuePreview", typeof(double), typeof(Chorus), new PropertyMetadata(0d, (d, e) =>
            {
                // Routes feedback preview changes to the send-only handler.
                var control = d as Chorus;
                control?.FeedbackValuePreviewPropertyChanged(e);
            }));

        /// <summary>
        /// FeedbackValuePreview
        /// </summary>
        public double FeedbackValuePreview {
            get {
                return ((double)(this.GetValue(FeedbackValuePreviewProperty)));
            }
            set {
                this.SetValue(FeedbackValuePreviewProperty, value);
            }
        }
        
        /// <summary>
        /// FeedbackValue Dependency Property
        /// </summary>
        public static readonly DependencyProperty FeedbackValueProperty = 
            DependencyProperty.Register("FeedbackValue", typeof(double), typeof(Chorus), new PropertyMetadata(0d, (d, e) =>
            {
                // Routes feedback changes to the commit handler.
                var control = d as Chorus;
                control?.FeedbackValuePropertyChanged(e);
            }));

        /// <summary>
        /// FeedbackValue
        /// </summary>
        public double FeedbackValue {
            get {
                return ((double)(this.GetValue(FeedbackValueProperty)));
            }
            set {
                this.SetValue(FeedbackValueProperty, value);
            }
        }
        
        /// <summary>
        /// OffsetValuePreview Dependency Property
        /// </summary>
        public static readonly DependencyProperty OffsetValuePreviewProperty = 
            DependencyProperty.Register("OffsetValuePreview", typeof(double), typeof(Chorus), new PropertyMetadata(0d, (d, e) =>
            {
                // Routes delay offset preview changes to the send-only handler.
                var control = d as Chorus;
                control?.OffsetValuePreviewPropertyChanged(e);
            }));

        /// <summary>
        /// OffsetValuePreview
        /// </summary>
        public double OffsetValuePreview {
            get {
                return ((double)(this.GetValue(OffsetValuePreviewProperty)));
            }
            set {
                this.SetValue(OffsetValuePreviewProperty, value);
            }
        }
        
        /// <summary>
        /// OffsetValue Dependency Property
        /// </summary>
        public static readonly DependencyProperty OffsetValueProperty = 
            DependencyProperty.Register("OffsetValue", typeof(double), typeof(Chorus), new PropertyMetadata(0d, (d, e) =>
            {
                // Routes delay offset changes to the commit handler.
                var control = d as Chorus;
                control?.OffsetValuePropertyChanged(e);
            }));

        /// <summary>
        /// OffsetValue
        /// </summary>
        public double OffsetValue {
            get {
                return ((double)(this.GetValue(OffsetValueProperty)));
            }
            set {
                this.SetValue(OffsetValueProperty, value);
            }
        }
        
        /// <summary>
        /// DryWetValuePreview Dependency Property
        /// </summary>
        public static readonly DependencyProperty DryWetValuePreviewProperty = 
            DependencyProperty.Register("DryWetValuePreview", typeof(double), typeof(Chorus), new PropertyMetadata(0d, (d, e) =>
            {
                // Routes dry/wet preview changes to the send-only handler.
                var control = d as Chorus;
                control?.DryWetValuePreviewPropertyChanged(e);
            }));

        /// <summary>
        /// DryWetValuePreview
        /// </summary>
        public double DryWetValuePreview {
            get {
                return ((double)(this.GetValue(DryWetValuePreviewProperty)));
            }
            set {
                this.SetValue(DryWetValuePreviewProperty, value);
            }
        }
        
        /// <summary>
        /// DryWetValue Dependency Property
        /// </summary>
        public static readonly DependencyProperty DryWetValueProperty = 
            DependencyProperty.Register("DryWetValue", typeof(double), typeof(Chorus), new PropertyMetadata(0d, (d, e) =>
            {
                // Routes dry/wet changes to the commit handler.
                var control = d as Chorus;
                control?.DryWetValuePropertyChanged(e);
            }));

        /// <summary>
        /// DryWetValue
        /// </summary>
        public double DryWetValue {
            get {
                return ((double)(this.GetValue(DryWetValueProperty)));
            }
            set {
                this.SetValue(DryWetValueProperty, value);
            }
        }
        
        /// <summary>
        /// IsNotSelectedChorus2 Dependency Property
        /// </summary>
        public static readonly DependencyProperty IsNotSelectedChorus2Property = 
            DependencyProperty.Register("IsNotSelectedChorus2", typeof(bool), typeof(Chorus), new PropertyMetadata(true, (d, e) =>
            {
                // The default is true, so the delay offset and feedback converters stay active
                // until a Chorus2 type is restored or selected.
                var control = d as Chorus;
                control?.IsNotSelectedChorus2PropertyChanged(e);
            }));

        /// <summary>
        /// IsNotSelectedChorus2
        /// </summary>
        public bool IsNotSelectedChorus2 {
            get {
                return ((bool)(this.GetValue(IsNotSelectedChorus2Property)));
            }
            set {
                this.SetValue(IsNotSelectedChorus2Property, value);
            }
        }
        
        /// <summary>
        /// No CLR wrapper property is declared for this property, so it is set through SetValue or
        /// a binding. Its default of -1 means no preset is selected.
        /// </summary>
        public static readonly DependencyProperty PresetSelectedIndexProperty = 
            DependencyProperty.Register("PresetSelectedIndex", typeof(int), typeof(Chorus), new PropertyMetadata((-1), (d, e) =>
            {
                var control = d as Chorus;
                control?.PresetSelectedIndexPropertyChanged(e);
            }));

        #endregion
    }
}
