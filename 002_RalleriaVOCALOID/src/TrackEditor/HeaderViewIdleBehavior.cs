/*
 * Handles header-view input while no gesture is active; every handler except key down returns at
 * once unless _s_Mode is Idle. Ctrl plus the wheel steps vertical zoom, and hovering near a row's
 * bottom edge shows a resize cursor. A left press captures the mouse, updates the track selection
 * for a Ctrl toggle, a Shift range or a plain click, and moves _s_Mode to TrackDragWait,
 * IsDoubleClickBottomEdge or IsDoubleClickSpace. Right presses and the Up and Down keys also
 * change the selection. Each selection change runs inside a SelectionNotifier block and ends with
 * a TrackSelectionChanged update.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;

using Ralleria.VOCALOID.Design.UI;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.TrackEditor
{
    public class HeaderViewIdleBehavior : HeaderViewBehaviorBase
    {
        #region Private Property

        /// <summary>
        /// Resolved on each access; it is null unless the application's main window is a MainWindow
        /// whose DataContext is a MainViewModel.
        /// </summary>
        protected static MainViewModel? MainVM
        {
            get
            {
                if (Application.Current?.MainWindow is MainWindow mainWindow && mainWindow.DataContext is MainViewModel mainVM)
                {
                    return mainVM;
                }

                return null;
            }
        }

        #endregion

        /// <summary>
        /// The same six handlers are removed in OnDetaching, so attaching and detaching repeatedly
        /// does not stack subscriptions.
        /// </summary>
        protected override void OnAttached()
        {
            base.OnAttached();
            this.AssociatedObject.MouseWheel += OnMouseWheel;
            this.AssociatedObject.MouseLeave += OnMouseLeave;
            this.AssociatedObject.MouseMove += OnMouseMove;
            this.AssociatedObject.MouseLeftButtonDown += OnMouseLeftButtonDown;
            this.AssociatedObject.MouseRightButtonDown += OnMouseRightButtonDown;
            this.AssociatedObject.KeyDown += OnKeyDown;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            this.AssociatedObject.MouseWheel -= OnMouseWheel;
            this.AssociatedObject.MouseLeave -= OnMouseLeave;
            this.AssociatedObject.MouseMove -= OnMouseMove;
            this.AssociatedObject.MouseLeftButtonDown -= OnMouseLeftButtonDown;
            this.AssociatedObject.MouseRightButtonDown -= OnMouseRightButtonDown;
            this.AssociatedObject.KeyDown -= OnKeyDown;
        }

        #region Event/Command

        private void OnMouseWheel(object? sender, MouseWheelEventArgs e)
        {
            // Any mode other than Idle means another gesture owns the input.
            if (_s_Mode != BehaviorMode.Idle)
            {
                return;
            }

            if (this._vm == null)
            {
                return;
            }

            if ((Keyboard.Modifiers & ModifierKeys.Control) != 0)
            {
                // The zoom moves one step per notch and is clamped to the view model's limits; a
                // wheel-up one half step below the maximum lands exactly on the maximum.
                this._vm.SliderVerticalZoom = (e.Delta > 0) ? Math.Min(this._vm.VerticalZoomMaximum, (this._vm.SliderVerticalZoom + Track.verticalZoomStep)) : Math.Max(this._vm.VerticalZoomMinimum, (this._vm.SliderVerticalZoom - Track.verticalZoomStep));
                // Marked handled only with Ctrl held, so a plain wheel keeps routing to other
                // handlers.
                e.Handled = true;
            }
        }

        private void OnMouseLeave(object sender, MouseEventArgs e)
        {
            if (_s_Mode != BehaviorMode.Idle)
            {
                return;
            }

            // A null cursor lets the control inherit the default one again.
            this.AssociatedObject.Cursor = null;
        }

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (_s_Mode != BehaviorMode.Idle)
            {
                return;
            }

            // The edge test runs only with the left button up; while it is pressed in Idle mode,
            // the cursor falls through to the reset below.
            if (e.LeftButton == MouseButtonState.Released)
            {
                Point pt = e.GetPosition(this.AssociatedObject);
                HeaderControlBase? hctrl = this.AssociatedObject.FindHeaderControl(pt).HeaderControl;
                if (hctrl != null)
                {
                    // The position is recomputed relative to the header control, because its edge
                    // checks take control-local coordinates.
                    pt = e.GetPosition(hctrl);
                    if (hctrl.CheckTrackBottomEdge(pt) ||
                        hctrl.CheckVolumeBottomEdge(pt) ||
                        hctrl.CheckPanpotBottomEdge(pt))
                    {
                        this.AssociatedObject.Cursor = System.Windows.Input.Cursors.SizeNS;
                        return;
                    }
                }
            }

            // Reached when the button is pressed, no header is under the pointer or no edge is
            // near.
            this.AssociatedObject.Cursor = null;
        }

        private void OnMouseLeftButtonDown(object? sender, MouseButtonEventArgs e)
        {
            if (_s_Mode != BehaviorMode.Idle)
            {
                return;
            }

            // Both sequence objects are required because selection is changed through one and
            // ranges are read from the other.
            if (this._vm?.Sequence == null || this._vm.VSMSequence == null)
            {
                return;
            }

            // Without mouse capture nothing changes; once captured, the capture stays until
            // another handler releases it, except in the empty-area-outside-view branch below.
            if (!this.AssociatedObject.CaptureMouse())
            {
                return;
            }

            Sequence sequence = this._vm.Sequence;

            using (new SelectionNotifier(sequence))
            {
                // Modifier state at the moment of the press is stored statically for the handlers
                // that take over in the next mode.
                _s_IsPressedCtrlKey = (Keyboard.Modifiers & ModifierKeys.Control) != 0;
                _s_IsPressedShiftKey = (Keyboard.Modifiers & ModifierKeys.Shift) != 0;
                _s_PtDownHeaderView = e.GetPosition(this.AssociatedObject);

                // なす部分。リサイズ中に動かないように拡大した矩形。
                _s_RectAsobiHeaderView = new Rect(_s_PtDownHeaderView.X, _s_PtDownHeaderView.Y, 0, 0);
                // Example: a press at (100, 50) gives a rect from (98, 48) with size 4 by 4.
                _s_RectAsobiHeaderView = Rect.Inflate(_s_RectAsobiHeaderView, SizeAsobi);

                // ここでヘッダーコントロールを取得する。
                HeaderView.FindHeaderControlArgs findResult = this.AssociatedObject.FindHeaderControl(_s_PtDownHeaderView);
                HeaderControlBase? hctrl = findResult.HeaderControl;
                if (hctrl != null)
                {
                    _s_HeaderControl = hctrl;
                    _s_PtDownHeaderControl = e.GetPosition(hctrl);

                    // Index of the pressed control among the header stack panel's children, used
                    // as the anchor for Shift range selection.
                    ulong index = (ulong)this.AssociatedObject.xHeaderStackPanel.Children.IndexOf(hctrl);

                    if (_s_IsPressedCtrlKey)
                    {
                        // Ctrl toggles the track's selection, except that pressing the bottom edge
                        // of an already selected track leaves it selected. The track becomes
                        // preferable only when it ends up selected, and the anchor index moves to
                        // it.
                        if (hctrl.Track != null && (!_s_HeaderControl.CheckBottomEdge(_s_PtDownHeaderControl) || !hctrl.Track.IsSelected))
                        {
                            sequence.SelectTrack(hctrl.Track, !hctrl.Track.IsSelected);
                            this._vm.DoUpdateView(this, UpdateViewTypeFlag.TrackSelectionChanged);
                            if (hctrl.Track.IsSelected)
                            {
                                sequence.SetPreferableTrack(hctrl.Track);
                            }
                            this._vm.LastSelectedTrackIndex = index;
                        }
                    }
                    else if (_s_IsPressedShiftKey)
                    {
                        if (hctrl.Track != null)
                        {
                            sequence.SetPreferableTrack(hctrl.Track);
                        }

                        // indexと前のselectedTrackIndexを含むだれているインデックスの分を選択する
                        ulong lastIndex = this._vm.LastSelectedTrackIndex;
                        bool selected = false;
                        for (ulong i = lastIndex; ; i = (lastIndex > index) ? i - 1 : i + 1)
                        {
                            if (this._vm.VSMSequence.GetTrack(i) is WIVSMTrack track)
                            {
                                sequence.SelectTrack(track, true);
                                selected = true;
                            }

                            if ((lastIndex <= index) ? (index <= i) : (i <= index))
                            {
                                break;
                            }
                        }

                        // Redrawn only if at least one index resolved to a track.
                        if (selected)
                        {
                            this._vm.DoUpdateView(this, UpdateViewTypeFlag.TrackSelectionChanged);
                        }
                    }
                    else
                    {
                        if (hctrl.Track != null)
                        {
                            sequence.SetPreferableTrack(hctrl.Track);
                        }

                        // A plain click on an unselected track makes it the only selection; a
                        // click on an already selected track leaves the current selection
                        // untouched.
                        if (hctrl.Track?.IsSelected == false)
                        {
                            sequence.SelectAllTracks(false);
                            sequence.SelectTrack(hctrl.Track, true);

                            this._vm.DoUpdateView(this, UpdateViewTypeFlag.TrackSelectionChanged);
                            this._vm.LastSelectedTrackIndex = index;
                        }
                    }

                    // A second click on a bottom edge enters the double-click edge mode; anything
                    // else waits for a possible track drag.
                    if (e.ClickCount == 2 && _s_HeaderControl.CheckBottomEdge(_s_PtDownHeaderControl))
                    {
                        _s_Mode = BehaviorMode.IsDoubleClickBottomEdge;
                    }
                    else
                    {
                        _s_Mode = BehaviorMode.TrackDragWait;
                    }
                }
                else
                {
                    _s_HeaderControl = null;

                    // In an empty area inside the view, the selection is cleared unless Ctrl is
                    // held, and the mouse stays captured in IsDoubleClickSpace. Outside the view,
                    // the capture is released and the mode stays Idle.
                    if (findResult.IsInsideView)
                    {
                        if (!_s_IsPressedCtrlKey && (this._vm.VSMSequence.HasSelectedTrack))
                        {
                            sequence.SelectAllTracks(false);
                            this._vm.DoUpdateView(this, UpdateViewTypeFlag.TrackSelectionChanged);
                        }

                        _s_Mode = BehaviorMode.IsDoubleClickSpace;
                    }
                    else
                    {
                        this.AssociatedObject.ReleaseMouseCapture();
                    }
                }
            }
        }

        private void OnMouseRightButtonDown(object? sender, MouseButtonEventArgs e)
        {
            if (_s_Mode != BehaviorMode.Idle)
            {
                return;
            }

            // The clicked track must be a WIVSMTrack and the selection collection must exist;
            // otherwise nothing changes.
            if (!(this._vm?.Sequence is Sequence sequence) ||
                !(sequence.VSMSequence?.SelectedTracks is ICollection<WIVSMTrack> selectedTracks))
            {
                return;
            }

            Point pt = e.GetPosition(this.AssociatedObject);
            HeaderControlBase? hctrl = this.AssociatedObject.FindHeaderControl(pt).HeaderControl;
            if (!(hctrl?.Track is WIVSMTrack track))
            {
                return;
            }

            // Right-clicking an unselected track replaces the selection with it; a track that is
            // already selected leaves the selection as is.
            if (!selectedTracks.Contains(track))
            {
                using (new SelectionNotifier(sequence))
                {
                    sequence.SelectAllTracks(false);
                    sequence.SelectTrack(track, true);
                    this._vm.DoUpdateView(this, UpdateViewTypeFlag.TrackSelectionChanged);
                }
            }
        }

        private void OnKeyDown(object? sender, KeyEventArgs e)
        {
            // This check runs regardless of _s_Mode. While the mouse is captured, every key is
            // swallowed and Escape releases the capture.
            if (this.AssociatedObject.IsMouseCaptured)
            {
                if (e.Key == Key.Escape)
                {
                    this.AssociatedObject.ReleaseMouseCapture();
                }

                e.Handled = true;

                return;
            }

            // Here the static VSMSequence from App.Shared is used for track lookups, while the
            // selection is changed through the view model's Sequence.
            if (!(this._vm?.Sequence is Sequence sequence) ||
                !(VSMSequence?.SelectedTracks is ICollection<WIVSMTrack> selectedTracks))
            {
                return;
            }

            List<WIVSMTrack> selectedTrackTemp = new List<WIVSMTrack>();

            switch (e.Key)
            {
                // Up without Shift moves to the track above the first selected one, or keeps only
                // that track when GetTrack returns null. With Shift, the track above is added to
                // the current set. With no selection, the last track is selected.
                case Key.Up:
                    if (selectedTracks.Any())
                    {
                        WIVSMTrack tempTrack = selectedTracks.First();
                        if (tempTrack != null && VSMSequence.IndexOf(tempTrack) is ulong tempTrackIndex)
                        {
                            // シフトキー押してるときは追加で上に拡張
                            if ((Keyboard.Modifiers & ModifierKeys.Shift) == 0)
                            {
                                WIVSMTrack? newTrack = VSMSequence.GetTrack(tempTrackIndex - 1);
                                if (newTrack != null)
                                {
                                    selectedTrackTemp.Add(newTrack);
                                }
                                else
                                {
                                    selectedTrackTemp.Add(tempTrack);
                                }
                            }
                            else
                            {
                                WIVSMTrack? newTrack = VSMSequence.GetTrack(tempTrackIndex - 1);
                                if (newTrack != null)
                                {
                                    selectedTrackTemp = new List<WIVSMTrack>(selectedTracks) { newTrack };
                                }
                            }
                        }
                    }
                    else
                    {
                        if (VSMSequence.Tracks.LastOrDefault() is WIVSMTrack newTrack)
                        {
                            selectedTrackTemp.Add(newTrack);
                        }
                    }

                    e.Handled = true;

                    break;
                // Down mirrors Up, starting from the last selected track. With no selection it
                // selects the first track.
                case Key.Down:
                    if (selectedTracks.Any())
                    {
                        WIVSMTrack tempTrack = selectedTracks.Last();
                        if (tempTrack != null && VSMSequence.IndexOf(tempTrack) is ulong tempTrackIndex)
                        {
                            // シフトキー押してるときは追加で下に拡張
                            if ((Keyboard.Modifiers & ModifierKeys.Shift) == 0)
                            {
                                WIVSMTrack? newTrack = VSMSequence.GetTrack(tempTrackIndex + 1);
                                if (newTrack != null)
                                {
                                    selectedTrackTemp.Add(newTrack);
                                }
                                else
                                {
                                    selectedTrackTemp.Add(tempTrack);
                                }
                            }
                            else
                            {
                                WIVSMTrack? newTrack = VSMSequence.GetTrack(tempTrackIndex + 1);
                                if (newTrack != null)
                                {
                                    selectedTrackTemp = new List<WIVSMTrack>(selectedTracks) { newTrack };
                                }
                            }
                        }
                    }
                    else
                    {
                        if (VSMSequence.Tracks.FirstOrDefault() is WIVSMTrack newTrack)
                        {
                            selectedTrackTemp.Add(newTrack);
                        }
                    }

                    e.Handled = true;

                    break;
                case Key.Left:
                // Left and Right are consumed so they do not route further, but the selection does
                // not change.
                case Key.Right:
                    e.Handled = true;
                    break;
            }

            // When no candidate track was found, the current selection is left as it is.
            if (!selectedTrackTemp.Any() || selectedTrackTemp.Equals(selectedTracks))
            {
                return;
            }

            using (new SelectionNotifier(sequence))
            {
                // The selection is rebuilt from scratch with the candidate list, followed by a
                // single TrackSelectionChanged update.
                sequence.SelectAllTracks(false);
                selectedTrackTemp.ForEach(track => { sequence.SelectTrack(track, true); });

                this._vm.DoUpdateView(this, UpdateViewTypeFlag.TrackSelectionChanged);
            }
        }

        #endregion
    }
}
