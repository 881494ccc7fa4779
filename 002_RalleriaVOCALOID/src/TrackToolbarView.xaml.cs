/*
 * Code-behind for the track toolbar. It holds a transport display whose song position, tempo and
 * time signature open in hidden edit boxes on a double click. Its tool and view buttons hand
 * keyboard focus back to the track view after a click, and one button slot switches between the
 * pencil and line tools. The view model is read from the main window's DataContext. A double click
 * is hit-tested, and BeginEditTextBox fills and shows the matching box. When that box loses
 * keyboard focus it is hidden, and TextBoxDidEndEditing parses its text into a new song position
 * or tempo. The hideWhenLostFocus flag, shared with the context-menu handlers, decides whether a
 * focus loss ends the edit.
 */
namespace Ralleria.VOCALOID
{
    using System;
    using System.Globalization;
    using System.Collections.ObjectModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Text.RegularExpressions;
    using System.Threading.Tasks;
    using System.Windows.Shapes;
    using Ralleria.VOCALOID.TrackEditor;

    /// <summary>
    /// TrackToolbarView.xaml の相互作用ロジック
    /// </summary>
    public partial class TrackToolbarView : UserControl
    {
        #region Transport Hit Test Array

        /// <summary>
        /// Regions of the transport display that a double click can open for editing; None means
        /// the point hit no region.
        /// </summary>
        public enum Kind
        {
            None,
            SongPosition,
            Tempo,
            TimeSig,
        }

        /// <summary>
        /// Hit regions are given in the transport grid's own coordinates and scanned in order, so
        /// the first rect containing the point wins. Rect.Contains includes edges, so a point at x
        /// = 96, y = 10 lies in both the song-position and tempo rects and resolves to
        /// SongPosition. A point at x = 100 gives Tempo, and x = 190 gives None.
        /// </summary>
        static readonly ReadOnlyCollection<Tuple<Rect, Kind>> transportHitTestArray = Array.AsReadOnly(
            new Tuple<Rect, Kind>[]
        {
            Tuple.Create(new Rect(0, 5, 96, 26), Kind.SongPosition),
            Tuple.Create(new Rect(96, 5, 48, 26), Kind.Tempo),
            Tuple.Create(new Rect(144, 5, 38, 26), Kind.TimeSig),
        });

        #endregion

        /// <summary>
        /// Field order of a typed song position; the values 0, 1, 2 are used directly as indices
        /// into the split text and into the parsed array.
        /// </summary>
        private enum TimeDataKind
        {
            Bar,
            Beat,
            Clock,
        }

        /// <summary>
        /// The pencil and line buttons share one slot: the shown one gets this width and margin,
        /// and the other is set to zero width and margin so it takes no space.
        /// </summary>
        const int pencilToolGroupButtonWidth = 38;
        const int pencilToolGroupButtonHiddenWidth = 0;
        readonly Thickness pencilToolGroupButtonMargin = new Thickness(1.0, 0.0, 0.0, 0.0);
        readonly Thickness pencilToolGroupButtonHiddenMargin = new Thickness(0.0, 0.0, 0.0, 0.0);

        /// <summary>
        /// Looked up afresh on every access, so it yields null until the main window and its view
        /// model exist; every caller checks for that.
        /// </summary>
        private static MainViewModel MainVM => (Application.Current?.MainWindow as MainWindow)?.DataContext as MainViewModel;

        public VAE.VEPerformanceMeterValue PerformanceMeterValue { get; set; }

        /// <summary>
        /// Cleared while a context menu is open so that an edit box losing focus to the menu stays
        /// shown. The next focus loss sets it back instead of hiding the box.
        /// </summary>
        bool hideWhenLostFocus = true;

        public TrackToolbarView()
        {
            InitializeComponent();

            var vm = MainVM;
            if (vm != null)
            {
                vm.UpdateViewEvent += UpdateView;
            }

            if (MainVM != null)
            {
                this.xQuantizeComboBox.SelectedIndex = (int)MainVM.Quantize;
            }
            this.xQuantizeComboBox.Items.Clear();
            this.xQuantizeComboBox.ItemsSource = Enum.GetValues(typeof(QuantizeTypeEnum));

            // The song position and tempo boxes filter their input with patterns and lengths from
            // Design.Sequence; the time-signature box is a different control and only gets the
            // focus callbacks.
            this.xSongPositionEditBox.Regex = new Regex(Design.Sequence.songPositionTextRegexPattern);
            this.xSongPositionEditBox.MaxLength = Design.Sequence.maxSongPositionTextLength;
            this.xSongPositionEditBox.GotFocusHandler = OnTextBoxGotFocus;
            this.xSongPositionEditBox.LostKeyboardFocusHandler = OnTextBoxLostKeyboardFocus;
            this.xSongPositionEditBox.LostFocusHandler = OnTextBoxLostFocus;

            this.xTempoEditBox.Regex = new Regex(Design.Sequence.tempoTextRegexPattern);
            this.xTempoEditBox.MaxLength = Design.Sequence.maxTempoTextLength;
            this.xTempoEditBox.GotFocusHandler = OnTextBoxGotFocus;
            this.xTempoEditBox.LostKeyboardFocusHandler = OnTextBoxLostKeyboardFocus;
            this.xTempoEditBox.LostFocusHandler = OnTextBoxLostFocus;

            this.xTimeSigEditBox.GotFocusHandler = OnTextBoxGotFocus;
            this.xTimeSigEditBox.LostKeyboardFocusHandler = OnTextBoxLostKeyboardFocus;
            this.xTimeSigEditBox.LostFocusHandler = OnTextBoxLostFocus;

            // Toggle, radio and push buttons send keyboard focus back to the track view after a
            // press.
            this.xRepeatButton.PushToggleButtonMouseDownDelegate += OnPushToggleButtonMouseDown;
            this.xAutoScrollButton.PushToggleButtonMouseDownDelegate += OnPushToggleButtonMouseDown;

            this.xShowEditButton.PushToggleButtonMouseDownDelegate += OnShowEditButtonMouseDown;
            this.xShowMixerButton.PushToggleButtonMouseDownDelegate += OnPushToggleButtonMouseDown;
            this.xShowMediaButton.PushToggleButtonMouseDownDelegate += OnPushToggleButtonMouseDown;
            this.xShowInspectorButton.PushToggleButtonMouseDownDelegate += OnPushToggleButtonMouseDown;

            this.xArrowToolButton.PushRadioButtonMouseDownDelegate += OnPushRadioButtonMouseDown;
            this.xPencilToolButton.PushRadioButtonMouseDownDelegate += OnPushRadioButtonMouseDown;
            this.xLineToolButton.PushRadioButtonMouseDownDelegate += OnPushRadioButtonMouseDown;
            this.xScissorsToolButton.PushRadioButtonMouseDownDelegate += OnPushRadioButtonMouseDown;

            this.xStopButton.PushButtonMouseDownDelegate += OnPushButtonMouseDown;
            this.xPlaybackButton.PlaybackOrRecordPushRadioButtonDelegate += OnPushRadioButtonMouseDown;
            this.xRecordButton.PlaybackOrRecordPushRadioButtonDelegate += OnPushRadioButtonMouseDown;

            this.Loaded += OnLoaded;
            this.MouseDown += OnTrackToolbarViewMouseDown;
        }

        private void OnPushToggleButtonMouseDown(object sender, MouseButtonEventArgs e)
        {
            MainVM?.TrackEditorDiv?.xTrackView?.Focus();
        }

        /// <summary>
        /// Focus goes to the track view when the button reads checked at this point, otherwise to
        /// the piano roll.
        /// </summary>
        private void OnShowEditButtonMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (this.xShowEditButton.IsChecked == true)
            {
                MainVM?.TrackEditorDiv?.xTrackView?.Focus();
            }
            else
            {
                MainVM?.MusicalEditorDiv?.xPianorollView?.Focus();
            }
        }

        private void OnPushRadioButtonMouseDown(object sender, MouseButtonEventArgs e)
        {
            MainVM?.TrackEditorDiv?.xTrackView?.Focus();
        }

        private void OnPushButtonMouseDown(object sender, MouseButtonEventArgs e)
        {
            MainVM?.TrackEditorDiv?.xTrackView?.Focus();
        }

        private void OnContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            hideWhenLostFocus = false;
        }

        private void OnContextMenuClosing(object sender, ContextMenuEventArgs e)
        {
            hideWhenLostFocus = true;
        }

        private void OnTrackToolbarViewMouseDown(object sender, MouseButtonEventArgs e)
        {
            MainVM?.TrackEditorDiv?.xTrackView?.Focus();
        }

        /// <summary>
        /// Reacts only when typeFlags equals EditModeChanged exactly. A Null flag, a DataContext
        /// that is not yet the view model, or any other flag value leaves the toolbar unchanged.
        /// Switching to Pencil or Line swaps which button fills the shared slot, and other modes
        /// keep the last one shown.
        /// </summary>
        protected void UpdateView(object sender, UpdateViewTypeFlag typeFlags, VSM.UpdateObserverNotifyEventArgs observer = null, object addition = null)
        {
            if (UpdateViewTypeFlag.Null == typeFlags)
            {
                return;
            }

            if (!(DataContext is MainViewModel vm))
            {
                return;
            }

            if (UpdateViewTypeFlag.EditModeChanged == typeFlags)
            {
                if (vm.EditorMode.Mode == EditMode.Pencil)
                {
                    ShowPencilToolButton();
                }
                else if (vm.EditorMode.Mode == EditMode.Line)
                {
                    ShowLineToolButton();
                }
            }
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            this.DataContext = (Application.Current?.MainWindow as MainWindow)?.DataContext;
            // The constructor finds no view model when the toolbar is built inside the main
            // window's constructor, so the handler is attached here (once).
            if (this.DataContext is MainViewModel vm)
            {
                vm.UpdateViewEvent -= this.UpdateView;
                vm.UpdateViewEvent += this.UpdateView;
                // The paint tool group shows the tool restored from the settings.
                if (vm.EditorMode.PaintToolGroupMode == EditMode.Line)
                {
                    ShowLineToolButton();
                }
            }
            // The playback and record buttons follow the playback state, also when keys, menus,
            // the host or the engine's auto stop change it.
            if (App.AudioPlayer is { } audioPlayer)
            {
                audioPlayer.PlaybackStatusChanged += () =>
                {
                    // At most one of the two is checked: playback while playing without recording,
                    // record while playing and recording, and neither when stopped.
                    PlaybackOrRecordPushRadioButton.SetIsChecked(this.xPlaybackButton, audioPlayer.IsPlaying && MainVM?.IsRecording != true);
                    PlaybackOrRecordPushRadioButton.SetIsChecked(this.xRecordButton, audioPlayer.IsPlaying && MainVM?.IsRecording == true);
                };
            }
            // Detaches itself so this setup, including the playback-status subscription, runs only
            // on the first Loaded.
            this.Loaded -= this.OnLoaded;
        }

        /// <summary>
        /// A single click only moves focus onward. A double click hit-tests the point and opens the
        /// matching edit box. Tempo editing is skipped unless the sequence reports CanEditTempo,
        /// and Kind.None reaches BeginEditTextBox, where no case matches.
        /// </summary>
        private void OnTransportDisplayMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!(sender is Grid grid))
            {
                return;
            }

            if (this.xTransportDisplay.Equals(grid) == false)
            {
                return;
            }

            if (e.ClickCount != 2)
            {
                this.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                return;
            }

            var kind = new Func<Point, Kind>(pt =>
            {
                foreach (var ti in transportHitTestArray)
                {
                    if (ti.Item1.Contains(pt))
                    {
                        return ti.Item2;
                    }
                }
                return Kind.None;
            }).Invoke(e.GetPosition(grid));

            if (kind == Kind.Tempo && MainVM?.Sequence?.CanEditTempo != true)
            {
                return;
            }

            BeginEditTextBox(kind);
        }

        private void OnTextBoxGotFocus(object sender)
        {
            if (!(sender is TextBox textBox))
            {
                return;
            }

            // The selection is queued on the dispatcher so it runs after the focus handling has
            // finished, leaving the whole text selected so that typing replaces it.
            this.Dispatcher.InvokeAsync(new Action(async () =>
            {
                await Task.Delay(0);
                textBox.SelectAll();

            }));
        }

        /// <summary>
        /// Ends an edit. The box is hidden, and for the song position and tempo boxes the text is
        /// applied unless the edit was cancelled. When a key press caused the focus loss, focus
        /// returns to the track view. The time-signature box is only hidden here; this method does
        /// not apply its value.
        /// </summary>
        private void OnTextBoxLostKeyboardFocus(object sender)
        {
            if (!(sender is TextBox textBox))
            {
                return;
            }

            if (this.hideWhenLostFocus == true)
            {
                textBox.Visibility = Visibility.Hidden;
                if (sender is RegexTextBox regexTextBox)
                {
                    if (regexTextBox.IsCancelled == false)
                    {
                        TextBoxDidEndEditing(regexTextBox);
                    }
                    if (regexTextBox.IsLostFocusByKeydown)
                    {
                        MainVM?.TrackEditorDiv?.xTrackView?.Focus();
                    }
                }
                else if (sender is TimeSigTextBox timeSigTextBox)
                {
                    if (timeSigTextBox.IsLostFocusByKeydown)
                    {
                        MainVM?.TrackEditorDiv?.xTrackView?.Focus();
                    }
                }
            }
            else
            {
                this.hideWhenLostFocus = true;
            }
        }

        private void OnTextBoxLostFocus(object sender)
        {
            // Returns unless the sender is a RegexTextBox or TimeSigTextBox whose focus loss did
            // not come from a key press. In that case focus moves on only if no TextBox in the
            // main window now holds it.
            if (!(sender is RegexTextBox regexTextBox) || true == regexTextBox.IsLostFocusByKeydown)
            {
                if (!(sender is TimeSigTextBox timeSigTextBox) || true == timeSigTextBox.IsLostFocusByKeydown)
                {
                    return;
                }
            }

            if (!(System.Windows.Input.FocusManager.GetFocusedElement(Application.Current?.MainWindow) is TextBox))
            {
                this.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            }
        }

        /// <summary>
        /// Fills the box for the given kind from the current song position and shows it. Kind.None,
        /// or a missing tempo or time signature, leaves every box hidden.
        /// </summary>
        public void BeginEditTextBox(Kind kind)
        {
            var mainViewModel = MainVM;
            if (mainViewModel == null)
            {
                return;
            }

            var Edit = new Action<TextBox>((editBox) =>
            {
                if (editBox == null)
                {
                    return;
                }
                editBox.Visibility = Visibility.Visible;

                // Focus is requested through the dispatcher so that it runs after the visibility
                // change has been processed.
                this.Dispatcher.BeginInvoke(new Func<bool>(() =>
                {
                    return editBox.Focus();
                }));
            });

            switch (kind)
            {
                case Kind.SongPosition:
                    this.xSongPositionEditBox.Text = mainViewModel.BeatTime.ToDisplayString();
                    Edit(this.xSongPositionEditBox);
                    break;

                case Kind.Tempo:
                    // The box keeps the tempo object as Target for the write-back. Values are
                    // stored in hundredths, so 12050 shows as "120.5" and 12000 as "120",
                    // formatted with the invariant culture.
                    var tempo = mainViewModel.GetTempoBeforeEqualPosition(mainViewModel.SongPosition);
                    if (tempo != null)
                    {
                        this.xTempoEditBox.Target = tempo;
                        this.xTempoEditBox.Text = (tempo.Value / 100f).ToString("0.##", CultureInfo.InvariantCulture);
                        Edit(this.xTempoEditBox);
                    }
                    break;

                case Kind.TimeSig:
                    var vsmSequence = mainViewModel.VSMSequence;
                    if (vsmSequence != null)
                    {
                        // The song position tick is converted to a bar, and the time signature
                        // found for that bar is wrapped in an EditableTimeSig for the box.
                        var timeSig = mainViewModel.GetTimeSigBeforePosBar(vsmSequence.GetBeatTimeFromTick(mainViewModel.SongPosition).Bar);
                        if (timeSig != null)
                        {
                            this.xTimeSigEditBox.VSMSequence = mainViewModel.VSMSequence;
                            this.xTimeSigEditBox.SetEditableTimeSig(new EditableTimeSig(timeSig));
                            Edit(this.xTimeSigEditBox);
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Applies an edited song position or tempo to the sequence. It returns without effect when
        /// there is no view model or sequence, and it does nothing for a box that is neither of the
        /// two.
        /// </summary>
        private void TextBoxDidEndEditing(RegexTextBox regexTextBox)
        {
            if (MainVM is not MainViewModel mainViewModel
                || mainViewModel.VSMSequence is not VSM.WIVSMSequence vsmSequence
                || regexTextBox == null)
            {
                return;
            }

            var text = regexTextBox.Text;
            if (this.xSongPositionEditBox.Equals(regexTextBox))
            {
                int[] timeData = null;
                // Fields may be separated by any one of : ; . , / ' or a space, with spaces around
                // it, so "3:2:1", "3 . 2 . 1" and "3/2/1" split alike.
                string Separators = " *[:;.,/' ] *";
                var values = Regex.Split(text, Separators);
                // Only the first three fields are read. The bar field creates the array, so a
                // non-numeric bar leaves timeData null and the whole text is ignored; a
                // non-numeric beat or clock stays 0. Each field is typed 1-based and stored
                // 0-based, so "3:2:1" becomes {2, 1, 0} and "3" becomes {2, 0, 0}.
                for (int i = 0; i < values.Length; i++)
                {
                    if (2 < i)
                    {
                        break;
                    }

                    int I;
                    if (int.TryParse(values[i], out I))
                    {
                        switch ((TimeDataKind)i)
                        {
                            case TimeDataKind.Bar:
                                timeData = new int[Enum.GetValues(typeof(TimeDataKind)).Length];
                                timeData[i] = I - 1;
                                break;
                            case TimeDataKind.Beat:
                            case TimeDataKind.Clock:
                                if (timeData != null)
                                {
                                    timeData[i] = I - 1;
                                }
                                break;
                        }
                    }
                }

                if (timeData != null)
                {
                    VSM.VSMAbsTick tick;
                    // The bar number is shifted by the user's measure offset, and a position at or
                    // beyond the start of bar MeasureCount is pinned to that tick.
                    var limitTick = vsmSequence.GetTickFromBar(MainViewModel.MeasureCount);
                    var measure = timeData[0] - UserSettings.Instance.MeasureOffset;
                    tick = vsmSequence.GetTickFromBar(measure);
                    if (limitTick <= tick)
                    {
                        tick = limitTick;
                    }
                    else
                    {
                        var timeSig = vsmSequence.GetTimeSig(tick, true, false);
                        if (timeSig != null)
                        {
                            // The beat is clamped to the numerator, and the clock to whole
                            // 120-tick steps within one beat. If resolution * 4 / Denom came to
                            // 480, clocks would run 0..3. Beat index 1 and clock index 2 would
                            // then add 1 * 480 + 2 * 120 = 720 ticks to the bar start. A typed
                            // beat of 9 in 4/4 clamps to index 3.
                            var beat = Math.Max(0, Math.Min(timeSig.Numer - 1, timeData[1]));
                            var resolutionPerBeat = Design.Sequence.resolution * 4 / timeSig.Denom;
                            var clock = Math.Max(0, Math.Min(resolutionPerBeat / 120 - 1, timeData[2]));
                            tick = tick + (long)(beat * resolutionPerBeat) + (long)(clock * 120);
                        }
                        else
                        {
                            // Without a time signature at that tick, the position falls back to
                            // the start of the sequence.
                            tick = VSM.VSMAbsTick.Zero;
                        }
                    }
                    // The view model's song position and current position both get the same tick,
                    // and during playback without recording the auto-scroll mode is also reset.
                    mainViewModel.SongPosition = tick;
                    mainViewModel.SetCurrentPosition(tick);
                    
                    if (App.AudioPlayer?.IsPlaying == true && mainViewModel.IsRecording == false)
                    {
                        mainViewModel.ResetAutoScrollMode();
                    }
                }
            }
            else if (this.xTempoEditBox.Equals(regexTextBox))
            {
                if (!(this.xTempoEditBox.Target is VSM.WIVSMTempo wivsmTempo))
                {
                    return;
                }
                double tempo;
                if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out tempo))
                {
                    // The typed tempo is converted to hundredths and clamped to the tempo range,
                    // so "120.5" becomes 12050. The sequence is written only when the value
                    // differs, inside a Transaction whose disposal commits the staged change.
                    var newValue = (int)Math.Min(VSM.WIVSMTempo.MaxValue, Math.Max(VSM.WIVSMTempo.MinValue, Math.Round(tempo * 100.0)));
                    if (newValue != wivsmTempo.Value)
                    {
                        using (new Transaction(vsmSequence))
                        {
                            wivsmTempo.Value = newValue;
                        }
                    }
                }
            }
        }

        private void OnQuantizeDropDownClosed(object sender, EventArgs e)
        {
            MainVM?.TrackEditorDiv?.xTrackView?.Focus();
        }

        /// <summary>
        /// A press toggles the main window's tool group list only when the pencil tool is already
        /// active: a visible list is hidden, otherwise it is placed under the button. The button's
        /// top-left corner is transformed into main-window coordinates, moved down by the button
        /// height and up by the caption height, and used as the list's margin.
        /// </summary>
        private void PencilToolButton_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            var mainVM = MainVM;
            if (mainVM is null)
            {
                return;
            }

            var mainWindow = mainVM.MainWindow;
            if (mainWindow is null)
            {
                return;
            }

            if (mainVM.EditorMode.Mode != EditMode.Pencil)
            {
                return;
            }

            if (mainWindow.xPencilTool_ToolGroupList.Visibility == Visibility.Visible)
            {
                mainWindow.xPencilTool_ToolGroupList.Visibility = Visibility.Hidden;
                return;
            }

            Point mainWindowBasePoint = this.xPencilToolButton.TransformToAncestor(mainWindow).Transform(new Point(0, 0));
            Thickness pencilToolGroupListMargin = new Thickness(mainWindowBasePoint.X, mainWindowBasePoint.Y + xPencilToolButton.Height - mainWindow.xMainCaption.ActualHeight, 0.0, 0.0);
            mainWindow.xPencilTool_ToolGroupList.Margin = pencilToolGroupListMargin;
            mainWindow.xPencilTool_ToolGroupList.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// The same toggle as the pencil button, but for the line tool: it uses the same shared
        /// list and places it under the line button.
        /// </summary>
        private void LineToolButton_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            var mainVM = MainVM;
            if (mainVM is null)
            {
                return;
            }

            var mainWindow = mainVM.MainWindow;
            if (mainWindow is null)
            {
                return;
            }

            if (mainVM.EditorMode.Mode != EditMode.Line)
            {
                return;
            }

            if (mainWindow.xPencilTool_ToolGroupList.Visibility == Visibility.Visible)
            {
                mainWindow.xPencilTool_ToolGroupList.Visibility = Visibility.Hidden;
                return;
            }

            Point mainWindowBasePoint = this.xLineToolButton.TransformToAncestor(mainWindow).Transform(new Point(0, 0));
            Thickness pencilToolGroupListMargin = new Thickness(mainWindowBasePoint.X, mainWindowBasePoint.Y + xLineToolButton.Height - mainWindow.xMainCaption.ActualHeight, 0.0, 0.0);
            mainWindow.xPencilTool_ToolGroupList.Margin = pencilToolGroupListMargin;
            mainWindow.xPencilTool_ToolGroupList.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Puts the pencil button into the shared slot and hides the line button. It returns at
        /// once if the pencil button is already visible, so repeated calls change nothing.
        /// </summary>
        public void ShowPencilToolButton()
        {
            if (xPencilToolButton.Visibility == Visibility.Visible)
            {
                return;
            }
            xPencilToolButton.Width = pencilToolGroupButtonWidth;
            xPencilToolButton.Margin = pencilToolGroupButtonMargin;
            xPencilToolButton.Visibility = Visibility.Visible;
            xLineToolButton.Width = pencilToolGroupButtonHiddenWidth;
            xLineToolButton.Margin = pencilToolGroupButtonHiddenMargin;
            xLineToolButton.Visibility = Visibility.Hidden;
        }
        /// <summary>
        /// Mirror of ShowPencilToolButton: the line button takes the slot and the pencil button
        /// gets zero width and margin.
        /// </summary>
        public void ShowLineToolButton()
        {
            if (xLineToolButton.Visibility == Visibility.Visible)
            {
                return;
            }
            xPencilToolButton.Width = pencilToolGroupButtonHiddenWidth;
            xPencilToolButton.Margin = pencilToolGroupButtonHiddenMargin;
            xPencilToolButton.Visibility = Visibility.Hidden;
            xLineToolButton.Width = pencilToolGroupButtonWidth;
            xLineToolButton.Margin = pencilToolGroupButtonMargin;
            xLineToolButton.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// ツールバーのサイズ変更処理
        /// 親に比べて、子のサイズが小さいか、大きいかの違いで
        /// 子の水平方向合わせを左寄せか、右寄せかにかえています
        /// </summary>
        private void Toolbar_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Equal widths take the Left branch.
            if (this.xToolbarBase.ActualWidth <= this.xToolbarPanel.ActualWidth)
            {
                this.xToolbarPanel.HorizontalAlignment = HorizontalAlignment.Left;
            }
            else
            {
                this.xToolbarPanel.HorizontalAlignment = HorizontalAlignment.Right;
            }
        }
    }
}
