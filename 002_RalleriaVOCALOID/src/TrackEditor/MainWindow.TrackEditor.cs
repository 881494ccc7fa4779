using System.Windows.Input;
using Ralleria.VOCALOID.TrackEditor;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID
{
    /// <summary>
    /// 主ウィンドウのトラックエディタ区画(上のゾーン)
    /// </summary>
    public partial class MainWindow
    {
        /// <summary>
        /// 上のゾーンのトラックエディタ区画
        /// </summary>
        public TrackEditorDivision xTrackEditorDiv { get; private set; }

        /// <summary>
        /// Creates the upper-zone division, links its view model to the window's, hosts it and
        /// binds the window-level commands. Running it a second time would add another set of event
        /// handlers and command bindings.
        /// </summary>
        partial void CreateTrackEditorDivision()
        {
            xTrackEditorDiv = new TrackEditorDivision();
            xTrackEditorDiv._vm.ConnectUpdateViewModel(_vm);
            xTrackEditorHost.Content = xTrackEditorDiv;
            // Escape in the track view or a header closes the toolbar's pencil tool list.
            xTrackEditorDiv.xTrackView.HideToolGroupList += HideToolGroupList;
            xTrackEditorDiv.xHeaderView.HideToolGroupList += HideToolGroupList;
            xTrackEditorDiv.xTimeSigHeaderView.HideToolGroupList += HideToolGroupList;
            xTrackEditorDiv.xTempoHeaderView.HideToolGroupList += HideToolGroupList;
            xTrackEditorDiv.xMasterHeaderView.HideToolGroupList += HideToolGroupList;

            // The division binds its editing commands on its own views. The track editor commands
            // that act wherever the focus is (menu and shortcut keys) are bound on the window.
            var commandLibrary = CommandLibrary.Instance;
            (RoutedUICommand, DelegateCommand)[] commands =
            [
                (CommandLibrary.ShowAddTrackDialogCommand, TrackEditorViewModel.ShowAddTrackDialogCommand),
                (CommandLibrary.AddMidiAiTrackCommand, TrackEditorViewModel.AddMidiAiTrackCommand),
                (CommandLibrary.AddMidiTrackCommand, TrackEditorViewModel.AddMidiTrackCommand),
                (CommandLibrary.AddAudioTrackCommand, TrackEditorViewModel.AddAudioTrackCommand),
                (CommandLibrary.DuplicateTrackCommand, TrackEditorViewModel.DuplicateTrackCommand),
                (CommandLibrary.InsertSilenceCommand, TrackEditorViewModel.InsertSilenceCommand),
                (CommandLibrary.DeleteTimeCommand, TrackEditorViewModel.DeleteTimeCommand),
                (CommandLibrary.StartPlaybackCommand, TrackEditorViewModel.StartPlayCommand),
                (CommandLibrary.StopPlaybackCommand, TrackEditorViewModel.StopPlayCommand),
                (CommandLibrary.RecordCommand, TrackEditorViewModel.RecordPlayCommand),
                (CommandLibrary.ToggleRepeatPlaybackCommand, new RepeatPlaybackOnOffCommand()),
                (CommandLibrary.ChangeStartModeCommand, new ChangeStartModeCommand()),
                (CommandLibrary.StartModeBeginLoopCommand, new StartModeBeginLoopCommand()),
                (CommandLibrary.StartModeSongPositionCommand, new StartModeSongPositionCommand()),
                (CommandLibrary.ToggleTimeSigTrackCommand, new ToggleTimeSigTrackCommand()),
                (CommandLibrary.ToggleTempoTrackCommand, new ToggleTempoTrackCommand()),
                (CommandLibrary.ToggleMainTrackCommand, new ToggleMainTrackCommand()),
                (CommandLibrary.ToggleEditorDivisionCommand, TrackEditorViewModel.ToggleEditorDivisionCommand),
                (CommandLibrary.ToggleInspectorCommand, TrackEditorViewModel.ToggleInspectorCommand),
                (CommandLibrary.ToggleMediaBrowserCommand, TrackEditorViewModel.ToggleMediaBrowserCommand),
                (CommandLibrary.ToggleMixerDivisionCommand, TrackEditorViewModel.ToggleMixerDivisionCommand),
                (CommandLibrary.ZoomFullCommand, TrackEditorViewModel.ZoomFullCommand),
                (CommandLibrary.SetMarkersToSelectedPartsCommand, TrackEditorViewModel.SetMarkersToSelectedPartsCommand),
            ];
            foreach ((RoutedUICommand appCommand, DelegateCommand bindingCommand) in commands)
            {
                CommandBindings.Add(commandLibrary.MakeCommandBinding(appCommand, bindingCommand));
            }
        }

        /// <summary>
        /// 下のゾーンのエディタを、パートが見える位置までスクロールする
        /// (MIDIパートはミュージカルエディタ、オーディオパートはウェーブエディタ)
        /// </summary>
        public void ScrollToPart(WIVSMPart part, PartScrollType partScrollType)
        {
            // A null part is ignored silently, so callers can pass a missing selection without
            // checking it first.
            if (part is null)
            {
                return;
            }
            // Every part type other than Audio goes to the musical editor, not only MIDI parts.
            if (part.Type == VSMPartType.Audio)
            {
                // If the wave editor's view model does not exist, the call is skipped and nothing
                // scrolls. The scroll offset is always tick zero.
                _vm.WaveEditorVM?.ScrollToPart(part, partScrollType, VSMAbsTick.Zero);
            }
            else
            {
                // The same null rule applies to the musical editor's view model.
                _vm.MusicalEditorVM?.ScrollToPart(part, partScrollType, VSMAbsTick.Zero);
            }
        }
    }
}
