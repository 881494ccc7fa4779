/*
 * Holds TrackView's dependency properties for zoom, edit mode, song position and part division,
 * along with its one-time setup on Loaded. That setup draws the song position line, creates inline
 * text boxes for editing volume and panpot breakpoints, and applies the initial behaviors. Drag
 * and drop of files and media items is handled here: DragEnter records a dragged MIDI part in
 * vmmPart and partDuration, DragOver uses the duration to clamp and size the preview rectangle,
 * and Drop inserts the item and always resets that state. The text boxes commit a typed value when
 * they lose focus, unless hideWhenLostFocus has been cleared by reopening the box or by its
 * context menu. Commits write the breakpoint value inside a Transaction on the sequence.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Text.RegularExpressions;
using Ralleria.VOCALOID.Media;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.TrackEditor
{
    public partial class TrackView : TrackViewBase
    {
        /// <summary>
        /// Scratch margin shared by several overlay methods. Thickness is a struct, so assigning it
        /// to a Margin copies it, and each method writes the fields it needs first.
        /// </summary>
        private Thickness tmpThickness;

        /// <summary>
        /// The MIDI part of the media item being dragged. It is set on DragEnter, read on DragOver,
        /// and cleared on Drop and DragLeave.
        /// </summary>
        private VMM.MidiPart vmmPart;
        /// <summary>
        /// Length of the dragged MIDI part, or zero for audio; DragOver uses it to limit where the
        /// preview may start.
        /// </summary>
        private VSMRelTick partDuration;

        /// <summary>
        /// Origin used to measure control offsets through PointToScreen in GetTrackIndex.
        /// </summary>
        protected static readonly Point zeroPoint = new Point(0, 0);

        /// <summary>
        /// Applied to xGuideCanvas; its ScaleX follows ViewCanvasHorizontalZoom.
        /// </summary>
        private System.Windows.Media.ScaleTransform scaleTransformCanvas = new System.Windows.Media.ScaleTransform(1.0, 1.0);

        /// <summary>
        /// Moves the song position line horizontally, so the line geometry only changes on resize.
        /// </summary>
        private TranslateTransform songPosTranslate = new TranslateTransform(0, 0);
        Path pathSongPos = new Path();

        /// <summary>
        /// VolumeLaneの帯の高さ（デフォルトの幅）
        /// </summary>
        public static double TrackLaneHeight
        {
            // Height of one extrapolated track in GetTrackIndex, and of the drop preview outside
            // any track.
            get { return 50; }
        }

        /// <summary>
        /// Width of the drop preview for audio and file drags.
        /// </summary>
        public static double WavMediaDragNomineeWidth
        {
            get { return 3; }
        }

        public double OutsideTrackLaneHeight
        {
            get { return TrackLaneHeight; }
        }

        protected Brush BrushPencilToolNominee { get; set; }

        protected Pen PenPencilToolNominee { get; set; }

        /// <summary>
        /// The property is shared with the view model's zoom property through AddOwner, with a
        /// default of 1.0; every change rescales the guide canvas.
        /// </summary>
        public static readonly DependencyProperty ViewCanvasHorizontalZoomProperty =
          TrackEditorViewModel.ViewCanvasHorizontalZoomProperty.AddOwner(typeof(TrackView),
                new PropertyMetadata(1.0, new PropertyChangedCallback((d, e) => {
                    if (d is TrackView tv)
                        tv.scaleTransformCanvas.ScaleX = (double)e.NewValue;
                }))
          );

        public double ViewCanvasHorizontalZoom
        {
            get { return (double)GetValue(ViewCanvasHorizontalZoomProperty); }
            set { SetValue(ViewCanvasHorizontalZoomProperty, value); }
        }

        /// <summary>
        /// 編集モードのDependencyProperty
        /// </summary>
        public static readonly DependencyProperty EditModeProperty =
            DependencyProperty.Register("EditMode", typeof(EditMode), typeof(TrackView),
                new PropertyMetadata(EditMode.Arrow, new PropertyChangedCallback((d, args) =>
                {
                    // EditMode defaults to Arrow, and each change swaps the behavior set. WPF does
                    // not raise the callback for the default value, so OnLoaded applies the
                    // initial set itself.
                    if (d is TrackView tv)
                        tv.EditModePropertyChanged(args);
                })));

        /// <summary>
        /// 編集モード
        /// </summary>
        public EditMode EditMode
        {
            get { return (EditMode)GetValue(EditModeProperty); }
            set { SetValue(EditModeProperty, value); }
        }

        /// <summary>
        /// 歌唱開始タイミングのDependencyProperty
        /// </summary>
        public static readonly DependencyProperty SongPositionProperty =
            MainViewModel.SongPositionProperty.AddOwner(typeof(TrackView),
                new PropertyMetadata((VSMAbsTick)(-1L), new PropertyChangedCallback((d, e) =>
                {
                    // SongPosition is shared with the main view model through AddOwner, with a
                    // default of -1; each change only moves the line.
                    if (d is TrackView tv)
                        tv.SongPositionPropertyChanged();
                })));

        /// <summary>
        /// 歌唱開始タイミング
        /// </summary>
        public VSMAbsTick SongPosition
        {
            get { return (VSMAbsTick)GetValue(SongPositionProperty); }
            set { SetValue(SongPositionProperty, value); }
        }

        /// <summary>
        /// Passed on to every track row through the binding set up in InsertTrackControls.
        /// </summary>
        public static readonly DependencyProperty DividePartLineProperty =
            DependencyProperty.Register("DividePartLine", typeof(DividePartLineArgs), typeof(TrackView));

        public DividePartLineArgs DividePartLine
        {
            get { return (DividePartLineArgs)GetValue(DividePartLineProperty); }
            set { SetValue(DividePartLineProperty, value); }
        }

        /// <summary>
        /// Result of the point lookup: the row or lane under the point (or null), and whether the
        /// point lay inside the stack panel.
        /// </summary>
        public struct FindTrackControlArgs
        {
            public TrackControlLaneControlBase TrackControl { get; set; }
            public bool IsInsideView { get; set; }
            public FindTrackControlArgs(TrackControlLaneControlBase trackControl, bool isInsideView)
            {
                TrackControl = trackControl;
                IsInsideView = isInsideView;
            }
        }

        /// <summary>
        /// Raised when Escape is pressed while a view model is set.
        /// </summary>
        public event TrackViewHideToolGroupListEvent HideToolGroupList;

        /// <summary>
        /// When true, losing focus hides an edit box and commits its text. It is cleared while a
        /// context menu is open or while a focused box is being reopened.
        /// </summary>
        private bool hideWhenLostFocus = true;

        public TrackView()
        {
            InitializeComponent();

            // Only the guide canvas is scaled, so the lanes are not affected by this transform.
            xGuideCanvas.RenderTransform = scaleTransformCanvas;

            Binding bd = new Binding("ContextMenuPlacementRectangle");
            bd.Source = this;
            bd.Mode = BindingMode.OneWay;
            // The context menu's placement rectangle follows this view's
            // ContextMenuPlacementRectangle one way.
            BindingOperations.SetBinding(xContextMenu, ContextMenu.PlacementRectangleProperty, bd);

            Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Without a view model, the method returns before unsubscribing, so the setup is tried
            // again on the next Loaded event.
            var viewModel = DataContext as TrackEditorViewModel;
            if (viewModel == null) return;

            // This left margin matches the ViewLeftMargin that the drag handlers subtract when the
            // pointer is outside any lane.
            xCanvasGrid.Margin = new Thickness(viewModel.ViewLeftMargin, 0, 0, 0);

            pathSongPos.Data = new LineGeometry();
            pathSongPos.Style = FindResource("SongPositionStyle") as Style;
            pathSongPos.RenderTransform = songPosTranslate;
            pathSongPos.Name = "SongPos";
            xGuideCanvas.Children.Add(pathSongPos);
            // From here on, the view model's update notifications reach UpdateView.
            viewModel.UpdateViewEvent += UpdateView;

            // Pens and brushes are frozen once here and reused for drawing nominees.
            BrushPencilToolNominee = this.GetFreezedBrush("Brush8029ABE2");
            PenPencilToolNominee = new Pen(BrushPencilToolNominee, 1.0).SafeFreeze();

            xNomineeTrack.BrushControl = this.GetFreezedBrush("Brush8029ABE2");
            xNomineeTrack.PenControl = new Pen(xNomineeTrack.BrushControl, 1.0).SafeFreeze();

            // The volume edit box lives on the guide canvas hidden until SetEditableVolume shows
            // it; its focus handlers do the select-all and the commit.
            volumeTextBox = new RegexTextBox()
            {
                Background = new SolidColorBrush(Colors.White).SafeFreeze(),
                Foreground = new SolidColorBrush(Colors.Black).SafeFreeze(),
                FontSize = Design.UI.ParameterTextBox.fontSize,
                Visibility = Visibility.Collapsed,
                GotFocusHandler = OnTextBoxGotFocus,
                LostKeyboardFocusHandler = OnVolumeTextBoxLostKeyboardFocus,
                UseCreateMenu = true,
            };

            xGuideCanvas.Children.Add(volumeTextBox);

            volumeTextBox.ContextMenuOpening += OnContextMenuOpening;
            volumeTextBox.ContextMenuClosing += OnContextMenuClosing;

            // The regex and maximum length from Design.Sequence limit what can be typed.
            volumeTextBox.Regex = new Regex(Design.Sequence.volumeTextRegexPattern);
            volumeTextBox.MaxLength = Design.Sequence.maxVolumeTextLength;

            panpotTextBox = new RegexTextBox()
            {
                Background = new SolidColorBrush(Colors.White).SafeFreeze(),
                Foreground = new SolidColorBrush(Colors.Black).SafeFreeze(),
                FontSize = Design.UI.ParameterTextBox.fontSize,
                Visibility = Visibility.Collapsed,
                GotFocusHandler = OnTextBoxGotFocus,
                LostKeyboardFocusHandler = OnPanpotTextBoxLostKeyboardFocus,
                UseCreateMenu = true,
            };

            xGuideCanvas.Children.Add(panpotTextBox);

            panpotTextBox.ContextMenuOpening += OnContextMenuOpening;
            panpotTextBox.ContextMenuClosing += OnContextMenuClosing;

            panpotTextBox.Regex = new Regex(Design.Sequence.panTextRegexPattern);
            panpotTextBox.MaxLength = Design.Sequence.maxPanpotTextLength;

            // Applies the behaviors for the current mode, because the default EditMode never fires
            // the change callback.
            ChangeBehavior(EditMode);

            // Unsubscribing keeps the setup from running again when the view is reloaded.
            Loaded -= OnLoaded;
        }

        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The line spans the canvas height, so it is redrawn on resize; the nominee track is
            // stretched to cover the whole view.
            DrawSongPosition();
            xNomineeTrack.Width = ActualWidth;
            xNomineeTrack.Height = ActualHeight;
        }

        /// <summary>
        /// キー押下イベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            // Keys are handled only while a view model is attached.
            if (!(DataContext is TrackEditorViewModel))
                return;

            if (e.Key == Key.Escape)
                HideToolGroupList?.Invoke();
        }

        RegexTextBox volumeTextBox;

        RegexTextBox panpotTextBox;

        private void OnTextBoxGotFocus(object sender)
        {
            // Handles focus for both edit boxes.
            if (!(sender is TextBox textBox))
                return;

            // The select-all runs from a dispatcher callback instead of inside the focus handler.
            Dispatcher.InvokeAsync(async () => {
                //なぜかPriorityをBackgroundにするとうまく行かなくなるので...
                await Task.Delay(0);
                textBox.SelectAll();
            });
        }

        /// <summary>
        /// Commits the volume box when it loses focus. The text is parsed with the invariant
        /// culture, multiplied by ten, rounded and clamped to the breakpoint's range, and written
        /// only when the result differs from the current value.
        /// </summary>
        private void OnVolumeTextBoxLostKeyboardFocus(object sender)
        {
            var hViewModel = DataContext as TrackEditorViewModel;
            if (!(hViewModel?.VSMSequence is WIVSMSequence vseq))
                return;

            if (!(sender is TextBox textBox))
                return;

            // When the flag is cleared, this focus loss is ignored and the flag is set again, so
            // the next loss commits.
            if (hideWhenLostFocus) {
                textBox.Visibility = Visibility.Collapsed;
                // A cancelled box is hidden without writing a value.
                if (volumeTextBox != null && !volumeTextBox.IsCancelled) {
                    if (!(volumeTextBox.Target is LaneBreakPoint lp))
                        return;

                    if (!(lp.BreakPoint is WIVSMBreakPoint vbp))
                        return;

                    if (double.TryParse(volumeTextBox.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out double newVal)) {
                        // For example "12.34" becomes Round(123.4) = 123; input below the range
                        // becomes Minimum.
                        int intValue = (int)Math.Min(lp.Maximum, Math.Max(lp.Minimum, Math.Round(newVal * 10)));
                        if (intValue != lp.Value)
                            using (new Transaction(vseq))
                            {
                                vbp.Value = intValue;
                            }
                    }
                }

                xToolTip.Visibility = Visibility.Collapsed;
                // Focus returns to the view so that its key handling works again.
                Keyboard.Focus(this);
                return;
            }
            hideWhenLostFocus = true;
        }

        /// <summary>
        /// Commits the panpot box on focus loss, the same way as the volume box.
        /// </summary>
        private void OnPanpotTextBoxLostKeyboardFocus(object sender)
        {
            var hViewModel = DataContext as TrackEditorViewModel;
            if (!(hViewModel?.VSMSequence is WIVSMSequence vseq))
                return;

            if (!(sender is TextBox textBox))
                return;

            if (hideWhenLostFocus)
            {
                textBox.Visibility = Visibility.Collapsed;
                if (panpotTextBox != null && !panpotTextBox.IsCancelled)
                {
                    if (!(panpotTextBox.Target is LaneBreakPoint lp))
                        return;

                    if (!(lp.BreakPoint is WIVSMBreakPoint vbp))
                        return;

                    // Conversion from text and the range check are left to MixerViewModel; a
                    // failed parse or an unchanged value writes nothing.
                    if (Ralleria.VOCALOID.Mixer.MixerViewModel.ConvertTextToPanpotValue(panpotTextBox.Text, out int newVal) && newVal != lp.Value)
                        using (new Transaction(vseq))
                        {
                            vbp.Value = newVal;
                        }
                }

                xToolTip.Visibility = Visibility.Collapsed;
                Keyboard.Focus(this);
                return;
            }
            hideWhenLostFocus = true;
        }

        /// <summary>
        /// Opens the volume box next to the pointer for bp. When bp is null and the box has focus,
        /// focus is cleared instead, and that focus loss commits the box.
        /// </summary>
        public void SetEditableVolume(VolumeLaneControl lane, LaneBreakPoint bp, Point mousePoint)
        {
            if (!(DataContext is TrackEditorViewModel viewModel))
                return;

            var scrollViewer = (Application.Current?.MainWindow as MainWindow)?.xTrackEditorDiv?.xTrackViewer;
            if (scrollViewer == null || lane == null || volumeTextBox == null)
                return;

            if (bp != null) {
                // If the box already has focus, its next focus loss is marked to be ignored,
                // because the box is being reused for bp.
                if (volumeTextBox.IsFocused)
                    hideWhenLostFocus = false;
                volumeTextBox.Target = bp;
                // The value is shown divided by ten with at most one decimal, so 125 shows as
                // "12.5" and 120 as "12".
                volumeTextBox.Text = (bp.Value / 10.0f).ToString("0.#", CultureInfo.InvariantCulture);
                volumeTextBox.Width = Design.UI.ParameterTextBox.width;
                volumeTextBox.Height = Design.UI.ParameterTextBox.height;
                var tmpMouse = mousePoint;
                tmpMouse.X += Design.UI.ParameterTextBox.horizontalOffset;
                tmpMouse.Y += Design.UI.ParameterTextBox.verticalOffset;
                // The box is kept inside the viewport vertically and on the left; on the right it
                // flips to the left of the pointer.
                var rc = scrollViewer.ViewportRect();
                if (tmpMouse.Y < rc.Top)
                    tmpMouse.Y = rc.Top;
                if (tmpMouse.Y + Design.UI.ParameterTextBox.height > rc.Bottom)
                    tmpMouse.Y = rc.Bottom - Design.UI.ParameterTextBox.height;
                if (tmpMouse.X < rc.Left)
                    tmpMouse.X = rc.Left;
                if (tmpMouse.X + Design.UI.ParameterTextBox.width > rc.Right)
                    tmpMouse.X = mousePoint.X - Design.UI.ParameterTextBox.width - Design.UI.ParameterTextBox.horizontalOffset;

                Canvas.SetTop(volumeTextBox, tmpMouse.Y);
                Canvas.SetLeft(volumeTextBox, tmpMouse.X);
                volumeTextBox.Visibility = Visibility.Visible;

                // Focus is queued on the dispatcher and runs after the current handler returns.
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    volumeTextBox.Focus();
                }));
            }
            else if (volumeTextBox.IsFocused)
            {
                Keyboard.ClearFocus();
            }
        }

        /// <summary>
        /// Same as SetEditableVolume for the panpot box, showing the value as panpot text.
        /// </summary>
        public void SetEditablePanpot(PanpotLaneControl lane, LaneBreakPoint bp, Point mousePoint)
        {
            if (!(DataContext is TrackEditorViewModel viewModel))
                return;

            var scrollViewer = (Application.Current?.MainWindow as MainWindow)?.xTrackEditorDiv?.xTrackViewer;
            if (scrollViewer == null || lane == null || panpotTextBox == null)
                return;

            if (bp != null)
            {
                if (panpotTextBox.IsFocused)
                    hideWhenLostFocus = false;
                panpotTextBox.Target = bp;
                panpotTextBox.Text = Ralleria.VOCALOID.Mixer.MixerViewModel.ConvertValueToPanpotText(bp.Value);
                panpotTextBox.Width = Design.UI.ParameterTextBox.width;
                panpotTextBox.Height = Design.UI.ParameterTextBox.height;
                var tmpMouse = mousePoint;
                tmpMouse.X += Design.UI.ParameterTextBox.horizontalOffset;
                tmpMouse.Y += Design.UI.ParameterTextBox.verticalOffset;
                var rc = scrollViewer.ViewportRect();
                if (tmpMouse.Y < rc.Top)
                    tmpMouse.Y = rc.Top;
                if (tmpMouse.Y + Design.UI.ParameterTextBox.height > rc.Bottom)
                    tmpMouse.Y = rc.Bottom - Design.UI.ParameterTextBox.height;
                if (tmpMouse.X < rc.Left)
                    tmpMouse.X = rc.Left;
                if (tmpMouse.X + Design.UI.ParameterTextBox.width > rc.Right)
                    tmpMouse.X = mousePoint.X - Design.UI.ParameterTextBox.width - Design.UI.ParameterTextBox.horizontalOffset;

                Canvas.SetTop(panpotTextBox, tmpMouse.Y);
                Canvas.SetLeft(panpotTextBox, tmpMouse.X);
                panpotTextBox.Visibility = Visibility.Visible;

                Dispatcher.BeginInvoke(new Action(() =>
                {
                    panpotTextBox.Focus();
                }));
            }
            else if (panpotTextBox.IsFocused)
            {
                Keyboard.ClearFocus();
            }
        }

        private void OnContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // While the edit box's context menu is open, the focus it takes does not close or
            // commit the box.
            hideWhenLostFocus = false;
        }

        private void OnContextMenuClosing(object sender, ContextMenuEventArgs e)
        {
            // Once the menu closes, focus loss commits again.
            hideWhenLostFocus = true;
        }

        /// <summary>
        /// Shows the drop preview for files dragged from outside. Standard MIDI files take priority
        /// over .wav when both are present, and the preview is hidden for any other file type.
        /// </summary>
        private void DragImportFile(DragEventArgs e)
        {
            string[] filenames = e.Data.GetData(DataFormats.FileDrop) as string[];
            if (filenames == null)
            {
                xMediaDragRectangle.Visibility = Visibility.Collapsed;
                return;
            }
            bool isSmfImport = false;
            bool isAudioImport = false;
            // Extensions are lower-cased before they are looked up in
            // Design.Sequence.FileExtensionsSmf or compared with ".wav".
            if (filenames.Any(path => Design.Sequence.FileExtensionsSmf.Contains(System.IO.Path.GetExtension(path).ToLowerInvariant())))
                isSmfImport = true;
            else if (filenames.Any(path => System.IO.Path.GetExtension(path).ToLowerInvariant() == ".wav"))
                isAudioImport = true;
            else
            {
                xMediaDragRectangle.Visibility = Visibility.Collapsed;
                return;
            }
            var hViewModel = DataContext as TrackEditorViewModel;
            var vseq = hViewModel?.VSMSequence;
            if (vseq == null)
            {
                xMediaDragRectangle.Visibility = Visibility.Collapsed;
                return;
            }

            Point dropPoint = e.GetPosition(this);
            var findResult = FindTrackControl(dropPoint);
            var trackControl = findResult.TrackControl;
            var track = default(WIVSMTrack);

            double nomineeXPos;
            double nomineeTop = 0;
            // Over a track row the preview takes the row's height. Despite its name, nomineeTop is
            // passed as the height.
            if (trackControl is TrackControlBase trc)
            {
                track = trc.Track;
                nomineeXPos = e.GetPosition(trc.CanvasGrid).X;
                nomineeTop = trc.ActualHeight;
            }
            else if (trackControl is LaneControlBase lane)
            {
                track = lane.Track;
                nomineeXPos = e.GetPosition(lane.CanvasGrid).X;
                if (lane.Track != null)
                {
                    var tbase = FindTrackControl(lane.Track);
                    if (tbase != null)
                    {
                        nomineeTop = tbase.ActualHeight;
                    }
                }
            }
            else
            {
                // Outside any lane, x is taken from the view minus ViewLeftMargin, matching the
                // margin set in OnLoaded.
                track = null;
                nomineeXPos = dropPoint.X - hViewModel.ViewLeftMargin;
            }

            VSMAbsTick atick = VSMAbsTick.Zero;

            if (isSmfImport)
            {
                // A MIDI file snaps back to the start of the bar containing the pointer's tick.
                int bar = vseq.GetMostRecentBarFromTick(hViewModel.CalcViewPositionToTick(nomineeXPos, QuantizeStrategy.None));
                atick = vseq.GetTickFromBar(bar);
            }
            else if (isAudioImport)
            {
                atick = hViewModel.CalcViewPositionToTick(nomineeXPos, QuantizeStrategy.Nearest);
            }

            if (track == null)
            {
                // A drop outside tracks would create a new track, so no preview is shown once the
                // sequence is at its track limit.
                if (vseq.IsMaxNumberOfTracks)
                {
                    xMediaDragRectangle.Visibility = Visibility.Collapsed;
                    return;
                }
            }
            else
            {
                // An incompatible track hides the preview, but Effects is still Copy and the event
                // is marked handled.
                if ((track.Type == VSMTrackType.Midi || track.Type == VSMTrackType.MidiAi) && !isSmfImport)
                {
                    xMediaDragRectangle.Visibility = Visibility.Collapsed;
                    e.Effects = DragDropEffects.Copy;
                    e.Handled = true;
                    return;
                }
                if (track.Type == VSMTrackType.Audio && !isAudioImport)
                {
                    xMediaDragRectangle.Visibility = Visibility.Collapsed;
                    e.Effects = DragDropEffects.Copy;
                    e.Handled = true;
                    return;
                }
            }

            //トラック縦位置を算出
            double nomineeYPos = 0;
            // The preview top is the sum of the heights of the rows and unfolded lanes above the
            // target track, or of all tracks when there is no target.
            foreach (WIVSMTrack t in vseq.Tracks)
            {
                if (track != null && track.Equals(t))
                    break;

                var trackControl1 = FindTrackControl(t);
                var volumeLaneControl = FindVolumeLaneControl(t);
                var panpotLaneControl = FindPanpotLaneControl(t);
                if (trackControl1 != null)
                    nomineeYPos += trackControl1.ActualHeight;

                if (!t.IsFoldedVolumeLane && volumeLaneControl != null)
                    nomineeYPos += volumeLaneControl.ActualHeight;

                if (!t.IsFoldedPanpotLane && panpotLaneControl != null)
                    nomineeYPos += panpotLaneControl.ActualHeight;
            }

            var databaseMgr = App.DatabaseManager;
            if (databaseMgr == null)
            {
                xMediaDragRectangle.Visibility = Visibility.Collapsed;
                return;
            }

            double nominalWidth = WavMediaDragNomineeWidth;
            Brush nomineeFillBrush = null;
            if (trackControl == null)
            {
                // Outside tracks the preview is TrackLaneHeight tall. Its colour is the user
                // setting for the track type that would be created, using the AI colour when any
                // AI voice bank is installed.
                nomineeTop = OutsideTrackLaneHeight;
                int colorIndex;
                if (isSmfImport)
                {
                    colorIndex = (databaseMgr.NumAiVoiceBanks > 0) ?
                        UserSettings.Instance.VocaloidAiTrackColor :
                        UserSettings.Instance.VocaloidTrackColor;
                }
                else
                {
                    colorIndex = UserSettings.Instance.AudioTrackColor;
                }
                nomineeFillBrush = new SolidColorBrush(TrackColorTable.GetTrackOverlayColor(colorIndex)).SafeFreeze();
            }
            else
            {
                nomineeFillBrush = track?.GetOverlayFillBrush();
            }
            // File previews are always WavMediaDragNomineeWidth wide, because the content's length
            // is not known here.
            ShowMediaDragNominee(hViewModel.CalcTickToViewPosition(atick), nomineeYPos, nomineeTop, nominalWidth, nomineeFillBrush);

            e.Effects = DragDropEffects.Copy;
            e.Handled = true;
        }

        /// <summary>
        /// DragEnter時の処理。データがVMM由来かチェックし、ドラッグ画像をTrackView上に表示する。
        /// </summary>
        /// <param name="sender">操作対象オブジェクト（this）</param>
        /// <param name="e">ドラッグイベントの引数</param>
        private void OnDragEnter(object sender, DragEventArgs e)
        {
            // File drops go through DragImportFile; everything else must be one of the three media
            // formats.
            if (e.Data.GetDataPresent(DataFormats.FileDrop, true))
            {
                DragImportFile(e);
                return;
            }
            if (!(DataContext is TrackEditorViewModel viewModel))
                return;

            if (!(viewModel.VSMSequence is WIVSMSequence vseq))
                return;

            // A MIDI part is already recorded for this drag, so the entry is not processed again.
            if (vmmPart != null)
                return;

            bool aiCheck = e.Data.GetDataPresent(MediaInfo.TypeStrVocaloidAi);
            bool check = e.Data.GetDataPresent(MediaInfo.TypeStrVocaloid);
            bool wavCheck = e.Data.GetDataPresent(MediaInfo.TypeStrWav);

            if (!aiCheck && !check && !wavCheck)
                return;

            Point dropPoint = e.GetPosition(this);
            var findResult = FindTrackControl(dropPoint);
            var trackControl = findResult.TrackControl;
            var atick = VSMAbsTick.Zero;
            // The tick comes from the x position in the hit row or lane, quantized to the nearest
            // step; outside lanes, the view x minus ViewLeftMargin is used.
            var lane = FindTrackControl(dropPoint).TrackControl;
            if (lane is TrackControlBase)
            {
                var trc = lane as TrackControlBase;
                if (trc != null)
                {
                    Point pt = e.GetPosition(trc.CanvasGrid);
                    atick = viewModel.CalcViewPositionToTick(pt.X, QuantizeStrategy.Nearest);
                }
            }
            else if (lane is LaneControlBase)
            {
                var lc = lane as LaneControlBase;
                if (lc != null)
                {
                    Point pt = e.GetPosition(lc.CanvasGrid);
                    atick = viewModel.CalcViewPositionToTick(pt.X, QuantizeStrategy.Nearest);
                }
            }
            else
            {
                atick = viewModel.CalcViewPositionToTick(dropPoint.X - viewModel.ViewLeftMargin, QuantizeStrategy.Nearest);
            }

            // ドロップ対象となるトラック
            var track = trackControl?.Track;

            // ドロップ画像の高さ
            double nomineeHeight = 0;
            // The preview takes the height of the target row, or of the owning row when a lane is
            // hit.
            if (trackControl is TrackControlBase tc)
            {
                nomineeHeight = tc.ActualHeight;
            }
            else if (trackControl is LaneControlBase l)
            {
                var tcbase = FindTrackControl(l.Track);
                if (tcbase != null)
                {
                    nomineeHeight = tcbase.ActualHeight;
                }
            }

            //トラック縦位置を算出
            double nomineeYPos = 0;
            foreach (WIVSMTrack t in vseq.Tracks)
            {
                if (track != null && track.Equals(t))
                    break;

                var trackControl1 = FindTrackControl(t);
                var volumeLaneControl = FindVolumeLaneControl(t);
                var panpotLaneControl = FindPanpotLaneControl(t);
                if (trackControl1 != null)
                {
                    nomineeYPos += trackControl1.ActualHeight;
                }
                if (!t.IsFoldedVolumeLane && volumeLaneControl != null)
                {
                    nomineeYPos += volumeLaneControl.ActualHeight;
                }
                if (!t.IsFoldedPanpotLane && panpotLaneControl != null)
                {
                    nomineeYPos += panpotLaneControl.ActualHeight;
                }
            }

            // nominal幅を取得
            var nominalWidth = 0.0;
            // Audio clears the recorded part. VOCALOID and AI clips record their MIDI part and
            // duration for DragOver and Drop, and the preview width is that duration in view
            // units.
            if (wavCheck)
            {
                partDuration = VSMRelTick.Zero;
                vmmPart = null;
                nominalWidth = WavMediaDragNomineeWidth;
            }
            else if (check)
            {
                var clip = (e.Data.GetData(MediaInfo.TypeStrVocaloid) as MediaInfo)?.Clip;
                // A clip with no MIDI part ends the handler without showing a preview.
                if (clip?.MidiPart == null)
                    return;

                partDuration = (VSMRelTick)(long)clip.MidiPart.Duration;
                vmmPart = clip.MidiPart;
                nominalWidth = viewModel.CalcTickToViewPosition((VSMAbsTick)(long)vmmPart.Duration);
            }
            else if (aiCheck)
            {
                var clip = (e.Data.GetData(MediaInfo.TypeStrVocaloidAi) as MediaInfo)?.Clip;
                if (clip?.MidiPart == null)
                    return;

                partDuration = (VSMRelTick)(long)clip.MidiPart.Duration;
                vmmPart = clip.MidiPart;
                nominalWidth = viewModel.CalcTickToViewPosition((VSMAbsTick)(long)vmmPart.Duration);
            }

            Brush nomineeFillBrush = null;
            // Outside tracks any of the three formats is accepted, coloured by the track type that
            // would be created.
            if (trackControl == null)
            {
                nomineeHeight = OutsideTrackLaneHeight;
                if (wavCheck)
                {
                    nomineeFillBrush = new SolidColorBrush(TrackColorTable.GetTrackOverlayColor(UserSettings.Instance.AudioTrackColor)).SafeFreeze();
                }
                else if (check)
                {
                    nomineeFillBrush = new SolidColorBrush(TrackColorTable.GetTrackOverlayColor(UserSettings.Instance.VocaloidTrackColor)).SafeFreeze();
                }
                else if (aiCheck)
                {
                    nomineeFillBrush = new SolidColorBrush(TrackColorTable.GetTrackOverlayColor(UserSettings.Instance.VocaloidAiTrackColor)).SafeFreeze();
                }
                e.Effects = DragDropEffects.All;
            }
            else if (trackControl != null && trackControl.Track != null && trackControl.Track.Type == VSMTrackType.Audio && wavCheck && track != null)
            {
                nomineeFillBrush = track.GetOverlayFillBrush();
                e.Effects = DragDropEffects.All;
            }
            else if (trackControl != null && trackControl.Track != null && track != null && (trackControl.Track.Type == VSMTrackType.Midi || trackControl.Track.Type == VSMTrackType.MidiAi) && (check || aiCheck))
            {
                nomineeFillBrush = track.GetOverlayFillBrush();
                e.Effects = DragDropEffects.All;
            }
            else
            {
                // Media over a track of the wrong type is refused, and the preview is left
                // unchanged.
                e.Effects = DragDropEffects.None;
                return;
            }

            ShowMediaDragNominee(viewModel.CalcTickToViewPosition(atick), nomineeYPos, nomineeHeight, nominalWidth, nomineeFillBrush);

            e.Handled = true;
        }

        /// <summary>
        /// DragOver時の処理。ドラッグ画像をTrackView上に表示する。
        /// </summary>
        /// <param name="e">ドラッグイベントの引数</param>
        private void ShowMediaDragNomineeOnDragOver(DragEventArgs e)
        {
            // Updates the preview while media items are dragged, recomputing the target track and
            // tick on each move.
            var viewModel = DataContext as TrackEditorViewModel;
            var vseq = viewModel?.VSMSequence;
            if (vseq == null)
                return;

            var aiCheck = e.Data.GetDataPresent(MediaInfo.TypeStrVocaloidAi);
            var check = e.Data.GetDataPresent(MediaInfo.TypeStrVocaloid);
            var wavCheck = e.Data.GetDataPresent(MediaInfo.TypeStrWav);

            var track = default(WIVSMTrack);

            var atick = VSMAbsTick.Zero;

            var dropPoint = e.GetPosition(this);

            if (aiCheck || check || wavCheck)
            {
                var lane = FindTrackControl(dropPoint).TrackControl;
                if (lane is TrackControlBase)
                {
                    track = lane.Track;
                    if (lane is TrackControlBase trc)
                    {
                        var pt = e.GetPosition(trc.CanvasGrid);
                        atick = viewModel.CalcViewPositionToTick(pt.X, QuantizeStrategy.Nearest);
                    }
                }
                else if (lane is LaneControlBase)
                {
                    track = lane.Track;
                    if (lane is LaneControlBase lc)
                    {
                        var pt = e.GetPosition(lc.CanvasGrid);
                        atick = viewModel.CalcViewPositionToTick(pt.X, QuantizeStrategy.Nearest);
                    }
                }
                else
                {
                    track = null;
                    atick = viewModel.CalcViewPositionToTick(dropPoint.X - viewModel.ViewLeftMargin, QuantizeStrategy.Nearest);
                }
            }

            if (aiCheck || check || wavCheck)
            {
                if (wavCheck)
                    e.Effects = (track == null || track.Type == VSMTrackType.Audio ? DragDropEffects.Copy : DragDropEffects.None);
                else if (check || aiCheck)
                    e.Effects = (track == null || track.Type == VSMTrackType.Midi || track.Type == VSMTrackType.MidiAi ? DragDropEffects.Copy : DragDropEffects.None);

                // The view model limits the start tick using the recorded duration, which is zero
                // for audio.
                atick = viewModel.LimitOfDropPosition(atick, partDuration);

                // ドロップ対象となるトラック
                var trackView = FindTrackControl(track);

                double nomineeYPos = 0;
                //トラック縦位置を算出
                foreach (WIVSMTrack t in vseq.Tracks)
                {
                    if (track != null && track.Equals(t))
                        break;

                    var trackControl = FindTrackControl(t);
                    var volumeLaneControl = FindVolumeLaneControl(t);
                    var panpotLaneControl = FindPanpotLaneControl(t);
                    if (trackControl != null)
                        nomineeYPos += trackControl.ActualHeight;

                    if (!t.IsFoldedVolumeLane && volumeLaneControl != null)
                        nomineeYPos += volumeLaneControl.ActualHeight;

                    if (!t.IsFoldedPanpotLane && panpotLaneControl != null)
                        nomineeYPos += panpotLaneControl.ActualHeight;
                }

                double nomineeWidth = 0;
                Brush nomineeFillBrush = null;
                // Outside tracks a MIDI preview needs the part recorded on DragEnter. Without it
                // the brush stays null, and ShowMediaDragNominee leaves the preview as it was.
                if (track == null)
                {
                    //トラック上にない時
                    var nomineeHeight = OutsideTrackLaneHeight;
                    if (wavCheck)
                    {
                        nomineeWidth = WavMediaDragNomineeWidth;
                        nomineeFillBrush = new SolidColorBrush(TrackColorTable.GetTrackOverlayColor(UserSettings.Instance.AudioTrackColor)).SafeFreeze();
                    }
                    else if (check && vmmPart != null)
                    {
                        nomineeWidth = viewModel.CalcTickToViewPosition((VSMAbsTick)(long)vmmPart.Duration);
                        nomineeFillBrush = new SolidColorBrush(TrackColorTable.GetTrackOverlayColor(UserSettings.Instance.VocaloidTrackColor)).SafeFreeze();
                    }
                    else if (aiCheck && vmmPart != null)
                    {
                        nomineeWidth = viewModel.CalcTickToViewPosition((VSMAbsTick)(long)vmmPart.Duration);
                        nomineeFillBrush = new SolidColorBrush(TrackColorTable.GetTrackOverlayColor(UserSettings.Instance.VocaloidAiTrackColor)).SafeFreeze();
                    }
                    ShowMediaDragNominee(viewModel.CalcTickToViewPosition(atick), nomineeYPos, nomineeHeight, nomineeWidth, nomineeFillBrush);
                }
                else
                {
                    //トラック上にある時
                    if (track.Type == VSMTrackType.Audio && wavCheck)
                    {
                        if (trackView != null)
                        {
                            var height = trackView.ActualHeight;
                            nomineeWidth = WavMediaDragNomineeWidth;
                            nomineeFillBrush = track.GetOverlayFillBrush();
                            ShowMediaDragNominee(viewModel.CalcTickToViewPosition(atick), nomineeYPos, height, nomineeWidth, nomineeFillBrush);
                        }
                    }
                    else if ((track.Type == VSMTrackType.Midi || track.Type == VSMTrackType.MidiAi) && (check || aiCheck))
                    {
                        if (trackView != null && vmmPart != null)
                        {
                            var height = trackView.ActualHeight;
                            nomineeWidth = viewModel.CalcTickToViewPosition((VSMAbsTick)(long)vmmPart.Duration);
                            nomineeFillBrush = track.GetOverlayFillBrush();
                            ShowMediaDragNominee(viewModel.CalcTickToViewPosition(atick), nomineeYPos, height, nomineeWidth, nomineeFillBrush);
                        }
                    }
                    else
                    {
                        // An incompatible track hides the preview.
                        xMediaDragRectangle.Visibility = Visibility.Collapsed;
                    }
                }
                e.Handled = true;
            }
        }

        /// <summary>
        /// The negative threshold shrinks the viewport by 25 on each side. Dragging into that band
        /// asks the view model to scroll 50 beyond the pointer.
        /// </summary>
        private static readonly double DragOverScrollThreshold = -25;
        private static readonly double DragOverScrollAmount = 50;
        private void OnDragOver(object sender, DragEventArgs e)
        {
            if (!(DataContext is TrackEditorViewModel viewModel))
                return;

            if (e.Data.GetDataPresent(DataFormats.FileDrop, true))
            {
                DragImportFile(e);
            }
            else
            {
                ShowMediaDragNomineeOnDragOver(e);
            }

            // Returns the scroll target: the pointer coordinate minus 50 before the near edge,
            // plus 50 past the far edge, or null in between.
            Func<double, double, double, double?> checker = (mouse, rectLeftTop, rectRightBottom) => {
                if (mouse <= rectLeftTop)
                    return mouse - DragOverScrollAmount;
                else if (rectRightBottom <= mouse)
                    return mouse + DragOverScrollAmount;
                return null;
            };

            var rectToScroll = new Rect(HorizontalOffset, VerticalOffset, ViewportWidth, ViewportHeight);
            Point dragPoint = e.GetPosition(this);

            rectToScroll.Inflate(DragOverScrollThreshold, 0);
            // With HorizontalOffset 0 and ViewportWidth 800, the band edges are 25 and 775. A
            // pointer at x 10 requests -40, and one at x 780 requests 830.
            var horizontalScroll = checker(dragPoint.X, rectToScroll.Left, rectToScroll.Right);
            if (horizontalScroll != null)
                viewModel.HorizontalDragScroll = (double)horizontalScroll;

            if (DragOverScrollThreshold * 2 < ViewportHeight) {
                // The rectangle is already shrunk horizontally, so here it is shrunk vertically as
                // well.
                rectToScroll.Inflate(0, DragOverScrollThreshold);
                var verticalScroll = checker(dragPoint.Y, rectToScroll.Top, rectToScroll.Bottom);
                if (verticalScroll != null)
                    viewModel.VerticalDragScroll = (double)verticalScroll;
            }
        }

        private void ShowMediaDragNominee(double left, double top, double height, double width, Brush brush)
        {
            // A null brush leaves the preview exactly as it was.
            if (brush == null)
                return;

            // Writes the shared tmpThickness before copying it into the preview's margin.
            tmpThickness.Left = left;
            tmpThickness.Top = top;
            tmpThickness.Right = 0;
            tmpThickness.Bottom = 0;
            xMediaDragRectangle.Fill = brush;
            xMediaDragRectangle.Margin = tmpThickness;
            xMediaDragRectangle.Height = height;
            xMediaDragRectangle.Width = width;
            xMediaDragRectangle.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// 外部からのドロップイベント。
        /// </summary>
        /// <param name="sender">操作対象オブジェクト</param>
        /// <param name="e">ドラッグイベントの引数</param>
        private void OnDrop(object sender, DragEventArgs e)
        {
            // The finally block hides the preview and clears the recorded part whichever branch
            // returns, including the dialog paths.
            try
            {
                if (DataContext is TrackEditorViewModel viewModel)
                {
                    Point dropPoint = e.GetPosition(this);
                    var findResult = FindTrackControl(dropPoint);
                    var trackControl = findResult.TrackControl;
                    var atick = VSMAbsTick.Zero;

                    // The default x is overwritten in every branch below.
                    double nomineeXPos = viewModel.ViewLeftMargin;
                    var track = default(WIVSMTrack);
                    if (trackControl is TrackControlBase)
                    {
                        track = trackControl.Track;
                        if (trackControl is TrackControlBase trc)
                        {
                            Point pt = e.GetPosition(trc.CanvasGrid);
                            nomineeXPos = pt.X;
                        }
                    }
                    else if (trackControl is LaneControlBase)
                    {
                        track = trackControl.Track;
                        if (trackControl is LaneControlBase lc)
                        {
                            Point pt = e.GetPosition(lc.CanvasGrid);
                            nomineeXPos = pt.X;
                        }
                    }
                    else
                    {
                        track = null;
                        nomineeXPos = dropPoint.X - viewModel.ViewLeftMargin;
                    }

                    if (e.Data.GetDataPresent(DataFormats.FileDrop, true))
                    {
                        // Files are not imported while a message box or modal dialog is open.
                        if (MessageBox.IsShown || ComponentDispatcher.IsThreadModal)
                            return;

                        var mainVM = (Application.Current?.MainWindow as MainWindow)?.DataContext as MainViewModel;
                        if (mainVM == null) return;

                        string[] filenames = e.Data.GetData(DataFormats.FileDrop) as string[];
                        if (filenames == null || filenames.All(path => string.IsNullOrEmpty(path)))
                            return;
                        // Empty paths are dropped, the rest are sorted by file name without
                        // extension and grouped by lower-cased extension.
                        var pathLookUp = filenames
                            .Where(path => !string.IsNullOrEmpty(path))
                            .OrderBy(path => System.IO.Path.GetFileNameWithoutExtension(path))
                            .ToLookup(path => System.IO.Path.GetExtension(path).ToLowerInvariant() switch
                            {
                                "midi" => "mid",
                                var otherwise => otherwise
                            });

                        // Only one standard MIDI file is imported: the first by
                        // Design.Sequence.FileExtensionsSmf order, then by name.
                        var smfPath = Design.Sequence.FileExtensionsSmf.SelectMany(ext => pathLookUp[ext]).FirstOrDefault();
                        if (smfPath != null)
                        {
                            atick = viewModel.CalcViewPositionToTick(nomineeXPos, QuantizeStrategy.None);
                            var defTrackType = UserSettings.Instance.MidiImportTrackType;
                            var isFixed = false;
                            // A drop on a MIDI track locks the import type to that track's type.
                            if (track is WIVSMMidiTrack)
                            {
                                defTrackType = track.Type == VSMTrackType.MidiAi ? MidiImportTrackType.AI : MidiImportTrackType.VOCALOID;
                                isFixed = true;
                            }
                            var importParamDlg = new ImportSMFSettingsDlg
                            {
                                Owner = Application.Current?.MainWindow as MainWindow,
                                ShouldImportTempoAndTimeSig = UserSettings.Instance.ShouldImportTempoAndTimeSig,
                                SelectedEncoding = UserSettings.Instance.EncodingOfSmfImport,
                                DefaultTrackType = defTrackType,
                                IsTrackTypeLocked = isFixed,
                            };
                            var importSucceeded = importParamDlg.ShowDialog();
                            // ShowDialog returns a nullable bool, so only an explicit false
                            // cancels; a null result continues.
                            if (importSucceeded == false)
                                return;

                            var vmmImportMidiParam = new MidiImportParam
                            {
                                TrackType = importParamDlg.SelectedTrackType,
                                Track = track,
                                AbsTick = atick,
                                NeedsImportTempoAndTimeSig = importParamDlg.ShouldImportTempoAndTimeSig,
                                CodePage = importParamDlg.SelectedEncoding,
                            };

                            mainVM.ImportMidiFile(smfPath, vmmImportMidiParam);

                            // The choices from the dialog are saved only after the import call has
                            // returned.
                            UserSettings.Instance.RegisterShouldImportTempoAndTimeSig(importParamDlg.ShouldImportTempoAndTimeSig);
                            UserSettings.Instance.RegisterEncodingOfSmfImport(importParamDlg.SelectedEncoding);
                            UserSettings.Instance.RegisterMidiImportTrackType(importParamDlg.SelectedTrackType);

                            e.Handled = true;
                        }
                        else
                        {
                            var isWavCheck = pathLookUp.Any(g => g.Key == ".wav");

                            if (isWavCheck)
                            {
                                var wavPaths = pathLookUp[".wav"].ToList();
                                if (wavPaths.Count == 0)
                                    return;

                                // One file is always imported onto one track. For several files
                                // the user is asked, and a No answer puts them all on one track.
                                bool importOnOneTrack = (wavPaths.Count == 1) || MessageBoxDeliverer.CustomQuestion(Properties.Resources.MsgBox_HowToImportAudio, Properties.Resources.MsgBox_ImportAudioPerTrack, Properties.Resources.MsgBox_ImportAudioOnOne, MessageBoxImage.Information) == MessageBoxResult.No;

                                var param = new AudioImportParam
                                {
                                    Track = track,
                                    AbsTick = viewModel.CalcViewPositionToTick(nomineeXPos, QuantizeStrategy.Nearest),
                                };

                                if (importOnOneTrack)
                                    viewModel.ImportWaveFilesOnOneTrack(wavPaths, param);
                                else
                                    viewModel.ImportWaveFilesOnDifferentTrack(wavPaths, param);

                                e.Handled = true;
                            }
                        }
                    }
                    else if (e.Data.GetDataPresent(MediaInfo.TypeStrWav))
                    {
                        // Media items are inserted at the nearest quantized tick on the track
                        // under the pointer, or with a null track when the drop lands outside
                        // tracks.
                        atick = viewModel.CalcViewPositionToTick(nomineeXPos, QuantizeStrategy.Nearest);
                        if (e.Data.GetData(MediaInfo.TypeStrWav) is MediaInfo data)
                            MediaImporter.InsertClip(viewModel, data.Clip, track, atick);
                        e.Handled = true;
                    }
                    else if (e.Data.GetDataPresent(MediaInfo.TypeStrVocaloid))
                    {
                        atick = viewModel.CalcViewPositionToTick(nomineeXPos, QuantizeStrategy.Nearest);
                        if (e.Data.GetData(MediaInfo.TypeStrVocaloid) is MediaInfo data)
                            MediaImporter.InsertClip(viewModel, data.Clip, track, atick);
                        e.Handled = true;
                    }
                    else if (e.Data.GetDataPresent(MediaInfo.TypeStrVocaloidAi))
                    {
                        atick = viewModel.CalcViewPositionToTick(nomineeXPos, QuantizeStrategy.Nearest);
                        if (e.Data.GetData(MediaInfo.TypeStrVocaloidAi) is MediaInfo data)
                            MediaImporter.InsertClip(viewModel, data.Clip, track, atick);
                        e.Handled = true;
                    }
                }
            }
            finally
            {
                if (xMediaDragRectangle != null)
                {
                    xMediaDragRectangle.Visibility = Visibility.Collapsed;
                }
                vmmPart = null;
                partDuration = VSMRelTick.Zero;
            }
        }

        /// <summary>
        /// TrackViewからDragが出ていったときのイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnDragLeave(object sender, DragEventArgs e)
        {
            // For audio and file drags, leaving the view always hides the preview and resets the
            // drag state.
            if (e.Data.GetDataPresent(MediaInfo.TypeStrWav) || e.Data.GetDataPresent(DataFormats.FileDrop, true))
            {
                xMediaDragRectangle.Visibility = Visibility.Collapsed;
                vmmPart = null;
                partDuration = VSMRelTick.Zero;
                return;
            }

            //MidiPart
            if (e.Data.GetDataPresent(MediaInfo.TypeStrVocaloid) || e.Data.GetDataPresent(MediaInfo.TypeStrVocaloidAi))
            {
                // Without a recorded part there is no MIDI preview to hide.
                if (vmmPart == null)
                    return;

                Point dropPoint = e.GetPosition(this);

                // Outside tracks, a leave while the pointer is still inside the preview rectangle
                // keeps the preview and the recorded part.
                if ((FindTrackControl(dropPoint).TrackControl as TrackControlLaneControlBase) == null)
                {
                    //トラック外では、マウスポインタがドロップ画像枠外になった場合に
                    //ドロップ画像非表示
                    Rect rect = new Rect(xMediaDragRectangle.Margin.Left,
                        xMediaDragRectangle.Margin.Top,
                        xMediaDragRectangle.ActualWidth,
                        xMediaDragRectangle.ActualHeight);

                    if (!rect.Contains(dropPoint))
                    {
                        xMediaDragRectangle.Visibility = Visibility.Collapsed;
                        vmmPart = null;
                        partDuration = VSMRelTick.Zero;
                        e.Handled = true;
                    }
                }
                else
                {
                    //トラック上では無条件でドロップ画像非表示
                    xMediaDragRectangle.Visibility = Visibility.Collapsed;
                    // Over a track, leaving clears the preview and the recorded part, so the next
                    // DragEnter reads the clip again.
                    vmmPart = null;
                    partDuration = VSMRelTick.Zero;
                }
            }
        }

    }
}
