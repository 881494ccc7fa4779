/*
 * Drives a tremolo effect panel (depth and rate sliders, shape and Hz/tempo toggles, presets and a
 * preview graph) and keeps it in step with a stored effect. Initialize binds the stored effect,
 * registers the six parameter indices and sets slider converters and defaults. It then pushes
 * every stored value into the controls through OnUpdateAudioEffectValue and only after that
 * subscribes to outside updates. Each slider has two dependency properties: the Preview one sends
 * its value live to the effect block and redraws the graph, while the plain one commits only when
 * it differs from the stored value, so values loaded from storage are not written back. Terminate
 * undoes the subscription, the parameter dictionary and the converters.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Ralleria.VOCALOID.VSM;
using WEffectController = Ralleria.VOCALOID.VEM.WEffectController;
using Ralleria.SYVENIX.AudioEffect;

namespace Ralleria.VOCALOID.AudioEffect
{
    public partial class Tremolo : EffectBase
    {
        /// <summary>
        /// Values are the parameter indices handed to the controller and the stored effect as
        /// integers; Enum.GetValues in Initialize walks all six of them.
        /// </summary>
        [Flags]
        public enum ParamIndex
        {
            LFOFreq = 0,
            AMDepth  = 1,
            PMDepth = 2,
            TempoSyncSw = 16,
            SyncNote = 17,
            ShapeType = 18,
        }

        /// <summary>
        /// Plain values of the shape parameter: Sine is 0 and Square is 1.
        /// </summary>
        public enum ShapeType
        { 
            Sine,
            Square,
        };

        private const WEffectController.Type effectType = WEffectController.Type.TREMOLO;

        public override WEffectController.Type EffectType
        {
            get { return WEffectController.Type.TREMOLO; }
        }

        public override string EffectGuid
        {
            get
            {
                return effectGuid;
            }
        }

        /// <summary>
        /// Looked up once per instance and reused as the effect key for every live
        /// SetParameterValue call.
        /// </summary>
        private readonly string effectGuid = WEffectController.GetGuid(WEffectController.Type.TREMOLO);

        /// <summary>
        /// Normalized AM depth that is sent straight to the effect block on change, without being
        /// committed to storage.
        /// </summary>
        public double AMDepthValuePreview
        {
            get { return (double)GetValue(AMDepthValuePreviewProperty); }
            set { SetValue(AMDepthValuePreviewProperty, value); }
        }
        public static readonly DependencyProperty AMDepthValuePreviewProperty =
            DependencyProperty.Register("AMDepthValuePreview", typeof(double), typeof(Tremolo), new PropertyMetadata(0.0,
                (d, e) =>
                {
                    (d as Tremolo)?.AMDepthValuePreviewPropertyChanged(e);
                }));

        /// <summary>
        /// Committed AM depth; its change handler stores the value when it differs from storage and
        /// redraws the graph.
        /// </summary>
        public double AMDepthValue
        {
            get { return (double)GetValue(AMDepthValueProperty); }
            set { SetValue(AMDepthValueProperty, value); }
        }
        public static readonly DependencyProperty AMDepthValueProperty =
            DependencyProperty.Register("AMDepthValue", typeof(double), typeof(Tremolo), new PropertyMetadata(0.0,
                (d, e) =>
                {
                    (d as Tremolo)?.AMDepthValuePropertyChanged(e);
                }));

        /// <summary>
        /// The PM depth pair works like the AM pair except that neither of its handlers touches the
        /// graph.
        /// </summary>
        public double PMDepthValuePreview
        {
            get { return (double)GetValue(PMDepthValuePreviewProperty); }
            set { SetValue(PMDepthValuePreviewProperty, value); }
        }
        public static readonly DependencyProperty PMDepthValuePreviewProperty =
            DependencyProperty.Register("PMDepthValuePreview", typeof(double), typeof(Tremolo), new PropertyMetadata(0.0,
                (d, e) =>
                {
                    (d as Tremolo)?.PMDepthValuePreviewPropertyChanged(e);
                }));

        public double PMDepthValue
        {
            get { return (double)GetValue(PMDepthValueProperty); }
            set { SetValue(PMDepthValueProperty, value); }
        }
        public static readonly DependencyProperty PMDepthValueProperty =
            DependencyProperty.Register("PMDepthValue", typeof(double), typeof(Tremolo), new PropertyMetadata(0.0,
                (d, e) =>
                {
                    (d as Tremolo)?.PMDepthValuePropertyChanged(e);
                }));

        /// <summary>
        /// The rate pair carries the normalized LFO frequency shown by the Hz slider.
        /// </summary>
        public double RateValuePreview
        {
            get { return (double)GetValue(RateValuePreviewProperty); }
            set { SetValue(RateValuePreviewProperty, value); }
        }
        public static readonly DependencyProperty RateValuePreviewProperty =
            DependencyProperty.Register("RateValuePreview", typeof(double), typeof(Tremolo), new PropertyMetadata(0.0,
                (d, e) =>
                {
                    (d as Tremolo)?.RateValuePreviewPropertyChanged(e);
                }));

        public double RateValue
        {
            get { return (double)GetValue(RateValueProperty); }
            set { SetValue(RateValueProperty, value); }
        }
        public static readonly DependencyProperty RateValueProperty =
            DependencyProperty.Register("RateValue", typeof(double), typeof(Tremolo), new PropertyMetadata(0.0,
                (d, e) =>
                {
                    (d as Tremolo)?.RateValuePropertyChanged(e);
                }));

        /// <summary>
        /// The sync note pair carries the normalized note value shown by the tempo slider; the
        /// graph receives a tick value derived from it rather than the normalized number.
        /// </summary>
        public double SyncNoteValuePreview
        {
            get { return (double)GetValue(SyncNoteValuePreviewProperty); }
            set { SetValue(SyncNoteValuePreviewProperty, value); }
        }
        public static readonly DependencyProperty SyncNoteValuePreviewProperty =
            DependencyProperty.Register("SyncNoteValuePreview", typeof(double), typeof(Tremolo), new PropertyMetadata(0.0,
                (d, e) =>
                {
                    (d as Tremolo)?.SyncNoteValuePreviewPropertyChanged(e);
                }));

        public double SyncNoteValue
        {
            get { return (double)GetValue(SyncNoteValueProperty); }
            set { SetValue(SyncNoteValueProperty, value); }
        }
        public static readonly DependencyProperty SyncNoteValueProperty =
            DependencyProperty.Register("SyncNoteValue", typeof(double), typeof(Tremolo), new PropertyMetadata(0.0,
                (d, e) =>
                {
                    (d as Tremolo)?.SyncNoteValuePropertyChanged(e);
                }));

        /// <summary>
        /// The default of -1 matches no list position, so picking the first preset (index 0) still
        /// counts as a change and reaches the handler.
        /// </summary>
        public static readonly DependencyProperty PresetSelectedIndexProperty =
            DependencyProperty.Register("PresetSelectedIndex", typeof(int), typeof(Tremolo), new PropertyMetadata(-1,
                (d, e) =>
                {
                    (d as Tremolo)?.PresetSelectedIndexPropertyChanged(e);
                }));

        /// <summary>
        /// All four slider text boxes share one lost-focus handler, which works out the parameter
        /// from the slider that owns the box.
        /// </summary>
        public Tremolo()
        {
            InitializeComponent();

            this.xPMDepthSlider.ValueTextBoxLostFocus += OnLostFocusTextBox;
            this.xDepthSlider.ValueTextBoxLostFocus += OnLostFocusTextBox;
            this.xRateHzSlider.ValueTextBoxLostFocus += OnLostFocusTextBox;
            this.xRateTempoSlider.ValueTextBoxLostFocus += OnLostFocusTextBox;
        }

        /// <summary>
        /// AudioEffect, Expander and PresetComboBox are assigned before the base Initialize() runs;
        /// parameters are wired afterwards.
        /// </summary>
        public override void Initialize(WIVSMAudioEffect vsmEffect)
        {
            this.AudioEffect = vsmEffect;
            this.Expander = this.xTremoloExpander;
            this.PresetComboBox = this.xPresetPullDown;

            Initialize();

            // Every index is registered before the converters and the value loop below make use of
            // it.
            this.AddParameterDictionary((int)ParamIndex.AMDepth);
            this.AddParameterDictionary((int)ParamIndex.PMDepth);
            this.AddParameterDictionary((int)ParamIndex.LFOFreq);
            this.AddParameterDictionary((int)ParamIndex.TempoSyncSw);
            this.AddParameterDictionary((int)ParamIndex.SyncNote);
            this.AddParameterDictionary((int)ParamIndex.ShapeType);

            this.xPMDepthSlider.ValueTextboxConverter = new EffectParameterValueConverter(this, (int)ParamIndex.PMDepth);
            // Without a controller, each slider keeps its own default value.
            if (this.EffectController != null)
            {
                this.xPMDepthSlider.ControlDefaultValue = this.EffectController.DefaultParamNormalized((UInt64)ParamIndex.PMDepth);
            }
            this.xDepthSlider.ValueTextboxConverter = new EffectParameterValueConverter(this, (int)ParamIndex.AMDepth);
            if (this.EffectController != null)
            {
                this.xDepthSlider.ControlDefaultValue = this.EffectController.DefaultParamNormalized((UInt64)ParamIndex.AMDepth);
            }
            this.xRateHzSlider.ValueTextboxConverter = new EffectParameterValueConverter(this, (int)ParamIndex.LFOFreq);
            if (this.EffectController != null)
            {
                this.xRateHzSlider.ControlDefaultValue = this.EffectController.DefaultParamNormalized((UInt64)ParamIndex.LFOFreq);
            }
            this.xRateTempoSlider.ValueTextboxConverter = new EffectParameterValueConverter(this, (int)ParamIndex.SyncNote);
            if (this.EffectController != null)
            {
                this.xRateTempoSlider.ControlDefaultValue = this.EffectController.DefaultParamNormalized((UInt64)ParamIndex.SyncNote);
            }

            // Each stored normalized value goes through the same path as an outside update, so the
            // toggles, slider visibility, slider values and graph start out matching the stored
            // effect. Because each value equals what storage already holds, the change handlers
            // commit nothing.
            foreach (var index in Enum.GetValues(typeof(ParamIndex)))
            {
                OnUpdateAudioEffectValue((int)index, GetVsmNormalizedValue((int)index));
            }
            // Subscribed only after the initial sync, and removed first in Terminate.
            if (this.UpdateObserver != null)
            {
                this.UpdateObserver.Notified += OnUpdateObserverNotified;
            }
        }

        protected override void Terminate()
        {
            if (this.UpdateObserver != null)
            {
                this.UpdateObserver.Notified -= OnUpdateObserverNotified;
            }

            // The observer handler is detached before the parameters it works with are cleared.
            ClearParameterDictionary();

            // Drops the converters created in Initialize; Initialize creates fresh ones if the
            // panel is bound again.
            this.xPMDepthSlider.ValueTextboxConverter = null;
            this.xDepthSlider.ValueTextboxConverter = null;
            this.xRateHzSlider.ValueTextboxConverter = null;
            this.xRateTempoSlider.ValueTextboxConverter = null;
        }

        /// <summary>
        /// Applies one normalized value from storage to the controls. For example, a ShapeType
        /// value whose plain form is 0 checks the Sine button, while any other plain value, or a
        /// missing controller, checks Square.
        /// </summary>
        protected override void OnUpdateAudioEffectValue(int index, float valueNormalized)
        {
            switch ((ParamIndex)index)
            {
                case ParamIndex.ShapeType:
                    if (this.EffectController != null && this.EffectController.NormalizedParamToPlain((UInt64)index, valueNormalized) == (int)ShapeType.Sine)
                    {
                        this.xTypeBtnSine.IsChecked = true;
                    }
                    else
                    {
                        this.xTypeBtnSquare.IsChecked = true;
                    }
                    break;
                case ParamIndex.PMDepth:
                    // PM depth is set without a redraw because the graph has no PM curve.
                    this.PMDepthValue = valueNormalized;
                    break;
                case ParamIndex.AMDepth:
                    this.AMDepthValue = valueNormalized;
                    // The property callback does not redraw when the value already matches
                    // storage, so the graph is redrawn here explicitly.
                    RedrawGraph(index, valueNormalized);
                    break;
                case ParamIndex.TempoSyncSw:
                    // A plain 0 selects Hz mode; any other plain value, or a missing controller,
                    // selects tempo mode. Hidden rather than Collapsed keeps both sliders' layout
                    // space.
                    if (this.EffectController != null && this.EffectController.NormalizedParamToPlain((UInt64)index, valueNormalized) == 0)
                    {
                        this.xBtnHz.IsChecked = true;
                        this.xRateHzSlider.Visibility = Visibility.Visible;
                        this.xRateTempoSlider.Visibility = Visibility.Hidden;
                    }
                    else
                    {
                        this.xBtnTempo.IsChecked = true;
                        this.xRateHzSlider.Visibility = Visibility.Hidden;
                        this.xRateTempoSlider.Visibility = Visibility.Visible;
                    }
                    break;
                case ParamIndex.LFOFreq:
                    this.RateValue = valueNormalized;
                    RedrawGraph(index, valueNormalized);
                    break;
                case ParamIndex.SyncNote:
                    this.SyncNoteValue = valueNormalized;
                    // RedrawGraph ignores the value argument for SyncNote and reads the stored
                    // tick value instead.
                    RedrawGraph(index, 0);
                    break;
            }
        }

        /// <summary>
        /// Applies text typed into a slider's box once the box loses focus.
        /// </summary>
        private void OnLostFocusTextBox(object sender, RoutedEventArgs e)
        {
            if (!(sender is TextBox lostFocusTextBox))
            {
                return;
            }

            // Finds which of the four sliders owns the box; a box owned by none of them is
            // ignored.
            int paramIndex;
            if (this.xDepthSlider.LostFocusTextBoxEquals(lostFocusTextBox))
            {
                paramIndex = (int)ParamIndex.AMDepth;
            }
            else if (this.xPMDepthSlider.LostFocusTextBoxEquals(lostFocusTextBox))
            {
                paramIndex = (int)ParamIndex.PMDepth;
            }
            else if (this.xRateHzSlider.LostFocusTextBoxEquals(lostFocusTextBox))
            {
                paramIndex = (int)ParamIndex.LFOFreq;
            }
            else if (this.xRateTempoSlider.LostFocusTextBoxEquals(lostFocusTextBox))
            {
                paramIndex = (int)ParamIndex.SyncNote;
            } else
            {
                return;
            }


            var text = lostFocusTextBox.Text;
            // When LostFocusTextBox accepts the text, the parsed value is set on the matching
            // property, and that property's change handler commits it. Otherwise the box is
            // refilled from GetParameterString, so the rejected entry disappears.
            if (this.LostFocusTextBox(paramIndex, text, out var parsed))
            {
                switch ((ParamIndex)paramIndex)
                {
                    case ParamIndex.ShapeType:
                        break;
                    case ParamIndex.AMDepth:
                        this.AMDepthValue = parsed;
                        break;
                    case ParamIndex.PMDepth:
                        this.PMDepthValue = parsed;
                        break;
                    case ParamIndex.LFOFreq:
                        this.RateValue = parsed;
                        break;
                    case ParamIndex.TempoSyncSw:
                        break;
                    case ParamIndex.SyncNote:
                        this.SyncNoteValue = parsed;
                        break;
                }
            }
            else
            {
                lostFocusTextBox.Text = GetParameterString(paramIndex);
            }
        }

        /// <summary>
        /// Commits the shape chosen by a button: the sender decides Sine (0) or Square (1). When
        /// the stored plain value already matches, such as a check that only mirrors storage,
        /// nothing is committed.
        /// </summary>
        private void OnCheckedShapeTypeBtn(object sender, RoutedEventArgs e)
        {
            int plainValue;
            if (this.xTypeBtnSine.Equals(sender))
            {
                plainValue = (int)ShapeType.Sine;
            }
            else if (this.xTypeBtnSquare.Equals(sender))
            {
                plainValue = (int)ShapeType.Square;
            }
            else
            {
                return;
            }

            int paramIndex = (int)ParamIndex.ShapeType;
            if (this.GetVsmPlainValue(paramIndex) != plainValue)
            {
                CommitVsmValue(paramIndex, plainValue);
            }
        }

        /// <summary>
        /// Switches rate mode: Hz is plain 0 and shows the Hz slider, Tempo is plain 1 and shows
        /// the tempo slider. Visibility changes only together with a commit; when storage already
        /// matches, the visibility set by OnUpdateAudioEffectValue stays.
        /// </summary>
        private void OnCheckedBtnHzTempo(object sender, RoutedEventArgs e)
        {
            int plainValue;
            Visibility visibilityHz = Visibility.Hidden;
            Visibility visibilityTempo = Visibility.Hidden;
            if (this.xBtnHz.Equals(sender))
            {
                plainValue = 0;
                visibilityHz = Visibility.Visible;
                visibilityTempo = Visibility.Hidden;
            }
            else if (this.xBtnTempo.Equals(sender))
            {
                plainValue = 1;
                visibilityHz = Visibility.Hidden;
                visibilityTempo = Visibility.Visible;
            }
            else
            {
                return;
            }

            int paramIndex = (int)ParamIndex.TempoSyncSw;
            if (this.GetVsmPlainValue(paramIndex) != plainValue)
            {
                CommitVsmValue(paramIndex, plainValue);

                this.xRateHzSlider.Visibility = visibilityHz;
                this.xRateTempoSlider.Visibility = visibilityTempo;
            }
        }

        /// <summary>
        /// Pushes one parameter to the graph; indices other than LFOFreq, AMDepth and SyncNote
        /// leave the graph unchanged.
        /// </summary>
        private void RedrawGraph(int index, float value)
        {
            switch (index)
            {
                case (int)ParamIndex.LFOFreq:
                    // The graph takes the formatted value from StringValueFrom rather than the
                    // normalized one, and parses it with the invariant culture instead of the
                    // user's locale.
                    string strRateHzValue = this.StringValueFrom(value, index);
                    this.xTremoroGraph.GphRateHz = Double.Parse(strRateHzValue, System.Globalization.CultureInfo.InvariantCulture);
                    break;
                case (int)ParamIndex.AMDepth:
                    string strAMDepthValue = this.StringValueFrom(value, index);
                    this.xTremoroGraph.GphAMDepth = Double.Parse(strAMDepthValue, System.Globalization.CultureInfo.InvariantCulture);
                    break;
                case (int)ParamIndex.SyncNote:
                    // The value argument is not used here; the tick value comes from the stored
                    // SyncNote parameter.
                    this.xTremoroGraph.GphRateTempo = this.GetTickValue((int)ParamIndex.SyncNote);
                    break;
            }
        }

        /// <summary>
        /// Sends a preview AM depth to the effect block and redraws the graph. If the block rejects
        /// the value, the graph is left as it was. With no block, or no parameter name, the graph
        /// is still redrawn. Values are compared as float, so a change smaller than float precision
        /// counts as no change.
        /// </summary>
        private void AMDepthValuePreviewPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            var oldValue = (float)(double)e.OldValue;
            var newValue = (float)(double)e.NewValue;
            if (oldValue != newValue)
            {
                int index = (int)ParamIndex.AMDepth;
                if (this.EffectBlock != null)
                {
                    var paramName = this.GetParameterName(index);
                    if (paramName != null && !EffectBlock.SetParameterValue(this.EffectGuid, paramName, newValue))
                    {
                        return;
                    }
                }
                RedrawGraph(index, newValue);
            }
        }

        /// <summary>
        /// Commits the AM depth only when it differs from the stored normalized value; this keeps
        /// values loaded from storage from being written back.
        /// </summary>
        private void AMDepthValuePropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            var vsmNormalizedValue = (float)(double)e.NewValue;
            int index = (int)ParamIndex.AMDepth;
            if (this.GetVsmNormalizedValue(index) != vsmNormalizedValue)
            {
                this.CommitVsmValue(index, vsmNormalizedValue);
                RedrawGraph(index, vsmNormalizedValue);
            }
        }

        /// <summary>
        /// Unlike the other previews, the block's result is not checked and nothing is redrawn.
        /// </summary>
        private void PMDepthValuePreviewPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            var oldValue = (float)(double)e.OldValue;
            var newValue = (float)(double)e.NewValue;
            if (oldValue != newValue)
            {
                int index = (int)ParamIndex.PMDepth;
                if(this.EffectBlock != null)
                {
                    var paramName = this.GetParameterName(index);
                    if(paramName != null)
                    {
                        EffectBlock.SetParameterValue(this.EffectGuid, paramName, newValue);
                    }
                }
            }
        }

        /// <summary>
        /// Same commit-on-difference rule as AM depth, without a redraw.
        /// </summary>
        private void PMDepthValuePropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            var vsmNormalizedValue = (float)(double)e.NewValue;
            int index = (int)ParamIndex.PMDepth;
            if (this.GetVsmNormalizedValue(index) != vsmNormalizedValue)
            {
                this.CommitVsmValue(index, vsmNormalizedValue);
            }
        }

        /// <summary>
        /// Same flow as the AM preview, applied to the LFO frequency.
        /// </summary>
        private void RateValuePreviewPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            var oldValue = (float)(double)e.OldValue;
            var newValue = (float)(double)e.NewValue;
            if (oldValue != newValue)
            {
                int index = (int)ParamIndex.LFOFreq;
                if (this.EffectBlock != null)
                {
                    string paramName = this.GetParameterName(index);
                    if (paramName != null && !EffectBlock.SetParameterValue(this.EffectGuid, paramName, newValue))
                    {
                        return;
                    }
                }
                RedrawGraph(index, newValue);
            }
        }

        private void RateValuePropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            var vsmNormalizedValue = (float)(double)e.NewValue;
            int index = (int)ParamIndex.LFOFreq;
            if (this.GetVsmNormalizedValue(index) != vsmNormalizedValue)
            {
                this.CommitVsmValue(index, vsmNormalizedValue);
                RedrawGraph(index, vsmNormalizedValue);
               
            }
        }

        /// <summary>
        /// The graph's tempo rate comes from GetTickValue for the previewed value rather than the
        /// stored one, because this value has not been committed.
        /// </summary>
        private void SyncNoteValuePreviewPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            var oldValue = (float)(double)e.OldValue;
            var newValue = (float)(double)e.NewValue;
            if (oldValue != newValue)
            {
                int index = (int)ParamIndex.SyncNote;
                if (this.EffectBlock != null)
                {
                    string paramName = this.GetParameterName(index);
                    if (paramName != null && !EffectBlock.SetParameterValue(this.EffectGuid, paramName, newValue))
                    {
                        return;
                    }
                }
                this.xTremoroGraph.GphRateTempo = this.GetTickValue(index, newValue);
            }
        }

        /// <summary>
        /// After the commit, the redraw reads the tick value of the newly stored note.
        /// </summary>
        private void SyncNoteValuePropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            var vsmNormalizedValue = (float)(double)e.NewValue;
            int index = (int)ParamIndex.SyncNote;
            if (this.GetVsmNormalizedValue(index) != vsmNormalizedValue)
            {
                this.CommitVsmValue(index, vsmNormalizedValue);
                RedrawGraph(index, 0);
            }
        }

        /// <summary>
        /// Passes only real changes of the preset index on to PresetSelectedIndexDidChange.
        /// </summary>
        private void PresetSelectedIndexPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            var oldValue = (int)e.OldValue;
            var newValue = (int)e.NewValue;

            if (oldValue != newValue)
            {
                this.PresetSelectedIndexDidChange(newValue);
            }
        }
    }
}
