/*
 * Holds the mixer's state and behaviour behind the mixer view: pan text conversion, mute, solo,
 * global mute and solo, MIDI recording toggles, and the routing of sequence, observer and
 * song-position changes to the view. It does not store the sequence; it reads it from the main
 * window's MainViewModel on each access. After ConnectUpdateViewModel it reacts to that view
 * model's notifications. A mute or solo change is applied to the track and raises
 * TrackMuteSoloDidChangeEvent for the faders. It then marks the sequence as modified outside edit
 * history and pushes every track's mixer input enable state to AudioPlayer. UpdateViewEvent drives
 * the view and is also handled by this class itself.
 */
using System;
using System.Globalization;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using Ralleria.VOCALOID.VSM;
using Ralleria.VOCALOID.AudioEffect;
using Ralleria.VOCALOID.TrackEditor;
namespace Ralleria.VOCALOID.Mixer;

public class MixerViewModel : DependencyObject
{
    /// <summary>
    /// Shares MainViewModel's SongPosition property through AddOwner, with a default of tick -1;
    /// every change is routed to SongPositionPropertyChanged.
    /// </summary>
    public static readonly DependencyProperty SongPositionProperty = MainViewModel.SongPositionProperty.AddOwner(
        typeof(MixerViewModel),
        new PropertyMetadata((VSMAbsTick)(-1L),
            static (d, e) => (d as MixerViewModel)?.SongPositionPropertyChanged(e)));

    /// <summary>
    /// Holds either a sequence or a track; a change forwards the matching EffectManager through
    /// UpdateAudioEffect, and any other value forwards nothing.
    /// </summary>
    public static readonly DependencyProperty AudioEffectTrackSelectorProperty = DependencyProperty.Register(
        "AudioEffectTrackSelector", typeof(object), typeof(MixerViewModel), new PropertyMetadata(null,
            static (d, e) => (d as MixerViewModel)?.OnAudioEffectTrackSelectorPropertyChanged(e)));

    public static readonly string PanpotCenterDisplayText = "C";
    public static readonly string PanpotLeftDisplayText = "L";
    public static readonly string PanpotRightDisplayText = "R";

    public event TrackMuteSoloDidChangeCallback? TrackMuteSoloDidChangeEvent;
    public event TrackRecordingDidChangeCallback? TrackRecordingDidChangeEvent;
    public event UpdateViewCallback? UpdateViewEvent;

    public UpdateAudioEffectCallback? UpdateAudioEffect { get; set; }

    public VSMAbsTick SongPosition
    {
        get => (VSMAbsTick)GetValue(SongPositionProperty);
        set => SetValue(SongPositionProperty, value);
    }

    /// <summary>
    /// Re-read on each access from the main window's DataContext; it is null when there is no main
    /// window or no MainViewModel.
    /// </summary>
    public Sequence? Sequence => ((System.Windows.Application.Current?.MainWindow as MainWindow)?.DataContext as MainViewModel)?.Sequence;
    public WIVSMSequence? VSMSequence => Sequence?.VSMSequence;
    public AutomationCalculator? AutomationUI => (System.Windows.Application.Current?.MainWindow?.DataContext as MainViewModel)?.AutomationUI;

    private UpdateViewModelCallback? updateViewModel;
    /// <summary>
    /// Starts true so that song-position changes are ignored until a SequenceChanged notification
    /// arrives; ClosingSequence sets it back to true.
    /// </summary>
    private bool isClosingSequence = true;

    public MixerViewModel()
    {
        // The view model handles its own UpdateViewEvent, so every raise also reaches UpdateView
        // below, alongside any handler the view adds.
        UpdateViewEvent += UpdateView;
    }

    /// <summary>
    /// Must be called for the view model to react to sequence opening, closing, track edits and
    /// observer changes; a null view model leaves it unconnected.
    /// </summary>
    public void ConnectUpdateViewModel(MainViewModel? mainVM)
    {
        if (mainVM is null) return;

        updateViewModel = mainVM.UpdateViewModel;
        mainVM.UpdateViewModelEvent += UpdateViewModelChanged;
    }

    /// <summary>
    /// Clamps to the pan range, then writes "L" or "R" with the magnitude, the bare prefix at
    /// either extreme, and "C" at 0. For example, -20 gives "L20" and 15 gives "R15", provided
    /// these lie inside the range and are not its ends.
    /// </summary>
    public static string ConvertValueToPanpotText(int value)
    {
        value = Math.Clamp(value, WIVSMPanpot.MinValue, WIVSMPanpot.MaxValue);

        if (value < 0)
        {
            var prefix = PanpotLeftDisplayText;
            if (value != WIVSMPanpot.MinValue)
            {
                return prefix + (value * -1).ToString(CultureInfo.InvariantCulture);
            }
            else
            {
                return prefix;
            }
        }
        else if (value > 0)
        {
            var prefix = PanpotRightDisplayText;
            if (value != WIVSMPanpot.MaxValue)
            {
                return prefix + value.ToString(CultureInfo.InvariantCulture);
            }
            else
            {
                return prefix;
            }
        }

        return PanpotCenterDisplayText;
    }

    /// <summary>
    /// Inverse of ConvertValueToPanpotText, with case-sensitive prefixes: "C", "L" and "R" map to
    /// the default, minimum and maximum. "L30" gives -30 and "R30" gives 30, and text without a
    /// prefix such as "15" or "-5" is parsed as it is; each parsed value is clamped to the range.
    /// Null, blank or unparsable text, e.g. "Lx", yields the default value and returns false.
    /// </summary>
    public static bool ConvertTextToPanpotValue(string? value, out int result)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            result = WIVSMPanpot.DefaultValue;
            return false;
        }

        if (value == PanpotCenterDisplayText)
        {
            result = WIVSMPanpot.DefaultValue;
            return true;
        }
        else if (value == PanpotLeftDisplayText)
        {
            result = WIVSMPanpot.MinValue;
            return true;
        }
        else if (value == PanpotRightDisplayText)
        {
            result = WIVSMPanpot.MaxValue;
            return true;
        }

        if (value![0] == PanpotLeftDisplayText[0] && value.Length > 1)
        {
            if (int.TryParse(value.AsSpan(1), out var parseResult))
            {
                result = Math.Clamp(parseResult * -1, WIVSMPanpot.MinValue, WIVSMPanpot.MaxValue);
                return true;
            }
        }
        else if (value[0] == PanpotRightDisplayText[0] && value.Length > 1)
        {
            if (int.TryParse(value.AsSpan(1), out var parseResult))
            {
                result = Math.Clamp(parseResult, WIVSMPanpot.MinValue, WIVSMPanpot.MaxValue);
                return true;
            }
        }
        else
        {
            if (int.TryParse(value, out var parseResult))
            {
                result = Math.Clamp(parseResult, WIVSMPanpot.MinValue, WIVSMPanpot.MaxValue);
                return true;
            }
        }

        result = WIVSMPanpot.DefaultValue;
        return false;
    }

    public void ToggleMute(WIVSMTrack? track)
    {
        if (track == null || VSMSequence == null) return;

        // Unmuting while another track is soloed turns this track into a solo instead of clearing
        // its mute; muting also clears the track's own solo.
        if (AudioPlayer.IsMute(track))
        {
            var isOtherTrackSolo = false;
            for (ulong n = 0; n < VSMSequence.NumTrack; n++)
            {
                var t = VSMSequence.GetTrack(n);
                if (t is not null && !track.Equals(t) && t.IsSolo)
                {
                    isOtherTrackSolo = true;
                    break;
                }
            }

            if (isOtherTrackSolo)
            {
                SetSolo(track, true);
            }
            else
            {
                SetMute(track, false);
            }
        }
        else
        {
            SetMute(track, true);
            SetSolo(track, false);
        }

        // Mixer changes are flagged as modified without an undo entry, and then every track's
        // mixer input is resynced, not just this one.
        VSMSequence.IsModifiedOutsideOfEditHistory = true;
        AudioSendMixerInputEnabled();
    }

    public void ToggleSolo(WIVSMTrack? track)
    {
        if (track == null || VSMSequence == null) return;

        SetSolo(track, !AudioPlayer.IsSolo(track));

        VSMSequence.IsModifiedOutsideOfEditHistory = true;
        AudioSendMixerInputEnabled();
    }


    public void ToggleRecording(WIVSMTrack? track)
    {
        if (track == null)
        {
            return;
        }

        // The track is wrapped in a new WIVSMMidiTrack so its MIDI recording flag can be read and
        // flipped. The track editor is then told directly so it can redraw the recording state.
        var midiTrack = new WIVSMMidiTrack(track);
        SetRecording(!IsRecording(midiTrack), midiTrack);

        ((System.Windows.Application.Current?.MainWindow as MainWindow)?.xTrackEditorDiv?.DataContext as TrackEditorViewModel)?.DoUpdateView(this, Ralleria.VOCALOID.TrackEditor.UpdateViewTypeFlag.TrackRecordingStateChanged, null, midiTrack);
    }

    public bool IsRecording(WIVSMMidiTrack? track)
    {
        if (track is null)
        {
            return false;
        }
        return track.IsEnabledMidiRecording;
    }

    /// <summary>
    /// Acts as a save and restore pair. With isMute true, each track's stored GlobalMute state is
    /// applied (On mutes, Off unmutes, any other state leaves the track as it is). With false, each
    /// track's current mute is first saved into GlobalMute, unless isGlobalSolo, and then every
    /// track is unmuted.
    /// </summary>
    public void SetGlobalMute(bool isMute, bool isGlobalSolo)
    {
        if (this.Sequence == null || this.VSMSequence == null) return;
        var vsmSequence = this.VSMSequence;

        if (isMute)
        {
            foreach (var track in vsmSequence.Tracks)
            {
                switch (track.GlobalMute)
                {
                    case VSMGlobalMuteState.On:
                        SetMute(track, true);
                        break;
                    case VSMGlobalMuteState.Off:
                        SetMute(track, false);
                        break;
                }
            }
        }
        else
        {
            foreach (var track in vsmSequence.Tracks)
            {
                if (!isGlobalSolo)
                {
                    track.SetGlobalMute(track.IsMute ? VSMGlobalMuteState.On : VSMGlobalMuteState.Off);
                }
                SetMute(track, false);
            }
        }

        vsmSequence.IsModifiedOutsideOfEditHistory = true;
        AudioSendMixerInputEnabled();
    }

    /// <summary>
    /// The same save and restore pair as SetGlobalMute, applied to solo; clearing it always saves
    /// the current solo first.
    /// </summary>
    public void SetGlobalSolo(bool isSolo)
    {
        if (this.Sequence == null || this.VSMSequence == null) return;
        var vsmSequence = this.VSMSequence;

        if (isSolo)
        {
            foreach (var track in vsmSequence.Tracks)
            {
                switch (track.GlobalSolo)
                {
                    case VSMGlobalSoloState.On:
                        SetSolo(track, true);
                        break;
                    case VSMGlobalSoloState.Off:
                        SetSolo(track, false);
                        break;
                }
            }
        }
        else
        {
            foreach (var track in vsmSequence.Tracks)
            {
                track.SetGlobalSolo(track.IsSolo ? VSMGlobalSoloState.On : VSMGlobalSoloState.Off);
                SetSolo(track, false);
            }
        }

        vsmSequence.IsModifiedOutsideOfEditHistory = true;
        AudioSendMixerInputEnabled();
    }

    /// <summary>
    /// Raises TrackMuteSoloDidChangeEvent on each call, so the global methods refresh every fader
    /// once per track.
    /// </summary>
    private void SetMute(WIVSMTrack? track, bool isMute)
    {
        if (track == null) return;

        track.SetMute(isMute);
        TrackMuteSoloDidChangeEvent?.Invoke();
    }

    private void SetSolo(WIVSMTrack? track, bool isSolo)
    {
        if (track == null) return;

        track.SetSolo(isSolo);
        TrackMuteSoloDidChangeEvent?.Invoke();
    }

    private void SetRecording(bool isRecording, WIVSMMidiTrack? track)
    {
        if (track == null) return;

        track.IsEnabledMidiRecording = isRecording;
        TrackRecordingDidChangeEvent?.Invoke();
    }

    /// <summary>
    /// UpdateObserverChanged subscribes to the current document sequence's observer so track edits
    /// reach the view. SequenceChanged enables song-position handling and rebuilds the strips.
    /// ClosingSequence disables song-position handling and clears the effect target.
    /// </summary>
    private void UpdateViewModelChanged(UpdateViewModelKind kind, object? addition = null)
    {
        switch (kind)
        {
            case UpdateViewModelKind.UpdateObserverChanged:
                {
                    var updateObserver = App.Shared?.Document?.Sequence?.UpdateObserver;
                    if (updateObserver == null) break;
                    updateObserver.Notified += OnUpdateObserverNotified;
                    UpdateAudioEffect?.Invoke(UpdateAudioEffectKind.UpdateObserver, null);
                    break;
                }
            case UpdateViewModelKind.SequenceChanged:
                {
                    isClosingSequence = false;
                    UpdateAudioEffect?.Invoke(UpdateAudioEffectKind.Sequence, VSMSequence);
                    UpdateViewEvent?.Invoke(this, UpdateViewTypeFlag.SequenceChanged, null, null);
                    break;
                }
            case UpdateViewModelKind.EditedTrackControl:
                UpdateViewEvent?.Invoke(this, UpdateViewTypeFlag.ModelChanged, addition as UpdateObserverNotifyEventArgs, null);
                break;
            case UpdateViewModelKind.ClosingSequence:
                {
                    isClosingSequence = true;
                    UpdateAudioEffect?.Invoke(UpdateAudioEffectKind.UITargetEffectManager, null);
                    break;
                }
        }
    }

    private void OnUpdateObserverNotified(UpdateObserverNotifyEventArgs? args)
    {
        UpdateViewEvent?.Invoke(this, UpdateViewTypeFlag.ModelChanged, args, null);
    }

    private void SongPositionPropertyChanged(DependencyPropertyChangedEventArgs e)
    {
        if (VSMSequence == null) return;
        if (isClosingSequence) return;

        // Automation data held by AutomationUI is cleared on each position change, before the view
        // is notified with the new tick as addition.
        AutomationUI?.Clear();

        UpdateViewEvent?.Invoke(this, UpdateViewTypeFlag.SongPositionChanged, null, (VSMAbsTick)e.NewValue);
    }

    private void OnAudioEffectTrackSelectorPropertyChanged(DependencyPropertyChangedEventArgs e)
    {
        if (e.NewValue is WIVSMSequence vsmSequence)
        {
            UpdateAudioEffect?.Invoke(UpdateAudioEffectKind.UITargetEffectManager, vsmSequence.EffectManager);
        }
        else if (e.NewValue is WIVSMTrack vsmTrack)
        {
            UpdateAudioEffect?.Invoke(UpdateAudioEffectKind.UITargetEffectManager, vsmTrack.EffectManager);
        }
    }

    /// <summary>
    /// When tracks are inserted, moved or removed, it asks the faders to refresh their mute/solo
    /// and recording display; the view's own handler reshapes the strip list for the same
    /// notification.
    /// </summary>
    private void UpdateView(object sender, UpdateViewTypeFlag typeFlags, UpdateObserverNotifyEventArgs? observer = null, object? addition = null)
    {
        if (typeFlags == UpdateViewTypeFlag.Null) return;

        switch (typeFlags)
        {
            case UpdateViewTypeFlag.ModelChanged:
                {
                    var type = observer?.ObjectsType;
                    var notify = observer?.NotifyType;

                    if (type == typeof(WIVSMMidiTrack) || type == typeof(WIVSMAudioTrack))
                    {
                        if (notify != null)
                        {
                            switch (notify.Value)
                            {
                                case VSMNotifyType.DidInsert:
                                case VSMNotifyType.DidUpdatePos:
                                    RefreshMuteSolo();
                                    RefreshRecording();
                                    break;
                                case VSMNotifyType.DidRemove:
                                    RefreshMuteSolo();
                                    RefreshRecording();
                                    break;
                            }
                        }
                    }
                    break;
                }
        }
    }

    /// <summary>
    /// Lets other code raise UpdateViewEvent, which reaches both this class's UpdateView and the
    /// view's handler.
    /// </summary>
    public void DoUpdateView(object sender, UpdateViewTypeFlag typeFlags, UpdateObserverNotifyEventArgs? observer = null, object? addition = null)
        => UpdateViewEvent?.Invoke(sender, typeFlags, observer, addition);

    private void AudioSendMixerInputEnabled()
    {
        if (VSMSequence == null) return;

        for (ulong n = 0; n < VSMSequence.NumTrack; n++)
        {
            var track = VSMSequence.GetTrack(n);
            if (track != null)
            {
                // The mixer input index is the track's position in the sequence, and an input is
                // enabled exactly when AudioPlayer reports the track as not muted.
                AudioPlayer.SetMixerInputEnabled((uint)n, !AudioPlayer.IsMute(track));
            }
        }
    }

    private void RefreshMuteSolo()
    {
        if (VSMSequence == null) return;

        // Raises the event once for each non-null track, so with N tracks every fader refreshes N
        // times.
        foreach (var track in VSMSequence.Tracks)
        {
            var t = track;
            if (t != null)
            {
                TrackMuteSoloDidChangeEvent?.Invoke();
            }
        }
    }

    private void RefreshRecording()
    {
        if (VSMSequence == null) return;

        TrackRecordingDidChangeEvent?.Invoke();
    }
}
