/*
 * Runs the editor panel for a reverb effect, with three knobs (initial delay, reverb time,
 * dry/wet), three type buttons and a graph. Each knob parameter has two dependency properties
 * holding normalized values: a Preview one that writes straight to the effect block and redraws,
 * and a committed one that calls CommitVsmValue when it differs from the stored value. Initialize
 * must run before use; it registers the parameter indices, sets knob converters and defaults,
 * pushes the stored values into the properties, graph and buttons, and then subscribes to the
 * update observer. Terminate undoes the subscription, dictionaries and converters. Reverb-time
 * text is parsed and formatted together with the current TYPE value, so a type change refreshes
 * the reverb-time text and graph.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using Ralleria.VOCALOID.VEM;
using Ralleria.VOCALOID.VSM;
using Ralleria.SYVENIX.AudioEffect;

namespace Ralleria.VOCALOID.AudioEffect
{
    public partial class Reverb : EffectBase
    {
        #region DependencyProperty
        /// <summary>
        /// Normalized reverb-time preview. Its callback casts the owner with as, so a change on any
        /// other type of owner is ignored.
        /// </summary>
        public static readonly DependencyProperty TimeValuePreviewProperty =
            DependencyProperty.Register("TimeValuePreview", typeof(double), typeof(Reverb),
                new PropertyMetadata(0.0, (d, e) =>
                {
                    var view = d as Reverb;
                    view?.TimeValuePreviewPropertyChanged(e);
                }));

        /// <summary>
        /// Committed normalized reverb time, handled by TimeValuePropertyChanged.
        /// </summary>
        public static readonly DependencyProperty TimeValueProperty =
            DependencyProperty.Register("TimeValue", typeof(double), typeof(Reverb),
                new PropertyMetadata(0.0, (d, e) =>
                {
                    var view = d as Reverb;
                    view?.TimeValuePropertyChanged(e);
                }));

        /// <summary>
        /// Delay counterpart of TimeValuePreviewProperty.
        /// </summary>
        public static readonly DependencyProperty DelayValuePreviewProperty =
            DependencyProperty.Register("DelayValuePreview", typeof(double), typeof(Reverb),
                new PropertyMetadata(0.0, (d, e) =>
                {
                    var view = d as Reverb;
                    view?.DelayValuePreviewPropertyChanged(e);
                }));

        /// <summary>
        /// Committed normalized initial delay, handled by DelayValuePropertyChanged.
        /// </summary>
        public static readonly DependencyProperty DelayValueProperty =
            DependencyProperty.Register("DelayValue", typeof(double), typeof(Reverb),
                new PropertyMetadata(0.0, (d, e) =>
                {
                    var view = d as Reverb;
                    view?.DelayValuePropertyChanged(e);
                }));

        /// <summary>
        /// Dry/wet counterpart of TimeValuePreviewProperty.
        /// </summary>
        public static readonly DependencyProperty DryWetValuePreviewProperty =
            DependencyProperty.Register("DryWetValuePreview", typeof(double), typeof(Reverb),
                new PropertyMetadata(0.0, (d, e) =>
                {
                    var view = d as Reverb;
                    view?.DryWetValuePreviewPropertyChanged(e);
                }));

        /// <summary>
        /// Committed normalized dry/wet mix, handled by DryWetValuePropertyChanged.
        /// </summary>
        public static readonly DependencyProperty DryWetValueProperty =
            DependencyProperty.Register("DryWetValue", typeof(double), typeof(Reverb),
                new PropertyMetadata(0.0, (d, e) =>
                {
                    var view = d as Reverb;
                    view?.DryWetValuePropertyChanged(e);
                }));

        /// <summary>
        /// Preset selection index, with a default of -1; PresetSelectedIndexPropertyChanged acts
        /// only when the index really changes.
        /// </summary>
        public static readonly DependencyProperty PresetSelectedIndexProperty =
            DependencyProperty.Register("PresetSelectedIndex", typeof(int), typeof(Reverb),
                new PropertyMetadata(-1, (d, e) =>
                {
                    var view = d as Reverb;
                    view?.PresetSelectedIndexPropertyChanged(e);
                }));
        #endregion
        private const WEffectController.Type effectType = WEffectController.Type.REVERB;

        public override WEffectController.Type EffectType => WEffectController.Type.REVERB;

        public override string EffectGuid => effectGuid;
        /// <summary>
        /// Looked up once per instance and passed as the effect id to every EffectBlock call in
        /// this class.
        /// </summary>
        private readonly string effectGuid = WEffectController.GetGuid(WEffectController.Type.REVERB);

        public double TimeValuePreview
        {
            set => SetValue(TimeValuePreviewProperty, value);
            get => (double)GetValue(TimeValuePreviewProperty);
        }
        public double TimeValue
        {
            set => SetValue(TimeValueProperty, value);
            get => (double)GetValue(TimeValueProperty);
        }
        public double DelayValuePreview
        {
            set => SetValue(DelayValuePreviewProperty, value);
            get => (double)GetValue(DelayValuePreviewProperty);
        }
        public double DelayValue
        {
            set => SetValue(DelayValueProperty, value);
            get => (double)GetValue(DelayValueProperty);
        }
        public double DryWetValuePreview
        {
            set => SetValue(DryWetValuePreviewProperty, value);
            get => (double)GetValue(DryWetValuePreviewProperty);
        }
        public double DryWetValue
        {
            set => SetValue(DryWetValueProperty, value);
            get => (double)GetValue(DryWetValueProperty);
        }

        /// <summary>
        /// Plain values of the TYPE parameter; OnUpdateAudioEffectValue and OnCheckedTypeBtn map
        /// them to and from the three buttons.
        /// </summary>
        public enum ReverbType
        {
            HALL = 0,
            ROOM = 1,
            PLATE = 2
        }

        /// <summary>
        /// The indices are not contiguous (MIX is 10), so Initialize walks Enum.GetValues instead
        /// of a numeric range.
        /// </summary>
        public enum ParamIndex
        {
            REVERBTIME = 0,
            INITIALDELAY = 1,
            MIX = 10,
            TYPE = 11
        }

        /// <summary>
        /// All three knobs share one lost-focus handler, which tells them apart by their text box.
        /// </summary>
        public Reverb()
        {
            InitializeComponent();

            xDelayKnob.ValueTextBoxLostFocus += OnLostFocusTextBox;
            xReverbTimeKnob.ValueTextBoxLostFocus += OnLostFocusTextBox;
            xDryWetKnob.ValueTextBoxLostFocus += OnLostFocusTextBox;
        }

        /// <summary>
        /// AudioEffect, Expander and PresetComboBox are assigned before the base Initialize() call,
        /// and the four indices are registered before any knob or value setup below uses them.
        /// </summary>
        public override void Initialize(WIVSMAudioEffect vsmEffect)
        {
            AudioEffect = vsmEffect;
            Expander = xReverbExpander;
            PresetComboBox = xPresetPullDown;
            Initialize();

            // Registers all four ParamIndex entries; GetParameterName and the value helpers in
            // this class look parameters up by these indices.
            AddParameterDictionary((int)ParamIndex.INITIALDELAY);
            AddParameterDictionary((int)ParamIndex.REVERBTIME);
            AddParameterDictionary((int)ParamIndex.MIX);
            AddParameterDictionary((int)ParamIndex.TYPE);

            // Each knob gets a converter built from this panel and its own index. Defaults are
            // read only when EffectController exists; otherwise the knob keeps its own default.
            xDelayKnob.ValueTextboxConverter = new EffectParameterValueConverter(this, (int)ParamIndex.INITIALDELAY);
            if (EffectController != null)
                xDelayKnob.ControlDefaultValue = EffectController.DefaultParamNormalized((uint)ParamIndex.INITIALDELAY);

            xReverbTimeKnob.ValueTextboxConverter = new EffectParameterValueConverter(this, (int)ParamIndex.REVERBTIME);
            if (EffectController != null)
                xReverbTimeKnob.ControlDefaultValue = EffectController.DefaultParamNormalized((uint)ParamIndex.REVERBTIME);

            xDryWetKnob.ValueTextboxConverter = new EffectParameterValueConverter(this, (int)ParamIndex.MIX);
            if (EffectController != null)
                xDryWetKnob.ControlDefaultValue = EffectController.DefaultParamNormalized((uint)ParamIndex.MIX);

            // Seeds the properties, graph and type buttons from the stored values. Setting
            // DelayValue and the others here raises their changed callbacks, but those commit only
            // when the value differs from GetVsmNormalizedValue, so seeding writes nothing back.
            foreach (int i in Enum.GetValues(typeof(ParamIndex)))
                OnUpdateAudioEffectValue(i, GetVsmNormalizedValue(i));

            // The subscription is made only after the panel has been seeded.
            if (UpdateObserver != null)
                UpdateObserver.Notified += OnUpdateObserverNotified;
        }

        protected override void Terminate()
        {
            // Unsubscribes first, so no notification reaches the panel while dictionaries and
            // converters are being cleared.
            if (UpdateObserver != null) UpdateObserver.Notified -= OnUpdateObserverNotified;

            ClearParameterDictionary();

            xDelayKnob.ValueTextboxConverter = null;
            xReverbTimeKnob.ValueTextboxConverter = null;
            xDryWetKnob.ValueTextboxConverter = null;
        }

        /// <summary>
        /// Applies a stored normalized value to the panel. RedrawGraph is called here directly
        /// because the property's changed callback redraws only when it commits, and it does not
        /// commit when the stored value already matches.
        /// </summary>
        protected override void OnUpdateAudioEffectValue(int index, float valueNormalized)
        {
            switch ((ParamIndex)index)
            {
                case ParamIndex.INITIALDELAY:
                    DelayValue = valueNormalized;
                    RedrawGraph(index, valueNormalized);
                    break;

                case ParamIndex.REVERBTIME:
                    TimeValue = valueNormalized;
                    RedrawGraph(index, valueNormalized);
                    break;

                case ParamIndex.MIX:
                    DryWetValue = valueNormalized;
                    RedrawGraph(index, valueNormalized);
                    break;

                // TYPE has no knob. The normalized value is converted to a plain number and cast
                // to ReverbType, so a plain 1 checks the Room button; a value outside 0 to 2
                // leaves the buttons as they are. The reverb-time text is refreshed afterwards
                // because its format depends on the type.
                case ParamIndex.TYPE:
                    if (EffectController == null)
                        break;

                    switch ((ReverbType)EffectController.NormalizedParamToPlain((uint)index, valueNormalized))
                    {
                        case ReverbType.HALL:
                            xTypeBtnHall.IsChecked = true;
                            break;
                        case ReverbType.ROOM:
                            xTypeBtnRoom.IsChecked = true;
                            break;
                        case ReverbType.PLATE:
                            xTypeBtnPlate.IsChecked = true;
                            break;
                    }

                    OnUpdateReverbTime();
                    break;
            }
        }

        #region Event Handler
        /// <summary>
        /// Parses text typed into a knob once its text box loses focus. On success the value goes
        /// to the committed property, which commits it; on failure the box is reset to the current
        /// parameter string.
        /// </summary>
        private void OnLostFocusTextBox(object sender, RoutedEventArgs e)
        {
            var tbox = sender as TextBox;
            if (tbox is null)
                return;

            int index;
            // A text box that belongs to none of the three knobs is ignored.
            if (xDelayKnob.LostFocusTextBoxEquals(tbox))
                index = (int)ParamIndex.INITIALDELAY;
            else if (xReverbTimeKnob.LostFocusTextBoxEquals(tbox))
                index = (int)ParamIndex.REVERBTIME;
            else if (xDryWetKnob.LostFocusTextBoxEquals(tbox))
                index = (int)ParamIndex.MIX;
            else
                return;

            var text = tbox.Text;
            // val is assigned straight to the normalized properties; setting one raises its
            // changed callback, which commits and redraws when the value is new.
            if (LostFocusTextBox(index, text, out var val))
            {
                switch ((ParamIndex)index)
                {
                    case ParamIndex.INITIALDELAY:
                        DelayValue = val;
                        break;
                    case ParamIndex.REVERBTIME:
                        TimeValue = val;
                        break;
                    case ParamIndex.MIX:
                        DryWetValue = val;
                        break;
                }
            }
            else
                tbox.Text = GetParameterString(index);
        }

        /// <summary>
        /// Handles a type button being checked. plain starts at -1, but a sender that is not one of
        /// the three buttons returns before it is used.
        /// </summary>
        private void OnCheckedTypeBtn(object sender, RoutedEventArgs e)
        {
            const int index = (int)ParamIndex.TYPE;
            var plain = -1;

            if (xTypeBtnHall.Equals(sender))
                plain = (int)ReverbType.HALL;
            else if (xTypeBtnRoom.Equals(sender))
                plain = (int)ReverbType.ROOM;
            else if (xTypeBtnPlate.Equals(sender))
                plain = (int)ReverbType.PLATE;
            else
                return;

            // Commits only when the stored plain value differs. So when OnUpdateAudioEffectValue
            // sets IsChecked to mirror a stored value, this handler commits nothing.
            if (GetVsmPlainValue(index) != plain)
            {
                CommitVsmValue(index, plain);
                OnUpdateReverbTime();
            }
        }

        #endregion

        #region Method

        /// <summary>
        /// Converts a normalized value to real units with ParamNormalizedToRealValue and hands it
        /// to the matching graph property. TYPE and any other index are ignored.
        /// </summary>
        private void RedrawGraph(int index, float value)
        {
            switch ((ParamIndex)index)
            {
                case ParamIndex.INITIALDELAY:
                    xReverbGraph.RevGphDelayTime = ParamNormalizedToRealValue(index, value);
                    break;

                case ParamIndex.REVERBTIME:
                    xReverbGraph.RevGphRevTime = ParamNormalizedToRealValue(index, value);
                    break;

                case ParamIndex.MIX:
                    xReverbGraph.RevGphDryWet = ParamNormalizedToRealValue(index, value);
                    break;
            }
        }

        /// <summary>
        /// リバーブタイムの表示とグラフを更新する.
        /// </summary>
        private void OnUpdateReverbTime()
        {
            // With no EffectController there is no label or conversion, so nothing is updated.
            if (EffectController is null)
                return;
            const int index = (int)ParamIndex.REVERBTIME;
            // ForceText is replaced only if it already holds text. The new text is the type-aware
            // reverb-time string followed by the parameter's unit label.
            if (xReverbTimeKnob.ForceText != null)
            {
                var str = StringValueFrom(GetVsmNormalizedValue(index), index);
                xReverbTimeKnob.ForceText = str + EffectController.ParameterLabel(index);
            }
            RedrawGraph(index, GetVsmNormalizedValue(index));
        }

        /// <summary>
        /// Builds the parameters that the reverb-time display depends on, currently only TYPE, as
        /// plain values read from the effect block. Returns null when there is no block, no
        /// parameter name, or the block reports float.MinValue; callers then fall back.
        /// </summary>
        private List<WEffectController.VEMBatchParameterInfo> CreateInterlockDispParameterList()
        {
            if (EffectBlock is null)
                return null;

            var indices = new[] { (int)ParamIndex.TYPE };
            var param = new List<WEffectController.VEMBatchParameterInfo>();
            foreach(var index in indices)
            {
                var parameter = GetParameterName(index);
                if (string.IsNullOrEmpty(parameter))
                    return null;

                var plainValue = EffectBlock.GetParameterValue(EffectGuid, parameter);
                // float.MinValue is treated here as "no value", and the whole list is abandoned.
                if (plainValue == float.MinValue)
                    return null;

                // The value read from the block is passed through ToPlain before it becomes the
                // batch entry.
                param.Add(new WEffectController.VEMBatchParameterInfo((uint)index, EffectBlock.ToPlain(EffectGuid, parameter, plainValue)));
            }
            return param;
        }

        /// <summary>
        /// Only REVERBTIME text is parsed differently: the unit label is stripped and the text is
        /// read together with the current type. Other indices use the base parser. Returns null
        /// when there is no controller, no parameter list, or a failed parse.
        /// </summary>
        public override float? FloatValueFrom(string text, int index)
        {
            if (EffectController is null)
                return null;

            if ((ParamIndex)index != ParamIndex.REVERBTIME)
                return base.FloatValueFrom(text, index);

            var param = CreateInterlockDispParameterList();
            if (param is null)
                return null;

            text = EffectController.RemoveLabelString((uint)index, text);
            if (!EffectController.StringToParamNormalizedInterlockDisp(param, text, out var value))
                return null;

            return value;
        }

        /// <summary>
        /// Mirrors FloatValueFrom. REVERBTIME is formatted together with the current type; if that
        /// cannot be done, the raw number is formatted in invariant culture (0.5f gives "0.5").
        /// With no controller the result is an empty string.
        /// </summary>
        public override string StringValueFrom(float floatValue, int index)
        {
            if (EffectController is null)
                return string.Empty;

            if ((ParamIndex)index != ParamIndex.REVERBTIME)
                return base.StringValueFrom(floatValue, index);

            var param = CreateInterlockDispParameterList();
            if (param is null)
                return floatValue.ToString(System.Globalization.CultureInfo.InvariantCulture);

            if (!EffectController.ParamNormalizedInterlockDispToString(param, floatValue, out var text))
                return floatValue.ToString(System.Globalization.CultureInfo.InvariantCulture);

            return text;
        }
        #endregion

        #region Binding Method

        /// <summary>
        /// グラフィカルエディタで使用するプロパティ (このプロパティ変更によるDSP計算は行わなうが、描画更新は行う)
        /// </summary>
        private void TimeValuePreviewPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            // Both values are narrowed to float before comparing, so a change smaller than float
            // precision does nothing. The value is set on the block by name; if that set fails,
            // the graph is not redrawn. With no block or no name, the graph is still redrawn.
            // Nothing is committed.
            var oldValue = (float)(double)e.OldValue;
            var newValue = (float)(double)e.NewValue;
            if (oldValue != newValue)
            {
                const int index = (int)ParamIndex.REVERBTIME;
                if (EffectBlock != null)
                {
                    var parameterName = GetParameterName(index);
                    if (parameterName != null && !EffectBlock.SetParameterValue(EffectGuid, parameterName, newValue))
                        return;
                }
                RedrawGraph(index, newValue);
            }
        }

        /// <summary>
        /// グラフィカルエディタで使用するプロパティ
        /// </summary>
        private void TimeValuePropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            // The comparison is against the stored value rather than OldValue, so a value pushed
            // in from OnUpdateAudioEffectValue that already matches is neither committed nor
            // redrawn.
            var newValue = (float)(double)e.NewValue;
            const int index = (int)ParamIndex.REVERBTIME;
            if (GetVsmNormalizedValue(index) != newValue)
            {
                CommitVsmValue(index, newValue);
                RedrawGraph(index, newValue);
            }
        }

        /// <summary>
        /// グラフィカルエディタで使用するプロパティ (このプロパティ変更によるDSP計算は行わなうが、描画更新は行う)
        /// </summary>
        private void DelayValuePreviewPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            // Same flow as TimeValuePreviewPropertyChanged, for INITIALDELAY.
            var oldValue = (float)(double)e.OldValue;
            var newValue = (float)(double)e.NewValue;
            if (oldValue != newValue)
            {
                const int index = (int)ParamIndex.INITIALDELAY;
                if (EffectBlock != null)
                {
                    var parameterName = GetParameterName(index);
                    if (parameterName != null && !EffectBlock.SetParameterValue(EffectGuid, parameterName, newValue))
                        return;
                }
                RedrawGraph(index, newValue);
            }
        }

        /// <summary>
        /// グラフィカルエディタで使用するプロパティ
        /// </summary>
        private void DelayValuePropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            // Same flow as TimeValuePropertyChanged, for INITIALDELAY.
            var newValue = (float)(double)e.NewValue;
            const int index = (int)ParamIndex.INITIALDELAY;
            if (GetVsmNormalizedValue(index) != newValue)
            {
                CommitVsmValue(index, newValue);
                RedrawGraph(index, newValue);
            }
        }

        /// <summary>
        /// グラフィカルエディタで使用するプロパティ (このプロパティ変更によるDSP計算は行わなうが、描画更新は行う)
        /// </summary>
        private void DryWetValuePreviewPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            // Same flow as TimeValuePreviewPropertyChanged, for MIX.
            var oldValue = (float)(double)e.OldValue;
            var newValue = (float)(double)e.NewValue;
            if (oldValue != newValue)
            {
                const int index = (int)ParamIndex.MIX;
                if (EffectBlock != null)
                {
                    var parameterName = GetParameterName(index);
                    if (parameterName != null && !EffectBlock.SetParameterValue(EffectGuid, parameterName, newValue))
                        return;
                }
                RedrawGraph(index, newValue);
            }
        }

        /// <summary>
        /// グラフィカルエディタで使用するプロパティ
        /// </summary>
        private void DryWetValuePropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            // Same flow as TimeValuePropertyChanged, for MIX.
            var newValue = (float)(double)e.NewValue;
            const int index = (int)ParamIndex.MIX;
            if (GetVsmNormalizedValue(index) != newValue)
            {
                CommitVsmValue(index, newValue);
                RedrawGraph(index, newValue);
            }
        }

        /// <summary>
        /// プリセットを直接操作した際のトリガー
        /// </summary>
        private void PresetSelectedIndexPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            // The new index, including -1, is passed on only when it differs from the old one.
            var oldValue = (int)e.OldValue;
            var newValue = (int)e.NewValue;
            if (oldValue != newValue)
                PresetSelectedIndexDidChange(newValue);
        }

        #endregion
    }
}
