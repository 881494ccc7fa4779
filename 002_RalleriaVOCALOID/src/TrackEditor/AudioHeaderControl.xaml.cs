/*
 * Header control for one audio track in the track editor. It keeps three lane heights (track,
 * volume, panpot) as dependency properties, each computed as the track's stored height times the
 * shared vertical zoom and passed through NormalizeTrackHeight; a folded lane gets 0. Once loaded,
 * it shows the automation's volume and panpot at the song position and forwards user edits of
 * those controls to the main view model. UpdateView reacts to fold, height, song-position, zoom
 * and model notifications by recomputing heights, control values and layout. UpdateIconViewbox and
 * UpdateTrackHeaderControlVisible read the heights, so every path sets the heights before calling
 * them.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Linq;
using Ralleria.VOCALOID.VSM;
using Ralleria.VOCALOID.TrackEditor;

namespace Ralleria.VOCALOID.TrackEditor;
/// <summary>
/// AudioHeaderControl.xaml の相互作用ロジック
/// </summary>
public partial class AudioHeaderControl : HeaderControlBase
{
    /// <summary>
    /// Private wrapper over a property shared through AddOwner with TrackEditorViewModel; a change
    /// to it runs the callback below, which rescales all three lane heights.
    /// </summary>
    private double SliderVerticalZoom
    {
        get => (double)GetValue(SliderVerticalZoomProperty);
        set => SetValue(SliderVerticalZoomProperty, value);
    }
    /// <summary>
    /// Zoomed, normalized height of the track lane. Together with VolumeHeight and PanpotHeight it
    /// drives the icon layout, and on its own it decides whether the volume and panpot header
    /// controls are visible.
    /// </summary>
    private double AudioHeight
    {
        get => (double)GetValue(AudioHeightProperty);
        set => SetValue(AudioHeightProperty, value);
    }
    private double VolumeHeight
    {
        get => (double)GetValue(VolumeHeightProperty);
        set => SetValue(VolumeHeightProperty, value);
    }
    private double PanpotHeight
    {
        get => (double)GetValue(PanpotHeightProperty);
        set => SetValue(PanpotHeightProperty, value);
    }

    /// <summary>
    /// On a zoom change, all three heights are recomputed from the new zoom. For example,
    /// HeightTrackLane 60 at zoom 1.5 passes 90 to NormalizeTrackHeight. Folded lanes stay at 0,
    /// and nothing happens while no track is set. The callback does not touch the icon or
    /// visibility layout; the VerticalZoomed case of UpdateView does that.
    /// </summary>
    public static readonly DependencyProperty SliderVerticalZoomProperty = TrackEditorViewModel.SliderVerticalZoomProperty.AddOwner(typeof(AudioHeaderControl), new PropertyMetadata(0.0, (d, e) => {
        var control = d as AudioHeaderControl;
        if (control?.Track == null) return;
        control.AudioHeight = TrackEditorViewModel.NormalizeTrackHeight(control.Track.HeightTrackLane * (double)e.NewValue);
        control.VolumeHeight = control.Track.IsFoldedVolumeLane ? 0 : TrackEditorViewModel.NormalizeTrackHeight(control.Track.HeightVolumeLane * (double)e.NewValue);
        control.PanpotHeight = control.Track.IsFoldedPanpotLane ? 0 : TrackEditorViewModel.NormalizeTrackHeight(control.Track.HeightPanpotLane * (double)e.NewValue);
    }));
    /// <summary>
    /// Registered without metadata, so the heights start at 0.0 until UpdateHeader or the zoom
    /// callback sets them. A sum of 0 makes UpdateIconViewbox choose the compact layout.
    /// </summary>
    public static readonly DependencyProperty AudioHeightProperty = DependencyProperty.Register(nameof(AudioHeight), typeof(double), typeof(AudioHeaderControl));
    public static readonly DependencyProperty VolumeHeightProperty = DependencyProperty.Register(nameof(VolumeHeight), typeof(double), typeof(AudioHeaderControl));
    public static readonly DependencyProperty PanpotHeightProperty = DependencyProperty.Register(nameof(PanpotHeight), typeof(double), typeof(AudioHeaderControl));
    /// <summary>
    /// Set by OnRefreshLevelMeter from the audio player's mixer input level for this track.
    /// </summary>
    public static readonly DependencyProperty LevelMeterValueProperty = DependencyProperty.Register(nameof(LevelMeterValue), typeof(LevelMeterInfo), typeof(AudioHeaderControl));
    public LevelMeterInfo LevelMeterValue
    {
        get => (LevelMeterInfo)GetValue(LevelMeterValueProperty);
        set => SetValue(LevelMeterValueProperty, value);
    }

    /// <summary>
    /// Hides the base Track and casts it to WIVSMAudioTrack, so this header only works with audio
    /// tracks. A null base track passes through as null.
    /// </summary>
    public new WIVSMAudioTrack Track
    {
        get => (WIVSMAudioTrack)base.Track;
        set => base.Track = value;
    }

    // HeaderView is a child of TrackEditor, so we can get it from the application's MainWindow.
    private static HeaderView TrackHeaderView => (Application.Current?.MainWindow as MainWindow)?.xTrackEditorDiv?.xHeaderView;

    /// <summary>
    /// These overrides give the base class the named XAML elements of this header, so the shared
    /// header behavior acts on this layout's panels and controls.
    /// </summary>
    protected override System.Windows.Media.Visual TrackPanel => xTrackPanel;
    protected override System.Windows.Media.Visual TrackSelectBorder => xTrackSelectBorder;

    protected override System.Windows.Media.Visual VolumePanel => xVolumePanel;
    protected override System.Windows.Media.Visual PanpotPanel => xPanpotPanel;
    protected override System.Windows.Controls.Grid TrackLabel => xTrackLabel;
    protected override TrackColorSelectPopup TrackColorSelectPopup => xTrackColorSelectPopup;
    public override TrackNameEditControl TrackNameEditControl => xTrackName;
    public override TrackVolumeControl TrackVolumeControl => xTrackVolumeControl;
    public override TrackPanpotControl TrackPanpotControl => xTrackPanpotControl;

    public override LevelMeterView LevelMeterView => xLevelMeterView;

    /// <summary>
    /// Handlers are wired here. OnLoaded removes itself after its first run. The effect, mute and
    /// solo buttons and both lane-fold boxes share one mouse-down reaction: moving focus to the
    /// header view.
    /// </summary>
    public AudioHeaderControl()
    {
        InitializeComponent();

        this.Loaded += OnLoaded;
        this.MouseDoubleClick += OnMouseDoubleClick;
        this.xTrackLabel.MouseRightButtonUp += OnTrackLabelMouseRightButtonUp;
        this.xTrackVolumeControl.xTextBox.MouseDoubleClick += OnVolumeTextBoxMouseDoubleClick;

        xEffectButton.PushToggleButtonMouseDownDelegate += OnPushToggleButtonMouseDown;
        xMuteButton.PushToggleButtonMouseDownDelegate   += OnPushToggleButtonMouseDown;
        xSoloButton.PushToggleButtonMouseDownDelegate   += OnPushToggleButtonMouseDown;
        xVolumeLaneFold.LaneFoldCheckBoxMouseDownDelegate += OnLaneFoldCheckBoxMouseDown;
        xPanpotLaneFold.LaneFoldCheckBoxMouseDownDelegate += OnLaneFoldCheckBoxMouseDown;
    }

    /// <summary>
    /// The header view is reached through the main window. If the application, window, editor or
    /// view is missing, the null-conditional chain makes the call do nothing.
    /// </summary>
    private void OnPushToggleButtonMouseDown(object sender, MouseButtonEventArgs e) => TrackHeaderView?.Focus();
    private void OnLaneFoldCheckBoxMouseDown(object sender, MouseButtonEventArgs e) => TrackHeaderView?.Focus();

    /// <summary>
    /// Gives the name editor its track first. Then, only when the view model, main view model,
    /// sequence, automation and track are all present, it seeds the volume and panpot controls from
    /// the automation at the song position with isInitialize true. The value handlers are attached
    /// only after this seeding, so change events from that first RefreshUI cannot reach
    /// VolumeValueChanged or PanpotValueChanged.
    /// </summary>
    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        this.TrackNameEditControl.SetTrack(Track);

        if (this.DataContext is TrackEditorViewModel vm
            && vm.MainVM is { } mainVM
            && vm.VSMSequence != null
            && vm.AutomationUI is { } automation
            && Track != null)
        {
            var songPosition = mainVM.SongPosition;
            var volume = automation.Volume(Track, songPosition);
            UpdateVolume(volume, true);

            var panpot = automation.Panpot(Track, songPosition);
            UpdatePanpot(panpot, true);

            xTrackVolumeControl.ValueChanged += VolumeValueChanged;
            xTrackVolumeControl.ValuePreviewChanged += VolumeValueChanged;
            xTrackPanpotControl.ValueChanged += PanpotValueChanged;
            xTrackPanpotControl.ValuePreviewChanged += PanpotValueChanged;
        }

        // Detaching keeps a later Loaded event, for example after the control is re-added to the
        // tree, from subscribing the value handlers a second time and sending each edit twice.
        this.Loaded -= OnLoaded;
    }

    /// <summary>
    /// Both ValueChanged and ValuePreviewChanged arrive here. saveHistory is true only for the
    /// event named ValueChangedUserEventName, so preview updates reach the main view model with
    /// saveHistory false. The value is truncated to int, so 12.7 becomes 12.
    /// </summary>
    private void PanpotValueChanged(object sender, RoutedEventArgs e)
    {
        if (!(sender is TrackPanpotControl control)) return;
        var saveHistory = e.RoutedEvent.Name == BaseSliderTextBoxControl.ValueChangedUserEventName;
        MainVM?.PanpotControlValueDidChange(Track, (int)control.Value, saveHistory);
    }

    /// <summary>
    /// Same routing as the panpot handler, but the volume value is passed on as a double without
    /// conversion.
    /// </summary>
    private void VolumeValueChanged(object sender, RoutedEventArgs e)
    {
        if (!(sender is TrackVolumeControl control)) return;
        var saveHistory = e.RoutedEvent.Name == BaseSliderTextBoxControl.ValueChangedUserEventName;
        MainVM?.VolumeControlValueDidChange(Track, control.Value, saveHistory);
    }

    /// <summary>
    /// Opens the audio effect window for this track, but only when the DataContext is a
    /// TrackEditorViewModel and a track is set.
    /// </summary>
    private void OnEffectButtonClick(object sender, RoutedEventArgs e)
    {
        if (!(this.DataContext is TrackEditorViewModel)) return;
        if (Track != null) MainVM?.ShowAudioEffectWindow(Track);
    }

    /// <summary>
    /// Passes this header's track to the editor view model's ToggleMute; with a null DataContext no
    /// call is made.
    /// </summary>
    private void OnMuteButtonClick(object sender, RoutedEventArgs e)
    {
        ((TrackEditorViewModel)this.DataContext)?.ToggleMute(Track);
    }

    /// <summary>
    /// Passes this header's track to the editor view model's ToggleSolo; with a null DataContext no
    /// call is made.
    /// </summary>
    private void OnSoloButtonClick(object sender, RoutedEventArgs e)
    {
        ((TrackEditorViewModel)this.DataContext)?.ToggleSolo(Track);
    }

    /// <summary>
    /// The track's index from the sequence's IndexOf is used as the mixer input number. Nothing is
    /// updated when there is no audio player, no track or no sequence.
    /// </summary>
    public override void OnRefreshLevelMeter()
    {
        if (App.AudioPlayer != null && Track != null && (this.DataContext as TrackEditorViewModel)?.VSMSequence is { } sequence && sequence.IndexOf(Track) is { } mixerInputNumber)
        {
            LevelMeterValue = AudioPlayer.GetMixerInputLevel(mixerInputNumber);
        }
    }

    /// <summary>
    /// Dispatches change notifications to this header. It returns early for the Null flag or when
    /// either view model is missing, and every case returns. The height and fold cases act only
    /// when addition is this header's own track.
    /// </summary>
    protected override void UpdateView(object sender, UpdateViewTypeFlag typeFlags, UpdateObserverNotifyEventArgs observer = null, object addition = null)
    {
        if (typeFlags == UpdateViewTypeFlag.Null)
            return;

        if (!(this.DataContext is TrackEditorViewModel trackEditorVM && MainVM is MainViewModel mainVM))
            return;

        switch (typeFlags)
        {
            // Syncs both fold checkboxes with the track and sets a folded lane's height to 0. The
            // icon layout is not recomputed in this case.
            case UpdateViewTypeFlag.LaneFoldChanged:
                if (addition is WIVSMTrack laneFoldTrack && Track != null && Track.Equals(laneFoldTrack))
                {
                    xVolumeLaneFold.IsChecked = Track.IsFoldedVolumeLane;
                    VolumeHeight = Track.IsFoldedVolumeLane ? 0 : TrackEditorViewModel.NormalizeTrackHeight(Track.HeightVolumeLane * SliderVerticalZoom);
                    xPanpotLaneFold.IsChecked = Track.IsFoldedPanpotLane;
                    PanpotHeight = Track.IsFoldedPanpotLane ? 0 : TrackEditorViewModel.NormalizeTrackHeight(Track.HeightPanpotLane * SliderVerticalZoom);
                }
                return;

            // Visibility depends only on AudioHeight, so only this height case refreshes it. The
            // volume and panpot height cases below change only the summed height and therefore
            // redo just the icon layout.
            case UpdateViewTypeFlag.TrackLaneHeightChanged:
                if (addition is WIVSMTrack trackLaneHeightTrack && Track != null && Track.Equals(trackLaneHeightTrack))
                {
                    AudioHeight = TrackEditorViewModel.NormalizeTrackHeight(Track.HeightTrackLane * SliderVerticalZoom);
                    UpdateIconViewbox();
                    UpdateTrackHeaderControlVisible();
                }
                return;

            case UpdateViewTypeFlag.VolumeLaneHeightChanged:
                if (addition is WIVSMTrack volumeLaneTrack && Track != null && Track.Equals(volumeLaneTrack))
                {
                    VolumeHeight = TrackEditorViewModel.NormalizeTrackHeight(Track.HeightVolumeLane * SliderVerticalZoom);
                    UpdateIconViewbox();
                }
                return;

            case UpdateViewTypeFlag.PanpotLaneHeightChanged:
                if (addition is WIVSMTrack panpotLaneTrack && Track != null && Track.Equals(panpotLaneTrack))
                {
                    PanpotHeight = TrackEditorViewModel.NormalizeTrackHeight(Track.HeightPanpotLane * SliderVerticalZoom);
                    UpdateIconViewbox();
                }
                return;

            // addition carries the new tick. Volume and panpot are read from the automation at
            // that tick and shown with isInitialize false.
            case UpdateViewTypeFlag.SongPositionChanged:
                if (addition is VSMAbsTick songPos && trackEditorVM.AutomationUI is { } automation && Track != null)
                {
                    var volume = automation.Volume(Track, songPos);
                    UpdateVolume(volume, false);

                    var panpot = automation.Panpot(Track, songPos);
                    UpdatePanpot(panpot, false);
                }
                return;

            // Both layout steps read the current heights; the zoom callback sets those heights.
            case UpdateViewTypeFlag.VerticalZoomed:
                UpdateIconViewbox();
                UpdateTrackHeaderControlVisible();
                return;

            // Only model changes with an observer are handled, branching first on the type of the
            // changed objects and then on the kind of change.
            case UpdateViewTypeFlag.ModelChanged:
                if (observer != null)
                {
                    var type = observer.ObjectsType;
                    var notifyType = observer.NotifyType;

                    if (type == typeof(WIVSMAudioTrack))
                    {
                        switch (notifyType)
                        {
                            // Inserting an audio track needs no change to an existing header.
                            case VSMNotifyType.DidInsert:
                                break;

                            // Updates the shown name only if one of the renamed tracks equals this
                            // header's track, and stops at the first match.
                            case VSMNotifyType.DidUpdateName:
                                foreach (var item in observer.Objects.OfType<WIVSMAudioTrack>())
                                    if (item.Equals(Track))
                                    {
                                        xTrackName.Text = Track.Name;
                                        return;
                                    }
                                break;

                            case VSMNotifyType.DidUpdateColor:
                                foreach (var item in observer.Objects.OfType<WIVSMAudioTrack>())
                                    if (item.Equals(Track))
                                    {
                                        TrackColorBrush = Track.GetSelectedStrokeBrush();
                                        return;
                                    }
                                break;
                        }
                    }
                    else if (type == typeof(WIVSMTrackVolume))
                    {
                        // Only the first changed object is inspected; its Parent is compared with
                        // this header's track.
                        var trackVolume = observer.Objects?[0] as WIVSMTrackVolume;
                        switch (notifyType)
                        {
                            case VSMNotifyType.DidInsert:
                            case VSMNotifyType.DidRemove:
                                // After an insertion or removal the volume control's enabled state
                                // is recomputed, since the track's volume may have become editable
                                // or not.
                                if (Track != null && Track.Equals(trackVolume?.Parent) && trackEditorVM.AutomationUI is { } automation1)
                                {
                                    xTrackVolumeControl.IsEnabled = Track.IsEditableVolume;
                                    automation1.ClearVolume(Track);
                                    UpdateVolume(automation1.Volume(Track, mainVM.SongPosition), false);
                                }
                                break;

                            // ClearVolume is called for the track before Volume is read again at
                            // the main song position, so the control shows the updated automation
                            // without changing its enabled state.
                            case VSMNotifyType.DidUpdateValue:
                                if (Track != null && Track.Equals(trackVolume?.Parent) && trackEditorVM.AutomationUI is { } automation2)
                                {
                                    automation2.ClearVolume(Track);
                                    UpdateVolume(automation2.Volume(Track, mainVM.SongPosition), false);
                                }
                                break;
                        }
                    }
                    else if (type == typeof(WIVSMPanpot))
                    {
                        // Mirrors the volume branch for panpot: inserts and removals re-evaluate
                        // IsEditablePanpot, and value updates only re-read the automation.
                        var panpot = observer.Objects?[0] as WIVSMPanpot;
                        switch (notifyType)
                        {
                            case VSMNotifyType.DidInsert:
                            case VSMNotifyType.DidRemove:
                                if (Track != null && Track.Equals(panpot?.Parent) && trackEditorVM.AutomationUI is { } automation1)
                                {
                                    xTrackPanpotControl.IsEnabled = Track.IsEditablePanpot;
                                    automation1.ClearPanpot(Track);
                                    UpdatePanpot(automation1.Panpot(Track, mainVM.SongPosition), false);
                                }
                                break;

                            case VSMNotifyType.DidUpdateValue:
                                if (Track != null && Track.Equals(panpot?.Parent) && trackEditorVM.AutomationUI is { } automation2)
                                {
                                    automation2.ClearPanpot(Track);
                                    UpdatePanpot(automation2.Panpot(Track, mainVM.SongPosition), false);
                                }
                                break;
                        }
                    }
                }
                return;
        }
    }

    /// <summary>
    /// Full refresh used to rebuild the header from the track. The name and all three heights come
    /// first, then mute and solo states and whether the controls are enabled, and last the icon
    /// layout and visibility, which read the heights just set.
    /// </summary>
    public override void UpdateHeader()
    {
        if (Track == null) return;
        xTrackName.Text = Track.Name;

        AudioHeight = TrackEditorViewModel.NormalizeTrackHeight(Track.HeightTrackLane * SliderVerticalZoom);

        xVolumeLaneFold.IsChecked = Track.IsFoldedVolumeLane;
        VolumeHeight = Track.IsFoldedVolumeLane ? 0 : TrackEditorViewModel.NormalizeTrackHeight(Track.HeightVolumeLane * SliderVerticalZoom);
        xPanpotLaneFold.IsChecked = Track.IsFoldedPanpotLane;
        PanpotHeight = Track.IsFoldedPanpotLane ? 0 : TrackEditorViewModel.NormalizeTrackHeight(Track.HeightPanpotLane * SliderVerticalZoom);

        this.RefreshControllers();

        xTrackVolumeControl.IsEnabled = Track.IsEditableVolume;
        xTrackPanpotControl.IsEnabled = Track.IsEditablePanpot;

        this.UpdateIconViewbox();
        this.UpdateTrackHeaderControlVisible();
    }

    /// <summary>
    /// The automation's panpot value is passed to the control unchanged.
    /// </summary>
    private void UpdatePanpot(int panpot, bool isInitialize)
    {
        xTrackPanpotControl.RefreshUI(panpot, isInitialize);
    }

    /// <summary>
    /// The automation volume is divided by 10 before Common.CalcVolume, so an automation value of
    /// -125 reaches CalcVolume as -12.5.
    /// </summary>
    private void UpdateVolume(int volume, bool isInitialize)
    {
        var vol = volume / 10.0;
        double v = Common.CalcVolume(vol);
        xTrackVolumeControl.RefreshUI(v, isInitialize);
    }

    /// <summary>
    /// Mute and solo states are queried from AudioPlayer using a new WIVSMAudioTrack built from
    /// this track.
    /// </summary>
    public void RefreshControllers()
    {
        if (Track == null) return;

        var audioTrack = new WIVSMAudioTrack(Track);
        xMuteButton.IsChecked = AudioPlayer.IsMute(audioTrack);
        xSoloButton.IsChecked = AudioPlayer.IsSolo(audioTrack);
    }

    /// <summary>
    /// A summed height below 50 gives a 19-pixel icon with the track number in row 0 at font size
    /// 12. Otherwise the icon is 30 pixels and the number moves to row 1 at font size 19. For
    /// example, 30 + 0 + 15 = 45 is compact, while 40 + 10 + 0 = 50 gets the large layout.
    /// </summary>
    private void UpdateIconViewbox()
    {
        if (AudioHeight + VolumeHeight + PanpotHeight < 50)
        {
            xAudioHeaderControlIconViewbox.Width = 19;
            xAudioHeaderControlIconViewbox.Height = 19;
            System.Windows.Controls.Grid.SetRow(xAudioHeaderControlTrackNumberTextBlock, 0);
            xAudioHeaderControlTrackNumberTextBlock.FontSize = 12;
            xAudioHeaderControlTrackNumberTextBlock.Margin = new Thickness(20, 7, 0, -7);
            return;
        }
        xAudioHeaderControlIconViewbox.Width = 30;
        xAudioHeaderControlIconViewbox.Height = 30;
        System.Windows.Controls.Grid.SetRow(xAudioHeaderControlTrackNumberTextBlock, 1);
        xAudioHeaderControlTrackNumberTextBlock.FontSize = 19;
        xAudioHeaderControlTrackNumberTextBlock.Margin = new Thickness(0, -10, 0, 0);
    }

    /// <summary>
    /// y is AudioHeight minus 5. Volume shows when y exceeds 47 (AudioHeight above 52) and panpot
    /// when y exceeds 70 (AudioHeight above 75). With AudioHeight 60, y is 55, so volume is shown
    /// and panpot is hidden. Hidden keeps the controls' layout space.
    /// </summary>
    private void UpdateTrackHeaderControlVisible()
    {
        var minHeight = 5;
        var thresholdVisibleVolume = 47;
        var thresholdVisiblePanpot = 70;
        var y = AudioHeight - minHeight;
        xTrackHeaderControlVolume.Visibility = thresholdVisibleVolume < y ? Visibility.Visible : Visibility.Hidden;
        xTrackHeaderControlPanpod.Visibility = thresholdVisiblePanpot < y ? Visibility.Visible : Visibility.Hidden;
    }
}
