/*
 * Code-behind for a wave editor control. It keeps a voice-change combo box, a pitch shift control
 * and a reverse button in step with the audio part selection, and keeps the ruler, header and wave
 * scroll viewers scrolled together. The constructor hooks UpdateView to the view model's update
 * event, adds the zoom and marker command bindings and wires the zoom slider; OnLoaded then gives
 * the grid lines their scroll viewers. UpdateView enables the controls and sets the combo index,
 * raising a flag so the combo's selection handler does not start a voice change of its own.
 * ScrollChanged mirrors offsets between viewers, can pause auto scroll during playback, and
 * redraws every canvas.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

using Ralleria.VOCALOID.VDM;
using Ralleria.VOCALOID.VSM;
using Microsoft.Xaml.Behaviors;

namespace Ralleria.VOCALOID.WaveEditor;

public partial class WaveEditorDivision : UserControl
{
    #region Attributes

    /// <summary>
    /// Set to true around each programmatic SelectedIndex assignment so
    /// OnVoiceChangeComboBoxSelectionChanged returns early. It must go back to false afterwards, or
    /// the user's own picks would be ignored.
    /// </summary>
    private bool isVoiceChangeComboBoxSelectionProgramaticallyChanging = false;

    #endregion

    #region Init and loading event

    public WaveEditorDivision()
    {
        InitializeComponent();

        //Register to event
        if (_vm != null)
        {
            // UpdateView is subscribed only if _vm is already non-null when the constructor runs.
            _vm.UpdateViewEvent += UpdateView;
        }

        //Bind shortcut key with command
        InitializeCommandBindings();

        // The viewer's zoom handler keeps the zoom centre in place; its template has no zoom
        // slider of its own, so the toolbar slider drives it.
        xHorizontalZoomSlider.ValueChanged += xWaveViewer.HorizontalZoomSliderValueChanged;
        // A behaviour trigger also runs WaveEditorHorizontalSliderTriggerAction on each
        // ValueChanged, alongside the viewer handler attached above.
        Interaction.GetTriggers(xHorizontalZoomSlider).Add(new Microsoft.Xaml.Behaviors.EventTrigger("ValueChanged") { Actions = { new WaveEditorHorizontalSliderTriggerAction() } });
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        // Each view or its grid line may be absent; the null-conditional checks skip the missing
        // ones.
        if (xWaveRulerView?.xGridLine is not null)
        {
            xWaveRulerView.xGridLine.SV = xRulerViewer;
        }
        if (xWaveView?.xGridLine is not null)
        {
            xWaveView.xGridLine.ZSV = xWaveViewer;
        }
    }

    /// <summary>
    /// Scrolls back to the left edge, then pushes the new visible range to the wave canvas so it
    /// does not draw with the old range.
    /// </summary>
    public void InitializeWaveViewerScroll()
    {
        xWaveViewer.ScrollToHorizontalOffset(0);
        UpdateViewport();
    }
    #endregion

    #region Commands

    private void InitializeCommandBindings()
    {
        // If no CommandLibrary instance exists, no bindings are added and the two shortcuts do
        // nothing here.
        if (CommandLibrary.Instance is not CommandLibrary library) { return; }
        var elements = new List<UIElement>
        {
            xRulerViewer,
            xWaveView,
        };
        foreach (var element in elements)
        {
            // Both the ruler viewer and the wave view get the same two bindings, so the routed
            // command finds a handler whether focus is in the ruler or in the wave view.
            element?.CommandBindings.Add(library.MakeCommandBinding(CommandLibrary.ZoomToSelectedPartsCommand, WaveEditorViewModel.ZoomToSelectedPartsCommand));
            element?.CommandBindings.Add(library.MakeCommandBinding(CommandLibrary.SetMarkersToSelectedPartsCommand, WaveEditorViewModel.SetMarkersToSelectedPartsCommand));
        }
    }
    #endregion

    public void UpdateViewport()
    {
        // The left and right x-coordinates of the wave viewer's visible rectangle become the range
        // the wave canvas draws.
        Rect viewrect = xWaveViewer.ViewportRect();
        xWaveView.xWaveCanvas.UpdateViewportLinear(viewrect.Left, viewrect.Right);

    }

    private void UpdateView(object? sender, UpdateViewTypeFlag typeFlags, UpdateObserverNotifyEventArgs? observer = default, object? addition = null)
    {
        if (typeFlags == UpdateViewTypeFlag.Null)
        {
            return;
        }

        // Updates are dropped unless the DataContext is a WaveEditorViewModel.
        if (DataContext is not WaveEditorViewModel vm)
        {
            return;
        }

        switch (typeFlags)
        {
            case UpdateViewTypeFlag.ActivePartChanged:
            case UpdateViewTypeFlag.PartSelectionChanged:
            case UpdateViewTypeFlag.ForceDrawWave:
                // True only with an active part and exactly one selected audio part. For example,
                // two selected parts give false and disable all three controls.
                bool existActivePart = new Func<bool>(() => {
                    if (WaveEditorViewModel.ActivePart is not null)
                    {
                        if (WaveEditorViewModel.VSMSequence is WIVSMSequence seq)
                        {
                            if (seq.SelectedAudioParts is List<WIVSMAudioPart> parts)
                            {
                                return parts.Count == 1;
                            }
                        }
                    }
                    return false;
                })();
                //Enabled or disabled
                // The voice bank list is rebuilt in place when a sequence comes in, so the combo
                // reads it again before an index is chosen from it.
                xVoiceChangeCombobox.Items.Refresh();
                xVoiceChangeCombobox.IsEnabled = existActivePart;
                xPitchShiftControl.IsEnabled = existActivePart;
                xReverseButton.IsEnabled = existActivePart;

                //Change voice
                WIVSMAudioPart? selectedPart = new Func<WIVSMAudioPart?>(() => {
                    if (WaveEditorViewModel.ActivePart is not null)
                    {
                        if (WaveEditorViewModel.VSMSequence is WIVSMSequence seq)
                        {
                            if (seq.SelectedAudioParts is List<WIVSMAudioPart> parts)
                            {
                                if (parts.Count > 0)
                                {
                                    return parts[0];
                                }
                            }
                        }
                    }
                    return null;
                })();
                if (existActivePart && selectedPart is not null)
                {
                    var part = selectedPart;
                    isVoiceChangeComboBoxSelectionProgramaticallyChanging = true;
                    xVoiceChangeCombobox.SelectedIndex = _vm.GetVoiceChangerIndex(part);
                    isVoiceChangeComboBoxSelectionProgramaticallyChanging = false;
                }
                else
                {
                    // Index -1 leaves SelectedValue null, so the selection handler returns at its
                    // first check without the guard flag.
                    xVoiceChangeCombobox.SelectedIndex = -1;
                }
                break;
            case UpdateViewTypeFlag.VoiceChanged:
                // Acts only while the combo is enabled, that is, when the last selection update
                // found exactly one selected part.
                if (addition is WIVSMAudioPart item1 &&
                    xVoiceChangeCombobox.IsEnabled)
                {
                    isVoiceChangeComboBoxSelectionProgramaticallyChanging = true;
                    xVoiceChangeCombobox.SelectedIndex = vm.GetVoiceChangerIndex(item1);
                    isVoiceChangeComboBoxSelectionProgramaticallyChanging = false;
                }
                break;

            case UpdateViewTypeFlag.VoiceChangedToExpiredVoice:
                // Here the addition carries a VoiceBank rather than a part, and the index is
                // looked up from the bank.
                if (addition is VoiceBank item3 &&
                    xVoiceChangeCombobox.IsEnabled)
                {
                    isVoiceChangeComboBoxSelectionProgramaticallyChanging = true;
                    xVoiceChangeCombobox.SelectedIndex = vm.GetVoiceChangerIndex(item3);
                    isVoiceChangeComboBoxSelectionProgramaticallyChanging = false;
                }
                break;

            case UpdateViewTypeFlag.VoiceChangedToEmpty:
                if (xVoiceChangeCombobox.IsEnabled)
                {
                    // The empty state is index 0, unlike the -1 used when no single part is
                    // selected.
                    SetVoiceChangeCompoBoxToEmpty();
                }
                break;

            case UpdateViewTypeFlag.ModelChanged:
                // Reacts only to singer updates on audio parts and applies the same
                // single-selection rule as the enabling check.
                if (observer is not null)
                {
                    var objType = observer.ObjectsType;
                    var notifyType = observer.NotifyType;
                    if (objType == typeof(WIVSMAudioPart))
                    {
                        if (notifyType == VSMNotifyType.DidUpdateSinger)
                        {
                            WIVSMAudioPart? _part2 = new Func<WIVSMAudioPart?>(() =>
                            {
                                if (WaveEditorViewModel.ActivePart is not null)
                                {
                                    if (WaveEditorViewModel.VSMSequence is WIVSMSequence seq)
                                    {
                                        if (seq.SelectedAudioParts is List<WIVSMAudioPart> parts)
                                        {
                                            if (parts.Count == 1)
                                            {
                                                return parts[0];
                                            }
                                        }
                                    }
                                }
                                return null;
                            })();
                            if (_part2 is not null)
                            {
                                var part2 = _part2;
                                isVoiceChangeComboBoxSelectionProgramaticallyChanging = true;
                                xVoiceChangeCombobox.SelectedIndex = vm.GetVoiceChangerIndex(part2);
                                isVoiceChangeComboBoxSelectionProgramaticallyChanging = false;
                            }
                        }
                    }
                }
                break;

            default: break;
        }
        return;
    }

    #region WaveRulerView event

    /// <summary>
    /// Change the voice
    /// </summary>
    private void OnVoiceChangeComboBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Returns when there is no view model, no active audio part, or no string comp id selected
        // (for example at index -1).
        if (_vm is not WaveEditorViewModel vm ||
            WaveEditorViewModel.ActivePart is not WIVSMAudioPart part ||
            xVoiceChangeCombobox?.SelectedValue is not string comp_id)
        {
            return;
        }
        // This check comes after the first guard, so programmatic changes still leave the active
        // part untouched.
        if (isVoiceChangeComboBoxSelectionProgramaticallyChanging)
        {
            return;
        }

        var dbManager = App.DatabaseManager;
        if (dbManager is null)
        {
            return;
        }

        // Looks up the Dnn voice bank for the comp id. A version mismatch shows a message, then
        // control continues to the voice change either way.
        var vb = dbManager.GetVoiceBankByCompID(comp_id, VDMVoiceBankType.Dnn);
        if (vb is not null)
        {
            if (vb.IsVersionTooOld)
            {
                MessageBoxDeliverer.GeneralError(Properties.Resources.MsgBox_Wave_OldVoiceBank_Error ?? "");
            }
            else if (vb.IsVersionTooNew)
            {
                MessageBoxDeliverer.GeneralError(Properties.Resources.MsgBox_Wave_OldEditor_Error ?? "");
            }

        }

        // The single active part is wrapped in a list for VoiceChange.
        List<WIVSMAudioPart> parts = new() { part };
        vm.VoiceChange(parts, comp_id);
    }

    private void SetVoiceChangeCompoBoxToEmpty()
    {
        isVoiceChangeComboBoxSelectionProgramaticallyChanging = true;
        xVoiceChangeCombobox.SelectedIndex = 0;
        isVoiceChangeComboBoxSelectionProgramaticallyChanging = false;
    }
    #endregion
    #region WaveEditor event

    ///<summary>
    /// Update the ruler view matching with scroll Y-coordinate and X-coordinate when the vertical scroll and horizontal scroll are changed.
    /// </summary>
    private void ScrollChanged(object sender, ScrollChangedEventArgs e)
    {
        //Update GridViewer
        if (sender is not ScrollViewer scroll)
        {
            return;
        }

        // Dispatch is by element name, so these strings must match the XAML names.
        switch (scroll.Name)
        {
            case "xRulerViewer":
                // The ruler drives the wave viewer horizontally, the header drives it vertically,
                // and the wave viewer drives the ruler. When a mirrored scroll echoes back to its
                // source the change is zero, so the loop stops.
                if (e.HorizontalChange != 0)
                {
                    xWaveViewer.ScrollToHorizontalOffset(e.HorizontalOffset);
                }
                break;

            case "xWaveHeaderViewer":
                if (e.VerticalChange != 0)
                {
                    xWaveViewer.ScrollToVerticalOffset(e.VerticalOffset);
                }
                break;
            case "xWaveViewer":
                // ScrollChanged bubbles, so only events raised by a ZoomScrollViewer itself are
                // handled here.
                if (e.OriginalSource is ZoomScrollViewer _zoomViewer)
                {
                    if (_vm is not WaveEditorViewModel vm ||
                        _zoomViewer is not ZoomScrollViewer zoomViewer ||
                        App.AudioPlayer is not AudioPlayer audioPlayer)
                    {
                        return;
                    }
                    // The user scrolled during playback but not during recording, and the viewer
                    // flagged it. Auto scroll is set to TemporaryOff and the flag is cleared, so
                    // each flag causes one switch.
                    bool shouldDisableAutoScroll = audioPlayer.IsPlaying && !WaveEditorViewModel.IsRecording && zoomViewer.ShouldDisableAutoScroll;
                    if (shouldDisableAutoScroll)
                    {
                        if (WaveEditorViewModel.MainVM is MainViewModel mainVm)
                        {
                            mainVm.AutoScrollMode = AutoScrollMode.TemporaryOff;
                            zoomViewer.ShouldDisableAutoScroll = false;
                        }
                    }
                    
                    //Scroll
                    if (e.HorizontalChange != 0)
                    {
                        xRulerViewer.ScrollToHorizontalOffset(e.HorizontalOffset);
                    }
                    // The view model recomputes the visible range after every wave viewer scroll,
                    // even a purely vertical one.
                    vm.UpdateViewport();
                }
                break;
            default:
                break;
        }

        // Every scroll event, whatever its source name, redraws the grid lines and canvases of
        // both views.
        if (xWaveRulerView != null)
        {
            if (xWaveRulerView.xGridLine != null)
            {
                xWaveRulerView.xGridLine.InvalidateVisual();
            }
            if (xWaveRulerView.xTrackCanvas is not null)
            {
                xWaveRulerView.xTrackCanvas.InvalidateVisual();
            }
        }
        if (xWaveView != null)
        {
            if (xWaveView.xGridLine != null)
            {
                xWaveView.xGridLine.InvalidateVisual();
            }
            if (xWaveView.xAudioPartCanvas is not null)
            {
                xWaveView.xAudioPartCanvas.InvalidateVisual();
            }
            if (xWaveView.xWaveCanvas is not null)
            {
                xWaveView.xWaveCanvas.InvalidateVisual();
            }
            if (xWaveView.xPartNameCanvas is not null)
            {
                xWaveView.xPartNameCanvas.InvalidateVisual();
            }
        }
    }

    private void OnWaveViewerSizeChanged(object sender, SizeChangedEventArgs e)
    {
        // Only width changes recompute the minimum horizontal zoom index; height changes are
        // ignored.
        if (e.WidthChanged)
            xWaveView?.OptimizeHorizontalZoomIndexMinimum();
    }
    #endregion

}
