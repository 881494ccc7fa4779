/*
 * Drives the phaser effect panel by keeping two dependency properties per parameter. The "Preview"
 * property sends the normalized value straight to the effect block without committing it. The
 * plain property compares the value with the one stored in VSM and commits only when they differ.
 * Initialize registers parameters, converters and slider defaults, then pulls every current VSM
 * value into the UI before subscribing to update notices; Terminate undoes these steps. Text-box
 * edits and the type and tempo-sync radio buttons all end in a commit, and LFO depth, rate and
 * sync-note changes also redraw the graph.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Ralleria.VOCALOID.VEM;
using Ralleria.SYVENIX.AudioEffect;

namespace Ralleria.VOCALOID.AudioEffect
{
	/// <summary>
	/// Phaser.xaml の相互作用ロジック
	/// </summary>
	public partial class Phaser : EffectBase
	{
		/// <summary>
		/// Plain values of the TypeChange parameter. OnUpdateAudioEffectValue casts the plain value
		/// to this enum, so a value other than 1 or 2 leaves both type buttons as they are.
		/// </summary>
		public enum PhaserType
		{
			Phaser1		= 1,
			Phaser2		= 2,
		}

		/// <summary>
		/// Parameter indices passed to the base-class lookups and to EffectController. The
		/// numbering has gaps, and only these nine members are handled. Initialize walks every
		/// member with Enum.GetValues, so adding a member here makes it part of the initial sync.
		/// </summary>
		public enum ParamIndex
		{
			LFOFreq = 0,
			LFODepth = 1,
			PhaseOffset = 2,
			FeedbackLevel = 3,
			DryWet = 9,
			Stage = 10,
			TempoSyncSw = 16,
			SyncNote = 17,
			TypeChange = 18
		}

		#region Constants
		private const WEffectController.Type effectType = WEffectController.Type.PHASER;
		#endregion // Constants


		#region Members
		/// <summary>
		/// Resolved once per instance and passed as the effect identifier in every
		/// SetParameterValue call below.
		/// </summary>
		private readonly string effectGuid = WEffectController.GetGuid(WEffectController.Type.PHASER);
		#endregion // Members


		#region Properties
		public override WEffectController.Type EffectType
		{
			get { return WEffectController.Type.PHASER; }
		}

		public override string EffectGuid
		{
			get { return this.effectGuid; }
		}
		#endregion // Properties


		#region DependencyProperties
		/// <summary>
		/// Preview value for the LFO rate in Hz. It is normalized, defaults to 0.0 and never
		/// commits to VSM.
		/// </summary>
		public static readonly DependencyProperty FreqValuePreviewProperty =
			DependencyProperty.Register(
				"FreqValuePreview",
				typeof(double),
				typeof(Phaser),
				new PropertyMetadata(
					0.0,
					(d, e) => (d as Phaser)?.FreqValuePreviewPropertyChanged(e)));
		public double FreqValuePreview
		{
			get { return (double)this.GetValue(Phaser.FreqValuePreviewProperty); }
			set { this.SetValue(Phaser.FreqValuePreviewProperty, value); }
		}
		/// <summary>
		/// Compares the old and new values as floats, so doubles that differ only beyond float
		/// precision count as equal and are ignored. If there is no effect block or no parameter
		/// name, the graph is still redrawn. Only a false return from SetParameterValue skips the
		/// redraw.
		/// </summary>
		private void FreqValuePreviewPropertyChanged(DependencyPropertyChangedEventArgs e)
		{
			float oldValue = (float)((double)e.OldValue);
			float newValue = (float)((double)e.NewValue);
			if (oldValue == newValue)
			{
				return;
			}

			int index = (int)ParamIndex.LFOFreq;
			if (this.EffectBlock != null)
			{
				string parameterName = this.GetParameterName(index);
				if (parameterName != null)
				{
					if (!this.EffectBlock.SetParameterValue(this.EffectGuid, parameterName, newValue))
					{
						return;
					}
				}
			}

			this.RedrawGraph(index, newValue);
		}


		/// <summary>
		/// Committed LFO rate in Hz, as a normalized value.
		/// </summary>
		public static readonly DependencyProperty FreqValueProperty =
			DependencyProperty.Register(
				"FreqValue",
				typeof(double),
				typeof(Phaser),
				new PropertyMetadata(
					0.0,
					(d, e) => (d as Phaser)?.FreqValuePropertyChanged(e)));
		public double FreqValue
		{
			get { return (double)this.GetValue(Phaser.FreqValueProperty); }
			set { this.SetValue(Phaser.FreqValueProperty, value); }
		}
		/// <summary>
		/// The comparison with the stored VSM value stops a re-commit when OnUpdateAudioEffectValue
		/// writes the VSM value back into this property. A redraw happens only when a commit
		/// actually happens.
		/// </summary>
		private void FreqValuePropertyChanged(DependencyPropertyChangedEventArgs e)
		{
			float newValue = (float)((double)e.NewValue);
			int index = (int)ParamIndex.LFOFreq;
			float nowNormalizedValue = this.GetVsmNormalizedValue(index);
			if (nowNormalizedValue != newValue)
			{
				this.CommitVsmValue(index, newValue);
				this.RedrawGraph(index, newValue);
			}
		}


		/// <summary>
		/// Preview value for the tempo-synced note length, normalized.
		/// </summary>
		public static readonly DependencyProperty SyncNoteValuePreviewProperty =
			DependencyProperty.Register(
				"SyncNoteValuePreview",
				typeof(double),
				typeof(Phaser),
				new PropertyMetadata(
					0.0,
					(d, e) => (d as Phaser)?.SyncNoteValuePreviewPropertyChanged(e)));
		public double SyncNoteValuePreview
		{
			get { return (double)this.GetValue(Phaser.SyncNoteValuePreviewProperty); }
			set { this.SetValue(Phaser.SyncNoteValuePreviewProperty, value); }
		}
		/// <summary>
		/// Same flow as the rate preview. The graph's tempo rate is set from GetTickValue with the
		/// previewed value, because RedrawGraph's SyncNote branch reads the tick from the current
		/// parameter instead.
		/// </summary>
		private void SyncNoteValuePreviewPropertyChanged(DependencyPropertyChangedEventArgs e)
		{
			float oldValue = (float)((double)e.OldValue);
			float newValue = (float)((double)e.NewValue);
			if (oldValue == newValue)
			{
				return;
			}

			int index = (int)ParamIndex.SyncNote;
			if (this.EffectBlock != null)
			{
				string parameterName = this.GetParameterName(index);
				if (parameterName != null)
				{
					if (!this.EffectBlock.SetParameterValue(this.EffectGuid, parameterName, newValue))
					{
						return;
					}
				}
			}
			// Reached even when the effect block or parameter name is missing. A false result from
			// SetParameterValue skips this update.
			this.xPhaserGraph.GphRateTempo = this.GetTickValue(index, newValue);
		}


		/// <summary>
		/// Committed sync-note value, normalized.
		/// </summary>
		public static readonly DependencyProperty SyncNoteValueProperty =
			DependencyProperty.Register(
				"SyncNoteValue",
				typeof(double),
				typeof(Phaser),
				new PropertyMetadata(
					0.0,
					(d, e) => (d as Phaser)?.SyncNoteValuePropertyChanged(e)));
		public double SyncNoteValue
		{
			get { return (double)this.GetValue(Phaser.SyncNoteValueProperty); }
			set { this.SetValue(Phaser.SyncNoteValueProperty, value); }
		}
		/// <summary>
		/// Commits only when the value differs from VSM. The value passed to RedrawGraph is ignored
		/// for SyncNote, so 0.0f is a placeholder argument.
		/// </summary>
		private void SyncNoteValuePropertyChanged(DependencyPropertyChangedEventArgs e)
		{
			float newValue = (float)((double)e.NewValue);
			int index = (int)ParamIndex.SyncNote;
			float nowNormalizedValue = this.GetVsmNormalizedValue(index);
			if (nowNormalizedValue != newValue)
			{
				this.CommitVsmValue(index, newValue);
				this.RedrawGraph(index, 0.0f);
			}
		}
		

		/// <summary>
		/// Preview value for LFO depth, normalized.
		/// </summary>
		public static readonly DependencyProperty DepthValuePreviewProperty =
			DependencyProperty.Register(
				"DepthValuePreview",
				typeof(double),
				typeof(Phaser),
				new PropertyMetadata(
					0.0,
					(d, e) => (d as Phaser)?.DepthValuePreviewPropertyChanged(e)));
		public double DepthValuePreview
		{
			get { return (double)this.GetValue(Phaser.DepthValuePreviewProperty); }
			set { this.SetValue(Phaser.DepthValuePreviewProperty, value); }
		}
		/// <summary>
		/// Same early-return rules as the rate preview: a redraw happens unless SetParameterValue
		/// reports failure.
		/// </summary>
		private void DepthValuePreviewPropertyChanged(DependencyPropertyChangedEventArgs e)
		{
			float oldValue = (float)((double)e.OldValue);
			float newValue = (float)((double)e.NewValue);
			if (oldValue == newValue)
			{
				return;
			}

			int index = (int)ParamIndex.LFODepth;
			if (this.EffectBlock != null)
			{
				string parameterName = this.GetParameterName(index);
				if (parameterName != null)
				{
					if (!this.EffectBlock.SetParameterValue(this.EffectGuid, parameterName, newValue))
					{
						return;
					}
				}
			}
			this.RedrawGraph(index, newValue);
		}


		/// <summary>
		/// Committed LFO depth, normalized.
		/// </summary>
		public static readonly DependencyProperty DepthValueProperty =
			DependencyProperty.Register(
				"DepthValue",
				typeof(double),
				typeof(Phaser),
				new PropertyMetadata(
					0.0,
					(d, e) => (d as Phaser)?.DepthValuePropertyChanged(e)));
		public double DepthValue
		{
			get { return (double)this.GetValue(Phaser.DepthValueProperty); }
			set { this.SetValue(Phaser.DepthValueProperty, value); }
		}
		/// <summary>
		/// Commits and redraws only when the value differs from VSM. An equal value, such as one
		/// pushed in from VSM, leaves the graph to the explicit redraw in OnUpdateAudioEffectValue.
		/// </summary>
		private void DepthValuePropertyChanged(DependencyPropertyChangedEventArgs e)
		{
			float newValue = (float)((double)e.NewValue);
			int index = (int)ParamIndex.LFODepth;
			float nowNormalizedValue = this.GetVsmNormalizedValue(index);
			if (nowNormalizedValue != newValue)
			{
				this.CommitVsmValue(index, newValue);
				this.RedrawGraph(index, newValue);
			}
		}
		

		/// <summary>
		/// Preview value for feedback level, normalized. This parameter has no graph.
		/// </summary>
		public static readonly DependencyProperty FeedbackValuePreviewProperty =
			DependencyProperty.Register(
				"FeedbackValuePreview",
				typeof(double),
				typeof(Phaser),
				new PropertyMetadata(
					0.0,
					(d, e) => (d as Phaser)?.FeedbackValuePreviewPropertyChanged(e)));
		public double FeedbackValuePreview
		{
			get { return (double)this.GetValue(Phaser.FeedbackValuePreviewProperty); }
			set { this.SetValue(Phaser.FeedbackValuePreviewProperty, value); }
		}
		/// <summary>
		/// Returns early on no effect block or no parameter name. The success flag from
		/// SetParameterValue is discarded because nothing follows it.
		/// </summary>
		private void FeedbackValuePreviewPropertyChanged(DependencyPropertyChangedEventArgs e)
		{
			float oldValue = (float)((double)e.OldValue);
			float newValue = (float)((double)e.NewValue);
			if (oldValue == newValue)
			{
				return;
			}

			int index = (int)ParamIndex.FeedbackLevel;
			if (this.EffectBlock == null)
			{
				return;
			}
			string parameterName = this.GetParameterName(index);
			if (parameterName == null)
			{
				return;
			}
			_ = this.EffectBlock.SetParameterValue(this.EffectGuid, parameterName, newValue);
		}


		/// <summary>
		/// Committed feedback level, normalized.
		/// </summary>
		public static readonly DependencyProperty FeedbackValueProperty =
			DependencyProperty.Register(
				"FeedbackValue",
				typeof(double),
				typeof(Phaser),
				new PropertyMetadata(
					0.0,
					(d, e) => (d as Phaser)?.FeedbackValuePropertyChanged(e)));
		public double FeedbackValue
		{
			get { return (double)this.GetValue(Phaser.FeedbackValueProperty); }
			set { this.SetValue(Phaser.FeedbackValueProperty, value); }
		}
		/// <summary>
		/// Commits only on a difference from VSM. No graph update is needed for this parameter.
		/// </summary>
		private void FeedbackValuePropertyChanged(DependencyPropertyChangedEventArgs e)
		{
			float newValue = (float)((double)e.NewValue);
			int index = (int)ParamIndex.FeedbackLevel;
			float nowNormalizedValue = this.GetVsmNormalizedValue(index);
			if (nowNormalizedValue != newValue)
			{
				this.CommitVsmValue(index, newValue);
			}
		}


		/// <summary>
		/// Preview value for phase offset, normalized.
		/// </summary>
		public static readonly DependencyProperty OffsetValuePreviewProperty =
			DependencyProperty.Register(
				"OffsetValuePreview",
				typeof(double),
				typeof(Phaser),
				new PropertyMetadata(
					0.0,
					(d, e) => (d as Phaser)?.OffsetValuePreviewPropertyChanged(e)));
		public double OffsetValuePreview
		{
			get { return (double)this.GetValue(Phaser.OffsetValuePreviewProperty); }
			set { this.SetValue(Phaser.OffsetValuePreviewProperty, value); }
		}
		/// <summary>
		/// Same pattern as the feedback preview: it sends to the effect block only, and the result
		/// is ignored.
		/// </summary>
		private void OffsetValuePreviewPropertyChanged(DependencyPropertyChangedEventArgs e)
		{
			float oldValue = (float)((double)e.OldValue);
			float newValue = (float)((double)e.NewValue);
			if (oldValue == newValue)
			{
				return;
			}

			int index = (int)ParamIndex.PhaseOffset;
			if (this.EffectBlock == null)
			{
				return;
			}
			string parameterName = this.GetParameterName(index);
			if (parameterName == null)
			{
				return;
			}
			_ = this.EffectBlock.SetParameterValue(this.EffectGuid, parameterName, newValue);
		}


		/// <summary>
		/// Committed phase offset, normalized.
		/// </summary>
		public static readonly DependencyProperty OffsetValueProperty =
			DependencyProperty.Register(
				"OffsetValue",
				typeof(double),
				typeof(Phaser),
				new PropertyMetadata(
					0.0,
					(d, e) => (d as Phaser)?.OffsetValuePropertyChanged(e)));
		public double OffsetValue
		{
			get { return (double)this.GetValue(Phaser.OffsetValueProperty); }
			set { this.SetValue(Phaser.OffsetValueProperty, value); }
		}
		/// <summary>
		/// Commits only when the value differs from VSM, so writes coming from VSM do not loop
		/// back.
		/// </summary>
		private void OffsetValuePropertyChanged(DependencyPropertyChangedEventArgs e)
		{
			float newValue = (float)((double)e.NewValue);
			int index = (int)ParamIndex.PhaseOffset;
			float nowNormalizedValue = this.GetVsmNormalizedValue(index);
			if (nowNormalizedValue != newValue)
			{
				this.CommitVsmValue(index, newValue);
			}
		}


		/// <summary>
		/// Preview value for the stage count, normalized.
		/// </summary>
		public static readonly DependencyProperty StageValuePreviewProperty =
			DependencyProperty.Register(
				"StageValuePreview",
				typeof(double),
				typeof(Phaser),
				new PropertyMetadata(
					0.0,
					(d, e) => (d as Phaser)?.StageValuePreviewPropertyChanged(e)));
		public double StageValuePreview
		{
			get { return (double)this.GetValue(Phaser.StageValuePreviewProperty); }
			set { this.SetValue(Phaser.StageValuePreviewProperty, value); }
		}
		/// <summary>
		/// Same pattern as the feedback preview. The float is passed through as given, and any
		/// snapping to whole stages is left to the effect block.
		/// </summary>
		private void StageValuePreviewPropertyChanged(DependencyPropertyChangedEventArgs e)
		{
			float oldValue = (float)((double)e.OldValue);
			float newValue = (float)((double)e.NewValue);
			if (oldValue == newValue)
			{
				return;
			}

			int index = (int)ParamIndex.Stage;
			if (this.EffectBlock == null)
			{
				return;
			}
			string parameterName = this.GetParameterName(index);
			if (parameterName == null)
			{
				return;
			}
			_ = this.EffectBlock.SetParameterValue(this.EffectGuid, parameterName, newValue);
		}


		/// <summary>
		/// Committed stage value, normalized.
		/// </summary>
		public static readonly DependencyProperty StageValueProperty =
			DependencyProperty.Register(
				"StageValue",
				typeof(double),
				typeof(Phaser),
				new PropertyMetadata(
					0.0,
					(d, e) => (d as Phaser)?.StageValuePropertyChanged(e)));
		public double StageValue
		{
			get { return (double)this.GetValue(Phaser.StageValueProperty); }
			set { this.SetValue(Phaser.StageValueProperty, value); }
		}
		/// <summary>
		/// Commits only on a difference from the stored VSM value.
		/// </summary>
		private void StageValuePropertyChanged(DependencyPropertyChangedEventArgs e)
		{
			float newValue = (float)((double)e.NewValue);
			int index = (int)ParamIndex.Stage;
			float nowNormalizedValue = this.GetVsmNormalizedValue(index);
			if (nowNormalizedValue != newValue)
			{
				this.CommitVsmValue(index, newValue);
			}
		}
		

		/// <summary>
		/// Preview value for the dry/wet mix, normalized.
		/// </summary>
		public static readonly DependencyProperty DryWetValuePreviewProperty =
			DependencyProperty.Register(
				"DryWetValuePreview",
				typeof(double),
				typeof(Phaser),
				new PropertyMetadata(
					0.0,
					(d, e) => (d as Phaser)?.DryWetValuePreviewPropertyChanged(e)));
		public double DryWetValuePreview
		{
			get { return (double)this.GetValue(Phaser.DryWetValuePreviewProperty); }
			set { this.SetValue(Phaser.DryWetValuePreviewProperty, value); }
		}
		/// <summary>
		/// Same pattern as the feedback preview, with no graph involved.
		/// </summary>
		private void DryWetValuePreviewPropertyChanged(DependencyPropertyChangedEventArgs e)
		{
			float oldValue = (float)((double)e.OldValue);
			float newValue = (float)((double)e.NewValue);
			if (oldValue == newValue)
			{
				return;
			}

			int index = (int)ParamIndex.DryWet;
			if (this.EffectBlock == null)
			{
				return;
			}
			string parameterName = this.GetParameterName(index);
			if (parameterName == null)
			{
				return;
			}
			_ = this.EffectBlock.SetParameterValue(this.EffectGuid, parameterName, newValue);
		}


		/// <summary>
		/// Committed dry/wet mix, normalized.
		/// </summary>
		public static readonly DependencyProperty DryWetValueProperty =
			DependencyProperty.Register(
				"DryWetValue",
				typeof(double),
				typeof(Phaser),
				new PropertyMetadata(
					0.0,
					(d, e) => (d as Phaser)?.DryWetValuePropertyChanged(e)));
		public double DryWetValue
		{
			get { return (double)this.GetValue(Phaser.DryWetValueProperty); }
			set { this.SetValue(Phaser.DryWetValueProperty, value); }
		}
		/// <summary>
		/// Commits only on a difference from the stored VSM value.
		/// </summary>
		private void DryWetValuePropertyChanged(DependencyPropertyChangedEventArgs e)
		{
			float newValue = (float)((double)e.NewValue);
			int index = (int)ParamIndex.DryWet;
			float nowNormalizedValue = this.GetVsmNormalizedValue(index);
			if (nowNormalizedValue != newValue)
			{
				this.CommitVsmValue(index, newValue);
			}
		}

		/// <summary>
		/// Selected preset index, defaulting to -1. It has no CLR wrapper and is reached only
		/// through binding or SetValue.
		/// </summary>
		public static readonly DependencyProperty PresetSelectedIndexProperty =
			DependencyProperty.Register(
				"PresetSelectedIndex",
				typeof(int),
				typeof(Phaser),
				new PropertyMetadata(
					-1,
					(d, e) => (d as Phaser)?.PresetSelectedIndexPropertyChanged(e)));
		/// <summary>
		/// Forwards to the base class only when the index really changed. For example, 2 to 2 is
		/// dropped, while -1 to 0 is forwarded.
		/// </summary>
		private void PresetSelectedIndexPropertyChanged(DependencyPropertyChangedEventArgs e)
		{
			int presetSelectedIndex = (int)e.OldValue;
			int newSelectedIndex = (int)e.NewValue;
			if (presetSelectedIndex != newSelectedIndex)
			{
				this.PresetSelectedIndexDidChange(newSelectedIndex);
			}
		}
		#endregion // DependencyProperties


		#region Constructor
		/// <summary>
		/// All seven sliders share one lost-focus handler, and the handler tells them apart by
		/// which slider owns the text box.
		/// </summary>
		public Phaser()
		{
			InitializeComponent();
			this.xDepthSlider.ValueTextBoxLostFocus += OnLostFocusTextBox;
			this.xRateHzSlider.ValueTextBoxLostFocus += OnLostFocusTextBox;
			this.xRateTempoSlider.ValueTextBoxLostFocus += OnLostFocusTextBox;
			this.xPhaseOffsetSlider.ValueTextBoxLostFocus += OnLostFocusTextBox;
			this.xFeedbackSlider.ValueTextBoxLostFocus += OnLostFocusTextBox;
			this.xStageSlider.ValueTextBoxLostFocus += OnLostFocusTextBox;
			this.xDRYWETSlider.ValueTextBoxLostFocus += OnLostFocusTextBox;
		}
		#endregion // Constructor


		#region Lifecycle
		/// <summary>
		/// The order matters. AudioEffect, Expander and PresetComboBox are assigned before the base
		/// Initialize runs. Parameters are registered before the converters and the value sync use
		/// them.
		/// </summary>
		public override void Initialize(Ralleria.VOCALOID.VSM.WIVSMAudioEffect vsmEffect)
		{
			this.AudioEffect = vsmEffect;
			this.Expander = this.xPhaserExpander;
			this.PresetComboBox = this.xPresetPullDown;
			Initialize();

			// Each of the nine ParamIndex members is registered, including the two radio-button
			// parameters that have no slider.
			AddParameterDictionary((int)ParamIndex.LFOFreq);
			AddParameterDictionary((int)ParamIndex.LFODepth);
			AddParameterDictionary((int)ParamIndex.PhaseOffset);
			AddParameterDictionary((int)ParamIndex.FeedbackLevel);
			AddParameterDictionary((int)ParamIndex.DryWet);
			AddParameterDictionary((int)ParamIndex.Stage);
			AddParameterDictionary((int)ParamIndex.TempoSyncSw);
			AddParameterDictionary((int)ParamIndex.SyncNote);
			AddParameterDictionary((int)ParamIndex.TypeChange);

			// Each slider gets a converter bound to its parameter index for its text box. Default
			// values are set only when an effect controller exists; otherwise the slider keeps its
			// own default.
			this.xDepthSlider.ValueTextboxConverter = new EffectParameterValueConverter(this, (int)ParamIndex.LFODepth);
			if (this.EffectController != null)
			{
				this.xDepthSlider.ControlDefaultValue = this.EffectController.DefaultParamNormalized((int)ParamIndex.LFODepth);
			}
			this.xRateHzSlider.ValueTextboxConverter = new EffectParameterValueConverter(this, (int)ParamIndex.LFOFreq);
			if (this.EffectController != null)
			{
				this.xRateHzSlider.ControlDefaultValue = this.EffectController.DefaultParamNormalized((int)ParamIndex.LFOFreq);
			}
			this.xRateTempoSlider.ValueTextboxConverter = new EffectParameterValueConverter(this, (int)ParamIndex.SyncNote);
			if (this.EffectController != null)
			{
				this.xRateTempoSlider.ControlDefaultValue = this.EffectController.DefaultParamNormalized((int)ParamIndex.SyncNote);
			}
			this.xPhaseOffsetSlider.ValueTextboxConverter = new EffectParameterValueConverter(this, (int)ParamIndex.PhaseOffset);
			if (this.EffectController != null)
			{
				this.xPhaseOffsetSlider.ControlDefaultValue = this.EffectController.DefaultParamNormalized((int)ParamIndex.PhaseOffset);
			}
			this.xFeedbackSlider.ValueTextboxConverter = new EffectParameterValueConverter(this, (int)ParamIndex.FeedbackLevel);
			if (this.EffectController != null)
			{
				this.xFeedbackSlider.ControlDefaultValue = this.EffectController.DefaultParamNormalized((int)ParamIndex.FeedbackLevel);
			}
			this.xStageSlider.ValueTextboxConverter = new EffectParameterValueConverter(this, (int)ParamIndex.Stage);
			if (this.EffectController != null)
			{
				this.xStageSlider.ControlDefaultValue = this.EffectController.DefaultParamNormalized((int)ParamIndex.Stage);
			}
			this.xDRYWETSlider.ValueTextboxConverter = new EffectParameterValueConverter(this, (int)ParamIndex.DryWet);
			if (this.EffectController != null)
			{
				this.xDRYWETSlider.ControlDefaultValue = this.EffectController.DefaultParamNormalized((int)ParamIndex.DryWet);
			}
			// Enum.GetValues yields the members in ascending order (0, 1, 2, 3, 9, 10, 16, 17,
			// 18). Each one is pushed through OnUpdateAudioEffectValue with its VSM value. Because
			// the value equals the stored one, the committed-property callbacks find no difference
			// and do not commit.
			foreach (int p in Enum.GetValues(typeof(ParamIndex)))
			{
				this.OnUpdateAudioEffectValue(p, this.GetVsmNormalizedValue(p));
			}

			// Subscribing happens after the initial sync, so notices only arrive once the UI
			// already reflects VSM.
			if (this.UpdateObserver != null)
			{
				this.UpdateObserver.Notified += OnUpdateObserverNotified;
			}
		}
		/// <summary>
		/// Mirrors Initialize: it unsubscribes first, then clears the parameter registrations and
		/// drops every slider converter.
		/// </summary>
		protected override void Terminate()
		{
			if (this.UpdateObserver != null)
			{
				this.UpdateObserver.Notified -= OnUpdateObserverNotified;
			}

			ClearParameterDictionary();
			this.xDepthSlider.ValueTextboxConverter = null;
			this.xRateHzSlider.ValueTextboxConverter = null;
			this.xRateTempoSlider.ValueTextboxConverter = null;
			this.xPhaseOffsetSlider.ValueTextboxConverter = null;
			this.xFeedbackSlider.ValueTextboxConverter = null;
			this.xStageSlider.ValueTextboxConverter = null;
			this.xDRYWETSlider.ValueTextboxConverter = null;
		}
		#endregion // Lifecycle


		#region Update
		/// <summary>
		/// Maps a normalized VSM value onto the matching committed property or button. Depth and
		/// rate redraw here explicitly, because the property callbacks skip the redraw when the
		/// value already matches VSM, which is the usual case on this path.
		/// </summary>
		protected override void OnUpdateAudioEffectValue(int index, float valueNormalized)
		{
			ParamIndex paramIndex = (ParamIndex)index;
			switch (paramIndex)
			{
				case ParamIndex.FeedbackLevel:
					FeedbackValue = valueNormalized;
					break;

				case ParamIndex.DryWet:
					DryWetValue = valueNormalized;
					break;

				case ParamIndex.PhaseOffset:
					OffsetValue = valueNormalized;
					break;

				case ParamIndex.LFODepth:
					DepthValue = valueNormalized;
					RedrawGraph(index, valueNormalized);
					break;

				case ParamIndex.LFOFreq:
					FreqValue = valueNormalized;
					RedrawGraph(index, valueNormalized);
					break;

				case ParamIndex.SyncNote:
					SyncNoteValue = valueNormalized;
					// RedrawGraph ignores the value for SyncNote and reads the tick from the
					// current parameter.
					RedrawGraph(index, 0);
					break;

				case ParamIndex.Stage:
					StageValue = valueNormalized;
					break;
				
				// The switch's plain value decides the mode: 0 means Hz and any other value means
				// tempo. For example, a plain value of 1 checks the tempo button, hides the Hz
				// slider and shows the tempo slider. Visibility is set here directly as well.
				case ParamIndex.TempoSyncSw:
					{
						if (this.EffectController == null)
						{
							// Returning here has the same effect as breaking, since nothing
							// follows the switch.
							return;
						}
						float value = this.EffectController.NormalizedParamToPlain((ulong)paramIndex, valueNormalized);
						if (value == 0)
						{
							xBtnHz.IsChecked = true;
							xRateHzSlider.Visibility = Visibility.Visible;
							xRateTempoSlider.Visibility = Visibility.Hidden;
						}
						else
						{
							xBtnTempo.IsChecked = true;
							xRateHzSlider.Visibility = Visibility.Hidden;
							xRateTempoSlider.Visibility = Visibility.Visible;
						}
					}
					break;

				// The plain value is cast to PhaserType, which truncates toward zero: 1.0 selects
				// Phaser1 and 2.0 selects Phaser2. Any other result, such as 0 or 3, changes
				// neither button.
				case ParamIndex.TypeChange:
					{
						if (this.EffectController == null)
						{
							return;
						}
						float value = this.EffectController.NormalizedParamToPlain((ulong)paramIndex, valueNormalized);
						switch ((PhaserType)value)
						{
							case PhaserType.Phaser1:
								xPhaser1Btn.IsChecked = true;
								break;
							case PhaserType.Phaser2:
								xPhaser2Btn.IsChecked = true;
								break;
						}
					}
					break;
				default:
					break;
			}
		}
		#endregion // Update


		#region UIHandlers
		/// <summary>
		/// Identifies the slider whose text box lost focus, then has the base class parse the text
		/// into a value. Text from any other text box is ignored.
		/// </summary>
		private void OnLostFocusTextBox(object sender, RoutedEventArgs e)
		{
			TextBox textBox = sender as TextBox;
			if (textBox == null)
			{
				return;
			}

			int index;
			if (this.xDepthSlider.LostFocusTextBoxEquals(textBox))
			{
				index = (int)ParamIndex.LFODepth;
			}
			else if (this.xRateHzSlider.LostFocusTextBoxEquals(textBox))
			{
				index = (int)ParamIndex.LFOFreq;
			}
			else if (this.xRateTempoSlider.LostFocusTextBoxEquals(textBox))
			{
				index = (int)ParamIndex.SyncNote;
			}
			else if (this.xPhaseOffsetSlider.LostFocusTextBoxEquals(textBox))
			{
				index = (int)ParamIndex.PhaseOffset;
			}
			else if (this.xFeedbackSlider.LostFocusTextBoxEquals(textBox))
			{
				index = (int)ParamIndex.FeedbackLevel;
			}
			else if (this.xStageSlider.LostFocusTextBoxEquals(textBox))
			{
				index = (int)ParamIndex.Stage;
			}
			else if (this.xDRYWETSlider.LostFocusTextBoxEquals(textBox))
			{
				index = (int)ParamIndex.DryWet;
			}
			else
			{
				return;
			}

			string text = textBox.Text;
			float value;
			// On a parse failure, the box is reset to the current parameter string, so invalid
			// text never stays visible. On success, the value is assigned to the committed
			// property, whose callback compares it with VSM and commits.
			if (!LostFocusTextBox(index, text, out value))
			{
				textBox.Text = GetParameterString(index);
				return;
			}

			switch (index)
			{
				case (int)ParamIndex.FeedbackLevel:
					this.FeedbackValue = value;
					return;
				case (int)ParamIndex.DryWet:
					this.DryWetValue = value;
					return;
				case (int)ParamIndex.PhaseOffset:
					this.OffsetValue = value;
					return;
				case (int)ParamIndex.LFODepth:
					this.DepthValue = value;
					return;
				case (int)ParamIndex.LFOFreq:
					this.FreqValue = value;
					return;
				case (int)ParamIndex.SyncNote:
					this.SyncNoteValue = value;
					return;
				case (int)ParamIndex.Stage:
					this.StageValue = value;
					return;
			}
		}

		/// <summary>
		/// Commits the type only when the plain value in VSM differs. Re-checking a button, such as
		/// when OnUpdateAudioEffectValue sets IsChecked from VSM, therefore causes no second
		/// commit.
		/// </summary>
		private void OnCheckedTypeBtn(object sender, RoutedEventArgs e)
		{
			int value = -1;
			if (this.xPhaser1Btn.Equals(sender))
			{
				value = (int)PhaserType.Phaser1;
			}
			else if (this.xPhaser2Btn.Equals(sender))
			{
				value = (int)PhaserType.Phaser2;
			}
			else
			{
				return;
			}

			int index = (int)ParamIndex.TypeChange;
			if (this.GetVsmPlainValue(index) != value)
			{
				this.CommitVsmValue(index, value);
			}
		}
		
		/// <summary>
		/// The Hz button maps to plain 0 and the tempo button to plain 1, each with the matching
		/// slider visibility. The sliders are swapped only when a commit happens; when VSM already
		/// holds the value, OnUpdateAudioEffectValue has already set visibility.
		/// </summary>
		private void OnCheckedBtnTempoSyncSw(object sender, RoutedEventArgs e)
		{
			int value = -1;
			Visibility visibilityHz = Visibility.Hidden;
			Visibility visibilityTempo = Visibility.Hidden;
			if (this.xBtnHz.Equals(sender))
			{
				value = 0;
				visibilityHz = Visibility.Visible;
				visibilityTempo = Visibility.Hidden;
			}
			else if (this.xBtnTempo.Equals(sender))
			{
				value = 1;
				visibilityHz = Visibility.Hidden;
				visibilityTempo = Visibility.Visible;
			}
			else
			{
				return;
			}

			int index = (int)ParamIndex.TempoSyncSw;
			if (this.GetVsmPlainValue(index) != value)
			{
				this.CommitVsmValue(index, value);
				xRateHzSlider.Visibility = visibilityHz;
				xRateTempoSlider.Visibility = visibilityTempo;
			}
		}
		#endregion // UIHandlers

		#region Privates
		/// <summary>
		/// Converts normalized depth and Hz rate to real values for the graph. SyncNote ignores the
		/// value and reads the tick from the current parameter. Any other index leaves the graph
		/// unchanged.
		/// </summary>
		private void RedrawGraph(int index, float value)
		{
			switch (index)
			{
				case (int)ParamIndex.LFODepth:
					this.xPhaserGraph.GphDepth = this.ParamNormalizedToRealValue(index, value);
					break;

				case (int)ParamIndex.LFOFreq:
					this.xPhaserGraph.GphRateHz = this.ParamNormalizedToRealValue(index, value);
					break;

				case (int)ParamIndex.SyncNote:
					this.xPhaserGraph.GphRateTempo = this.GetTickValue(index);
					break;
			}
		}
		#endregion
	}
}
