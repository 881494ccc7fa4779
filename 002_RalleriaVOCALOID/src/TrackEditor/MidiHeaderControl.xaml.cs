/*
 * Shows the header column for one MIDI track in the track editor: the track name and icon, mute,
 * solo and record buttons, volume and panpot sliders, lane fold boxes and a level meter. The
 * control's height comes from three dependency properties, one each for the track, volume and
 * panpot lanes. They are recomputed from the lane heights stored on the track times the shared
 * vertical zoom. OnLoaded runs once to seed the sliders from automation at the song position and
 * to hook up their change events. After that, UpdateView receives change notifications and updates
 * only the parts tied to this control's own track.
 */
#nullable enable
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.TrackEditor
{
    /// <summary>
    /// 「ヘッダー部分のウインドウ。」の相互作用ロジック
    /// </summary>
    public partial class MidiHeaderControl : HeaderControlBase
    {
        /// <summary>
        /// Null whenever the DataContext is missing or is not a TrackEditorViewModel, so every use
        /// goes through a null-conditional call.
        /// </summary>
        private TrackEditorViewModel? TrackEditorVM => DataContext as TrackEditorViewModel;

        #region Constructor

        /// <summary>
        /// Wires every event here except the volume and panpot value handlers, which OnLoaded
        /// attaches only once its view-model checks pass.
        /// </summary>
        public MidiHeaderControl()
        {
            InitializeComponent();

            // OnLoaded unsubscribes itself at its end, so the load-time setup runs once even if
            // the control is unloaded and loaded again.
            Loaded += OnLoaded;
            MouseDoubleClick += OnMouseDoubleClick;
            xTrackLabel.MouseRightButtonUp += OnTrackLabelMouseRightButtonUp;

            // テキストボックス系
            xTrackVolumeControl.xTextBox.MouseDoubleClick += OnVolumeTextBoxMouseDoubleClick;

            // クリックでヘッダビューにフォーカスを移動させる
            xEffectButton.PushToggleButtonMouseDownDelegate += OnPushToggleButtonMouseDown;
            // The toggle buttons and fold boxes all share one handler that moves keyboard focus to
            // the header view.
            xMuteButton.PushToggleButtonMouseDownDelegate += OnPushToggleButtonMouseDown;
            xSoloButton.PushToggleButtonMouseDownDelegate += OnPushToggleButtonMouseDown;
            xRecordButton.PushToggleButtonMouseDownDelegate += OnPushToggleButtonMouseDown;
            xVolumeLaneFold.LaneFoldCheckBoxMouseDownDelegate += OnLaneFoldCheckBoxMouseDown;
            xPanpotLaneFold.LaneFoldCheckBoxMouseDownDelegate += OnLaneFoldCheckBoxMouseDown;
        }

        #endregion

        #region DependencyProperty

        /// <summary>
        /// AddOwner shares TrackEditorViewModel's zoom property, so a binding to the view model's
        /// zoom drives this callback. Each lane height is the stored lane height times the zoom,
        /// passed through NormalizeTrackHeight, and a folded lane gets 0. For example,
        /// HeightTrackLane 80 at zoom 1.5 normalizes 120 for MidiHeight.
        /// </summary>
        public static readonly DependencyProperty SliderVerticalZoomProperty =
            TrackEditorViewModel.SliderVerticalZoomProperty.AddOwner(
                typeof(MidiHeaderControl),
                new PropertyMetadata(
                    (double)0,
                    (d, e) =>
                    {
                        if (d is MidiHeaderControl owner)
                        {
                            // Before a track is assigned, a zoom change leaves all three heights
                            // at their current values.
                            if (owner.Track is { } track)
                            {
                                owner.MidiHeight = TrackEditorViewModel.NormalizeTrackHeight(track.HeightTrackLane * (double)e.NewValue);
                                owner.VolumeHeight = track.IsFoldedVolumeLane ? 0 : TrackEditorViewModel.NormalizeTrackHeight(track.HeightVolumeLane * (double)e.NewValue);
                                owner.PanpotHeight = track.IsFoldedPanpotLane ? 0 : TrackEditorViewModel.NormalizeTrackHeight(track.HeightPanpotLane * (double)e.NewValue);
                            }
                        }
                    }
                )
            );

        /// <summary>
        /// Read by UpdateView and UpdateHeader, so they rebuild heights with the same zoom factor
        /// the callback uses.
        /// </summary>
        private double SliderVerticalZoom
        {
            get => (double)GetValue(SliderVerticalZoomProperty);
            set => SetValue(SliderVerticalZoomProperty, value);
        }

        /// <summary>
        /// This height and the next two feed UpdateIconViewbox, where their sum picks the icon
        /// size. Only MidiHeight decides slider visibility.
        /// </summary>
        public static readonly DependencyProperty MidiHeightProperty =
            DependencyProperty.Register(nameof(MidiHeight), typeof(double), typeof(MidiHeaderControl));

        private double MidiHeight
        {
            get => (double)GetValue(MidiHeightProperty);
            set => SetValue(MidiHeightProperty, value);
        }

        public static readonly DependencyProperty VolumeHeightProperty =
            DependencyProperty.Register(nameof(VolumeHeight), typeof(double), typeof(MidiHeaderControl));

        private double VolumeHeight
        {
            get => (double)GetValue(VolumeHeightProperty);
            set => SetValue(VolumeHeightProperty, value);
        }

        public static readonly DependencyProperty PanpotHeightProperty =
            DependencyProperty.Register(nameof(PanpotHeight), typeof(double), typeof(MidiHeaderControl));

        private double PanpotHeight
        {
            get => (double)GetValue(PanpotHeightProperty);
            set => SetValue(PanpotHeightProperty, value);
        }

        /// <summary>
        /// Written by OnRefreshLevelMeter with the mixer input level for this track's position in
        /// the sequence.
        /// </summary>
        public static readonly DependencyProperty LevelMeterValueProperty =
            DependencyProperty.Register(nameof(LevelMeterValue), typeof(LevelMeterInfo), typeof(MidiHeaderControl));

        public LevelMeterInfo LevelMeterValue
        {
            get => (LevelMeterInfo)GetValue(LevelMeterValueProperty);
            set => SetValue(LevelMeterValueProperty, value);
        }

        #endregion

        /// <summary>
        /// Hides the base Track with a typed view; the explicit cast throws if the base holds a
        /// track that is not a WIVSMMidiTrack.
        /// </summary>
        public new WIVSMMidiTrack Track
        {
            get => (WIVSMMidiTrack)base.Track;
            set => base.Track = value;
        }

        /// <summary>
        /// Walks from the application's main window to its track editor header view. It yields null
        /// if any step is missing, for example before the main window exists.
        /// </summary>
        private static HeaderView? TrackHeaderView => (Application.Current?.MainWindow as MainWindow)?.xTrackEditorDiv?.xHeaderView;

        #region HeaderControlBase 実装

        protected override System.Windows.Media.Visual TrackPanel => xTrackPanel;
        protected override System.Windows.Media.Visual TrackSelectBorder => xTrackSelectBorder;
        protected override System.Windows.Media.Visual VolumePanel => xVolumePanel;
        protected override System.Windows.Media.Visual PanpotPanel => xPanpotPanel;
        protected override Grid TrackLabel => xTrackLabel;
        protected override TrackColorSelectPopup TrackColorSelectPopup => xTrackColorSelectPopup;
        public override TrackNameEditControl TrackNameEditControl => xTrackName;
        public override TrackVolumeControl TrackVolumeControl => xTrackVolumeControl;
        public override TrackPanpotControl TrackPanpotControl => xTrackPanpotControl;
        public override LevelMeterView LevelMeterView => xLevelMeterView;

        #endregion

        #region Event Handler

        /// <summary>
        /// パレットの上で押した時の処理
        /// </summary>
        private void OnPushToggleButtonMouseDown(object? sender, MouseButtonEventArgs e)
        {
            // Moves focus off the pressed button onto the whole header view.
            TrackHeaderView?.Focus();
        }

        /// <summary>
        /// チェックボックスの上で押した時の処理
        /// </summary>
        private void OnLaneFoldCheckBoxMouseDown(object? sender, MouseButtonEventArgs e)
        {
            TrackHeaderView?.Focus();
        }

        /// <summary>
        /// The order matters: the name control gets the track first, then the sliders are seeded
        /// with isInitialize true, and only then are the value handlers attached.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            TrackNameEditControl.SetTrack(this.Track);

            // If any of these is null at load, the sliders are neither seeded nor subscribed.
            // Since OnLoaded detaches itself, they stay unsubscribed afterwards.
            if (DataContext is TrackEditorViewModel vm &&
                vm.VSMSequence is not null &&
                MainVM is not null &&
                vm.AutomationUI is not null &&
                this.Track is not null)
            {
                // オートメーションの状態取得とアップデート
                var songPosition = MainVM.SongPosition;

                // ボリュームのオートメーションをアップデート
                var volume = vm.AutomationUI.Volume(Track, songPosition);
                UpdateVolume(volume, true);

                // パンポットのオートメーションをアップデート
                var panpot = vm.AutomationUI.Panpot(Track, songPosition);
                UpdatePanpot(panpot, true);

                // Both the committed and the preview events share one handler. The handler tells
                // them apart by the routed event name.
                xTrackVolumeControl.ValueChanged += VolumeValueChanged;
                xTrackVolumeControl.ValuePreviewChanged += VolumeValueChanged;
                xTrackPanpotControl.ValueChanged += PanpotValueChanged;
                xTrackPanpotControl.ValuePreviewChanged += PanpotValueChanged;

                if (Track is { } midiTrack)
                {
                    // Only Midi and MidiAi tracks get an icon. Any other type leaves the viewbox
                    // child as it was. A resource that is not a Viewbox sets the child to null
                    // through the as cast.
                    switch (midiTrack.Type)
                    {
                        case VSMTrackType.Midi:
                            xMIDIHeaderControlIconViewbox.Child =
                                xTrackLabel.FindResource("TrackKindIconV") as Viewbox;
                            break;
                        case VSMTrackType.MidiAi:
                            xMIDIHeaderControlIconViewbox.Child =
                                xTrackLabel.FindResource("TrackKindIconAI") as Viewbox;
                            break;
                    }
                }
            }

            Loaded -= OnLoaded;
        }

        /// <summary>
        /// パンポットのValueChangedイベント
        /// </summary>
        private void PanpotValueChanged(object sender, RoutedEventArgs e)
        {
            // ValueChangedUserEventのときのみオートメーションへ随時反映
            if (sender is not TrackPanpotControl control) return;
            // True only for the user-driven ValueChanged event, so MainVM is told to write
            // automation live. Preview changes pass false.
            var isAutomation = e.RoutedEvent.Name == BaseSliderTextBoxControl.ValueChangedUserEventName;
            // The slider's double value is truncated to int for panpot, while volume passes its
            // double value through unchanged.
            MainVM?.PanpotControlValueDidChange(Track!, (int)control.Value, isAutomation);
        }

        /// <summary>
        /// ボリュームのValueChangedイベント
        /// </summary>
        private void VolumeValueChanged(object sender, RoutedEventArgs e)
        {
            // Mirrors the panpot handler, with the same split between the user event and preview
            // events.
            if (sender is not TrackVolumeControl control) return;

            // ValueChangedUserEventのときのみオートメーションへ随時反映
            var isAutomation = e.RoutedEvent.Name == BaseSliderTextBoxControl.ValueChangedUserEventName;
            MainVM?.VolumeControlValueDidChange(Track!, control.Value, isAutomation);
        }

        /// <summary>
        /// Opens the audio effect window only when a track is assigned.
        /// </summary>
        private void OnEffectButtonClick(object sender, RoutedEventArgs e)
        {
            if (Track is { })
                MainVM?.ShowAudioEffectWindow(Track);
        }

        private void OnMuteButtonClick(object sender, RoutedEventArgs e)
        {
            // Mute, solo and record toggles go to the track editor view model. The button state is
            // then refreshed from the player or mixer in RefreshControllers and
            // RefreshRecordingState.
            TrackEditorVM?.ToggleMute(Track);
        }

        private void OnSoloButtonClick(object sender, RoutedEventArgs e)
        {
            TrackEditorVM?.ToggleSolo(Track);
        }

        private void OnRecordButtonClick(object sender, RoutedEventArgs e)
        {
            TrackEditorVM?.ToggleRecording(Track);
        }

        #endregion

        #region Update Content

        /// <summary>
        /// Skips the update when no audio player exists, no sequence is loaded, or IndexOf gives no
        /// index for this track. Otherwise the track's index in the sequence is used as the mixer
        /// input number.
        /// </summary>
        public override void OnRefreshLevelMeter()
        {
            var sequence = TrackEditorVM?.VSMSequence;
            if (App.AudioPlayer == null || sequence is null ||
                sequence.IndexOf(Track) is not { } index)
                return;

            LevelMeterValue = AudioPlayer.GetMixerInputLevel(index);
        }

        /// <summary>
        /// 「Mute」，「Solo」のボタン状態更新
        /// </summary>
        public void RefreshControllers()
        {
            // Mute and solo are queried with a new WIVSMMidiTrack constructed from Track, not with
            // Track itself.
            if (Track == null) return;
            WIVSMMidiTrack track = new WIVSMMidiTrack(Track);
            xMuteButton.IsChecked = AudioPlayer.IsMute(track);
            xSoloButton.IsChecked = AudioPlayer.IsSolo(track);
        }

        /// <summary>
        /// レコーディングボタンの状態更新
        /// </summary>
        public void RefreshRecordingState()
        {
            // Needs both the mixer view model and a track; if either is missing, the record button
            // keeps its current state.
            if (MixerVM is null || Track is null) return;
            WIVSMMidiTrack track = new WIVSMMidiTrack(Track);
            xRecordButton.IsChecked = MixerVM.IsRecording(track);
        }

        protected override void UpdateView(object? sender, UpdateViewTypeFlag typeFlags, UpdateObserverNotifyEventArgs? observer = null, object? addition = null)
        {
            // A zero flag set means nothing changed. The switch below compares typeFlags for exact
            // equality, so a value combining several flags matches no case and changes nothing.
            if (typeFlags == 0)
            {
                return;
            }
            if (TrackEditorVM is not { } vm)
            {
                return;
            }

            if (MainVM is not { } mainVM)
            {
                return;
            }

            switch (typeFlags)
            {
                // Fold changes carry the affected track in addition. Only a matching track
                // refreshes the fold boxes and the volume and panpot heights, and a folded lane
                // collapses to 0.
                case UpdateViewTypeFlag.LaneFoldChanged:
                    if (addition is WIVSMTrack foldChangedTrack &&
                        Track is not null &&
                        Track.Equals(foldChangedTrack))
                    {
                        xVolumeLaneFold.IsChecked = Track.IsFoldedVolumeLane;
                        VolumeHeight = Track.IsFoldedVolumeLane ? 0 : TrackEditorViewModel.NormalizeTrackHeight(Track.HeightVolumeLane * SliderVerticalZoom);
                        xPanpotLaneFold.IsChecked = Track.IsFoldedPanpotLane;
                        PanpotHeight = Track.IsFoldedPanpotLane ? 0 : TrackEditorViewModel.NormalizeTrackHeight(Track.HeightPanpotLane * SliderVerticalZoom);
                    }
                    break;
                // Selection changes only re-read mute, solo and record states; heights and sliders
                // are left alone.
                case UpdateViewTypeFlag.TrackSelectionChanged:
                    {
                        RefreshControllers();
                        RefreshRecordingState();
                    }
                    break;
                // The track lane height changes both the icon size and which sliders fit, so both
                // layout helpers run.
                case UpdateViewTypeFlag.TrackLaneHeightChanged:
                    if (addition is WIVSMTrack heightTrack &&
                        Track is not null &&
                        Track.Equals(heightTrack))
                    {
                        MidiHeight = TrackEditorViewModel.NormalizeTrackHeight(Track.HeightTrackLane * SliderVerticalZoom);
                        UpdateIconViewbox();
                        UpdateTrackHeaderControlVisible();
                    }
                    break;
                // The volume and panpot lane heights count only toward the summed height that
                // sizes the icon. Slider visibility depends on MidiHeight alone, so it is not
                // recomputed here.
                case UpdateViewTypeFlag.VolumeLaneHeightChanged:
                    if (addition is WIVSMTrack volumeHeightTrack &&
                        Track is not null &&
                        Track.Equals(volumeHeightTrack))
                    {
                        VolumeHeight = TrackEditorViewModel.NormalizeTrackHeight(Track.HeightVolumeLane * SliderVerticalZoom);
                        UpdateIconViewbox();
                    }
                    break;
                case UpdateViewTypeFlag.PanpotLaneHeightChanged:
                    if (addition is WIVSMTrack panpotHeightTrack &&
                        Track is not null &&
                        Track.Equals(panpotHeightTrack))
                    {
                        PanpotHeight = TrackEditorViewModel.NormalizeTrackHeight(Track.HeightPanpotLane * SliderVerticalZoom);
                        UpdateIconViewbox();
                    }
                    break;
                // addition carries the new position as a VSMAbsTick. The sliders take the
                // automation values there with isInitialize false, unlike the seeding in OnLoaded.
                case UpdateViewTypeFlag.SongPositionChanged:
                    if (addition is VSMAbsTick position &&
                        Track is not null &&
                        vm.AutomationUI is not null)
                    {
                        int volume = vm.AutomationUI.Volume(Track, position);
                        UpdateVolume(volume, false);

                        int panpot = vm.AutomationUI.Panpot(Track, position);
                        UpdatePanpot(panpot, false);
                    }
                    break;
                // The heights themselves are recomputed by the SliderVerticalZoom callback. This
                // branch only re-lays out the icon and sliders from the current height values.
                case UpdateViewTypeFlag.VerticalZoomed:
                    {
                        UpdateIconViewbox();
                        UpdateTrackHeaderControlVisible();
                    }

                    break;
                // Model notifications are routed by the notified object type: tracks, track
                // volume, or panpot. Notifications without observer data are ignored.
                case UpdateViewTypeFlag.ModelChanged:
                    {
                        if (observer is null) break;
                        Type type = observer.ObjectsType;
                        var notifyType = observer.NotifyType;

                        if (type == typeof(WIVSMMidiTrack))
                        {
                            switch (notifyType)
                            {
                                // Track insertion and removal need no action in an existing
                                // header.
                                case VSMNotifyType.DidInsert:
                                case VSMNotifyType.DidRemove:
                                    break;

                                case VSMNotifyType.DidUpdateName:
                                    // Only the first matching track is handled; the loop stops
                                    // once this control's track is found.
                                    foreach (var track in observer.Objects.OfType<WIVSMMidiTrack>())
                                    {
                                        if (track.Equals(Track))
                                        {
                                            xTrackName.Text = Track.Name;
                                            break;
                                        }
                                    }

                                    break;

                                case VSMNotifyType.DidUpdateColor:
                                    foreach (var track in observer.Objects.OfType<WIVSMMidiTrack>())
                                    {
                                        if (track.Equals(Track))
                                        {
                                            this.TrackColorBrush = Track.GetSelectedStrokeBrush();
                                            break;
                                        }
                                    }

                                    break;

                                case VSMNotifyType.DidUpdateMidiIn:
                                    foreach (var track in observer.Objects.OfType<WIVSMMidiTrack>())
                                    {
                                        if (track.Equals(Track))
                                        {
                                            // The button is written only when its state differs
                                            // from the track's MIDI recording flag.
                                            var state = xRecordButton.IsChecked;
                                            if (state != track.IsEnabledMidiRecording)
                                            {
                                                xRecordButton.IsChecked = track.IsEnabledMidiRecording;
                                            }
                                            break;
                                        }
                                    }
                                    break;
                            }
                        }
                        else if (type == typeof(WIVSMTrackVolume))
                        {
                            // Only the first notified volume object is checked to decide whether
                            // this track is affected.
                            var volume = observer.Objects?[0] as WIVSMTrackVolume;

                            switch (notifyType)
                            {
                                // Insert and remove also re-read IsEditableVolume to enable or
                                // disable the slider. A value update only re-evaluates automation.
                                case VSMNotifyType.DidInsert:
                                case VSMNotifyType.DidRemove:
                                    if (Track is not null && Track.Equals(volume?.Parent))
                                    {
                                        if (vm.AutomationUI is not { } calculator) break;

                                        xTrackVolumeControl.IsEnabled = Track.IsEditableVolume;
                                        // Clears the calculator's volume state for this track,
                                        // then queries it again at the current song position.
                                        calculator.ClearVolume(Track);
                                        UpdateVolume(calculator.Volume(Track, mainVM.SongPosition), false);
                                    }
                                    break;

                                case VSMNotifyType.DidUpdateValue:
                                    if (Track is not null)
                                    {
                                        if (Track.Equals(volume?.Parent))
                                        {
                                            if (vm.AutomationUI is { } calculator)
                                            {
                                                calculator.ClearVolume(Track);
                                                UpdateVolume(calculator.Volume(Track, mainVM.SongPosition), false);
                                            }
                                        }
                                    }
                                    break;
                                default:
                                    break;
                            }
                        }
                        else if (type == typeof(WIVSMPanpot))
                        {
                            // Panpot handling follows the volume branch, with only the first
                            // notified object examined.
                            var panpot = observer.Objects?[0] as WIVSMPanpot;
                            switch (notifyType)
                            {
                                case VSMNotifyType.DidInsert:
                                case VSMNotifyType.DidRemove:
                                    if (Track is not null && vm.AutomationUI is { } calculator &&
                                        Track.Equals(panpot?.Parent))
                                    {
                                        // As with volume, only insert and remove re-evaluate
                                        // whether the panpot slider is editable.
                                        xTrackPanpotControl.IsEnabled = Track.IsEditablePanpot;
                                        calculator.ClearPanpot(Track);
                                        UpdatePanpot(calculator.Panpot(Track, mainVM.SongPosition), false);
                                    }
                                    break;

                                case VSMNotifyType.DidUpdateValue:
                                    if (Track is not null && vm.AutomationUI is { } calc)
                                    {
                                        if (Track.Equals(panpot?.Parent))
                                        {
                                            calc.ClearPanpot(Track);
                                            UpdatePanpot(calc.Panpot(Track, mainVM.SongPosition), false);
                                        }
                                    }
                                    break;
                            }
                        }

                        break;
                    }
                // These notifications do not concern a track header, so they are accepted and
                // ignored.
                case UpdateViewTypeFlag.PartNameChanged:
                    break;
                case UpdateViewTypeFlag.AllParameterSelectionChanged:
                    break;
                case UpdateViewTypeFlag.TimeSigSelectionChanged:
                    break;
                case UpdateViewTypeFlag.TempoSelectionChanged:
                    break;
                case UpdateViewTypeFlag.MasterVolumeSelectionChanged:
                    break;
            }
        }

        /// <summary>
        /// 画面の更新
        /// </summary>
        public override void UpdateHeader()
        {
            // Full refresh: name, the three heights at the current zoom, fold boxes, button
            // states, editability and layout. Nothing happens while no track is assigned.
            if (Track == null) return;

            xTrackName.Text = Track.Name;
            MidiHeight = TrackEditorViewModel.NormalizeTrackHeight(Track.HeightTrackLane * SliderVerticalZoom);
            xVolumeLaneFold.IsChecked = Track.IsFoldedVolumeLane;
            VolumeHeight = Track.IsFoldedVolumeLane ? 0 : TrackEditorViewModel.NormalizeTrackHeight(Track.HeightVolumeLane * SliderVerticalZoom);
            xPanpotLaneFold.IsChecked = Track.IsFoldedPanpotLane;
            PanpotHeight = Track.IsFoldedPanpotLane ? 0 : TrackEditorViewModel.NormalizeTrackHeight(Track.HeightPanpotLane * SliderVerticalZoom);

            // ボタン等の更新
            RefreshControllers();
            RefreshRecordingState();

            // 編集不可のレーンのコントロールを無効化
            xTrackVolumeControl.IsEnabled = Track.IsEditableVolume;
            xTrackPanpotControl.IsEnabled = Track.IsEditablePanpot;

            UpdateIconViewbox();
            UpdateTrackHeaderControlVisible();
        }

        /// <summary> パンポットコントローラの更新 </summary>
        /// <param name="panpot">値</param>
        /// <param name="isInitialize">初めて呼び出す時はtrue</param>
        private void UpdatePanpot(int panpot, bool isInitialize)
        {
            xTrackPanpotControl.RefreshUI(panpot, isInitialize);
        }

        /// <summary> ボリュームコントローラの更新 </summary>
        /// <param name="volume">値</param>
        /// <param name="isInitialize">初めて呼び出す時はtrue</param>
        private void UpdateVolume(int volume, bool isInitialize)
        {
            // The stored volume is divided by 10 before conversion, so an automation value of 120
            // reaches Common.CalcVolume as 12.0.
            var value = Common.CalcVolume(volume / 10d);
            xTrackVolumeControl.RefreshUI(value, isInitialize);
        }

        #endregion

        #region UpdateUI

        private void UpdateIconViewbox()
        {
            // The summed height of all three lanes picks the layout. For example, 30 + 0 + 0 = 30
            // is under 50 and gives the compact 19-pixel icon with the number in row 0 at font
            // size 12. A sum of 40 + 20 = 60 gives the 30-pixel icon with the number in row 1 at
            // size 19.
            if (MidiHeight + VolumeHeight + PanpotHeight < 50)
            {
                xMIDIHeaderControlIconViewbox.Width = 19;
                xMIDIHeaderControlIconViewbox.Height = 19;
                Grid.SetRow(xMIDIHeaderControlTrackNumberTextBlock, 0);
                xMIDIHeaderControlTrackNumberTextBlock.FontSize = 12;
                xMIDIHeaderControlTrackNumberTextBlock.Margin = new Thickness(20, 7, 0, -7);
            }
            else
            {
                xMIDIHeaderControlIconViewbox.Width = 30;
                xMIDIHeaderControlIconViewbox.Height = 30;
                Grid.SetRow(xMIDIHeaderControlTrackNumberTextBlock, 1);
                xMIDIHeaderControlTrackNumberTextBlock.FontSize = 19;
                xMIDIHeaderControlTrackNumberTextBlock.Margin = new Thickness(0, -10, 0, 0);
            }
        }

        private void UpdateTrackHeaderControlVisible()
        {
            const int sliderTopMargin = 5;
            const int volumeHeightMargin = 47;
            const int panpotHeightMargin = 70;
            // The lane height minus the top slider margin is compared with a fixed minimum for
            // each slider.
            var baseHeight = MidiHeight - sliderTopMargin;

            // Volume shows when MidiHeight is over 52 and panpot when it is over 75. For example,
            // MidiHeight 60 gives baseHeight 55, so volume is visible and panpot hidden. Hidden
            // keeps the layout space, unlike Collapsed.
            xTrackHeaderControlVolume.Visibility = volumeHeightMargin < baseHeight ? Visibility.Visible : Visibility.Hidden;
            xTrackHeaderControlPanpod.Visibility = panpotHeightMargin < baseHeight ? Visibility.Visible : Visibility.Hidden;
        }

        #endregion
    }
}
