/*
 * Code-behind for the track editor's ruler header, which keeps the global mute and solo toggle
 * buttons in step with the current sequence and hosts the add-track button. Once the control has
 * loaded it listens to the view model's update event. On a sequence change it subscribes to the
 * mixer's mute/solo change event and rebuilds both buttons' enabled and checked state from the
 * tracks themselves. Clicks on the global buttons go to the mixer view model, and pressing any of
 * the five toggle buttons hands keyboard focus back to the track view.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Ralleria.VOCALOID.Mixer;
using Ralleria.VOCALOID.Properties;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.TrackEditor
{
    /// <summary>
    /// RulerHeaderView.xaml の相互作用ロジック
    /// </summary>
    public partial class RulerHeaderView : TrackViewBase
    {
        public RulerHeaderView()
        {
            InitializeComponent();
            // All five toggle buttons share one handler, so a press on any of them sends focus
            // back to the track view.
            xShowTimeSigTrackButton.PushToggleButtonMouseDownDelegate += OnPushToggleButtonMouseDown;
            xShowTempoTrackButton.PushToggleButtonMouseDownDelegate += OnPushToggleButtonMouseDown;
            xShowMasterTrackButton.PushToggleButtonMouseDownDelegate += OnPushToggleButtonMouseDown;
            xGlobalMuteButton.PushToggleButtonMouseDownDelegate += OnPushToggleButtonMouseDown;
            xGlobalSoloButton.PushToggleButtonMouseDownDelegate += OnPushToggleButtonMouseDown;

            // Registration with the view model waits for Loaded, where DataContext is checked.
            Loaded += OnLoaded;
        }

        /// <summary>
        /// Null when DataContext is not a TrackEditorViewModel; the four Has* properties below then
        /// all yield false, because a null result is never "not null".
        /// </summary>
        private WIVSMSequence? VSMSequence => (DataContext as TrackEditorViewModel)?.VSMSequence;

        /// <summary>
        /// True as soon as one track matches; with no sequence or an empty track list it is false.
        /// </summary>
        private bool HasMuteTrack => VSMSequence?.Tracks.FirstOrDefault(track => AudioPlayer.IsMute(track)) is not null;

        private bool HasGlobalMuteTrack => VSMSequence?.Tracks.FirstOrDefault(track => track.GlobalMute != VSMGlobalMuteState.Off) is not null;

        private bool HasSoloTrack => VSMSequence?.Tracks.FirstOrDefault(track => AudioPlayer.IsSolo(track)) is not null;

        private bool HasGlobalSoloTrack => VSMSequence?.Tracks.FirstOrDefault(track => track.GlobalSolo != VSMGlobalSoloState.Off) is not null;

        private void OnPushToggleButtonMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (DataContext is not TrackEditorViewModel vm)
            {
                return;
            }
            vm.TrackView?.Focus();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (DataContext is not TrackEditorViewModel vm)
            {
                return;
            }
            // If DataContext was not yet a view model, the Loaded handler stays attached and the
            // registration is retried on the next Loaded.
            vm.UpdateViewEvent += UpdateView;
            // Detaching after a successful registration keeps a later reload from adding
            // UpdateView a second time.
            Loaded -= OnLoaded;
        }

        protected override void UpdateView(object? sender, UpdateViewTypeFlag typeFlags, UpdateObserverNotifyEventArgs? observer = null, object? addition = null)
        {
            if (typeFlags == UpdateViewTypeFlag.Null)
            {
                return;
            }
            if (DataContext is not TrackEditorViewModel)
            {
                return;
            }

            // Equality, not a bit test: only a notification whose flags are exactly
            // SequenceChanged refreshes the buttons.
            if (typeFlags == UpdateViewTypeFlag.SequenceChanged)
            {
                // MainWindowの差し替え時に反映されていないのでここで改めて登録する
                if (((Application.Current?.MainWindow as MainWindow)?.xMixerDiv?.DataContext is MixerViewModel m))
                {
                    m.TrackMuteSoloDidChangeEvent += OnTrackMuteSoloDidChange;
                }
                // Runs after the subscription so the buttons match the new sequence straight away,
                // before any mute/solo change is reported.
                RefreshAllMuteSoloControl();
            }
        }

        private void OnAddTrackButtonClick(object sender, RoutedEventArgs e)
        {
            if (DataContext is not TrackEditorViewModel vm ||
                VSMSequence is not WIVSMSequence sequence ||
                vm.MainWindow is not MainWindow mainWindow)
            {
                return;
            }
            ulong currentTrackCount = sequence.NumTrack;
            ulong maxTrackCount = sequence.MaxNumTrack;
            // Adding is refused when neither a MIDI nor an audio track can be added, or when the
            // track count has reached its maximum.
            if ((!sequence.CanAddMidiTrack && !sequence.CanAddAudioTrack) || currentTrackCount == maxTrackCount)
            {
                MessageBoxDeliverer.GeneralWarning(Properties.Resources.MsgBox_TrackCouldNotBeAdded);
                vm.TrackView?.Focus();
                return;
            }

            // The limits handed to the dialog are the remaining capacities; for example
            // MaxNumTrack 16 with NumTrack 10 gives MaxAddTrackCount 6, and the MIDI and audio
            // limits are worked out the same way from MainViewModel's maxima.
            AddTrackDlg dlg = new AddTrackDlg() {
                Owner = mainWindow,
                DataContext = vm,
                MaxAddTrackCount = maxTrackCount - currentTrackCount,
                MaxAddMidiTrackCount = MainViewModel.MaxNumMidiTrack - sequence.NumMidiTrack,
                MaxAddAudioTrackCount = MainViewModel.MaxNumAudioTrack - sequence.NumAudioTrack,
                AddMultiTrack = vm.AddMultiTrack,
                NumMidiTrack = sequence.NumMidiTrack,
                NumAudioTrack = sequence.NumAudioTrack,
            };
            // ShowDialog blocks until the dialog closes, so focus returns to the track view only
            // afterwards.
            dlg.ShowDialog();

            vm.TrackView?.Focus();
        }

        private void OnTrackMuteSoloDidChange()
        {
            RefreshAllMuteSoloControl();
        }

        private void RefreshAllMuteSoloControl()
        {
            if (DataContext is not TrackEditorViewModel vm)
            {
                return;
            }

            //
            // GlobalSoloButtonのIsChecked状態を元にしたら書かないといけないコードのはずだが
            // GlobalSoloButtonのIsCheckedおよびIsEnabledはBindingを行っていて他の編集など諸々から反映を受けているので、BindingによるGlobalSoloButtonの値の反映より後にMuteやSolo設定を反映する必要があり正しく反映できないので、
            // ボタンの状態ではなくSequence内の状態を見て値を設定しています。 なのでIsCheckされている場合はこれより上でreturnしません。
            //
            if (HasGlobalSoloTrack)
            {
                // Solo button rule: it is enabled when any track has GlobalSolo not Off or any
                // track is soloed, and it is checked exactly when some track is soloed.
                vm.IsEnabledGlobalSoloButton = true;
                if (HasSoloTrack)
                {
                    xGlobalSoloButton.IsChecked = true;
                }
                else
                {
                    xGlobalSoloButton.IsChecked = false;
                }
            }
            else
            {
                if (HasSoloTrack)
                {
                    vm.IsEnabledGlobalSoloButton = true;
                    xGlobalSoloButton.IsChecked = true;
                }
                else
                {
                    vm.IsEnabledGlobalSoloButton = false;
                    xGlobalSoloButton.IsChecked = false;
                }
            }

            // Mute button rule, applied after solo because it reads the solo button's new state:
            // it is enabled only when a track has GlobalMute not Off or is muted and the solo
            // button is unchecked, and it is checked exactly when some track is muted.
            if (HasGlobalMuteTrack)
            {
                vm.IsEnabledGlobalMuteButton = !xGlobalSoloButton.IsChecked.GetValueOrDefault();
                if (HasMuteTrack)
                {
                    xGlobalMuteButton.IsChecked = true;
                }
                else
                {
                    xGlobalMuteButton.IsChecked = false;
                }
            }
            else
            {
                if (HasMuteTrack)
                {
                    vm.IsEnabledGlobalMuteButton = !xGlobalSoloButton.IsChecked.GetValueOrDefault();
                    xGlobalMuteButton.IsChecked = true;
                }
                else
                {
                    vm.IsEnabledGlobalMuteButton = false;
                    xGlobalMuteButton.IsChecked = false;
                }
            }
        }

        private void OnClickGlobalSoloButton(object sender, RoutedEventArgs e)
        {
            if (DataContext is not TrackEditorViewModel vm ||
                vm.MainWindow?.xMixerDiv?.DataContext is not MixerViewModel mixerVM)
            {
                return;
            }
            // Click has already toggled IsChecked, so the new state is passed on; a null state
            // counts as false.
            mixerVM.SetGlobalSolo(xGlobalSoloButton.IsChecked.GetValueOrDefault());
        }

        private void OnClickGlobalMuteButton(object sender, RoutedEventArgs e)
        {
            if (DataContext is not TrackEditorViewModel vm ||
                vm.MainWindow?.xMixerDiv?.DataContext is not MixerViewModel mixerVM)
            {
                return;
            }
            // Mute clicks are ignored while global solo is checked, matching the disabled state
            // set in RefreshAllMuteSoloControl.
            if (xGlobalSoloButton.IsChecked.GetValueOrDefault())
            {
                return;
            }
            // The second argument is always false here, since a checked solo button returned
            // above.
            mixerVM.SetGlobalMute(xGlobalMuteButton.IsChecked.GetValueOrDefault(), xGlobalSoloButton.IsChecked.GetValueOrDefault());
        }
    }
}
