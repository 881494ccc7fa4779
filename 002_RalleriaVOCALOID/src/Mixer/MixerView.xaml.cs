/*
 * Builds and maintains the mixer strip panel: one MixerFaderControl per sequence track plus a
 * master fader, driven by the MixerViewModel's events. On the first Loaded it subscribes to the
 * view model and builds the strips for the sequence already open. After that, UpdateView rebuilds
 * everything when the sequence changes, and patches the panel in place when tracks are inserted,
 * removed or moved, then re-sorts to sequence order and renumbers. Each fader added is hooked to
 * the main window's level-meter refresh and to its own update-view event, and each fader removed
 * is unhooked the same way, so those attach and detach calls must stay paired.
 */
using System.Globalization;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Ralleria.VOCALOID.VSM;
namespace Ralleria.VOCALOID.Mixer;

public partial class MixerView : UserControl
{
    public MixerView()
    {
        InitializeComponent();
        Loaded += OnMixerViewLoaded;
    }

    /// <summary>
    /// Runs once: the handler detaches itself at the end whether or not DataContext was a
    /// MixerViewModel, so if the view model is not set by the first Loaded, no subscription is made
    /// later. WPF can raise Loaded again when the control re-enters the visual tree, which would
    /// otherwise add the same view-model handlers a second time.
    /// </summary>
    private void OnMixerViewLoaded(object sender, RoutedEventArgs e)
    {
        if (this.DataContext is MixerViewModel vm)
        {
            vm.TrackMuteSoloDidChangeEvent += OnTrackMuteSoloChanged;
            vm.TrackRecordingDidChangeEvent += OnTrackRecordingChanged;
            vm.UpdateViewEvent += UpdateView;
            // The mixer zone is first shown (and loaded) after the sequence was opened, so the
            // strips are built here for the sequence already open.
            UpdateView(this, UpdateViewTypeFlag.SequenceChanged);
        }

        Loaded -= OnMixerViewLoaded;
    }

    /// <summary>
    /// The event carries no track, so every fader re-reads its controllers.
    /// </summary>
    private void OnTrackMuteSoloChanged()
    {
        foreach (var mixer in xTracksStackPanel.Children.OfType<MixerFaderControl>())
        {
            mixer.RefreshControllers();
        }
    }

    private void OnTrackRecordingChanged()
    {
        foreach (var mixer in xTracksStackPanel.Children.OfType<MixerFaderControl>())
        {
            mixer.RefreshRecordingState();
        }
    }

    /// <summary>
    /// Handler for the view model's UpdateViewEvent. It returns early while no VSM sequence is
    /// open, so nothing is built or patched between closing one sequence and opening the next.
    /// </summary>
    private void UpdateView(object sender, UpdateViewTypeFlag typeFlags, UpdateObserverNotifyEventArgs? observer = null, object? addition = null)
    {
        if (typeFlags == UpdateViewTypeFlag.Null) return;

        var vm = this.DataContext as MixerViewModel;
        if (vm?.VSMSequence == null) return;

        switch (typeFlags)
        {
            // A new sequence replaces every strip: the master is reset and the track panel is
            // rebuilt from scratch.
            case UpdateViewTypeFlag.SequenceChanged:
                SetMasterFaderControl(vm);
                BuildTracksStackPanel(vm);
                break;
            case UpdateViewTypeFlag.ModelChanged:
                {
                    var type = observer?.ObjectsType;
                    var notify = observer?.NotifyType;

                    // Only notifications about MIDI or audio track objects change the strip list;
                    // other model changes are ignored here.
                    if (type == typeof(WIVSMMidiTrack) || type == typeof(WIVSMAudioTrack))
                    {
                        if (notify != null)
                        {
                            switch (notify.Value)
                            {
                                case VSMNotifyType.DidInsert:
                                    if (observer != null)
                                    {
                                        var tracks = observer.Objects.OfType<WIVSMTrack>().ToList();
                                        InsertFaderControls(vm, tracks);
                                    }
                                    // Sorting after the insert puts the new strips into sequence
                                    // order whatever positions InsertFaderControl chose, and the
                                    // numbering then follows the new order.
                                    SortFaderControls(vm);
                                    RefreshFaderTrackNo();
                                    break;
                                case VSMNotifyType.DidRemove:
                                    if (observer != null)
                                    {
                                        var tracks = observer.Objects.OfType<WIVSMTrack>().ToList();
                                        RemoveFaderControls(vm, tracks);
                                    }
                                    // Removal keeps the order of the remaining strips, so only
                                    // renumbering is needed.
                                    RefreshFaderTrackNo();
                                    break;
                                case VSMNotifyType.DidUpdatePos:
                                    SortFaderControls(vm);
                                    RefreshFaderTrackNo();
                                    break;
                            }
                        }
                    }
                    break;
                }
            case UpdateViewTypeFlag.AudioEffectSelectorChanged:
                {
                    foreach (var mixer in xTracksStackPanel.Children.OfType<MixerFaderControl>())
                    {
                        var mixerTrack = mixer.Track;
                        if (mixerTrack != null)
                        {
                            // addition carries the item whose effects are now shown: a track
                            // checks only the fader that holds an equal track, and any other value
                            // unchecks every track fader's button.
                            if (addition is WIVSMTrack selectedTrack)
                            {
                                mixer.xEffectButton.IsChecked = selectedTrack.Equals(mixerTrack);
                            }
                            else
                            {
                                mixer.xEffectButton.IsChecked = false;
                            }
                        }
                    }

                    // The master's button compares addition with the main window view model's
                    // sequence, so it is checked only when the sequence itself was selected.
                    var seqVm = (System.Windows.Application.Current?.MainWindow as MainWindow)?._vm;
                    var vsmSequence = seqVm?.VSMSequence;
                    xMixerMasterControl.xEffectButton.IsChecked = vsmSequence?.Equals(addition) ?? false;
                    break;
                }
            case UpdateViewTypeFlag.SongPositionChanged:
                break;
        }
    }

    /// <summary>
    /// Detaches the master's level-meter handler and update-view event before attaching them again,
    /// so running this on every SequenceChanged leaves one registration rather than stacking them.
    /// </summary>
    private void SetMasterFaderControl(MixerViewModel vm)
    {
        var mainWin = System.Windows.Application.Current?.MainWindow as MainWindow;

        BindingOperations.ClearAllBindings(xMixerMasterControl);
        mainWin?.RemoveRefreshLevelMeterEventHandler(xMixerMasterControl.OnRefreshLevelMeter);
        xMixerMasterControl.RemoveUpdateViewEvent();

        mainWin?.AddRefreshLevelMeterEventHandler(xMixerMasterControl.OnRefreshLevelMeter);
        xMixerMasterControl.AddUpdateViewEvent();
        xMixerMasterControl.InitMixerFaderControl();
    }

    /// <summary>
    /// Tears each old strip down before clearing the panel: its Track is set to null, its bindings
    /// are cleared and both registrations are removed. It then inserts a strip for every track of
    /// the sequence and numbers them.
    /// </summary>
    private void BuildTracksStackPanel(MixerViewModel vm)
    {
        var mainWin = System.Windows.Application.Current?.MainWindow as MainWindow;

        foreach (var mixer in xTracksStackPanel.Children.OfType<MixerFaderControl>())
        {
            mixer.Track = null!;
            BindingOperations.ClearAllBindings(mixer);
            mainWin?.RemoveRefreshLevelMeterEventHandler(mixer.OnRefreshLevelMeter);
            mixer.RemoveUpdateViewEvent();
        }
        this.xTracksStackPanel.Children.Clear();

        if (vm.VSMSequence?.Tracks != null)
        {
            InsertFaderControls(vm, vm.VSMSequence.Tracks);
        }
        RefreshFaderTrackNo();
    }

    /// <summary>
    /// Walks the sequence's track order, not the given list, so several inserted tracks go in with
    /// the lowest sequence index first, and earlier strips are already in place when a later index
    /// is used. Tracks in the list that the sequence does not hold are skipped.
    /// </summary>
    private void InsertFaderControls(MixerViewModel vm, System.Collections.Generic.List<WIVSMTrack> tracks)
    {
        if (vm?.VSMSequence == null || tracks == null) return;

        foreach (var track in vm.VSMSequence.Tracks)
        {
            foreach (var insertedTrack in tracks)
            {
                if (track.Equals(insertedTrack))
                {
                    InsertFaderControl(vm, insertedTrack);
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Places one new strip at the track's index in the sequence. If the sequence or the track is
    /// null, or IndexOf gives null because the sequence does not hold the track, nothing is added.
    /// </summary>
    private void InsertFaderControl(MixerViewModel vm, WIVSMTrack track)
    {
        var mainWin = System.Windows.Application.Current?.MainWindow as MainWindow;

        var vsmSequence = vm?.VSMSequence;

        ulong seqTrackIndex;

        if (vsmSequence != null && track != null)
        {
            if (vsmSequence.IndexOf(track) is ulong seqTrackIndex_)
            {
                seqTrackIndex = seqTrackIndex_;
            }
            else
            {
                return;
            }
        }
        else
        {
            return;
        }

        var index = (int)seqTrackIndex;

        MixerFaderControl faderControl = new()
        {
            Track = track
        };

        // The panel can hold fewer strips than the sequence index implies, e.g. index 5 with 3
        // children: Insert would throw, so the strip is appended at 3 instead.
        if (index > xTracksStackPanel.Children.Count)
        {
            index = xTracksStackPanel.Children.Count;
        }

        this.xTracksStackPanel.Children.Insert(index, faderControl);

        // Hook-up happens only after the strip is in the panel; RemoveFaderControls and
        // BuildTracksStackPanel undo these same registrations.
        mainWin?.AddRefreshLevelMeterEventHandler(faderControl.OnRefreshLevelMeter);
        faderControl.AddUpdateViewEvent();
        faderControl.InitMixerFaderControl();
    }

    /// <summary>
    /// For each removed track, finds the first strip whose Track equals it and unhooks it the same
    /// way InsertFaderControl hooked it.
    /// </summary>
    private void RemoveFaderControls(MixerViewModel vm, System.Collections.Generic.List<WIVSMTrack> tracks)
    {
        var mainWin = System.Windows.Application.Current?.MainWindow as MainWindow;

        for (var i = 0; i < tracks.Count; i++)
        {
            var track = tracks[i];
            foreach (var mixer in xTracksStackPanel.Children.OfType<MixerFaderControl>())
            {
                if (track.Equals(mixer.Track))
                {
                    BindingOperations.ClearAllBindings(mixer);
                    mainWin?.RemoveRefreshLevelMeterEventHandler(mixer.OnRefreshLevelMeter);
                    mixer.RemoveUpdateViewEvent();
                    // The break right after Remove ends the enumeration of Children, so it does
                    // not go on over the changed collection.
                    this.xTracksStackPanel.Children.Remove(mixer);
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Rebuilds the panel order from the sequence: for each track, the first strip whose Track
    /// equals it is collected, then the panel is cleared and refilled in that order. A strip whose
    /// track is no longer in the sequence is not collected, so it is not re-added.
    /// </summary>
    private void SortFaderControls(MixerViewModel vm)
    {
        if (vm?.VSMSequence == null) return;

        var trackControls = new System.Collections.Generic.List<MixerFaderControl>();
        var tracks = vm.VSMSequence.Tracks;

        foreach (var track in vm.VSMSequence.Tracks)
        {
            foreach (var track2 in tracks)
            {
                if (track.Equals(track2))
                {
                    foreach (var child in this.xTracksStackPanel.Children)
                    {
                        var childControl = child as MixerFaderControl;
                        if (childControl?.Track?.Equals(track2) == true)
                        {
                            trackControls.Add(childControl);
                            break;
                        }
                    }
                }
            }
        }

        this.xTracksStackPanel.Children.Clear();
        foreach (var trackControl in trackControls)
        {
            this.xTracksStackPanel.Children.Add(trackControl);
        }
    }

    /// <summary>
    /// Numbers strips from 1 in panel order, e.g. three strips get "1", "2", "3", so it has to run
    /// after any insert, remove or sort.
    /// </summary>
    private void RefreshFaderTrackNo()
    {
        ulong trackNo = 1;
        foreach (var mixer in xTracksStackPanel.Children.OfType<MixerFaderControl>())
        {
            mixer.TrackNoText = trackNo.ToString(CultureInfo.InvariantCulture);
            trackNo++;
        }
    }
}
