/*
 * One mixer channel strip, either for a track or, when Track is null, for the master output. Its
 * dependency properties are bound by the XAML. InitMixerFaderControl sets the strip up for the
 * master or for a track and reads the automation values at the song position. UpdateView then
 * keeps the strip in sync with view-model notifications, while OnRefreshLevelMeter feeds peak data
 * to the meter bars. User moves of the volume and panpot sliders go to MainViewModel. Changes to
 * the MIDI-recording flag and the external bus are written back into the track model by their
 * change callbacks.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Globalization;
using System.Threading.Tasks;

using Ralleria.VOCALOID.VAE;
using Ralleria.VOCALOID.VSM;
using Ralleria.VOCALOID.Properties;

namespace Ralleria.VOCALOID.Mixer
{
	/// <summary>
	/// MixerFaderControl.xaml の相互作用ロジック
	/// </summary>
	public partial class MixerFaderControl : UserControl
	{
		/// <summary>
		/// Defaults to true. Its change callback writes the new flag into the track model, but only
		/// for MIDI and MidiAi tracks.
		/// </summary>
		public static readonly DependencyProperty IsEnabledMidiRecordingProperty =
			DependencyProperty.Register(
				nameof(IsEnabledMidiRecording),typeof(bool),typeof(MixerFaderControl),
				new PropertyMetadata(true, (d,e) => (d as MixerFaderControl)?.IsEnabledMidiRecordingPropertyChanged(e))
			);

		/// <summary>
		/// Every new value redraws the meter bars and the peak text through
		/// LevelMeterValuePropertyChanged.
		/// </summary>
		public static readonly DependencyProperty LevelMeterValueProperty =
			DependencyProperty.Register(
				nameof(LevelMeterValue),typeof(LevelMeterInfo),typeof(MixerFaderControl),
				new PropertyMetadata(default(LevelMeterInfo),(d,e) => (d as MixerFaderControl)?.LevelMeterValuePropertyChanged(e))
			);

		/// <summary>
		/// Defaults to 127. Outside stand-alone mode, a new value is pushed to the track's bus
		/// assignment by ExternalAudioBusPropertyChanged.
		/// </summary>
		public static readonly DependencyProperty ExternalAudioBusProperty =
			DependencyProperty.Register(
				nameof(ExternalAudioBus),typeof(int),typeof(MixerFaderControl),
				new PropertyMetadata(127,
									(d,e) => (d as MixerFaderControl)?.ExternalAudioBusPropertyChanged(e))
			);

		/// <summary>
		/// Set from the track's (or sequence's) editable state whenever panpot objects are inserted
		/// or removed.
		/// </summary>
		public static readonly DependencyProperty IsEnabledPanpotProperty =
			DependencyProperty.Register(nameof(IsEnabledPanpot),typeof(bool),typeof(MixerFaderControl));

		public static readonly DependencyProperty IsEnabledVolumeProperty =
			DependencyProperty.Register(nameof(IsEnabledVolume),typeof(bool),typeof(MixerFaderControl));

		/// <summary>
		/// Collapsed by InitMixerFaderControl for the master strip, which has no MIDI or audio
		/// track elements.
		/// </summary>
		public static readonly DependencyProperty MidiOrAudioTrackElementVisibilityProperty =
			DependencyProperty.Register(
				nameof(MidiOrAudioTrackElementVisibility),typeof(Visibility),
				typeof(MixerFaderControl),new PropertyMetadata(Visibility.Visible)
			);

		/// <summary>
		/// InsertTrack collapses this for audio tracks, so only MIDI-type strips show the record
		/// button.
		/// </summary>
		public static readonly DependencyProperty RecVisibilityProperty =
			DependencyProperty.Register(
				nameof(RecVisibility),typeof(Visibility),typeof(MixerFaderControl),
				new PropertyMetadata(Visibility.Visible)
			);

		/// <summary>
		/// The default text uses the same "f1" invariant format as LevelMeterValuePropertyChanged,
		/// so the strip shows the minimum dB before any meter data arrives.
		/// </summary>
		public static readonly DependencyProperty LevelValueTextProperty =
			DependencyProperty.Register(
				nameof(LevelValueText),typeof(string),typeof(MixerFaderControl),
				new PropertyMetadata(
					Common.VolumeMinDB.ToString("f1",CultureInfo.InvariantCulture)
				)
			);

		public static readonly DependencyProperty TrackNoTextProperty =
			DependencyProperty.Register(nameof(TrackNoText),typeof(string),typeof(MixerFaderControl));

		public static readonly DependencyProperty TrackNameTextProperty =
			DependencyProperty.Register(nameof(TrackNameText),typeof(string),typeof(MixerFaderControl));

		public static readonly DependencyProperty TrackColorBrushProperty =
			DependencyProperty.Register(nameof(TrackColorBrush),typeof(Brush),typeof(MixerFaderControl));

		public static readonly DependencyProperty OutputNameTextProperty =
			DependencyProperty.Register(nameof(OutputNameText),typeof(string),typeof(MixerFaderControl));

		public bool IsEnabledMidiRecording
		{
			get { return (bool)GetValue(IsEnabledMidiRecordingProperty); }
			set { SetValue(IsEnabledMidiRecordingProperty, value); }
		}

		public LevelMeterInfo LevelMeterValue
		{
			get { return (LevelMeterInfo)GetValue(LevelMeterValueProperty); }
			set { SetValue(LevelMeterValueProperty, value); }
		}

		public int ExternalAudioBus
		{
			get { return (int)GetValue(ExternalAudioBusProperty); }
			set { SetValue(ExternalAudioBusProperty, value); }
		}

		public bool IsEnabledPanpot
		{
			get { return (bool)GetValue(IsEnabledPanpotProperty); }
			set { SetValue(IsEnabledPanpotProperty, value); }
		}

		public bool IsEnabledVolume
		{
			get { return (bool)GetValue(IsEnabledVolumeProperty); }
			set { SetValue(IsEnabledVolumeProperty, value); }
		}

		public Visibility MidiOrAudioTrackElementVisibility
		{
			get { return (Visibility)GetValue(MidiOrAudioTrackElementVisibilityProperty); }
			set { SetValue(MidiOrAudioTrackElementVisibilityProperty, value); }
		}

		public Visibility RecVisibility
		{
			get { return (Visibility)GetValue(RecVisibilityProperty); }
			set { SetValue(RecVisibilityProperty, value); }
		}

		public string LevelValueText
		{
			get { return (string)GetValue(LevelValueTextProperty); }
			set { SetValue(LevelValueTextProperty, value); }
		}

		public string TrackNoText
		{
			get { return (string)GetValue(TrackNoTextProperty); }
			set { SetValue(TrackNoTextProperty, value); }
		}

		public string TrackNameText
		{
			get { return (string)GetValue(TrackNameTextProperty); }
			set { SetValue(TrackNameTextProperty, value); }
		}

		public Brush TrackColorBrush
		{
			get { return (Brush)GetValue(TrackColorBrushProperty); }
			set { SetValue(TrackColorBrushProperty, value); }
		}

		public string OutputNameText
		{
			get { return (string)GetValue(OutputNameTextProperty); }
			set { SetValue(OutputNameTextProperty, value); }
		}

		/// <summary>
		/// Null means this strip is the master. Nearly every method branches on it, so it must be
		/// set before InitMixerFaderControl is called.
		/// </summary>
		public WIVSMTrack Track { get; set; }

		/// <summary>
		/// Yields null when the application's main window is not a MainWindow; the handlers then
		/// skip their work through the null-conditional calls.
		/// </summary>
		private MainWindow MainWindow => Application.Current?.MainWindow as MainWindow;
		private MainViewModel MainViewModel => MainWindow?.DataContext as MainViewModel;

		/// <summary>
		/// Linear level for -6 dB. It caps the green part of each meter bar, so only the yellow bar
		/// grows above this level.
		/// </summary>
		private readonly double thresholdValue = AudioPlayer.DBtoLevel(-6);

		/// <summary>
		/// Constructor.
		/// </summary>
		public MixerFaderControl()
		{
			// Focusable lets a mouse press on the strip take keyboard focus. Clicking either peak
			// indicator clears the level-over flag, and a double-click in the volume text box
			// selects all of its text.
			InitializeComponent();

			this.Focusable = true;
			MouseDown += OnMixerFaderControlMouseDown;
			xPeakTop.MouseLeftButtonDown += OnResetMixerLevelOver;
			xPeakMid.MouseLeftButtonDown += OnResetMixerLevelOver;
			xMixerVolumeControl.xTextBox.MouseDoubleClick += OnMouseDoubleClick;
		}

		private void OnMixerFaderControlMouseDown(object sender,MouseButtonEventArgs e)
		{
			// Focus() returns true only when focus was actually taken; only then is the press
			// marked handled.
			if(Focus())
			{
				e.Handled = true;
			}
		}

		private void PanpotValueChanged(object sender, RoutedEventArgs e)
		{
			if(sender is not MixerPanpotControl control)
			{
				return;
			}

			// ValueChanged and ValuePreviewChanged both route here. The routed event's name tells
			// a user edit apart from other value changes.
			bool isUserChanged = e.RoutedEvent.Name == BaseSliderTextBoxControl.ValueChangedUserEventName;
			// The slider value is truncated to int before it is passed on.
			MainViewModel?.PanpotControlValueDidChange(Track,(int)control.Value,isUserChanged);
		}

		private void VolumeValueChanged(object sender, RoutedEventArgs e)
		{
			if(sender is not MixerVolumeControl control)
			{
				return;
			}

			bool isUserChanged = e.RoutedEvent.Name == BaseSliderTextBoxControl.ValueChangedUserEventName;
			MainViewModel?.VolumeControlValueDidChange(Track,control.Value,isUserChanged);
		}

		void OnEffectButtonClick(object sender, RoutedEventArgs e)
		{
			// Both view models are required. A track strip opens the effect window for its track;
			// the master strip opens it for the whole sequence.
			if(base.DataContext is not MixerViewModel viewModel || MainViewModel is not MainViewModel mainViewModel)
			{
				return;
			}
			if(Track != null)
			{
				mainViewModel.ShowAudioEffectWindow(this.Track);
				return;
			}
			else
			{
				mainViewModel.ShowAudioEffectWindow(viewModel.VSMSequence);
			}
		}

		void OnMuteButtonClick(object sender, RoutedEventArgs e)
		{
			// Mute, solo and recording toggles act only on track strips; on the master strip the
			// click does nothing.
			if(DataContext is MixerViewModel viewModel && Track != null)
			{
				viewModel.ToggleMute(Track);
			}
		}

		void OnSoloButtonClick(object sender, RoutedEventArgs e)
		{
			if(DataContext is MixerViewModel viewModel && Track != null)
			{
				viewModel.ToggleSolo(Track);
			}
		}

		void OnRecordingButtonClick(object sender,RoutedEventArgs e)
		{
			if(DataContext is MixerViewModel viewModel && Track != null)
			{
				viewModel.ToggleRecording(Track);
			}
		}

		/// <summary>
		/// The master strip reads the mixer output level, and a track strip reads the input level
		/// at its index in the sequence. If that index cannot be obtained as a ulong (for example,
		/// with no MixerViewModel), the previous meter value is kept.
		/// </summary>
		public void OnRefreshLevelMeter()
		{
			if(App.AudioPlayer == null)
			{
				return;
			}

			if(Track is null)
			{
				this.LevelMeterValue = AudioPlayer.GetMixerOutputLevel();
				return;
			}

			if((DataContext as MixerViewModel)?.VSMSequence?.IndexOf(Track) is not ulong trackNo)
			{
				return;
			}

			this.LevelMeterValue = AudioPlayer.GetMixerInputLevel(trackNo);
		}

		/// <summary>
		/// Clears the level-over flag for the mixer output or for this track's input, then marks
		/// the click handled.
		/// </summary>
		private void OnResetMixerLevelOver(object sender,MouseButtonEventArgs e)
		{
			if(App.AudioPlayer == null)
			{
				return;
			}

			if(this.Track is null)
			{
				AudioPlayer.ResetMixerOutputLevelOver();
			}
			else
			{
				AudioPlayer.ResetMixerInputLevelOver(this.Track);
			}
			e.Handled = true;
		}
		
		/// <summary>
		/// Only the master strip in stand-alone mode shows the current device name. Track strips in
		/// stand-alone mode keep the fixed "Main" label set by InsertTrack.
		/// </summary>
		public void OnAudioDeviceChanged(object sender,EventArgs args)
		{
			if(App.AudioPlayer is not AudioPlayer audioPlayer)
			{
				return;
			}

			if(audioPlayer.ConnectMode != VEConnectMode.StandAlone)
			{
				return;
			}

			if(Track != null)
			{
				return;
			}
			this.OutputNameText = audioPlayer.AudioDeviceManager.CurrentDeviceDisplayName();
		}

		/// <summary>
		/// SelectAll is queued on the dispatcher rather than called directly. It therefore runs
		/// after the current double-click input has finished being processed by the text box.
		/// </summary>
		private void OnMouseDoubleClick(object sender,MouseButtonEventArgs e)
		{
			if(sender is TextBox textBox)
			{
				this.Dispatcher.InvokeAsync(() =>
				{
					Task.Delay(0);
					textBox.SelectAll();
				});
			}
		}

		/// <summary>
		/// Initialize MixerFaderControl.
		/// </summary>
		public void InitMixerFaderControl()
		{
			// The handlers are detached first so that repeated initialization does not subscribe
			// them twice. It also means that setting the initial values below cannot reach
			// VolumeValueChanged or PanpotValueChanged and be sent to MainViewModel. If any of the
			// early returns below is taken, the handlers stay detached.
			xMixerVolumeControl.ValueChanged -= VolumeValueChanged;
			xMixerVolumeControl.ValuePreviewChanged -= VolumeValueChanged;
			xMixerPanpotControl.ValueChanged -= PanpotValueChanged;
			xMixerPanpotControl.ValuePreviewChanged -= PanpotValueChanged;

			if(DataContext is not MixerViewModel viewModel)
			{
				return;
			}
			if(viewModel.VSMSequence is not WIVSMSequence sequence)
			{
				return;
			}
			if(viewModel.AutomationUI is not AutomationCalculator automationUI)
			{
				return;
			}
			VSMAbsTick songPosition = viewModel.SongPosition;

			// Master strip: the output is shown as text instead of a combo box. The label is the
			// device name in stand-alone mode, otherwise "Main".
			if(Track is null)
			{
				xOutputComboBox.Visibility = Visibility.Collapsed;
				xOutputTextBlock.Visibility = Visibility.Visible;

				if(App.AudioPlayer is AudioPlayer player && player.ConnectMode == VEConnectMode.StandAlone)
				{
					OnAudioDeviceChanged(this,new EventArgs());
				}
				else
				{
					this.OutputNameText = "Main";
				}

				MidiOrAudioTrackElementVisibility = Visibility.Collapsed;
				TrackNameText = Properties.Resources.AudioEffectWindow_MasterTitle;
				IsEnabledVolume = sequence.IsEditableMasterVolume;
				// The master volume comes from sequence automation at the current song position.
				// isInitialize true marks this as a first load rather than a playback update.
				int volume = automationUI.Volume(viewModel.VSMSequence,songPosition);
				this.UpdateVolume(volume,true);

				// The shared brush is frozen before being assigned, and only if it can be frozen.
				// The track-colour row is then collapsed to zero height because the master has no
				// track colour.
				if(FindResource("Brush_TrackEditorHeaderDeselectedBackgroud") is Brush trackNameBackground && trackNameBackground.CanFreeze)
				{
					trackNameBackground.Freeze();
					xTrackNameBorder.Background = trackNameBackground;
				}
				xTrackColorGridRow.Height = new GridLength(0);
			}
			else
			{
				// Track strip: InsertTrack fills in name, colour, editability and output. Volume
				// and panpot are then read from the track's automation at the song position.
				InsertTrack();
				int trackVolume = automationUI.Volume(Track,songPosition);
				this.UpdateVolume(trackVolume,true);
				int panpot = automationUI.Panpot(Track,songPosition);
				this.UpdatePanpot(panpot,true);
			}

			xMixerVolumeControl.ValueChanged += VolumeValueChanged;
			xMixerVolumeControl.ValuePreviewChanged += VolumeValueChanged;
			xMixerPanpotControl.ValueChanged += PanpotValueChanged;
			xMixerPanpotControl.ValuePreviewChanged += PanpotValueChanged;
		}

		/// <summary>
		/// Add Event updateView in MixerViewModel.
		/// </summary>
		public void AddUpdateViewEvent()
		{
			if(DataContext is not MixerViewModel viewModel)
			{
				return;
			}
			// Each call adds another subscription, so calling this twice makes UpdateView run
			// twice per notification. Pair it with RemoveUpdateViewEvent.
			viewModel.UpdateViewEvent += UpdateView;
		}

		/// <summary>
		/// Remove Event updateView in MixerViewModel.
		/// </summary>
		public void RemoveUpdateViewEvent()
		{
			if(DataContext is MixerViewModel viewModel)
			{
				viewModel.UpdateViewEvent -= UpdateView;
			}
		}

		/// <summary>
		/// MuteButton、SoloButton の チェック状態を更新します。
		/// </summary>
		public void RefreshControllers()
		{
			// The checked states are read from AudioPlayer, not from the buttons, so this resyncs
			// them after changes made elsewhere.
			if(this.DataContext is MixerViewModel && Track != null)
			{
				xMuteButton.IsChecked = AudioPlayer.IsMute(Track);
				xSoloButton.IsChecked = AudioPlayer.IsSolo(Track);
			}
		}

		public void RefreshRecordingState()
		{
			if(Track is WIVSMTrack track)
			{
				// The track is wrapped as a WIVSMMidiTrack just to read its recording flag.
				xRecordingButton.IsChecked = (new WIVSMMidiTrack(track)).IsEnabledMidiRecording;
			}
		}

		private void UpdateView(
			object sender,UpdateViewTypeFlag typeFlags,
			UpdateObserverNotifyEventArgs observer = null,object addition = null
		) {
			// Notifications with no flag, and any received while no sequence is loaded, are
			// ignored.
			if(typeFlags == UpdateViewTypeFlag.Null)
			{
				return;
			}
			if(DataContext is not MixerViewModel viewModel || viewModel.VSMSequence is not WIVSMSequence)
			{
				return;
			}

			switch(typeFlags)
			{
				case UpdateViewTypeFlag.SongPositionChanged:
				{
					// The new song position arrives in addition. Volume, and panpot for tracks,
					// are recomputed from automation with isInitialize false.
					if(addition is not VSMAbsTick songPosition)
					{
						break;
					}

					if((DataContext as MixerViewModel)?.AutomationUI is not AutomationCalculator automation)
					{
						break;
					}

					if(Track is null)
					{
						int volume = automation.Volume(viewModel.VSMSequence,songPosition);
						this.UpdateVolume(volume,false);
					}
					else
					{
						int volume = automation.Volume(Track,songPosition);
						UpdateVolume(volume,false);
						int pan = automation.Panpot(Track,songPosition);
						UpdatePanpot(pan,false);
					}
					break;
				}

				case UpdateViewTypeFlag.ModelChanged:
				{
					// Master-volume model changes matter only to the master strip. The cached
					// automation volume is cleared before being recomputed. Insert and remove can
					// also change whether the master volume is editable, so that flag is refreshed
					// first.
					if(observer?.ObjectsType == typeof(WIVSMMasterVolume))
					{
						if(Track == null && (DataContext as MixerViewModel)?.AutomationUI is AutomationCalculator automationUI)
						{
							Action UpdateVolumeAction = () =>
							{
								automationUI.ClearVolume(viewModel.VSMSequence);

								int volume = viewModel.AutomationUI.Volume(viewModel.VSMSequence,viewModel.SongPosition);
								this.UpdateVolume(volume,false);
							};
							switch(observer?.NotifyType)
							{
								case VSMNotifyType.DidRemove:
								case VSMNotifyType.DidInsert:
								{
									this.IsEnabledVolume = viewModel.VSMSequence.IsEditableMasterVolume;
									UpdateVolumeAction();
									break;
								}

								case VSMNotifyType.DidUpdateValue:
								{
									UpdateVolumeAction();
									break;
								}
							}
						}
					}
					else if(observer?.ObjectsType == typeof(WIVSMMidiTrack)
						|| observer?.ObjectsType == typeof(WIVSMAudioTrack)
					) {
						if(observer != null)
						{
							// Each changed object is compared with this strip's track; other
							// tracks' notifications are ignored.
							foreach(object instance in observer.Objects)
							{
								if(this.Track != null && this.Track.Equals(instance))
								{
									switch(observer.NotifyType)
									{
										case VSMNotifyType.DidInsert:
										{
											InsertTrack();
											break;
										}
										case VSMNotifyType.DidUpdateMidiIn:
										{
											var midiTrack = new WIVSMMidiTrack(this.Track);
											// The flag is assigned only when the view and the
											// model differ. The assignment runs
											// IsEnabledMidiRecordingPropertyChanged, which writes
											// the same value back into the model.
											if(this.IsEnabledMidiRecording ^ midiTrack.IsEnabledMidiRecording)
											{
												this.IsEnabledMidiRecording = midiTrack.IsEnabledMidiRecording;
											}
											break;
										}

										case VSMNotifyType.DidUpdateColor:
										{
											if(this.Track.GetSelectedStrokeBrush() is Brush selectedStrokeBrush)
											{
												this.TrackColorBrush = selectedStrokeBrush;
											}
											break;
										}

										case VSMNotifyType.DidUpdateName:
										{
											this.TrackNameText = this.Track.Name;
											break;
										}
									}
								}
							}
						}
					}
					else if(observer?.ObjectsType == typeof(WIVSMPanpot))
					{
						// Only the first changed panpot is checked, and only when its parent is
						// this strip's track. The cached panpot is cleared, and editability is
						// refreshed on insert or remove.
						if(observer?.Objects[0] is WIVSMPanpot panpot)
						{
							if(this.Track != null && this.Track.Equals(panpot?.Parent))
							{
								if((DataContext as MixerViewModel)?.AutomationUI is AutomationCalculator automationUI)
								{
									Action UpdatePanpotAction = () =>
									{
										automationUI.ClearPanpot(this.Track);

										int pan = viewModel.AutomationUI.Panpot(Track,viewModel.SongPosition);
										this.UpdatePanpot(pan,false);
									};
									switch(observer?.NotifyType)
									{
										case VSMNotifyType.DidRemove:
										case VSMNotifyType.DidInsert:
										{
											this.IsEnabledPanpot = Track.IsEditablePanpot;
											UpdatePanpotAction();
											break;
										}

										case VSMNotifyType.DidUpdateValue:
										{
											UpdatePanpotAction();
											break;
										}
									}
								}
							}
						}
					}
					else if(observer?.ObjectsType == typeof(WIVSMTrackVolume))
					{
						// Same pattern as for panpot: the first changed track volume must belong
						// to this track. Then the cache is cleared, the value is recomputed and,
						// on insert or remove, editability is refreshed.
						if(observer?.Objects[0] is WIVSMTrackVolume volume)
						{
							if(this.Track != null && this.Track.Equals(volume?.Parent))
							{
								if((DataContext as MixerViewModel)?.AutomationUI is AutomationCalculator automationUI)
								{
									Action UpdateVolumeAction = () =>
									{
										automationUI.ClearVolume(this.Track);

										int trackVolume = viewModel.AutomationUI.Volume(Track,viewModel.SongPosition);
										this.UpdateVolume(trackVolume,false);
									};

									switch(observer?.NotifyType)
									{
										case VSMNotifyType.DidRemove:
										case VSMNotifyType.DidInsert:
										{
											this.IsEnabledVolume = Track.IsEditableVolume;
											UpdateVolumeAction();
											break;
										}

										case VSMNotifyType.DidUpdateValue:
										{
											UpdateVolumeAction();
											break;
										}
									}
								}
							}
						}
					}
					break;
				}
			}
		}

		/// <summary>
		/// Does nothing for the master strip.
		/// </summary>
		private void InsertTrack()
		{
			if(Track == null)
			{
				return;
			}

			RecVisibility = (Track.Type == VSMTrackType.Audio)
			? Visibility.Collapsed
			: Visibility.Visible;

			this.RefreshControllers();
			this.RefreshRecordingState();

			this.TrackNameText = Track.Name;
			if(Track.GetSelectedStrokeBrush() is Brush selectedStrokeBrush)
			{
				TrackColorBrush = selectedStrokeBrush;
			}

			IsEnabledPanpot = Track.IsEditablePanpot;
			IsEnabledVolume = Track.IsEditableVolume;

			// In stand-alone mode every track outputs to "Main". Otherwise a combo box lists the
			// external buses and shows the track's current bus. Setting ExternalAudioBus here runs
			// its change callback, which finds the bus unchanged and writes nothing.
			if(App.AudioPlayer is AudioPlayer player && player.ConnectMode == VEConnectMode.StandAlone)
			{
				xOutputComboBox.Visibility = Visibility.Collapsed;
				xOutputTextBlock.Visibility = Visibility.Visible;
				this.OutputNameText = "Main";
			}
			else
			{
				xOutputComboBox.Visibility = Visibility.Visible;
				xOutputTextBlock.Visibility = Visibility.Collapsed;
				xOutputComboBox.ItemsSource = App.AudioPlayer?.GetExternalBusNames;
				ExternalAudioBus = (int)Track.GetBusNo();
			}
		}

		private void UpdatePanpot(int panpot,bool isInitialize)
		{
			xMixerPanpotControl.RefreshUI(panpot, isInitialize);
		}

		private void UpdateVolume(int volume,bool isInitialize)
		{
			// The stored volume is divided by 10 before conversion, e.g. a stored 60 becomes
			// CalcVolume(6.0). The resulting dB value is what the volume slider displays.
			double dB = Common.CalcVolume(volume/10.0);
			xMixerVolumeControl.RefreshUI(dB, isInitialize);
		}

		/// <summary>
		/// Writes the recording flag into the model only for MIDI and MidiAi tracks. Audio tracks
		/// and the master strip ignore the change.
		/// </summary>
		private void IsEnabledMidiRecordingPropertyChanged(DependencyPropertyChangedEventArgs e)
		{
			if(Track == null)
			{
				return;
			}
			if(Track.Type != VSMTrackType.Midi && Track.Type != VSMTrackType.MidiAi)
			{
				return;
			}

			bool isEnabled = (bool)e.NewValue;

			var midiTrack = new WIVSMMidiTrack(this.Track);
			midiTrack.IsEnabledMidiRecording = isEnabled;
		}

		private void LevelMeterValuePropertyChanged(DependencyPropertyChangedEventArgs e)
		{
			var peak = (LevelMeterInfo)e.NewValue;

			// ViewModel初期化中に不正な値が入ってくるため
			if(xLevelPanel.ActualHeight <= 0)
			{
				return;
			}

			xPeakL.Visibility = peak.ChL.IsLevelOver ? Visibility.Visible : Visibility.Collapsed;
			xPeakR.Visibility = peak.ChR.IsLevelOver ? Visibility.Visible : Visibility.Collapsed;

			float tempDb = AudioPlayer.DBtoLevel(peak.ChL.PeakHold);
			// Green height is panel height × min(thresholdValue, level); yellow height is panel
			// height × min(1, level). For a 200 px panel, a level of 1.5 caps the yellow bar at
			// 200 px, while a level at or below thresholdValue gives both bars the same height.
			// Max(0, …) keeps negative products out of Height.
			xGreenLevelL.Height = Math.Max(0,xLevelPanel.ActualHeight * Math.Min(thresholdValue,tempDb));
			xYellowLevelL.Height = Math.Max(0,xLevelPanel.ActualHeight * Math.Min(1,tempDb));
			tempDb = AudioPlayer.DBtoLevel(peak.ChR.PeakHold);
			xGreenLevelR.Height = Math.Max(0,xLevelPanel.ActualHeight * Math.Min(thresholdValue,tempDb));
			xYellowLevelR.Height = Math.Max(0,xLevelPanel.ActualHeight * Math.Min(1,tempDb));

			// The text shows the louder channel's peak hold, raised to VolumeMinDB when it is
			// lower. It is formatted with one decimal in the invariant culture, matching the
			// property's default.
			float level = Math.Max(peak.ChL.PeakHold,peak.ChR.PeakHold);
			level = level <= (float)Common.VolumeMinDB ? (float)Common.VolumeMinDB : level;
			LevelValueText = level.ToString("f1",CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Returns without action for the master strip, with no sequence, or in stand-alone mode.
		/// </summary>
		private void ExternalAudioBusPropertyChanged(DependencyPropertyChangedEventArgs e)
		{
			if(Track == null)
			{
				return;
			}

			if((this.DataContext as MixerViewModel)?.VSMSequence is not WIVSMSequence sequence)
			{
				return;
			}

			if(App.AudioPlayer is not AudioPlayer audioPlayer)
			{
				return;
			}
			if(audioPlayer.ConnectMode == VEConnectMode.StandAlone)
			{
				return;
			}

			// UpdateValue で AurioPlayer からモデルを更新し、
			// 外部バスにセットした場合にこの処理が実行される
			int number = (int)e.NewValue;
			// Writes only when the bus really changes, which avoids a loop when the model already
			// holds this number. After the write, the audio routing is rebuilt and the sequence is
			// marked as modified outside the edit history.
			if((int)Track.GetBusNo() != number)
			{
				Track.SetBusNo((uint)number);
				audioPlayer.UpdateAudioBus(sequence);
				sequence.IsModifiedOutsideOfEditHistory = true;
			}
		}
	}
}
