/*
 * Hosts the controls for a two-channel delay effect: nine sliders, two mode button pairs and a
 * graph, all kept in step with a stored effect through members inherited from EffectBase. Stored
 * values come in through OnUpdateAudioEffectValue. Initialize calls it once per parameter, and
 * UpdateObserver notifications call it afterwards. It writes the bound *Value properties, picks
 * the mode buttons and redraws the graph. Each slider parameter has two properties. The
 * *ValuePreview callback sends the value live to EffectBlock and redraws. The *Value callback
 * commits through CommitVsmValue only when the value differs from GetVsmNormalizedValue, so values
 * just read from the store are never written back. Initialize must run before the panel is used,
 * and Terminate undoes its subscription, dictionary and converters.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Ralleria.VOCALOID.VEM;
using Ralleria.VOCALOID.VSM;
using Ralleria.SYVENIX.AudioEffect;

namespace Ralleria.VOCALOID.AudioEffect
{
    public partial class Delay : EffectBase
    {
        #region Constants

        /// <summary>
        /// Parameter numbers used both as dictionary keys and as controller indices. Each member is
        /// one plain index, not a set of bits to test: the shifts add up to 0, 1, 2, 3, 4, 8, 9,
        /// 16, 17, 18 and 19.
        /// </summary>
        [Flags]
        public enum ParamIndex
        {
            LchDelay1 = 0,
            LchFeedbackLevel = (1 << 0),
            RchDelay1 = (1 << 1),
            /// <summary>
            /// Works out to 1 + 2 = 3. In the same way DryWet is 9, TempoSyncSw 17, LchSyncNote 18
            /// and RchSyncNote 19, so no member has the values 5 to 7 or 10 to 15.
            /// </summary>
            RchFeedbackLevel = (1 << 0) + (1 << 1),
            HighDamp = (1 << 2),
            Spatial = (1 << 3),
            DryWet = (1 << 3) + (1 << 0),
            SelectMode = (1 << 4),
            TempoSyncSw = (1 << 4) + (1 << 0),
            LchSyncNote = (1 << 4) + (1 << 1),
            RchSyncNote = (1 << 4) + (1 << 1) + (1 << 0),
        }

        #endregion // Constants

        /// <summary>
        /// The kind of effect this panel edits; EffectType reports it and EffectGuid is derived
        /// from it.
        /// </summary>
        private const WEffectController.Type effectType = WEffectController.Type.DELAY;
        /// <summary>
        /// Looked up once per instance. Every preview callback passes it to
        /// EffectBlock.SetParameterValue through EffectGuid, so the block can tell which effect the
        /// named parameter belongs to.
        /// </summary>
        private readonly string effectGuid = WEffectController.GetGuid(effectType);
        /// <summary>
        /// Mode buttons in plain-value order. A button's position in this list is the SelectMode
        /// value it stands for, in both directions: OnUpdateAudioEffectValue indexes the list with
        /// the stored value, and OnCheckedStereoCrossBtn commits the position of the button that
        /// was checked.
        /// </summary>
        private readonly List<PushRadioButton> modeButton = new List<PushRadioButton>();

        #region properties

        /// <summary>
        /// Fixed per class, so every Delay instance reports the same effect kind.
        /// </summary>
        public override WEffectController.Type EffectType { get { return effectType; } }
        public override string EffectGuid { get { return effectGuid; } }

        // binding
        public double LchDelay1ValuePreview {
            get { return (double)GetValue(LchDelay1ValuePreviewProperty); }
            set { SetValue(LchDelay1ValuePreviewProperty, value);}
        }
        /// <summary>
        /// Preview tier for the left delay time. Its callback sends each new value straight to
        /// EffectBlock and redraws the graph, but does not commit it to the stored effect. The 0.0
        /// default means a fresh instance fires no callback until a different value arrives.
        /// </summary>
        public static readonly DependencyProperty LchDelay1ValuePreviewProperty =
                DependencyProperty.Register("LchDelay1ValuePreview", typeof(double), typeof(Delay), new PropertyMetadata(0.0, (DependencyObject d, DependencyPropertyChangedEventArgs e) => { (d as Delay)?.LchDelay1ValuePreviewPropertyChanged(e); }));

        // binding
        public double LchDelay1Value {
            get { return (double)GetValue(LchDelay1ValueProperty); }
            set { SetValue(LchDelay1ValueProperty, value); }
        }
        /// <summary>
        /// Commit tier for the left delay time. A change here is stored through CommitVsmValue
        /// unless it equals the stored normalized value. That is the case when
        /// OnUpdateAudioEffectValue writes a value it has just read, so stored updates do not loop
        /// back.
        /// </summary>
        public static readonly DependencyProperty LchDelay1ValueProperty =
                DependencyProperty.Register("LchDelay1Value", typeof(double), typeof(Delay), new PropertyMetadata(0.0, (DependencyObject d, DependencyPropertyChangedEventArgs e) => { (d as Delay)?.LchDelay1ValuePropertyChanged(e); }));

        // binding
        public double LchSyncNoteValuePreview {
            get { return (double)GetValue(LchSyncNoteValuePreviewProperty); }
            set { SetValue(LchSyncNoteValuePreviewProperty, value); }
        }
        /// <summary>
        /// Preview for the left sync note. Its callback updates the graph through the two-argument
        /// GetTickValue because RedrawGraph's sync-note case reads GetTickValue(index) and ignores
        /// the value passed to it.
        /// </summary>
        public static readonly DependencyProperty LchSyncNoteValuePreviewProperty =
                DependencyProperty.Register("LchSyncNoteValuePreview", typeof(double), typeof(Delay), new PropertyMetadata(0.0, (DependencyObject d, DependencyPropertyChangedEventArgs e) => { (d as Delay)?.LchSyncNoteValuePreviewPropertyChanged(e); }));

        // binding
        public double LchSyncNoteValue {
            get { return (double)GetValue(LchSyncNoteValueProperty); }
            set {
                SetValue(LchSyncNoteValueProperty, value);
            }
        }
        /// <summary>
        /// Commit tier for the left sync note, fed from the tempo slider's binding, from
        /// OnUpdateAudioEffectValue and from a typed entry accepted in OnLostFocusTextBox.
        /// </summary>
        public static readonly DependencyProperty LchSyncNoteValueProperty =
                DependencyProperty.Register("LchSyncNoteValue", typeof(double), typeof(Delay), new PropertyMetadata(0.0, (DependencyObject d, DependencyPropertyChangedEventArgs e) => { (d as Delay)?.LchSyncNoteValuePropertyChanged(e); }));

        // binding
        public double RchDelay1ValuePreview {
            get { return (double)GetValue(RchDelay1ValuePreviewProperty); }
            set { SetValue(RchDelay1ValuePreviewProperty, value); }
        }
        /// <summary>
        /// Preview for the right delay time. Its callback uses the same push-then-redraw path as
        /// the left channel.
        /// </summary>
        public static readonly DependencyProperty RchDelay1ValuePreviewProperty =
                DependencyProperty.Register("RchDelay1ValuePreview", typeof(double), typeof(Delay), new PropertyMetadata(0.0, (DependencyObject d, DependencyPropertyChangedEventArgs e) => { (d as Delay)?.RchDelay1ValuePreviewPropertyChanged(e); }));

        // binding
        public double RchDelay1Value {
            get { return (double)GetValue(RchDelay1ValueProperty); }
            set { SetValue(RchDelay1ValueProperty, value); }
        }
        /// <summary>
        /// Commit tier for the right delay time. Its slider is one of the three whose text
        /// SelectMode blanks when the mode is not 0.
        /// </summary>
        public static readonly DependencyProperty RchDelay1ValueProperty =
                DependencyProperty.Register("RchDelay1Value", typeof(double), typeof(Delay), new PropertyMetadata(0.0, (DependencyObject d, DependencyPropertyChangedEventArgs e) => { (d as Delay)?.RchDelay1ValuePropertyChanged(e); }));

        // binding
        public double RchSyncNoteValuePreview {
            get { return (double)GetValue(RchSyncNoteValuePreviewProperty); }
            set { SetValue(RchSyncNoteValuePreviewProperty, value); }
        }
        /// <summary>
        /// Preview for the right sync note. Like the left one, it draws with the new value passed
        /// to GetTickValue rather than the stored one.
        /// </summary>
        public static readonly DependencyProperty RchSyncNoteValuePreviewProperty =
                DependencyProperty.Register("RchSyncNoteValuePreview", typeof(double), typeof(Delay), new PropertyMetadata(0.0, (DependencyObject d, DependencyPropertyChangedEventArgs e) => { (d as Delay)?.RchSyncNoteValuePreviewPropertyChanged(e); }));

        // binding
        public double RchSyncNoteValue {
            get { return (double)GetValue(RchSyncNoteValueProperty); }
            set {
                SetValue(RchSyncNoteValueProperty, value);
            }
        }
        /// <summary>
        /// Commit tier for the right sync note. Its slider is shown only in tempo mode (TempoSyncSw
        /// not 0).
        /// </summary>
        public static readonly DependencyProperty RchSyncNoteValueProperty =
                DependencyProperty.Register("RchSyncNoteValue", typeof(double), typeof(Delay), new PropertyMetadata(0.0, (DependencyObject d, DependencyPropertyChangedEventArgs e) => { (d as Delay)?.RchSyncNoteValuePropertyChanged(e); }));

        // binding
        public double LchFeedbackLevelValuePreview {
            get { return (double)GetValue(LchFeedbackLevelValuePreviewProperty); }
            set { SetValue(LchFeedbackLevelValuePreviewProperty, value); }
        }
        /// <summary>
        /// Preview for the left feedback level. Its callback pushes the value to EffectBlock, then
        /// redraws GphFeedbackL.
        /// </summary>
        public static readonly DependencyProperty LchFeedbackLevelValuePreviewProperty =
                DependencyProperty.Register("LchFeedbackLevelValuePreview", typeof(double), typeof(Delay), new PropertyMetadata(0.0, (DependencyObject d, DependencyPropertyChangedEventArgs e) => { (d as Delay)?.LchFeedbackLevelValuePreviewPropertyChanged(e); }));

        // binding
        public double LchFeedbackLevelValue {
            get { return (double)GetValue(LchFeedbackLevelValueProperty); }
            set { SetValue(LchFeedbackLevelValueProperty, value); }
        }
        /// <summary>
        /// Commit tier for the left feedback level, stored as a normalized value.
        /// </summary>
        public static readonly DependencyProperty LchFeedbackLevelValueProperty =
                DependencyProperty.Register("LchFeedbackLevelValue", typeof(double), typeof(Delay), new PropertyMetadata(0.0, (DependencyObject d, DependencyPropertyChangedEventArgs e) => { (d as Delay)?.LchFeedbackLevelValuePropertyChanged(e); }));

        // binding
        public double RchFeedbackLevelValuePreview {
            get { return (double)GetValue(RchFeedbackLevelValuePreviewProperty); }
            set { SetValue(RchFeedbackLevelValuePreviewProperty, value); }
        }
        /// <summary>
        /// Preview for the right feedback level. The graph is redrawn only if EffectBlock accepts
        /// the value, or if there is no block or name to send it to.
        /// </summary>
        public static readonly DependencyProperty RchFeedbackLevelValuePreviewProperty =
                DependencyProperty.Register("RchFeedbackLevelValuePreview", typeof(double), typeof(Delay), new PropertyMetadata(0.0, (DependencyObject d, DependencyPropertyChangedEventArgs e) => { (d as Delay)?.RchFeedbackLevelValuePreviewPropertyChanged(e); }));

        // binding
        public double RchFeedbackLevelValue {
            get { return (double)GetValue(RchFeedbackLevelValueProperty); }
            set { SetValue(RchFeedbackLevelValueProperty, value); }
        }
        /// <summary>
        /// Commit tier for the right feedback level. Its slider text is blanked by SelectMode like
        /// the other right-channel sliders.
        /// </summary>
        public static readonly DependencyProperty RchFeedbackLevelValueProperty =
                DependencyProperty.Register("RchFeedbackLevelValue", typeof(double), typeof(Delay), new PropertyMetadata(0.0, (DependencyObject d, DependencyPropertyChangedEventArgs e) => { (d as Delay)?.RchFeedbackLevelValuePropertyChanged(e); }));

        // binding
        public double HighDampValuePreview {
            get { return (double)GetValue(HighDampValuePreviewProperty); }
            set { SetValue(HighDampValuePreviewProperty, value); }
        }
        /// <summary>
        /// Preview for HighDamp. It differs from the others: its callback only sends the value to
        /// EffectBlock and never redraws, because the graph has no HighDamp element.
        /// </summary>
        public static readonly DependencyProperty HighDampValuePreviewProperty =
                DependencyProperty.Register("HighDampValuePreview", typeof(double), typeof(Delay), new PropertyMetadata(0.0, (DependencyObject d, DependencyPropertyChangedEventArgs e) => { (d as Delay)?.HighDampValuePreviewPropertyChanged(e); }));

        // binding
        public double HighDampValue {
            get { return (double)GetValue(HighDampValueProperty); }
            set { SetValue(HighDampValueProperty, value); }
        }
        /// <summary>
        /// Commit tier for HighDamp. Its callback stores the value and does nothing else.
        /// </summary>
        public static readonly DependencyProperty HighDampValueProperty =
                DependencyProperty.Register("HighDampValue", typeof(double), typeof(Delay), new PropertyMetadata(0.0, (DependencyObject d, DependencyPropertyChangedEventArgs e) => { (d as Delay)?.HighDampValuePropertyChanged(e); }));

        // binding
        public double SpatialValuePreview {
            get { return (double)GetValue(SpatialValuePreviewProperty); }
            set { SetValue(SpatialValuePreviewProperty, value); }
        }
        /// <summary>
        /// Preview for Spatial. The graph shows it as GphSpatial after conversion to real units.
        /// </summary>
        public static readonly DependencyProperty SpatialValuePreviewProperty =
                DependencyProperty.Register("SpatialValuePreview", typeof(double), typeof(Delay), new PropertyMetadata(0.0, (DependencyObject d, DependencyPropertyChangedEventArgs e) => { (d as Delay)?.SpatialValuePreviewPropertyChanged(e); }));

        // binding
        public double SpatialValue {
            get { return (double)GetValue(SpatialValueProperty); }
            set { SetValue(SpatialValueProperty, value); }
        }
        /// <summary>
        /// Commit tier for Spatial.
        /// </summary>
        public static readonly DependencyProperty SpatialValueProperty =
                DependencyProperty.Register("SpatialValue", typeof(double), typeof(Delay), new PropertyMetadata(0.0, (DependencyObject d, DependencyPropertyChangedEventArgs e) => { (d as Delay)?.SpatialValuePropertyChanged(e); }));

        // binding
        public double DryWetValuePreview {
            get { return (double)GetValue(DryWetValuePreviewProperty); }
            set { SetValue(DryWetValuePreviewProperty, value); }
        }
        /// <summary>
        /// Preview for DryWet. Its callback redraws GphDryWet once EffectBlock has taken the value.
        /// </summary>
        public static readonly DependencyProperty DryWetValuePreviewProperty =
                DependencyProperty.Register("DryWetValuePreview", typeof(double), typeof(Delay), new PropertyMetadata(0.0, (DependencyObject d, DependencyPropertyChangedEventArgs e) => { (d as Delay)?.DryWetValuePreviewPropertyChanged(e); }));

        // binding
        public double DryWetValue {
            get { return (double)GetValue(DryWetValueProperty); }
            set { SetValue(DryWetValueProperty, value); }
        }
        /// <summary>
        /// Commit tier for DryWet. This is the last of the nine slider parameters; SelectMode and
        /// TempoSyncSw are driven by buttons instead.
        /// </summary>
        public static readonly DependencyProperty DryWetValueProperty =
                DependencyProperty.Register("DryWetValue", typeof(double), typeof(Delay), new PropertyMetadata(0.0, (DependencyObject d, DependencyPropertyChangedEventArgs e) => { (d as Delay)?.DryWetValuePropertyChanged(e); }));

        /// <summary>
        /// Preset choice, with -1 as the default. Any real index, such as 0, is therefore a change
        /// that reaches PresetSelectedIndexDidChange.
        /// </summary>
        public static readonly DependencyProperty PresetSelectedIndexProperty =
                DependencyProperty.Register("PresetSelectedIndex", typeof(int), typeof(Delay), new PropertyMetadata(-1, (DependencyObject d, DependencyPropertyChangedEventArgs e) => { (d as Delay)?.PresetSelectedIndexPropertyChanged(e); }));
        #endregion

        public Delay()
        {
            // Creates the named controls from the markup. Every x-prefixed field used below is
            // null until this has run.
            InitializeComponent();

            // Add order fixes the plain values: xStereoBtn is SelectMode 0 and xCrossBtn is
            // SelectMode 1.
            modeButton.Add(xStereoBtn);
            modeButton.Add(xCrossBtn);


            // All nine slider text boxes share one handler. It tells them apart by asking each
            // slider whether the box is its own.
            xSpatialSlider.ValueTextBoxLostFocus += OnLostFocusTextBox;
            xHighDampSlider.ValueTextBoxLostFocus += OnLostFocusTextBox;
            xDryWetSlider.ValueTextBoxLostFocus += OnLostFocusTextBox;
            xDelayTimeLeftTimeSlider.ValueTextBoxLostFocus += OnLostFocusTextBox;
            xDelayTimeLeftTempoSlider.ValueTextBoxLostFocus += OnLostFocusTextBox;
            xDelayTimeRightTimeSlider.ValueTextBoxLostFocus += OnLostFocusTextBox;
            xDelayTimeRightTempoSlider.ValueTextBoxLostFocus += OnLostFocusTextBox;
            xFeedbackLeftSlider.ValueTextBoxLostFocus += OnLostFocusTextBox;
            xFeedbackRightSlider.ValueTextBoxLostFocus += OnLostFocusTextBox;
        }

        #region methods

        /// <summary>
        /// Binds the panel to a stored effect and loads its current state. The steps run in this
        /// order: hand over the references, run the parameterless Initialize, register every
        /// parameter index, give each slider a converter and default, pull in every stored value,
        /// and only then listen for updates. Notifications are therefore handled only after the
        /// initial values are in place.
        /// </summary>
        public override void Initialize(WIVSMAudioEffect vsmEffect)
        {
            // These three are assigned first so they are already set when this.Initialize() runs
            // on the next line.
            this.AudioEffect = vsmEffect;

            this.Expander = xDelayExpander;
            this.PresetComboBox = xPresetPullDown;

            this.Initialize();

            // One entry per ParamIndex member, eleven in all. They are registered before any
            // stored value is read below.
            AddParameterDictionary((int)ParamIndex.LchDelay1);
            AddParameterDictionary((int)ParamIndex.LchFeedbackLevel);
            AddParameterDictionary((int)ParamIndex.RchDelay1);
            AddParameterDictionary((int)ParamIndex.RchFeedbackLevel);
            AddParameterDictionary((int)ParamIndex.HighDamp);
            AddParameterDictionary((int)ParamIndex.Spatial);
            AddParameterDictionary((int)ParamIndex.DryWet);
            AddParameterDictionary((int)ParamIndex.SelectMode);
            AddParameterDictionary((int)ParamIndex.TempoSyncSw);
            AddParameterDictionary((int)ParamIndex.LchSyncNote);
            AddParameterDictionary((int)ParamIndex.RchSyncNote);

            // Each slider gets a converter tied to its own parameter index. Its
            // ControlDefaultValue comes from the controller's normalized default only when a
            // controller exists; otherwise the slider keeps the default it already had.
            xSpatialSlider.ValueTextboxConverter = new EffectParameterValueConverter(this, (int)ParamIndex.Spatial);
            if (EffectController != null)
            {
                xSpatialSlider.ControlDefaultValue = EffectController.DefaultParamNormalized((ulong)ParamIndex.Spatial);
            }

            // HighDamp gets a converter and default like the others, even though it has no graph
            // element.
            xHighDampSlider.ValueTextboxConverter = new EffectParameterValueConverter(this, (int)ParamIndex.HighDamp);
            if (EffectController != null)
            {
                xHighDampSlider.ControlDefaultValue = EffectController.DefaultParamNormalized((ulong)ParamIndex.HighDamp);
            }

            xDryWetSlider.ValueTextboxConverter = new EffectParameterValueConverter(this, (int)ParamIndex.DryWet);
            if (EffectController != null)
            {
                xDryWetSlider.ControlDefaultValue = EffectController.DefaultParamNormalized((ulong)ParamIndex.DryWet);
            }

            // Each channel's time slider and tempo slider get separate converters (LchDelay1 and
            // LchSyncNote here), because TempoSyncSw shows only one slider of each pair at a time.
            xDelayTimeLeftTimeSlider.ValueTextboxConverter = new EffectParameterValueConverter(this, (int)ParamIndex.LchDelay1);
            if (EffectController != null)
            {
                xDelayTimeLeftTimeSlider.ControlDefaultValue = EffectController.DefaultParamNormalized((ulong)ParamIndex.LchDelay1);
            }

            xDelayTimeLeftTempoSlider.ValueTextboxConverter = new EffectParameterValueConverter(this, (int)ParamIndex.LchSyncNote);
            if (EffectController != null)
            {
                xDelayTimeLeftTempoSlider.ControlDefaultValue = EffectController.DefaultParamNormalized((ulong)ParamIndex.LchSyncNote);
            }

            // Right delay time: its converter is one that SelectMode later stops when the mode is
            // not 0.
            xDelayTimeRightTimeSlider.ValueTextboxConverter = new EffectParameterValueConverter(this, (int)ParamIndex.RchDelay1);
            if (EffectController != null)
            {
                xDelayTimeRightTimeSlider.ControlDefaultValue = EffectController.DefaultParamNormalized((ulong)ParamIndex.RchDelay1);
            }

            // Right sync note: its converter is also stopped by a nonzero SelectMode.
            xDelayTimeRightTempoSlider.ValueTextboxConverter = new EffectParameterValueConverter(this, (int)ParamIndex.RchSyncNote);
            if (EffectController != null)
            {
                xDelayTimeRightTempoSlider.ControlDefaultValue = EffectController.DefaultParamNormalized((ulong)ParamIndex.RchSyncNote);
            }

            xFeedbackLeftSlider.ValueTextboxConverter = new EffectParameterValueConverter(this, (int)ParamIndex.LchFeedbackLevel);
            if (EffectController != null)
            {
                xFeedbackLeftSlider.ControlDefaultValue = EffectController.DefaultParamNormalized((ulong)ParamIndex.LchFeedbackLevel);
            }

            // Right feedback: this is the third converter that SelectMode switches.
            xFeedbackRightSlider.ValueTextboxConverter = new EffectParameterValueConverter(this, (int)ParamIndex.RchFeedbackLevel);
            if (EffectController != null)
            {
                xFeedbackRightSlider.ControlDefaultValue = EffectController.DefaultParamNormalized((ulong)ParamIndex.RchFeedbackLevel);
            }

            // Enum.GetValues yields the indices in ascending order: 0, 1, 2, 3, 4, 8, 9, 16, 17,
            // 18, 19. The right-channel values (2, 3) are therefore loaded before SelectMode (16)
            // reads their parameter text, and TempoSyncSw (17) sets slider visibility before the
            // sync notes (18, 19) arrive.
            foreach (int index in Enum.GetValues(typeof(ParamIndex)))
            {
                // Stored values take the same path as later updates. Each *Value property then
                // holds exactly the stored value, so its callback finds no difference and commits
                // nothing.
                OnUpdateAudioEffectValue(index, GetVsmNormalizedValue(index));
            }

            // Without an observer, the panel shows the values loaded above but gets no later
            // updates.
            if (UpdateObserver != null)
            {
                UpdateObserver.Notified += OnUpdateObserverNotified;
            }
        }

        /// <summary>
        /// Undoes Initialize. Unsubscribing comes first so no notification can write to controls
        /// while the dictionary and converters are being cleared.
        /// </summary>
        protected override void Terminate()
        {
            if (UpdateObserver != null)
            {
                UpdateObserver.Notified -= OnUpdateObserverNotified;
            }

            // Drops the parameter entries registered in Initialize. A later Initialize registers
            // them again.
            ClearParameterDictionary();

            // Each slider's converter is released. The SelectMode code paths test for a null
            // converter, so they still run on a slider that has none.
            xSpatialSlider.ValueTextboxConverter = null;
            xHighDampSlider.ValueTextboxConverter = null;
            xDryWetSlider.ValueTextboxConverter = null;
            xDelayTimeLeftTimeSlider.ValueTextboxConverter = null;
            xDelayTimeLeftTempoSlider.ValueTextboxConverter = null;
            xDelayTimeRightTimeSlider.ValueTextboxConverter = null;
            xDelayTimeRightTempoSlider.ValueTextboxConverter = null;
            xFeedbackLeftSlider.ValueTextboxConverter = null;
            xFeedbackRightSlider.ValueTextboxConverter = null;
        }

        /// <summary>
        /// Applies one stored normalized value to the controls. Slider parameters set their *Value
        /// property and then redraw. SelectMode and TempoSyncSw are turned into plain integers by
        /// EffectController and pick a button. An index with no matching case, such as 5, changes
        /// nothing.
        /// </summary>
        protected override void OnUpdateAudioEffectValue(int index, float valueNormalized)
        {
            ParamIndex paramIndex = (ParamIndex)index;
            switch (paramIndex)
            {
                case ParamIndex.LchDelay1:
                    LchDelay1Value = valueNormalized;
                    // The redraw is called here as well because the property callback skips its
                    // own redraw when the value equals the stored one, which is the normal case on
                    // this path. WPF also raises no callback when the property already held this
                    // value.
                    RedrawGraph(index, valueNormalized);
                    break;

                case ParamIndex.LchFeedbackLevel:
                    LchFeedbackLevelValue = valueNormalized;
                    RedrawGraph(index, valueNormalized);
                    break;

                case ParamIndex.RchDelay1:
                    RchDelay1Value = valueNormalized;
                    RedrawGraph(index, valueNormalized);
                    break;

                case ParamIndex.RchFeedbackLevel:
                    RchFeedbackLevelValue = valueNormalized;
                    RedrawGraph(index, valueNormalized);
                    break;

                // HighDamp has no graph element, so only the property is set.
                case ParamIndex.HighDamp:
                    HighDampValue = valueNormalized;
                    break;

                case ParamIndex.Spatial:
                    SpatialValue = valueNormalized;
                    RedrawGraph(index, valueNormalized);
                    break;

                case ParamIndex.DryWet:
                    DryWetValue = valueNormalized;
                    RedrawGraph(index, valueNormalized);
                    break;

                // Without a controller the plain mode cannot be worked out, so the buttons and
                // right-channel sliders are left as they are.
                case ParamIndex.SelectMode:
                    if (EffectController != null)
                    {
                        // The plain value indexes modeButton directly: 0 checks xStereoBtn and 1
                        // checks xCrossBtn. The Checked handler that this may raise finds the
                        // value already stored through its GetVsmPlainValue test and commits
                        // nothing.
                        int value = EffectController.NormalizedParamToPlain((ulong)index, valueNormalized);
                        ((ToggleButton)modeButton[value]).IsChecked = true;

                        // A nonzero mode, for example 1, sets StopConvert on the three
                        // right-channel converters and blanks their forced text. Mode 0 clears
                        // StopConvert and shows GetParameterString for each. The left-channel
                        // sliders are never touched.
                        bool stopConvert = (value != 0);
                        var converter = xDelayTimeRightTimeSlider.ValueTextboxConverter as EffectParameterValueConverter;
                        if (converter != null)
                        {
                            converter.StopConvert = stopConvert;
                        }
                        // The forced text is rewritten only when the slider already has one. A
                        // slider whose ForceText is null is left that way on this path.
                        if (xDelayTimeRightTimeSlider.ForceText != null)
                        {
                            xDelayTimeRightTimeSlider.ForceText = stopConvert ? string.Empty : GetParameterString((int)ParamIndex.RchDelay1);
                        }

                        converter = xDelayTimeRightTempoSlider.ValueTextboxConverter as EffectParameterValueConverter;
                        if (converter != null)
                        {
                            converter.StopConvert = stopConvert;
                        }
                        if (xDelayTimeRightTempoSlider.ForceText != null)
                        {
                            xDelayTimeRightTempoSlider.ForceText = stopConvert ? string.Empty : GetParameterString((int)ParamIndex.RchSyncNote);
                        }

                        converter = xFeedbackRightSlider.ValueTextboxConverter as EffectParameterValueConverter;
                        if (converter != null)
                        {
                            converter.StopConvert = stopConvert;
                        }
                        if (xFeedbackRightSlider.ForceText != null)
                        {
                            xFeedbackRightSlider.ForceText = stopConvert ? string.Empty : GetParameterString((int)ParamIndex.RchFeedbackLevel);
                        }
                    }
                    break;

                case ParamIndex.TempoSyncSw:
                    // A plain value of 0 means time mode: xBtnTime is checked and the time sliders
                    // are shown. Any other plain value, and also the case with no
                    // EffectController, goes to the tempo branch.
                    if ((EffectController != null) && (EffectController.NormalizedParamToPlain((ulong)index, valueNormalized) == 0))
                    {
                        ((ToggleButton)xBtnTime).IsChecked = true;
                        // Hidden, unlike Collapsed, keeps each slider's layout space, so switching
                        // modes only changes which pair can be seen.
                        xDelayTimeLeftTimeSlider.Visibility = Visibility.Visible;
                        xDelayTimeRightTimeSlider.Visibility = Visibility.Visible;
                        xDelayTimeLeftTempoSlider.Visibility = Visibility.Hidden;
                        xDelayTimeRightTempoSlider.Visibility = Visibility.Hidden;
                    }
                    else
                    {
                        ((ToggleButton)xBtnTempo).IsChecked = true;
                        xDelayTimeLeftTimeSlider.Visibility = Visibility.Hidden;
                        xDelayTimeRightTimeSlider.Visibility = Visibility.Hidden;
                        xDelayTimeLeftTempoSlider.Visibility = Visibility.Visible;
                        xDelayTimeRightTempoSlider.Visibility = Visibility.Visible;
                    }
                    break;

                case ParamIndex.LchSyncNote:
                    // The sync-note redraw reads its graph value through GetTickValue(index), so
                    // it reflects the stored value rather than valueNormalized itself.
                    LchSyncNoteValue = valueNormalized;
                    RedrawGraph(index, valueNormalized);
                    break;

                case ParamIndex.RchSyncNote:
                    RchSyncNoteValue = valueNormalized;
                    RedrawGraph(index, valueNormalized);
                    break;
            }
        }

        /// <summary>
        /// Reacts to a slider text box losing focus. The box is matched to its slider to find the
        /// parameter index. LostFocusTextBox then turns the text into a normalized value, which is
        /// written to that slider's *Value property so the property callback commits it. Rejected
        /// text is replaced by the current parameter text.
        /// </summary>
        private void OnLostFocusTextBox(object sender, RoutedEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            // Only TextBox senders are handled; anything else returns at once.
            if (textBox == null)
            {
                return;
            }

            int lostFocusIndex;
            // Each slider owns one text box, so the order of these tests does not change the
            // result.
            if (xSpatialSlider.LostFocusTextBoxEquals(textBox))
            {
                lostFocusIndex = (int)ParamIndex.Spatial;
            }
            else if (xDelayTimeLeftTimeSlider.LostFocusTextBoxEquals(textBox))
            {
                lostFocusIndex = (int)ParamIndex.LchDelay1;
            }
            else if (xDelayTimeLeftTempoSlider.LostFocusTextBoxEquals(textBox))
            {
                lostFocusIndex = (int)ParamIndex.LchSyncNote;
            }
            else if (xDelayTimeRightTimeSlider.LostFocusTextBoxEquals(textBox))
            {
                lostFocusIndex = (int)ParamIndex.RchDelay1;
            }
            else if (xDelayTimeRightTempoSlider.LostFocusTextBoxEquals(textBox))
            {
                lostFocusIndex = (int)ParamIndex.RchSyncNote;
            }
            else if (xFeedbackLeftSlider.LostFocusTextBoxEquals(textBox))
            {
                lostFocusIndex = (int)ParamIndex.LchFeedbackLevel;
            }
            else if (xFeedbackRightSlider.LostFocusTextBoxEquals(textBox))
            {
                lostFocusIndex = (int)ParamIndex.RchFeedbackLevel;
            }
            else if (xHighDampSlider.LostFocusTextBoxEquals(textBox))
            {
                lostFocusIndex = (int)ParamIndex.HighDamp;
            }
            else if (xDryWetSlider.LostFocusTextBoxEquals(textBox))
            {
                lostFocusIndex = (int)ParamIndex.DryWet;
            }
            else
            {
                // A text box that belongs to none of the nine sliders is left untouched.
                return;
            }

            string text = textBox.Text;
            float value;
            // The value from LostFocusTextBox is used only when the call returns true. On false it
            // is ignored and the text is reset below.
            if (LostFocusTextBox(lostFocusIndex, text, out value))
            {
                // Setting the property raises its callback only if the value changed. The callback
                // then commits only if the value also differs from the stored one, so typing in
                // the current value stores nothing.
                switch ((ParamIndex)lostFocusIndex)
                {
                    case ParamIndex.Spatial:
                        SpatialValue = value;
                        break;

                    case ParamIndex.LchDelay1:
                        LchDelay1Value = value;
                        break;

                    case ParamIndex.LchSyncNote:
                        LchSyncNoteValue = value;
                        break;

                    case ParamIndex.RchDelay1:
                        RchDelay1Value = value;
                        break;

                    case ParamIndex.RchSyncNote:
                        RchSyncNoteValue = value;
                        break;

                    case ParamIndex.LchFeedbackLevel:
                        LchFeedbackLevelValue = value;
                        break;

                    case ParamIndex.RchFeedbackLevel:
                        RchFeedbackLevelValue = value;
                        break;

                    case ParamIndex.HighDamp:
                        HighDampValue = value;
                        break;

                    case ParamIndex.DryWet:
                        DryWetValue = value;
                        break;
                }
            }
            else
            {
                // The invalid entry is discarded and the box shows the stored parameter's text
                // again. The stored value itself is unchanged.
                textBox.Text = GetParameterString(lostFocusIndex);
            }
        }

        /// <summary>
        /// Reacts to a mode button being checked; the button's position in modeButton becomes the
        /// plain SelectMode value. The commit and the right-channel text changes happen only when
        /// that value differs from the stored one. A check set by OnUpdateAudioEffectValue
        /// therefore commits nothing a second time.
        /// </summary>
        private void OnCheckedStereoCrossBtn(object sender, RoutedEventArgs e)
        {
            for (int i = 0; i < modeButton.Count; i++) {
                if(modeButton[i].Equals(sender)) {
                    var paramIndex = (int)ParamIndex.SelectMode;
                    // Compares plain integers, so a stored mode of 1 and a click on xCrossBtn
                    // (position 1) count as equal.
                    if(GetVsmPlainValue(paramIndex) != i)
                    {
                        CommitVsmValue(paramIndex, i);

                        // Same rule as in OnUpdateAudioEffectValue: position 1 stops the three
                        // right-channel converters and blanks their text, and position 0 restores
                        // it. Here ForceText is assigned without first testing it for null.
                        bool stopConvert = (i != 0);
                        var converter = xDelayTimeRightTimeSlider.ValueTextboxConverter as EffectParameterValueConverter;
                        if (converter != null)
                        {
                            converter.StopConvert = stopConvert;
                        }
                        xDelayTimeRightTimeSlider.ForceText = stopConvert ? string.Empty : GetParameterString((int)ParamIndex.RchDelay1);

                        converter = xDelayTimeRightTempoSlider.ValueTextboxConverter as EffectParameterValueConverter;
                        if (converter != null)
                        {
                            converter.StopConvert = stopConvert;
                        }
                        xDelayTimeRightTempoSlider.ForceText = stopConvert ? string.Empty : GetParameterString((int)ParamIndex.RchSyncNote);

                        converter = xFeedbackRightSlider.ValueTextboxConverter as EffectParameterValueConverter;
                        if (converter != null)
                        {
                            converter.StopConvert = stopConvert;
                        }
                        xFeedbackRightSlider.ForceText = stopConvert ? string.Empty : GetParameterString((int)ParamIndex.RchFeedbackLevel);
                    }
                    // The loop stops once the sender is found. A sender that is not in modeButton
                    // changes nothing.
                    break;
                }
            }
        }

        /// <summary>
        /// Handles the Time and Tempo buttons: xBtnTime means TempoSyncSw 0 and xBtnTempo means 1.
        /// The plain value is committed and the slider pairs are swapped only when it differs from
        /// the stored one.
        /// </summary>
        private void OnCheckedBtnTempoSyncSw(object sender, RoutedEventArgs e)
        {
            // Both matching branches overwrite these three locals. An unrecognised sender returns
            // before they are read.
            int value = -1;
            Visibility timeVisibility = Visibility.Visible;
            Visibility tempoVisibility = Visibility.Visible;

            if (((ToggleButton)xBtnTime).Equals(sender))
            {
                value = 0;
                timeVisibility = Visibility.Visible;
                tempoVisibility = Visibility.Hidden;
            }
            else if (((ToggleButton)xBtnTempo).Equals(sender))
            {
                value = 1;
                timeVisibility = Visibility.Hidden;
                tempoVisibility = Visibility.Visible;
            }
            else
            {
                return;
            }

            var paramIndex = (int)ParamIndex.TempoSyncSw;
            // If the stored value already matches, visibility is left alone. This happens, for
            // example, when OnUpdateAudioEffectValue checked the button, because that code has
            // already set visibility itself.
            if (GetVsmPlainValue(paramIndex) != value)
            {
                CommitVsmValue(paramIndex, value);

                xDelayTimeLeftTimeSlider.Visibility = timeVisibility;
                xDelayTimeRightTimeSlider.Visibility = timeVisibility;
                xDelayTimeLeftTempoSlider.Visibility = tempoVisibility;
                // Both channels switch together, so the left and right delay always show the same
                // kind of slider.
                xDelayTimeRightTempoSlider.Visibility = tempoVisibility; 
            }
        }

        /// <summary>
        /// Copies one parameter into its graph property. Most parameters are converted from
        /// normalized to real units by ParamNormalizedToRealValue. The sync notes take
        /// GetTickValue(index), which ignores value. HighDamp, SelectMode and TempoSyncSw have no
        /// case and draw nothing.
        /// </summary>
        private void RedrawGraph(int index, float value)
        {
            switch ((ParamIndex)index)
            {
                case ParamIndex.Spatial:
                    // The graph receives real units, not the normalized value, so the same
                    // conversion the effect uses decides what is drawn.
                    xDelayGraph.GphSpatial = ParamNormalizedToRealValue(index, value);
                    break;

                case ParamIndex.LchDelay1:
                    xDelayGraph.GphDelayTimeTimeL = ParamNormalizedToRealValue(index, value);
                    break;

                case ParamIndex.LchSyncNote:
                    // The left sync note is drawn in ticks from the value GetTickValue finds for
                    // the index; the passed value is not used.
                    xDelayGraph.GphDelayTimeTempoL = GetTickValue(index);
                    break;

                case ParamIndex.RchDelay1:
                    xDelayGraph.GphDelayTimeTimeR = ParamNormalizedToRealValue(index, value);
                    break;

                case ParamIndex.RchSyncNote:
                    xDelayGraph.GphDelayTimeTempoR = GetTickValue(index);
                    break;

                case ParamIndex.LchFeedbackLevel:
                    xDelayGraph.GphFeedbackL = ParamNormalizedToRealValue(index, value);
                    break;

                case ParamIndex.RchFeedbackLevel:
                    xDelayGraph.GphFeedbackR = ParamNormalizedToRealValue(index, value);
                    break;

                case ParamIndex.DryWet:
                    xDelayGraph.GphDryWet = ParamNormalizedToRealValue(index, value);
                    break;
            }
        }
        #endregion // methods

        #region Dependency Property, Routed Event delegate

        /// <summary>
        /// Preview callback for the left delay time. If the value is unchanged it does nothing.
        /// Otherwise the value goes to EffectBlock under the parameter name. If the block rejects
        /// it, the graph is left as it was. With no block, or no name for the index, the graph is
        /// still redrawn.
        /// </summary>
        private void LchDelay1ValuePreviewPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            // The property holds a double widened from a float. Widening is exact, so narrowing
            // back returns the same float, and values that came from the store compare equal.
            float oldValue = (float)(double)e.OldValue;
            float newValue = (float)(double)e.NewValue;
            if (oldValue != newValue)
            {
                int index = (int)ParamIndex.LchDelay1;
                if (EffectBlock != null)
                {
                    string name = GetParameterName(index);
                    if ((name != null) && !EffectBlock.SetParameterValue(EffectGuid, name, newValue))
                    {
                        return;
                    }
                }
                RedrawGraph(index, newValue);
            }
        }

        /// <summary>
        /// Commit callback for the left delay time. Comparing with GetVsmNormalizedValue, not with
        /// e.OldValue, is what stops values loaded from the store from being committed back to it.
        /// </summary>
        private void LchDelay1ValuePropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            float newValue = (float)(double)e.NewValue;
            int index = (int)ParamIndex.LchDelay1;
            if (GetVsmNormalizedValue(index) != newValue)
            {
                CommitVsmValue(index, newValue);

                RedrawGraph(index, newValue);
            }
        }

        /// <summary>
        /// Preview callback for the left sync note. It follows the same rules as the other
        /// previews, but draws by passing newValue to GetTickValue, because RedrawGraph would read
        /// the stored value instead.
        /// </summary>
        private void LchSyncNoteValuePreviewPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            float oldValue = (float)(double)e.OldValue;
            float newValue = (float)(double)e.NewValue;
            if (oldValue != newValue)
            {
                int index = (int)ParamIndex.LchSyncNote;
                if (EffectBlock != null)
                {
                    string name = GetParameterName(index);
                    if ((name != null) && !EffectBlock.SetParameterValue(EffectGuid, name, newValue))
                    {
                        return;
                    }
                }
                xDelayGraph.GphDelayTimeTempoL = GetTickValue(index, newValue);
            }
        }

        /// <summary>
        /// Commit callback for the left sync note. After CommitVsmValue, RedrawGraph reads the tick
        /// value through GetTickValue(index), which now sees the committed value.
        /// </summary>
        private void LchSyncNoteValuePropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            float newValue = (float)(double)e.NewValue;
            int index = (int)ParamIndex.LchSyncNote;
            if (GetVsmNormalizedValue(index) != newValue)
            {
                CommitVsmValue(index, newValue);

                RedrawGraph(index, newValue);
            }
        }

        /// <summary>
        /// Preview callback for the right delay time. A rejected value returns before the redraw.
        /// </summary>
        private void RchDelay1ValuePreviewPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            float oldValue = (float)(double)e.OldValue;
            float newValue = (float)(double)e.NewValue;
            if (oldValue != newValue)
            {
                int index = (int)ParamIndex.RchDelay1;
                if (EffectBlock != null)
                {
                    string name = GetParameterName(index);
                    if ((name != null) && !EffectBlock.SetParameterValue(EffectGuid, name, newValue))
                    {
                        return;
                    }
                }
                RedrawGraph(index, newValue);
            }
        }

        /// <summary>
        /// Commit callback for the right delay time. It stores the value and redraws only when the
        /// value differs from the stored one.
        /// </summary>
        private void RchDelay1ValuePropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            float newValue = (float)(double)e.NewValue;
            int index = (int)ParamIndex.RchDelay1;
            if (GetVsmNormalizedValue(index) != newValue)
            {
                CommitVsmValue(index, newValue);

                RedrawGraph(index, newValue);
            }
        }

        /// <summary>
        /// Preview callback for the right sync note. It draws GphDelayTimeTempoR from newValue
        /// directly, mirroring the left sync note.
        /// </summary>
        private void RchSyncNoteValuePreviewPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            float oldValue = (float)(double)e.OldValue;
            float newValue = (float)(double)e.NewValue;
            if (oldValue != newValue)
            {
                int index = (int)ParamIndex.RchSyncNote;
                if (EffectBlock != null)
                {
                    string name = GetParameterName(index);
                    if ((name != null) && !EffectBlock.SetParameterValue(EffectGuid, name, newValue))
                    {
                        return;
                    }
                }
                xDelayGraph.GphDelayTimeTempoR = GetTickValue(index, newValue);
            }
        }

        /// <summary>
        /// Commit callback for the right sync note. It is skipped when the property value equals
        /// the stored normalized value.
        /// </summary>
        private void RchSyncNoteValuePropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            float newValue = (float)(double)e.NewValue;
            int index = (int)ParamIndex.RchSyncNote;
            if (GetVsmNormalizedValue(index) != newValue)
            {
                CommitVsmValue(index, newValue);

                RedrawGraph(index, newValue);
            }
        }

        /// <summary>
        /// Preview callback for the left feedback level. It pushes the value live and redraws
        /// GphFeedbackL on success.
        /// </summary>
        private void LchFeedbackLevelValuePreviewPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            float oldValue = (float)(double)e.OldValue;
            float newValue = (float)(double)e.NewValue;
            if (oldValue != newValue)
            {
                int index = (int)ParamIndex.LchFeedbackLevel;
                if (EffectBlock != null)
                {
                    string name = GetParameterName(index);
                    if ((name != null) && !EffectBlock.SetParameterValue(EffectGuid, name, newValue))
                    {
                        return;
                    }
                }
                RedrawGraph(index, newValue);
            }
        }

        /// <summary>
        /// Commit callback for the left feedback level. Typed entries accepted in
        /// OnLostFocusTextBox arrive here as well as slider moves.
        /// </summary>
        private void LchFeedbackLevelValuePropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            float newValue = (float)(double)e.NewValue;
            int index = (int)ParamIndex.LchFeedbackLevel;
            if (GetVsmNormalizedValue(index) != newValue)
            {
                CommitVsmValue(index, newValue);

                RedrawGraph(index, newValue);
            }
        }

        /// <summary>
        /// Preview callback for the right feedback level. Its rules are the same as for the left
        /// channel.
        /// </summary>
        private void RchFeedbackLevelValuePreviewPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            float oldValue = (float)(double)e.OldValue;
            float newValue = (float)(double)e.NewValue;
            if (oldValue != newValue)
            {
                int index = (int)ParamIndex.RchFeedbackLevel;
                if (EffectBlock != null)
                {
                    string name = GetParameterName(index);
                    if ((name != null) && !EffectBlock.SetParameterValue(EffectGuid, name, newValue))
                    {
                        return;
                    }
                }
                RedrawGraph(index, newValue);
            }
        }

        /// <summary>
        /// Commit callback for the right feedback level. It runs regardless of SelectMode; the mode
        /// only changes how the slider's text is shown.
        /// </summary>
        private void RchFeedbackLevelValuePropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            float newValue = (float)(double)e.NewValue;
            int index = (int)ParamIndex.RchFeedbackLevel;
            if (GetVsmNormalizedValue(index) != newValue)
            {
                CommitVsmValue(index, newValue);

                RedrawGraph(index, newValue);
            }
        }

        /// <summary>
        /// Preview callback for HighDamp. It sends the value to EffectBlock only when a name
        /// exists. The result of SetParameterValue is not checked, because nothing is redrawn
        /// either way.
        /// </summary>
        private void HighDampValuePreviewPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            float oldValue = (float)(double)e.OldValue;
            float newValue = (float)(double)e.NewValue;
            if (oldValue != newValue)
            {
                int index = (int)ParamIndex.HighDamp;
                if (EffectBlock != null)
                {
                    string name = GetParameterName(index);
                    if (name != null)
                    {
                        EffectBlock.SetParameterValue(EffectGuid, name, newValue);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Commit callback for HighDamp. It stores the value and, with no graph element, does
        /// nothing more.
        /// </summary>
        private void HighDampValuePropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            float newValue = (float)(double)e.NewValue;
            int index = (int)ParamIndex.HighDamp;
            if (GetVsmNormalizedValue(index) != newValue)
            {
                CommitVsmValue(index, newValue);
            }
        }

        /// <summary>
        /// Preview callback for Spatial. It pushes the value live, then redraws GphSpatial in real
        /// units.
        /// </summary>
        private void SpatialValuePreviewPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            float oldValue = (float)(double)e.OldValue;
            float newValue = (float)(double)e.NewValue;
            if (oldValue != newValue)
            {
                int index = (int)ParamIndex.Spatial;
                if (EffectBlock != null)
                {
                    string name = GetParameterName(index);
                    if ((name != null) && !EffectBlock.SetParameterValue(EffectGuid, name, newValue))
                    {
                        return;
                    }
                }
                RedrawGraph(index, newValue);
            }
        }

        /// <summary>
        /// Commit callback for Spatial. It commits and redraws only when the value differs from the
        /// stored one.
        /// </summary>
        private void SpatialValuePropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            float newValue = (float)(double)e.NewValue;
            int index = (int)ParamIndex.Spatial;
            if (GetVsmNormalizedValue(index) != newValue)
            {
                CommitVsmValue(index, newValue);

                RedrawGraph(index, newValue);
            }
        }

        /// <summary>
        /// Preview callback for DryWet. It sends the value to the block first so the graph is
        /// redrawn only for an accepted value.
        /// </summary>
        private void DryWetValuePreviewPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            float oldValue = (float)(double)e.OldValue;
            float newValue = (float)(double)e.NewValue;
            if (oldValue != newValue)
            {
                int index = (int)ParamIndex.DryWet;
                if (EffectBlock != null)
                {
                    string name = GetParameterName(index);
                    if ((name != null) && !EffectBlock.SetParameterValue(EffectGuid, name, newValue))
                    {
                        return;
                    }
                }
                RedrawGraph(index, newValue);
            }
        }

        /// <summary>
        /// Commit callback for DryWet. It is skipped for values that equal what is already stored.
        /// </summary>
        private void DryWetValuePropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            float newValue = (float)(double)e.NewValue;
            int index = (int)ParamIndex.DryWet;
            if (GetVsmNormalizedValue(index) != newValue)
            {
                CommitVsmValue(index, newValue);

                RedrawGraph(index, newValue);
            }
        }

        /// <summary>
        /// Passes a new preset index on to PresetSelectedIndexDidChange. The old and new values are
        /// compared, so setting the same index again does nothing.
        /// </summary>
        private void PresetSelectedIndexPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            int oldValue = (int)e.OldValue;
            int newValue = (int)e.NewValue;
            if (oldValue != newValue)
            {
                PresetSelectedIndexDidChange(newValue);
            }
        }
        #endregion // Dependency Property, Routed Event delegate
    }
}
