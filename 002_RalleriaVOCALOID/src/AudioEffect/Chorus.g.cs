#pragma warning disable 1591

namespace Ralleria.VOCALOID.AudioEffect {
    using System;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Automation;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Ink;
    using System.Windows.Markup;
    using System.Windows.Media.Animation;
    using System.Windows.Media.Effects;
    using System.Windows.Media.Media3D;
    using System.Windows.Media.TextFormatting;
    
    
    
    /// <summary>
    /// Chorus
    /// </summary>
    public partial class Chorus : Ralleria.VOCALOID.AudioEffect.EffectBase, System.Windows.Markup.IComponentConnector {
        
        internal Ralleria.VOCALOID.AudioEffect.EffectExpander xChorusExpander;
        
        internal Ralleria.VOCALOID.AudioEffect.FlatComboBox xPresetPullDown;
        
        internal Ralleria.VOCALOID.AudioEffect.PushRadioButton xTypeChorusBtn;
        
        internal Ralleria.VOCALOID.AudioEffect.PushRadioButton xTypeChorus2Btn;
        
        internal Ralleria.VOCALOID.AudioEffect.PushRadioButton xTypeFlangerBtn;
        
        internal Ralleria.VOCALOID.AudioEffect.ChorusGraph xChorusGraph;
        
        internal Ralleria.VOCALOID.AudioEffect.PushRadioButton xBtnHz;
        
        internal Ralleria.VOCALOID.AudioEffect.PushRadioButton xBtnTempo;
        
        internal Ralleria.VOCALOID.AudioEffect.AEKnobTextSlider xDepthSlider;
        
        internal Ralleria.VOCALOID.AudioEffect.AEKnobTextSlider xRateHzSlider;
        
        internal Ralleria.VOCALOID.AudioEffect.AEKnobTextSlider xRateTempoSlider;
        
        internal Ralleria.VOCALOID.AudioEffect.AEKnobTextSlider xDelayOffsetSlider;
        
        internal Ralleria.VOCALOID.AudioEffect.AEKnobTextSlider xFeedbackSlider;
        
        internal Ralleria.VOCALOID.AudioEffect.ChorusSpatialSliderControl xSpatialSlider;
        
        internal Ralleria.VOCALOID.AudioEffect.AEKnobTextSlider xDRYWETSlider;
        
        private bool _contentLoaded;

        /// <summary>
        /// FreqValuePreview Dependency Property
        /// </summary>
        public static readonly DependencyProperty FreqValuePreviewProperty = 
            DependencyProperty.Register("FreqValuePreview", typeof(double), typeof(Chorus), new PropertyMetadata(0d, (d, e) =>
            {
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
        
        public static readonly DependencyProperty PresetSelectedIndexProperty = 
            DependencyProperty.Register("PresetSelectedIndex", typeof(int), typeof(Chorus), new PropertyMetadata((-1), (d, e) =>
            {
                var control = d as Chorus;
                control?.PresetSelectedIndexPropertyChanged(e);
            }));

        /// <summary>
        /// InitializeComponent
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "9.0.16.0")]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/VOCALOID6Plugin;component/audioeffectview/effects/chorus.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\..\..\AudioEffectView\Effects\Chorus.xaml"
            System.Windows.Application.LoadComponent(this, resourceLocater);
            
            #line default
            #line hidden
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "9.0.16.0")]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Design", "CA1033:InterfaceMethodsShouldBeCallableByChildTypes")]
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1800:DoNotCastUnnecessarily")]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
                this.xChorusExpander = ((Ralleria.VOCALOID.AudioEffect.EffectExpander)(target));
                return;
            case 2:
                this.xPresetPullDown = ((Ralleria.VOCALOID.AudioEffect.FlatComboBox)(target));
                return;
            case 3:
                this.xTypeChorusBtn = ((Ralleria.VOCALOID.AudioEffect.PushRadioButton)(target));
                return;
            case 4:
                this.xTypeChorus2Btn = ((Ralleria.VOCALOID.AudioEffect.PushRadioButton)(target));
                return;
            case 5:
                this.xTypeFlangerBtn = ((Ralleria.VOCALOID.AudioEffect.PushRadioButton)(target));
                return;
            case 6:
                this.xChorusGraph = ((Ralleria.VOCALOID.AudioEffect.ChorusGraph)(target));
                return;
            case 7:
                this.xBtnHz = ((Ralleria.VOCALOID.AudioEffect.PushRadioButton)(target));
                return;
            case 8:
                this.xBtnTempo = ((Ralleria.VOCALOID.AudioEffect.PushRadioButton)(target));
                return;
            case 9:
                this.xDepthSlider = ((Ralleria.VOCALOID.AudioEffect.AEKnobTextSlider)(target));
                return;
            case 10:
                this.xRateHzSlider = ((Ralleria.VOCALOID.AudioEffect.AEKnobTextSlider)(target));
                return;
            case 11:
                this.xRateTempoSlider = ((Ralleria.VOCALOID.AudioEffect.AEKnobTextSlider)(target));
                return;
            case 12:
                this.xDelayOffsetSlider = ((Ralleria.VOCALOID.AudioEffect.AEKnobTextSlider)(target));
                return;
            case 13:
                this.xFeedbackSlider = ((Ralleria.VOCALOID.AudioEffect.AEKnobTextSlider)(target));
                return;
            case 14:
                this.xSpatialSlider = ((Ralleria.VOCALOID.AudioEffect.ChorusSpatialSliderControl)(target));
                return;
            case 15:
                this.xDRYWETSlider = ((Ralleria.VOCALOID.AudioEffect.AEKnobTextSlider)(target));
                return;
            }
            this._contentLoaded = true;
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "9.0.16.0")]
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Design", "CA1033:InterfaceMethodsShouldBeCallableByChildTypes")]
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1800:DoNotCastUnnecessarily")]
        internal global::System.Delegate _CreateDelegate(global::System.Type delegateType, string handler) {
            return global::System.Delegate.CreateDelegate(delegateType, this, handler);
        }
    }
}
