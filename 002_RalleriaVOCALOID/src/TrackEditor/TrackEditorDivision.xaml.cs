/*
 * Keeps the ruler, time signature, tempo, master, track, header and foundation scroll viewers of a
 * track editor panel moving together. It also turns keyboard, focus and mouse-wheel input into
 * temporary tool, quantize, scroll and zoom changes, and wires routed commands to view model
 * commands. The constructor installs the command bindings and the slider triggers. OnLoaded then
 * gives each child layer the scroll viewers it draws against, so those references exist only once
 * the control has loaded. The key and focus handlers share the main view model's temporary
 * quantize state: Ctrl down saves the quantize and switches it off, Ctrl up restores it, and
 * losing focus clears it. ScrollChanged copies horizontal offsets across all lane viewers and then
 * asks _vm to refresh the views.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.TrackEditor;

/// <summary>
/// TrackEditorDivision.xaml の相互作用ロジック
/// </summary>
public partial class TrackEditorDivision : UserControl
{
    /// <summary>
    /// Looked up again on every access, so it is null when there is no main window, the window is
    /// not a MainWindow, or its DataContext is not a MainViewModel. The handlers that use it return
    /// early in that case.
    /// </summary>
    static MainViewModel? MainVM => (Application.Current?.MainWindow as MainWindow)?.DataContext as MainViewModel;

    public TrackEditorDivision()
    {
        this.InitializeComponent();
        // The bindings are added right after InitializeComponent because they need the named
        // header and view elements. Elements that are still null at this point are skipped inside
        // the method.
        this.InitializeCommandBindings();

        // The zoom sliders redraw the views at the new zoom once their value changes (also when a
        // zoom command changes the view model's value they are bound to).
        Microsoft.Xaml.Behaviors.Interaction.GetTriggers(xHorizontalZoomSlider).Add(new Microsoft.Xaml.Behaviors.EventTrigger("ValueChanged") { Actions = { new TrackEditorHorizontalSliderTriggerAction() } });
        Microsoft.Xaml.Behaviors.Interaction.GetTriggers(xVerticalZoomSlider).Add(new Microsoft.Xaml.Behaviors.EventTrigger("ValueChanged") { Actions = { new TrackEditorVerticalSliderTriggerAction() } });
    }

    #region EventListeners
    /// <summary>
    /// Each grid line, tempo, volume and nominee layer gets SV, the viewer it sits in. Most also
    /// get ZSV, the main track viewer. Every assignment is null-guarded, so a view that lacks one
    /// of these parts just skips it.
    /// </summary>
    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        if (xRulerView != null && xRulerView.xGridLine != null)
        {
            xRulerView.xGridLine.SV = xRulerViewer;
        }
        if (xFoundationTrackView != null && xFoundationTrackView.xGridLine != null)
        {
            xFoundationTrackView.xGridLine.SV = xFoundationViewer;
        }

        if (xTempoTrackView != null)
        {
            if (xTempoTrackView.xTempo != null)
            {
                xTempoTrackView.xTempo.SV = xTempoTrackViewer;
                xTempoTrackView.xTempo.ZSV = xTrackViewer;
            }
            if (xTempoTrackView.xNomineeTempo != null)
            {
                xTempoTrackView.xNomineeTempo.SV = xTempoTrackViewer;
                xTempoTrackView.xNomineeTempo.ZSV = xTrackViewer;
            }
        }
        if (xMasterTrackView != null)
        {
            if (xMasterTrackView.xBaseLine != null)
            {
                xMasterTrackView.xBaseLine.SV = xMasterTrackViewer;
            }
            if (xMasterTrackView.xMasterVolume != null)
            {
                xMasterTrackView.xMasterVolume.SV = xMasterTrackViewer;
                xMasterTrackView.xMasterVolume.ZSV = xTrackViewer;
            }
            if (xMasterTrackView.xNomineeMasterVolume != null)
            {
                xMasterTrackView.xNomineeMasterVolume.SV = xMasterTrackViewer;
                xMasterTrackView.xNomineeMasterVolume.ZSV = xTrackViewer;
            }
        }
        if (xTrackView != null && xTrackView.xNomineeTrack != null)
        {
            xTrackView.xNomineeTrack.SV = xTrackViewer;
            xTrackView.xNomineeTrack.ZSV = xTrackViewer;
            // The nominee track takes its volume and panpot limits from WIVSMVolume and
            // WIVSMPanpot, so its ranges match those types.
            xTrackView.xNomineeTrack.VolumeMinimum = WIVSMVolume.MinValue;
            xTrackView.xNomineeTrack.VolumeMaximum = WIVSMVolume.MaxValue;
            xTrackView.xNomineeTrack.PanpotMinimum = WIVSMPanpot.MinValue;
            xTrackView.xNomineeTrack.PanpotMaximum = WIVSMPanpot.MaxValue;
        }
    }
    /// <summary>
    /// Does nothing while a TextBox in the main window has focus, so Shift or Ctrl pressed while
    /// typing does not switch tools or quantize.
    /// </summary>
    private void OnPreviewKeyDown(object sender, KeyEventArgs e)
    {
        if (_vm == null)
        {
            return;
        }
        if (Application.Current?.MainWindow is not MainWindow mainWindow)
        {
            return;
        }
        var mainVM = MainVM;
        if (mainVM == null)
        {
            return;
        }
        if (FocusManager.GetFocusedElement(mainWindow) is TextBox)
        {
            return;
        }
        switch (e.Key)
        {
            case Key.LeftShift:
            case Key.RightShift:
                // Handled takes whatever the request returns, so when the temporary pencil cannot
                // be set, the Shift press keeps routing.
                e.Handled = mainVM.EditorMode.RequestSetTemporaryPencilTool();
                break;
            case Key.LeftCtrl:
            case Key.RightCtrl:
                // The flag makes key auto-repeat harmless: only the first Ctrl event saves the
                // quantize, so a repeat cannot overwrite PrevQuantizeType with Off. Example: with
                // quantize at 1/16 and Ctrl held, the first event saves 1/16 and sets Off, repeats
                // do nothing, and key up restores 1/16.
                if (mainVM.IsTemporaryQuantizeOff == false)
                {
                    mainVM.IsTemporaryQuantizeOff = true;
                    mainVM.PrevQuantizeType = mainVM.Quantize;
                    mainVM.Quantize = QuantizeTypeEnum.Off;
                    e.Handled = true;
                }
                break;
        }

    }
    private void OnPreviewKeyUp(object sender, KeyEventArgs e)
    {
        if (_vm == null)
        {
            return;
        }
        if (Application.Current?.MainWindow is not MainWindow mainWindow)
        {
            return;
        }
        var mainVM = MainVM;
        if (mainVM == null)
        {
            return;
        }
        if (FocusManager.GetFocusedElement(mainWindow) is TextBox)
        {
            return;
        }
        switch (e.Key)
        {
            case Key.LeftShift:
            case Key.RightShift:
                e.Handled = mainVM.EditorMode.RequestReleaseTemporaryPencilTool();
                break;
            case Key.LeftCtrl:
            case Key.RightCtrl:
                // Restores only when the key-down handler switched quantize off; a Ctrl release
                // whose press was never seen here leaves quantize unchanged.
                if (mainVM.IsTemporaryQuantizeOff == true)
                {
                    mainVM.Quantize = mainVM.PrevQuantizeType;
                    mainVM.IsTemporaryQuantizeOff = false;
                    e.Handled = true;
                }
                break;
        }
    }
    private void OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
    {
        // This is an exact comparison, so a click with Shift plus any other modifier does not set
        // the temporary pencil. Unlike the key handlers, this one makes no null or TextBox check.
        if (Keyboard.Modifiers == ModifierKeys.Shift)
        {
            this._vm.EditorMode.RequestSetTemporaryPencilTool();
        }
    }
    private void OnLostFocus(object sender, RoutedEventArgs e)
    {
        var mainVM = MainVM;
        if (mainVM == null)
        {
            return;
        }
        // The temporary quantize state is cleared on every focus loss, even when focus stays
        // within the editor, so a Ctrl released elsewhere cannot leave quantize stuck at Off.
        mainVM.ClearTemporaryQuantizeSettings();

        if (Application.Current?.MainWindow is not MainWindow mainWindow)
        {
            return;
        }
        var focusedElement = FocusManager.GetFocusedElement(mainWindow);
        // When focus moves to one of these editor elements, the temporary tool settings are kept,
        // so a Shift-held pencil survives moving between lanes. The settings are cleared only when
        // focus goes anywhere else.
        if ((focusedElement is TimeSigTrackView)
            || focusedElement is TempoTrackView
            || (focusedElement is MasterTrackView)
            || (focusedElement is ScrollViewerBase)
            || (focusedElement is TrackView)
            )
        {
            return;
        }
        mainVM.EditorMode.ClearTemporarySettings();
    }
    /// <summary>
    /// Shift+Ctrl zooms horizontally, Shift alone scrolls horizontally, and Ctrl alone zooms
    /// vertically. A plain wheel is left unhandled, so the viewer does its own vertical scroll.
    /// </summary>
    private void PreviewMouseWheel(object sender, MouseWheelEventArgs e)
    {
        if (!(sender is ScrollViewer sv))
        {
            return;
        }
        var mainVM = MainVM;
        if (mainVM == null)
        {
            return;
        }
        if ((Keyboard.Modifiers & ModifierKeys.Shift) != 0)
        {
            if ((Keyboard.Modifiers & ModifierKeys.Control) != 0)
            {
                // The zoom center is the pointer's x in content coordinates, the offset plus the
                // position inside the viewport. For example, offset 1200 with the pointer at 300
                // gives 1500. The flag asks the zoom to hold that point.
                _vm.HorizontalZoomCenter = sv.HorizontalOffset + e.GetPosition(sv).X;
                _vm.ShouldHoldViewCenterPositionOnZoom = true;
                // Each notch moves the slider by one step and is clamped to the view model's
                // range, so at the maximum further wheel-up leaves the value unchanged.
                _vm.SliderHorizontalZoom = 0 < e.Delta ?
                    Math.Min(_vm.HorizontalZoomMaximum, _vm.SliderHorizontalZoom + Design.UI.Track.horizontalZoomStep) :
                    Math.Max(_vm.HorizontalZoomMinimum, _vm.SliderHorizontalZoom - Design.UI.Track.horizontalZoomStep);
                e.Handled = true;
            }
            else
            {
                var position = e.GetPosition(sv);
                var area = new Rect(0, 0, sv.ViewportWidth, sv.ViewportHeight);
                // A wheel over the viewer's scroll bars, which lie outside the viewport rectangle,
                // is not turned into horizontal scrolling.
                if (!area.Contains(position))
                {
                    return;
                }
                // The user setting flips the direction. By default a positive delta scrolls left
                // and a negative delta scrolls right.
                if (UserSettings.Instance.ReverseHorizontalScrollDirectionWithMouseWheel ? e.Delta < 0 : 0 < e.Delta)
                {
                    sv.LineLeft();
                }
                else
                {
                    sv.LineRight();
                }
                e.Handled = true;

                // Manual horizontal scrolling during playback that is not recording sets the main
                // view model's auto scroll to TemporaryOff, but only when _vm reports it as On.
                if (App.AudioPlayer is AudioPlayer player && player.IsPlaying && !mainVM.IsRecording)
                {
                    if (_vm.AutoScrollMode == AutoScrollMode.On)
                    {
                        mainVM.AutoScrollMode = AutoScrollMode.TemporaryOff;
                    }
                }
            }
        }
        else if ((Keyboard.Modifiers & ModifierKeys.Control) != 0)
        {
            _vm.SliderVerticalZoom = 0 < e.Delta ?
                Math.Min(_vm.VerticalZoomMaximum, _vm.SliderVerticalZoom + Design.UI.Track.verticalZoomStep) :
                Math.Max(_vm.VerticalZoomMinimum, _vm.SliderVerticalZoom - Design.UI.Track.verticalZoomStep);
            e.Handled = true;
        }
    }
    /// <summary>
    /// Only events raised by the viewer itself are handled, because ScrollChanged bubbles up from
    /// nested scroll viewers. A copied offset raises ScrollChanged on its target, which copies the
    /// same value back. Viewers already at that offset report no change, so the echo stops after
    /// one round.
    /// </summary>
    private void ScrollChanged(object sender, ScrollChangedEventArgs e)
    {
        if (!(sender is ScrollViewer sv))
        {
            return;
        }
        var mainVM = MainVM;
        if (mainVM == null)
        {
            return;
        }
        if (!sv.Equals(e.OriginalSource))
        {
            return;
        }
        switch (sv.Name)
        {
            case "xRulerViewer":
                if (e.HorizontalChange != 0)
                {
                    xTimeSigViewer.ScrollToHorizontalOffset(e.HorizontalOffset);
                    xTempoTrackViewer.ScrollToHorizontalOffset(e.HorizontalOffset);
                    xMasterTrackViewer.ScrollToHorizontalOffset(e.HorizontalOffset);
                    xTrackViewer.ScrollToHorizontalOffset(e.HorizontalOffset);
                    xFoundationViewer.ScrollToHorizontalOffset(e.HorizontalOffset);
                    UpdateAudioWaveViewport();
                }
                break;
            case "xTimeSigViewer":
                if (e.HorizontalChange != 0)
                {
                    xRulerViewer.ScrollToHorizontalOffset(e.HorizontalOffset);
                    xTempoTrackViewer.ScrollToHorizontalOffset(e.HorizontalOffset);
                    xMasterTrackViewer.ScrollToHorizontalOffset(e.HorizontalOffset);
                    xTrackViewer.ScrollToHorizontalOffset(e.HorizontalOffset);
                    xFoundationViewer.ScrollToHorizontalOffset(e.HorizontalOffset);
                    UpdateAudioWaveViewport();
                }
                break;
            case "xTempoTrackViewer":
                if (e.HorizontalChange != 0)
                {
                    xRulerViewer.ScrollToHorizontalOffset(e.HorizontalOffset);
                    xTimeSigViewer.ScrollToHorizontalOffset(e.HorizontalOffset);
                    xMasterTrackViewer.ScrollToHorizontalOffset(e.HorizontalOffset);
                    xTrackViewer.ScrollToHorizontalOffset(e.HorizontalOffset);
                    xFoundationViewer.ScrollToHorizontalOffset(e.HorizontalOffset);
                    UpdateAudioWaveViewport();
                }
                break;
            case "xMasterTrackViewer":
                if (e.HorizontalChange != 0)
                {
                    xRulerViewer.ScrollToHorizontalOffset(e.HorizontalOffset);
                    xTimeSigViewer.ScrollToHorizontalOffset(e.HorizontalOffset);
                    xTempoTrackViewer.ScrollToHorizontalOffset(e.HorizontalOffset);
                    xTrackViewer.ScrollToHorizontalOffset(e.HorizontalOffset);
                    xFoundationViewer.ScrollToHorizontalOffset(e.HorizontalOffset);
                    UpdateAudioWaveViewport();
                }
                break;
            case "xTrackViewer":
                // Only a ZoomScrollViewer is synced here. Its ShouldDisableAutoScroll flag is used
                // once to set TemporaryOff during playback that is not recording, then reset so
                // that later scrolls do not repeat it.
                if (!(sv is ZoomScrollViewer zsv))
                {
                    return;
                }
                if (mainVM.IsPlaying && !mainVM.IsRecording && zsv.ShouldDisableAutoScroll)
                {
                    mainVM.AutoScrollMode = AutoScrollMode.TemporaryOff;
                    zsv.ShouldDisableAutoScroll = false;
                }
                if (e.HorizontalChange != 0)
                {
                    xRulerViewer.ScrollToHorizontalOffset(e.HorizontalOffset);
                    xTimeSigViewer.ScrollToHorizontalOffset(e.HorizontalOffset);
                    xTempoTrackViewer.ScrollToHorizontalOffset(e.HorizontalOffset);
                    xMasterTrackViewer.ScrollToHorizontalOffset(e.HorizontalOffset);
                    xFoundationViewer.ScrollToHorizontalOffset(e.HorizontalOffset);
                    UpdateAudioWaveViewport();
                }
                // Vertical offsets are paired only between the track viewer and the header viewer,
                // which keeps the header rows level with their track rows.
                if (e.VerticalChange != 0)
                {
                    xHeaderViewer.ScrollToVerticalOffset(e.VerticalOffset);
                }
                break;
            case "xHeaderViewer":
                if (e.VerticalChange != 0)
                {
                    xTrackViewer.ScrollToVerticalOffset(e.VerticalOffset);
                }
                break;
            default:
                break;
        }
        // This runs for every event from the viewer itself, including names not listed above,
        // after any offsets have been copied.
        _vm.DoUpdateView(this, UpdateViewTypeFlag.Scrolled);
    }

    private void OnTrackViewerSizeChanged(object sender, SizeChangedEventArgs e)
    {
        if ((e.WidthChanged))
        {
            // The value passed is the current viewport width plus the change in control width. For
            // example, viewport 800 with the control grown from 1000 to 1100 gives 900.
            _vm.OptimizeHorizontalZoomIndexMinimum(xTrackViewer.ViewportWidth - e.PreviousSize.Width + e.NewSize.Width);
        }
        // The zoom minimum above is updated whatever the sender is; only the wave viewport refresh
        // requires a ScrollViewer sender.
        if (!(sender is ScrollViewer))
        {
            return;
        }
        UpdateAudioWaveViewport();
    }
    #endregion EventListeners

    /// <summary>
    /// Builds the visible content range from the track viewer's horizontal offset and viewport
    /// width. For example, offset 500 and width 800 give 500 to 1300. That range goes to each
    /// AudioTrackControl's wave canvas; other children of the stack panel are skipped.
    /// </summary>
    public void UpdateAudioWaveViewport()
    {
        var view = new Rect(xTrackViewer.HorizontalOffset, xTrackViewer.VerticalOffset,
            xTrackViewer.ViewportWidth, xTrackViewer.ViewportHeight);
        foreach (var item in xTrackView.xTrackStackPanel.Children)
        {
            if (item is AudioTrackControl atc)
            {
                atc.xWaveCanvas.UpdateViewportLinear(view.Left, view.Right);
            }
        }
    }

    /// <summary>
    /// Uses the same visible range as UpdateAudioWaveViewport, but applies it only to the nominee
    /// wave canvas.
    /// </summary>
    public void UpdateNomineeAudioWaveViewport()
    {
        var view = new Rect(xTrackViewer.HorizontalOffset, xTrackViewer.VerticalOffset,
            xTrackViewer.ViewportWidth, xTrackViewer.ViewportHeight);
        xTrackView.xWaveNomineeCanvas.UpdateViewportLinear(view.Left, view.Right);
    }

    #region Private methods
	/// <summary>
	/// Each routed command is paired with a delegate command through MakeCommandBinding and added
	/// to the CommandBindings of the header and lane views, with OfType dropping null elements.
	/// Select all, cut, copy and remove are bound to different commands on headers and on views.
	/// Track-adding commands go only on headers, and the part tempo commands only on the track
	/// view.
	/// </summary>
	private void InitializeCommandBindings()
	{
		var commandLibrary = CommandLibrary.Instance;
		// Without the command library no bindings are made, so these routed commands find no
		// handler in this panel.
		if (commandLibrary == null)
		{
			return;
		}
		var headers = new UIElement?[] { this.xRulerHeaderView, this.xTimeSigHeaderView, this.xTempoHeaderView, this.xMasterHeaderView, this.xHeaderView, }.OfType<UIElement>().ToList();
		var views = new UIElement?[] { this.xRulerView, this.xTimeSigView, this.xTempoTrackView, this.xMasterTrackView, this.xTrackView, }.OfType<UIElement>().ToList();

		var targets = headers.Concat(views).ToList();
		(RoutedUICommand, DelegateCommand)[] toolModeCommands =
		[
			(CommandLibrary.SetArrowEditModeCommand, TrackEditorViewModel.SetArrowEditModeCommand),
			(CommandLibrary.SetPencilEditModeCommand, TrackEditorViewModel.SetPencilEditModeCommand),
			(CommandLibrary.SetLineEditModeCommand, TrackEditorViewModel.SetLineEditModeCommand),
			(CommandLibrary.SetScissorsEditModeCommand, TrackEditorViewModel.SetScissorsEditModeCommand),
			(CommandLibrary.SetPaintToolGroupCommand, TrackEditorViewModel.SetPaintToolGroupCommand),
		];
		(RoutedUICommand, DelegateCommand)[] quantizingCommands =
		[
			(CommandLibrary.QuantizeNextCommand, TrackEditorViewModel.QuantizeNextCommand),
			(CommandLibrary.QuantizePreviousCommand, TrackEditorViewModel.QuantizePreviousCommand),
			(CommandLibrary.Quantize1Command, TrackEditorViewModel.Quantize1Command),
			(CommandLibrary.Quantize2Command, TrackEditorViewModel.Quantize2Command),
			(CommandLibrary.Quantize4Command, TrackEditorViewModel.Quantize4Command),
			(CommandLibrary.Quantize8Command, TrackEditorViewModel.Quantize8Command),
			(CommandLibrary.Quantize16Command, TrackEditorViewModel.Quantize16Command),
			(CommandLibrary.Quantize32Command, TrackEditorViewModel.Quantize32Command),
			(CommandLibrary.Quantize64Command, TrackEditorViewModel.Quantize64Command),
			(CommandLibrary.QuantizeTripletCommand, TrackEditorViewModel.QuantizeTripletCommand),
			(CommandLibrary.QuantizeOffCommand, TrackEditorViewModel.QuantizeOffCommand),
		];
		(RoutedUICommand, DelegateCommand)[] editCommands =
		[
			(CommandLibrary.EditPasteCommand, TrackEditorViewModel.EditPasteCommand),
			(CommandLibrary.PastePartPropertyCommand, TrackEditorViewModel.PastePartPropertyCommand),
			(CommandLibrary.EditDuplicateCommand, TrackEditorViewModel.EditDuplicateCommand),
			(CommandLibrary.ZoomFullCommand, TrackEditorViewModel.ZoomFullCommand),
			(CommandLibrary.ZoomToSelectedPartsCommand, TrackEditorViewModel.ZoomToSelectedPartsCommand),
			(CommandLibrary.SetMarkersToSelectedPartsCommand, TrackEditorViewModel.SetMarkersToSelectedPartsCommand),
			(CommandLibrary.JoinEventsCommand, TrackEditorViewModel.JoinPartsCommand),
		];
		(RoutedUICommand, DelegateCommand)[] playbackCommands =
		[
			(CommandLibrary.AddPartToMediaCommand, MainViewModel.AddPartToMediaCommand),
			(CommandLibrary.PartAudioMixdownCommand, MainViewModel.PartAudioMixdownCommand),
			(CommandLibrary.NormalizeWaveCommand, MainViewModel.NormalizeWaveCommand),
		];
		(RoutedUICommand, DelegateCommand)[] rewindForwardCommands =
		[
			(CommandLibrary.RewindByGridCommand, TrackEditorViewModel.RewindByGridCommand),
			(CommandLibrary.ForwardByGridCommand, TrackEditorViewModel.ForwardByGridCommand),
		];

		// Every header and every view gets all five shared groups, so a pair added to any group
		// reaches both kinds of element.
		foreach (var control in targets)
		{
			foreach (var toolModeCommand in toolModeCommands)
			{
				(RoutedUICommand appCommand, DelegateCommand bindingCommand) = toolModeCommand;
				control.CommandBindings.Add(commandLibrary.MakeCommandBinding(appCommand, bindingCommand));
			}
			foreach (var quantizingCommand in quantizingCommands)
			{
				(RoutedUICommand appCommand, DelegateCommand bindingCommand) = quantizingCommand;
				control.CommandBindings.Add(commandLibrary.MakeCommandBinding(appCommand, bindingCommand));
			}
			foreach (var editCommand in editCommands)
			{
				(RoutedUICommand appCommand, DelegateCommand bindingCommand) = editCommand;
				control.CommandBindings.Add(commandLibrary.MakeCommandBinding(appCommand, bindingCommand));
			}
			foreach (var playbackCommand in playbackCommands)
			{
				(RoutedUICommand appCommand, DelegateCommand bindingCommand) = playbackCommand;
				control.CommandBindings.Add(commandLibrary.MakeCommandBinding(appCommand, bindingCommand));
			}
			foreach (var rewindForwardCommand in rewindForwardCommands)
			{
				(RoutedUICommand appCommand, DelegateCommand bindingCommand) = rewindForwardCommand;
				control.CommandBindings.Add(commandLibrary.MakeCommandBinding(appCommand, bindingCommand));
			}
		}

		// These bindings go only on headers: the track-adding commands and the header versions of
		// select all, cut, copy and remove.
		foreach (var control in headers)
		{
			control.CommandBindings.Add(commandLibrary.MakeCommandBinding(CommandLibrary.ShowAddTrackDialogCommand, TrackEditorViewModel.ShowAddTrackDialogCommand));
			control.CommandBindings.Add(commandLibrary.MakeCommandBinding(CommandLibrary.AddMidiAiTrackCommand, TrackEditorViewModel.AddMidiAiTrackCommand));
			control.CommandBindings.Add(commandLibrary.MakeCommandBinding(CommandLibrary.AddMidiTrackCommand, TrackEditorViewModel.AddMidiTrackCommand));
			control.CommandBindings.Add(commandLibrary.MakeCommandBinding(CommandLibrary.AddAudioTrackCommand, TrackEditorViewModel.AddAudioTrackCommand));
			control.CommandBindings.Add(commandLibrary.MakeCommandBinding(CommandLibrary.EditSelectAllCommand, TrackEditorViewModel.EditSelectAllHeaderCommand));
			control.CommandBindings.Add(commandLibrary.MakeCommandBinding(CommandLibrary.EditCutCommand, TrackEditorViewModel.EditCutHeaderCommand));
			control.CommandBindings.Add(commandLibrary.MakeCommandBinding(CommandLibrary.EditCopyCommand, TrackEditorViewModel.EditCopyHeaderCommand));
			control.CommandBindings.Add(commandLibrary.MakeCommandBinding(CommandLibrary.EditRemoveCommand, TrackEditorViewModel.EditRemoveHeaderCommand));
		}
		// The same four edit commands are bound here to their view versions, so the focused
		// element decides which one runs.
		foreach (var control in views)
		{
			control.CommandBindings.Add(commandLibrary.MakeCommandBinding(CommandLibrary.EditSelectAllCommand, TrackEditorViewModel.EditSelectAllViewCommand));
			control.CommandBindings.Add(commandLibrary.MakeCommandBinding(CommandLibrary.EditCutCommand, TrackEditorViewModel.EditCutViewCommand));
			control.CommandBindings.Add(commandLibrary.MakeCommandBinding(CommandLibrary.EditCopyCommand, TrackEditorViewModel.EditCopyViewCommand));
			control.CommandBindings.Add(commandLibrary.MakeCommandBinding(CommandLibrary.EditRemoveCommand, TrackEditorViewModel.EditRemoveViewCommand));
		}

		// The half-tempo and double-tempo part commands are bound only on the track view, so they
		// have no handler in the other lanes or in the headers.
		if (this.xTrackView != null)
		{
			this.xTrackView.CommandBindings.Add(commandLibrary.MakeCommandBinding(CommandLibrary.PartHalfTempoCommand, TrackEditorViewModel.PartHalfTempoCommand));
			this.xTrackView.CommandBindings.Add(commandLibrary.MakeCommandBinding(CommandLibrary.PartDoubleTempoCommand, TrackEditorViewModel.PartDoubleTempoCommand));
		}
	}

	#endregion Private methods
} // TrackEditorDivision
