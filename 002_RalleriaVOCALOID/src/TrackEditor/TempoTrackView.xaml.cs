/*
 * Shows and edits the tempo track of the track editor. Each tempo of the sequence is mirrored as a
 * breakpoint object on a canvas, and the view keeps a song-position line and floating labels
 * inside the visible area. It also provides hit tests, view-to-value conversion and preview
 * ("nominee") builders that the attached mouse behaviors call during edits. OnLoaded does the
 * one-time setup, subscribes to the view model's UpdateViewEvent and attaches the behavior set for
 * the current EditMode; later changes arrive through UpdateView, which either rebuilds or
 * repositions breakpoints depending on the flag. Drag edits draw only into xNomineeTempo, while
 * committed edits go to the sequence, whose notifications come back as ModelChanged and redraw the
 * breakpoints. Tempo values are integers that are shown divided by 100.
 */
using Microsoft.Xaml.Behaviors;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Ralleria.VOCALOID;
using Ralleria.VOCALOID.Design;
using Ralleria.VOCALOID.Design.UI;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.TrackEditor
{
    /// <summary>
    /// TranckView.xaml の相互作用ロジック(テンポトラック)
    /// </summary>
    public partial class TempoTrackView : TrackViewBase
    {
        #region Constructors

        /// <summary>
        /// Connects the canvases to the two scale transforms. The guide canvas, which later holds
        /// the text box and the song-position line, gets only scaleTransformGuide, whose ScaleX
        /// alone is ever changed. The breakpoint, nominee and temporary-object canvases share
        /// scaleTransformTrack, which also takes the vertical stretch applied when the track height
        /// changes. Setup that needs the DataContext and resources waits for OnLoaded.
        /// </summary>
        public TempoTrackView()
        {
            InitializeComponent();

            xGuideCanvas.RenderTransform = scaleTransformGuide;
            xNomineeCanvas.RenderTransform = scaleTransformTrack;
            xBreakPointCanvas.RenderTransform = scaleTransformTrack;
            xTempObjectCanvas.RenderTransform = scaleTransformTrack;

            // ContextMenu との OnDataContextChanged のタイミングがなぜか違うため、DataContext の行を挿し込む（小節番号）
            Binding binding = new(nameof(ContextMenuPlacementRectangle)) { Source = this, Mode = BindingMode.OneWay };
            BindingOperations.SetBinding(xContextMenu, ContextMenu.PlacementRectangleProperty, binding);
            Loaded += OnLoaded;
        }

        #endregion
        #region const

        /// <summary>
        /// Radius of a breakpoint mark in pixels. ConvertViewPointToTempoValue uses it as an inset
        /// at the top and bottom of the track when it maps heights to values.
        /// </summary>
        private const double tempoBreakPointRadius = 2.5;

        /// <summary>
        /// Distance of the cursor guide and tooltip from the pointer. When a label would cross the
        /// viewport's right edge, the clamping code moves it to the left of the pointer instead.
        /// </summary>
        private const double ToolTipHorizontalOffset = 14;
        private const double ToolTipVerticalOffset = 7;

        #endregion

        #region Dependency Properties

        // Tick 基準のズーム倍率
        public static readonly DependencyProperty ViewCanvasHorizontalZoomProperty =
            TrackEditorViewModel.ViewCanvasHorizontalZoomProperty.AddOwner(typeof(TempoTrackView),
                new PropertyMetadata((double)1d, (sender, e) =>
                {
                    // A zoom change only sets ScaleX on both transforms. The vertical scale is
                    // left to the height handling in UpdateView.
                    if (sender is TempoTrackView tempoTrackView)
                    {
                        double zoom = (double)e.NewValue;
                        tempoTrackView.scaleTransformGuide.ScaleX = zoom;
                        tempoTrackView.scaleTransformTrack.ScaleX = zoom;
                    }
                }));

        public double ViewCanvasHorizontalZoom
        {
            get => (double)GetValue(ViewCanvasHorizontalZoomProperty);
            set => SetValue(ViewCanvasHorizontalZoomProperty, value);
        }

        // ExpectedHeightWhenUnfolded: 値設定のみ / ActualHeight: 取得のみ
        public static readonly DependencyProperty TrackHeightProperty = TempoHeaderView.TrackHeightProperty.AddOwner(typeof(TempoTrackView));

        /// <summary>
        /// The height that breakpoint layout and value conversion are measured against.
        /// UpdateTrackHeight sets it to 0 while the track is folded.
        /// </summary>
        private double TrackHeight
        {
            get => (double)GetValue(TrackHeightProperty);
            set => SetValue(TrackHeightProperty, value);
        }
        /// <summary>
        /// Carries the horizontal zoom for the guide canvas only.
        /// </summary>
        private readonly System.Windows.Media.ScaleTransform scaleTransformGuide = new(1d, 1d);
        /// <summary>
        /// Carries the zoom and the vertical stretch for the track canvases. ScaleY becomes
        /// TrackHeight / drawnActualHeight on a height change and is set back to 1 whenever
        /// breakpoints are laid out again.
        /// </summary>
        private readonly ScaleTransform scaleTransformTrack = new(1d, 1d);
        /// <summary>
        /// Moves the song-position line sideways without rebuilding its geometry. MoveSongPosition
        /// sets X to tick times WidthPerTick.
        /// </summary>
        TranslateTransform songPosTranslate = new TranslateTransform();

        /// <summary>
        /// A change of mode replaces the whole set of attached behaviors through
        /// EditModePropertyChanged.
        /// </summary>
        public static readonly DependencyProperty EditModeProperty =
            TrackView.EditModeProperty.AddOwner(typeof(TempoTrackView),
                new PropertyMetadata(EditMode.Arrow, (sender, e) =>
                {
                    (sender as TempoTrackView)?.EditModePropertyChanged(e);
                }));

        public EditMode EditMode
        {
            get => (EditMode)GetValue(EditModeProperty);
            set => SetValue(EditModeProperty, value);
        }

        public static readonly DependencyProperty SongPositionProperty =
            MainViewModel.SongPositionProperty.AddOwner(typeof(TempoTrackView),
                new PropertyMetadata(
                    new VSMAbsTick(-1), // 1st time, do not run property changed
                    (sender, e) =>
                    {
                        (sender as TempoTrackView)?.SongPositionPropertyChanged();
                    }));

        public VSMAbsTick SongPosition
        {
            get => (VSMAbsTick)GetValue(SongPositionProperty);
            set => SetValue(SongPositionProperty, value);
        }
        /// <summary>
        /// The song-position line. Its geometry is a vertical segment at x = 0, rebuilt by
        /// DrawSongPosition, and it is placed only through songPosTranslate.
        /// </summary>
        private Path pathSongPos = new();

        /// <summary>
        /// Reused margin for the rectangle-selection overlay. Only Left and Top carry a position;
        /// Right and Bottom are kept at 0.
        /// </summary>
        private Thickness tmpThickness;
        /// <summary>
        /// TrackHeight at the last breakpoint layout. The height-change handler uses the ratio of
        /// the new height to this value, and only when it is positive.
        /// </summary>
        private double drawnActualHeight;
        /// <summary>
        /// Created in OnLoaded, so it stays null until the view has loaded; SetEditableTempo and
        /// the lost-focus handler check for that.
        /// </summary>
        private RegexTextBox? tempoTextBox;
        /// <summary>
        /// While false, the next lost-focus event of the text box neither hides the box nor commits
        /// it, and only sets this flag back to true. SetEditableTempo clears it when a focused box
        /// moves to another breakpoint, and the context menu clears it while it is open.
        /// </summary>
        private bool hideWhenLostFocus = true;

        /// <summary>
        /// Holds (tick, tempo value) pairs, not pixels, gathered during pencil and line drags and
        /// kept sorted by tick. In PrevDragPoint, an X of -1 means no pencil point has been taken
        /// yet.
        /// </summary>
        public List<System.Windows.Point> DragPoints { get; private set; } = new List<System.Windows.Point>();
        public System.Windows.Point PrevDragPoint { get; set; } = new System.Windows.Point(-1, -1);
        #endregion

        #region BreakPoint

        /// <summary>
        /// Returns the first breakpoint, in Bps order, whose IsHit accepts the view point; Bps is
        /// sorted by tick after InsertTempos. Returns null when there is no view model, no
        /// breakpoint or no hit.
        /// </summary>
        public TempoBreakPoint? FindTempoBreakPoint(System.Windows.Point pt)
        {
            if (DataContext is not TrackEditorViewModel vm || xTempo == null)
            {
                return null;
            }
            List<BreakPoint>? localBps = xTempo.Bps;
            if (localBps == null || localBps.Count == 0)
            {
                return null;
            }
            for (int i = 0; i < localBps.Count; ++i)
            {
                if (localBps[i] is TempoBreakPoint bp)
                {
                    if (bp.IsHit(vm, pt, TrackHeight))
                    {
                        return bp;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// The rectangle's horizontal extent is converted from view pixels to ticks without
        /// quantizing, while its vertical extent stays in pixels. Each breakpoint's IsHitInside
        /// then decides whether it belongs. The result is an empty list, not null, when nothing
        /// applies.
        /// </summary>
        public List<TempoBreakPoint> FindTempoBreakPoints(System.Windows.Rect rc)
        {
            List<TempoBreakPoint> ret = new List<TempoBreakPoint>();
            if (DataContext is not TrackEditorViewModel vm || xTempo == null) { return ret; }

            // The right edge must be converted before rc.X is overwritten, because Rect.Right is
            // derived from X and Width.
            double rightTick = vm.CalcViewPositionToTick(rc.Right, QuantizeStrategy.None).Value;
            rc.X = vm.CalcViewPositionToTick(rc.X, QuantizeStrategy.None).Value;
            rc.Width = rightTick - rc.X;

            List<BreakPoint>? localBps = xTempo.Bps;
            if (localBps == null) { return ret; }

            for (int i = 0; i < localBps.Count; ++i)
            {
                if (localBps[i] is TempoBreakPoint bp)
                {
                    if (bp.IsHitInside(vm, rc, TrackHeight))
                    {
                        ret.Add(bp);
                    }
                }
            }
            return ret;
        }

        public void PrepareDragTempo(TempoBreakPoint? targetTempo)
        {
            if (targetTempo == null) { return; }
            if (DataContext is not TrackEditorViewModel vm)
            {
                return;
            }
            MainViewModel mainVM = vm.MainVM;
        }
        #endregion

        /// <summary>
        /// Needs the DataContext, so it returns early without one. Otherwise it gives the canvases
        /// the view model's left margin, assigns frozen brushes, creates the tempo text box and
        /// song-position line on the guide canvas, and copies the WIVSMTempo range into both tempo
        /// controls.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (DataContext is not TrackEditorViewModel viewModel)
            {
                return;
            }

            xCanvasGrid.Margin = new Thickness(viewModel.ViewLeftMargin, 0, 0, 0);

            // ReadOnlyResource objects
            xTempo.BrushControl = this.GetFreezedBrush("Brush_Parameter_Normal");
            xTempo.BrushControlSelected = this.GetFreezedBrush("Brush_Parameter_Selected");
            xTempo.BrushGlobalTempoControl = this.GetFreezedBrush("Brush_GlobalTempoLine");

            xNomineeTempo.BrushControl = this.GetFreezedBrush("Brush_Parameter_Nominee");
            // The nominee pen uses the nominee brush at 1 px and is frozen when it can be, like
            // the resource brushes above.
            xNomineeTempo.PenControl = new Pen(xNomineeTempo.BrushControl, 1.0);
            if (xNomineeTempo.PenControl.CanFreeze) { xNomineeTempo.PenControl.Freeze(); }

            // Initialize textbox
            tempoTextBox = new RegexTextBox()
            {
                Background = new SolidColorBrush(Colors.White),
                Foreground = new SolidColorBrush(Colors.Black),
                FontSize = ParameterTextBox.fontSize,
                Visibility = Visibility.Hidden,
                GotFocusHandler = this.OnTextBoxGotFocus,
                LostKeyboardFocusHandler = this.OnTextBoxLostKeyboardFocus,
                UseCreateMenu = true,
            };
            xGuideCanvas.Children.Add(tempoTextBox);
            tempoTextBox.ContextMenuOpening += OnTempoContextMenuOpening;
            tempoTextBox.ContextMenuClosing += OnTempoContextMenuClosing;
            // The regex and maximum length only restrict typing. The committed number is still
            // parsed and clamped in OnTextBoxLostKeyboardFocus.
            tempoTextBox.Regex = new Regex(Design.Sequence.tempoTextRegexPattern);
            tempoTextBox.MaxLength = Design.Sequence.maxTempoTextLength;

            // Setup SongPosition Line
            pathSongPos.Data = new LineGeometry();
            pathSongPos.Style = FindResource("SongPositionStyle") as System.Windows.Style;
            pathSongPos.RenderTransform = songPosTranslate;
            pathSongPos.Name = "SongPos";
            xGuideCanvas.Children.Add(pathSongPos);

            // Seutp UITempo
            xTempo.Default = WIVSMTempo.DefaultValue;
            xTempo.Minimum = WIVSMTempo.MinValue;
            xTempo.Maximum = WIVSMTempo.MaxValue;
            xNomineeTempo.Default = WIVSMTempo.DefaultValue;
            xNomineeTempo.Minimum = WIVSMTempo.MinValue;
            xNomineeTempo.Maximum = WIVSMTempo.MaxValue;

            viewModel.UpdateViewEvent += UpdateView;
            // Initialization runs once. Unsubscribing keeps a later Loaded from adding the
            // textbox, the position line and the UpdateViewEvent handler a second time.
            // Attaches the behaviors of the edit mode already set, as the property callback only
            // runs when the mode changes.
            EditModePropertyChanged(new DependencyPropertyChangedEventArgs(EditModeProperty, EditMode, EditMode));
            this.Loaded -= OnLoaded;
        }

        /// <summary>
        /// Rebuilds the song-position segment so it spans the current TrackHeight after a resize.
        /// </summary>
        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            DrawSongPosition();
        }

        private void OnTextBoxGotFocus(object sender)
        {
            TextBox? subject = sender as TextBox;
            if (subject == null)
            {
                return;
            }
            // Dispatcher: 編集開始時にカーソル位置がずれていたため
            this.Dispatcher.InvokeAsync(() =>
            {
                Task.Delay(0);
                subject.SelectAll();
            });
        }

        /// <summary>
        /// Commits an inline edit. If the box was not cancelled and the text parses as an
        /// invariant-culture number, the number is multiplied by 100, rounded and clamped to the
        /// breakpoint's range. It is written to the tempo only when it differs from the current
        /// value. For example, "120.5" becomes 12050.
        /// </summary>
        private void OnTextBoxLostKeyboardFocus(object sender)
        {
            if (DataContext is not TrackEditorViewModel vm || vm?.VSMSequence is not WIVSMSequence sequence)
            {
                return;
            }
            TextBox? subject = sender as TextBox;
            if (subject == null)
            {
                return;
            }
            if (hideWhenLostFocus)
            {
                subject.Visibility = Visibility.Hidden;
                // A null text box fails this test, so nothing is committed, but the tooltip is
                // still hidden and focus still returned.
                if (tempoTextBox?.IsCancelled == false)
                {
                    // A target that is not a TempoBreakPoint with a tempo returns here, before the
                    // tooltip is hidden and focus returned.
                    if (tempoTextBox.Target is not TempoBreakPoint tempoBreakPoint || tempoBreakPoint.Tempo is not WIVSMTempo tempo)
                    {
                        return;
                    }
                    if (double.TryParse(tempoTextBox.Text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double value))
                    {
                        // The clamp runs on the double before the int cast, so a very large typed
                        // number cannot overflow the cast.
                        int tempoValue = (int)Math.Min(tempoBreakPoint.Maximum, Math.Max(tempoBreakPoint.Minimum, Math.Round(value * 100)));
                        if (tempoValue != tempoBreakPoint.Value)
                        {
                            // The using declaration disposes the Transaction when this block ends,
                            // after the assignment, so the value change happens inside it.
                            using var transaction = new Transaction(sequence);
                            tempo.Value = tempoValue;
                            // VSM 側の通知で Break Point の表示も更新
                        }
                    }
                }
                xToolTip.Visibility = Visibility.Hidden;
                // Moves keyboard focus back to the view once the box is hidden.
                Keyboard.Focus(this);
            }
            else
            {
                // A skipped event resets the flag, so only one lost-focus event is ignored.
                hideWhenLostFocus = true;
            }
        }

        /// <summary>
        /// Opens the inline editor for a breakpoint. The text is the value divided by 100 with up
        /// to two decimals (12050 gives "120.5"). The box is placed at the mouse plus the text-box
        /// offsets and kept inside the tempo viewer's viewport. With a null breakpoint, the method
        /// only clears keyboard focus if the box had it.
        /// </summary>
        public void SetEditableTempo(TempoBreakPoint bp, System.Windows.Point mousePoint)
        {
            if (DataContext is not TrackEditorViewModel)
            {
                return;
            }
            // The viewport used for clamping comes from the main window's tempo-track scroll
            // viewer; without it the method does nothing.
            if ((Application.Current?.MainWindow as MainWindow)?.xTrackEditorDiv?.xTempoTrackViewer is not ScrollViewerBase viewer)
            {
                return;
            }

            if (bp != null && tempoTextBox != null)
            {
                if (tempoTextBox.IsFocused)
                {
                    // 次ビートのテンポ入力でテキスト表示が出る時、現在のテキスト表示が残る場合を防止
                    hideWhenLostFocus = false;
                }
                tempoTextBox.Target = bp;
                tempoTextBox.Text = ((double)(bp.Value / 100.0f)).ToString("0.##", System.Globalization.CultureInfo.InvariantCulture);
                tempoTextBox.Width = ParameterTextBox.width;
                tempoTextBox.Height = ParameterTextBox.height;

                double marginLeft = mousePoint.X + ParameterTextBox.horizontalOffset;
                double marginTop = mousePoint.Y + ParameterTextBox.verticalOffset;
                Rect rect = viewer.ViewportRect();
                // The top is clamped first and the bottom second, so in a viewport shorter than
                // the box the box ends up aligned to the bottom edge.
                if (marginTop < rect.Top)
                {
                    marginTop = rect.Top;
                }
                if (rect.Bottom < marginTop + ParameterTextBox.height)
                {
                    marginTop = rect.Bottom - ParameterTextBox.height;
                }
                if (marginLeft < rect.Left)
                {
                    marginLeft = rect.Left;
                }
                // Overflow on the right moves the box to the other side of the cursor, mirroring
                // the horizontal offset, instead of pinning it to the edge.
                if (rect.Right < marginLeft + ParameterTextBox.width)
                {
                    marginLeft = mousePoint.X - ParameterTextBox.width - ParameterTextBox.horizontalOffset;
                }

                Canvas.SetTop(tempoTextBox, marginTop);
                Canvas.SetLeft(tempoTextBox, marginLeft);
                tempoTextBox.Visibility = Visibility.Visible;

                // Focus is requested through the dispatcher, so it happens after the queued work
                // that follows the visibility change.
                this.Dispatcher.BeginInvoke(() =>
                {
                    tempoTextBox.Focus();
                });

            }
            else if (tempoTextBox != null && tempoTextBox.IsFocused)
            {
                Keyboard.ClearFocus();
            }
        }

        /// <summary>
        /// Keeping the flag false while the menu is open means focus moving into the menu neither
        /// hides nor commits the box.
        /// </summary>
        private void OnTempoContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // コンテキストメニューが開いている間は、他のマウス操作をブロック
            hideWhenLostFocus = false;
        }

        private void OnTempoContextMenuClosing(object sender, ContextMenuEventArgs e)
        {
            // コンテキストメニューが閉じたときにのみ、マウス操作ブロックを解除
            hideWhenLostFocus = true;
        }

        /// <summary>
        /// Each case matches one exact value of typeFlags, and any other value returns without
        /// work. SequenceChanged and TempoSectionInfosChanged rebuild the breakpoints from the
        /// sequence. Zoom and height changes reposition the existing ones, and a scroll only
        /// repaints. The selection flags copy IsSelected, and model notifications either refresh
        /// the tempo-mode state or rebuild, depending on what changed.
        /// </summary>
        protected override void UpdateView(object sender,
            UpdateViewTypeFlag typeFlags,
            UpdateObserverNotifyEventArgs? observer = null,
            object? addition = null)
        {
            if (typeFlags == UpdateViewTypeFlag.Null) { return; }

            if (DataContext is not TrackEditorViewModel vm) { return; }

            switch (typeFlags)
            {
                default:
                    {
                        return;
                    }
                case UpdateViewTypeFlag.SequenceChanged:
                    {
                        UpdateTrackHeight(vm);
                        // The tempo-mode flags and global tempo are copied to xTempo before
                        // DrawBreakPointCanvas repaints it.
                        xTempo.IsVSTGlobalTempoEnabled = vm.IsVSTGlobalTempoEnabled;
                        xTempo.CanEditTempo = vm.CanEditTempo;
                        xTempo.IsVSTWithARA = MainViewModel.IsVSTWithARA;
                        xTempo.GlobalTempoValue = vm.GlobalTempoValue;
                        DrawBreakPointCanvas(vm);
                        break;
                    }
                case UpdateViewTypeFlag.HorizontalZoomed:
                    {
                        // A zoom changes WidthPerTick, so the song-position offset and each
                        // breakpoint's Canvas.Left are recomputed from their ticks.
                        MoveSongPosition();
                        RedrawBreakPointCanvas(vm);
                        break;
                    }
                case UpdateViewTypeFlag.Scrolled:
                    {
                        xTempo.InvalidateVisual();
                        break;
                    }
                case UpdateViewTypeFlag.TempoSectionInfosChanged:
                    {
                        DrawBreakPointCanvas(vm);
                        break;
                    }
                case UpdateViewTypeFlag.TempoTrackHeightChanged:
                    {
                        UpdateTrackHeight(vm);
                        // Stretches what is already drawn by the new height over the drawn height:
                        // 100 drawn and 200 now gives ScaleY 2. RedrawBreakPointCanvas then sets
                        // ScaleY back to 1 and records 200 as the drawn height. The positive check
                        // avoids dividing by zero when nothing was drawn yet.
                        if (0 < drawnActualHeight)
                        {
                            scaleTransformTrack.ScaleY = TrackHeight / drawnActualHeight;
                        }
                        RedrawBreakPointCanvas(vm);
                        break;
                    }
                case UpdateViewTypeFlag.ModelChanged:
                    {
                        if (observer != null)
                        {
                            // Sequence notifications only refresh the tempo-mode flags or the
                            // global tempo. Inserting, removing or changing the value or position
                            // of a tempo rebuilds every breakpoint.
                            if (observer.ObjectsType == typeof(WIVSMSequence))
                            {
                                switch (observer.NotifyType)
                                {
                                    default:
                                        return;
                                    case VSMNotifyType.DidUpdateTempoMode:
                                    case VSMNotifyType.DidUpdateARATempoEnabled:
                                        xTempo.IsVSTGlobalTempoEnabled = vm.IsVSTGlobalTempoEnabled;
                                        xTempo.CanEditTempo = vm.CanEditTempo;
                                        xTempo.IsVSTWithARA = MainViewModel.IsVSTWithARA;
                                        RedrawBreakPointCanvas(vm);
                                        break;
                                    case VSMNotifyType.DidUpdateGlobalTempo:
                                        xTempo.GlobalTempoValue = vm.GlobalTempoValue;
                                        RedrawBreakPointCanvas(vm);
                                        break;
                                }
                            }
                            else if (observer.ObjectsType == typeof(WIVSMTempo))
                            {
                                switch (observer.NotifyType)
                                {
                                    default:
                                        return;
                                    case VSMNotifyType.DidInsert:
                                    case VSMNotifyType.DidRemove:
                                    case VSMNotifyType.DidUpdateValue:
                                    case VSMNotifyType.DidUpdatePos:
                                        DrawBreakPointCanvas(vm);
                                        break;
                                }
                            }
                        }
                        break;
                    }
                // Selection changes only sync IsSelected on the existing breakpoints; nothing is
                // rebuilt.
                case UpdateViewTypeFlag.AllParameterSelectionChanged:
                case UpdateViewTypeFlag.TempoSelectionChanged:
                    {
                        RedrawSelectChangedBreakPoints();
                        break;
                    }
            }
        }

        /// <summary>
        /// A folded or missing sequence gives a height of 0 and clips the view to its bounds.
        /// Otherwise the sequence's HeightTempoTrack is used and clipping is off.
        /// </summary>
        private void UpdateTrackHeight(TrackEditorViewModel vm)
        {
            WIVSMSequence? sequence = vm?.VSMSequence;
            TrackHeight = sequence == null ? 0 : sequence.IsTempoTrackFolded ? 0 : sequence.HeightTempoTrack;
            ClipToBounds = sequence == null || sequence.IsTempoTrackFolded;
        }

        #region BreakPoint

        /// <summary>
        /// Full rebuild. It clears Bps, creates one breakpoint per tempo of the sequence and
        /// records TrackHeight as the drawn height. ScaleY is reset first because the new
        /// breakpoints are laid out at the real height. Only xTempo is repainted.
        /// </summary>
        private void DrawBreakPointCanvas(TrackEditorViewModel vm)
        {
            scaleTransformTrack.ScaleY = 1;
            if (vm?.VSMSequence == null) { return; }

            xTempo.Bps.Clear();
            xTempo.WidthPerTick = vm.WidthPerTick;
            xNomineeTempo.WidthPerTick = vm.WidthPerTick;

            InsertTempos(vm, vm.VSMSequence.Tempos);

            // Do last.
            drawnActualHeight = TrackHeight;
            xTempo.ViewHeight = drawnActualHeight;
            xNomineeTempo.ViewHeight = drawnActualHeight;

            xTempo.InvalidateVisual();
        }

        /// <summary>
        /// Repositions without rebuilding. The breakpoint objects are kept; their ViewHeight is
        /// updated and Canvas.Left is set to RelPosTick times WidthPerTick. For example, tick 960
        /// at 0.05 px per tick lands at 48 px. Both tempo controls are then repainted.
        /// </summary>
        private void RedrawBreakPointCanvas(TrackEditorViewModel vm)
        {
            scaleTransformTrack.ScaleY = 1;
            if (xTempo == null) { return; }
            List<BreakPoint>? localBps = xTempo.Bps;
            if (localBps == null) { return; }

            xTempo.WidthPerTick = vm.WidthPerTick;
            xNomineeTempo.WidthPerTick = vm.WidthPerTick;

            for (int i = 0; i < localBps.Count; ++i)
            {
                if (localBps[i] is TempoBreakPoint bp)
                {
                    bp.ViewHeight = TrackHeight;
                    Canvas.SetLeft(bp, bp.RelPosTick.Value * vm.WidthPerTick);
                    Canvas.SetTop(bp, 0);
                }
            }
            drawnActualHeight = TrackHeight;
            xTempo.ViewHeight = drawnActualHeight;
            xNomineeTempo.ViewHeight = drawnActualHeight;

            xTempo.InvalidateVisual();
            xNomineeTempo.InvalidateVisual();
        }

        /// <summary>
        /// Copies IsSelected from each breakpoint's tempo only where the two differ, then repaints
        /// once.
        /// </summary>
        private void RedrawSelectChangedBreakPoints()
        {
            if (xTempo?.Bps == null || xTempo.Bps.Count == 0) { return; }
            foreach (var item in xTempo.Bps.OfType<TempoBreakPoint>())
            {
                if (item.Tempo != null && item.IsSelected != item.Tempo.IsSelected)
                {
                    item.IsSelected = item.Tempo.IsSelected;
                }
            }
            xTempo.InvalidateVisual();
        }

        /// <summary>
        /// Appends one TempoBreakPoint per non-null tempo, then sorts Bps by tick; the hit tests
        /// scan Bps in that order. The caller clears Bps first. ViewHeight takes the larger of
        /// TrackHeight and the sequence's track height, so a folded track (TrackHeight 0) still
        /// gets full-height breakpoints.
        /// </summary>
        private void InsertTempos(TrackEditorViewModel vm, List<WIVSMTempo>? tempos)
        {
            if (vm is null ||
                vm.VSMSequence is not WIVSMSequence sequence ||
                tempos == null ||
                xTempo == null ||
                xTempo.Bps == null)
            {
                return;
            }

            for (int i = 0; i < tempos.Count; ++i)
            {
                WIVSMTempo? tempo = tempos[i];

                if (tempo != null)
                {
                    TempoBreakPoint tempoBP = new TempoBreakPoint
                    {
                        Tempo = tempo,
                        IsSelected = tempo.IsSelected,
                        RelPosTick = tempo.RelPosTick,
                        Value = tempo.Value,
                        Minimum = WIVSMTempo.MinValue,
                        Maximum = WIVSMTempo.MaxValue,
                        ViewHeight = TrackHeight < sequence.HeightTempoTrack ? vm.VSMSequence.HeightTempoTrack : TrackHeight,
                        SnapsToDevicePixels = false,
                    };
                    Canvas.SetLeft(tempoBP, tempoBP.RelPosTick.Value * vm.WidthPerTick);
                    Canvas.SetTop(tempoBP, 0);
                    xTempo.Bps.Add(tempoBP);
                }
            }
            // The comparator returns the tick difference cast to int, so breakpoints on the same
            // tick compare as equal.
            xTempo.Bps.Sort(
                delegate (BreakPoint a, BreakPoint b)
                { return (int)(a.RelPosTick.Value - b.RelPosTick.Value); });
        }
        #endregion

        #region EditMode
        /// <summary>
        /// Replaces the attached behaviors for the new mode, clearing the list first so that no
        /// behavior of the previous mode stays attached. Arrow and Scissors share the selection,
        /// move, double-click and song-position-jump behaviors, while Pencil and Line get insert
        /// behaviors. The nominee control is told which tool draws previews. Any other mode keeps
        /// the current behaviors and nominee type, though the cursor guide and tooltip are still
        /// hidden.
        /// </summary>
        private void EditModePropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            xMouseCursorGuide.Visibility = Visibility.Hidden;
            xToolTip.Visibility = Visibility.Hidden;
            EditMode editMode = (EditMode)args.NewValue;
            var behaviors = Interaction.GetBehaviors(this);

            switch (editMode)
            {
                case EditMode.Arrow:
                case EditMode.Scissors:
                    {
                        behaviors.Clear();
                        behaviors.Add(new TempoTrackViewArrowIdleBehavior());
                        behaviors.Add(new TempoTrackViewIsDoubleClickBehavior());
                        behaviors.Add(new TempoTrackViewArrowDragWaitBehavior());
                        behaviors.Add(new TempoTrackViewRectangleSelectBehavior());
                        behaviors.Add(new TempoTrackViewTempoMoveWaitBehavior());
                        behaviors.Add(new TempoTrackViewTempoMoveBehavior());
                        behaviors.Add(new TempoTrackViewSongPositionJumpBehavior());

                        xNomineeTempo.NomineeType = NomineeEditToolType.Other;

                        break;
                    }
                case EditMode.Pencil:
                    {
                        behaviors.Clear();
                        behaviors.Add(new TempoTrackViewPencilIdleBehavior());
                        behaviors.Add(new TempoTrackViewTempoInsertWaitBehavior());
                        behaviors.Add(new TempoTrackViewTempoInsertBehavior());
                        xNomineeTempo.NomineeType = NomineeEditToolType.Pencil;
                        break;
                    }
                case EditMode.Line:
                    {
                        behaviors.Clear();
                        behaviors.Add(new TempoTrackViewLineIdleBehavior());
                        behaviors.Add(new TempoTrackViewTempoLineInsertWaitBehavior());
                        behaviors.Add(new TempoTrackViewTempoLineInsertBehavior());
                        xNomineeTempo.NomineeType = NomineeEditToolType.Line;
                        break;
                    }
            }
        }
        #endregion EditMode

        private void SongPositionPropertyChanged()
        {
            MoveSongPosition();
        }

        /// <summary>
        /// Builds a segment from (0, 0) to (0, TrackHeight). The horizontal place comes from
        /// songPosTranslate, so moving the position never rebuilds this geometry.
        /// </summary>
        private void DrawSongPosition()
        {
            pathSongPos.Data = new LineGeometry
            {
                StartPoint = new System.Windows.Point(0, 0),
                EndPoint = new System.Windows.Point(0, TrackHeight),
            };
        }

        /// <summary>
        /// For example, tick 1920 at 0.05 px per tick puts the line at X = 96. The position is cast
        /// to int before scaling.
        /// </summary>
        private void MoveSongPosition()
        {
            if (DataContext is not TrackEditorViewModel viewModel)
            {
                return;
            }

            songPosTranslate.X = (int)SongPosition * viewModel.WidthPerTick;
        }

        #region Mouse

        /// <summary>
        /// Converts a view point to a (tick, value) pair. The tick is quantized to the nearest
        /// step, and a negative tick becomes zero. The height TrackHeight - 5 spans the full value
        /// range: pt.Y = TrackHeight - 2.5 gives Minimum and pt.Y = 2.5 gives Maximum. The value
        /// then goes through vm.RoundTempoValue and a clamp. Without a view model the result is
        /// tick -1 with value 0.
        /// </summary>
        public (VSMRelTick PosTick, int Value) ConvertViewPointToTempoValue(System.Windows.Point pt)
        {
            if (DataContext is not TrackEditorViewModel vm) { return (new VSMRelTick(-1), 0); }
            VSMRelTick posTick = (VSMRelTick)vm.CalcViewPositionToTick(pt.X, QuantizeStrategy.Nearest).Value;
            if (posTick < 0)
            {
                posTick = VSMRelTick.Zero;
            }

            int minValue = WIVSMTempo.MinValue; // メソッド実行時に依存しないように現在値を取得
            int maxValue = WIVSMTempo.MaxValue;

            double viewHeight = TrackHeight - 5; // 0 ~ 195 => 200(=6(110.00) * 32 + 5(111.00))
            double unitValue = (maxValue - minValue) / viewHeight;
            // Midpoints round away from zero, so a half step always goes to the larger value.
            int value = (int)Math.Round((TrackHeight - pt.Y - tempoBreakPointRadius) * unitValue + minValue, MidpointRounding.AwayFromZero);

            value = vm.RoundTempoValue(value);
            // The clamp comes after RoundTempoValue, so the result stays inside the range whatever
            // that rounding returns.
            value = Math.Max(minValue, Math.Min(maxValue, value));

            return (posTick, value);
        }

        /// <summary>
        /// Removes tempos whose tick lies in [start, end], both ends included. With isAllDelete
        /// every such tempo goes; otherwise only unselected ones are removed and selected ones
        /// stay. Indices are walked from the last tempo down to 0, so a removal only affects
        /// indices already visited. The method returns false at the first failed removal, leaving
        /// earlier removals in place, and also returns false when there is no sequence.
        /// </summary>
        public bool RemoveTempo(VSMRelTick start, VSMRelTick end, bool isAllDelete)
        {
            if ((DataContext as TrackEditorViewModel)?.VSMSequence is not WIVSMSequence sequence)
            {
                return false;
            }

            for (ulong i = sequence.NumTempos; 0 < i; --i)
            {
                WIVSMTempo? tempo = sequence.GetTempo(i - 1);
                if (tempo != null && start <= tempo.RelPosTick && tempo.RelPosTick <= end)
                {
                    if (isAllDelete)
                    {
                        if (!sequence.RemoveTempo(tempo))
                        {
                            return false;
                        }
                    }
                    else if (!tempo.IsSelected && !sequence.RemoveTempo(tempo))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        #endregion

        #region Nominee

        /// <summary>
        /// Updates the pencil preview. The point becomes a (tick, value) pair, and stored points
        /// between the previous and the current tick are removed before the new point is added.
        /// Sweeping back over a region therefore overwrites it: with the previous point at tick 480
        /// and the new one at 960, stored points at 720 and 960 go and (960, value) is added. The
        /// list is then sorted and the nominees rebuilt.
        /// </summary>
        public void UpdateDragPencilNominee(System.Windows.Point ptInsert)
        {
            if (DataContext is not TrackEditorViewModel vm)
            {
                return;
            }
            (VSMRelTick posTick, int value) = ConvertViewPointToTempoValue(ptInsert);
            ptInsert.X = posTick.Value;
            ptInsert.Y = value;

            // An X of -1 means this is the first point of the drag, so there is nothing to remove.
            if (PrevDragPoint.X != -1)
            {
                if (PrevDragPoint.Y != -1 && DragPoints.Count != 0)
                {
                    // Iterating downward lets RemoveAt drop items without skipping the next one.
                    for (int i = DragPoints.Count - 1; 0 <= i; --i)
                    {
                        if (PrevDragPoint.X < ptInsert.X)
                        {
                            if (PrevDragPoint.X < DragPoints[i].X
                                && DragPoints[i].X <= ptInsert.X)
                            {
                                DragPoints.RemoveAt(i);  // PrevDragPoint < DragPoints[i] <= ptInsert の点を削除
                            }
                        }
                        else if (ptInsert.X < PrevDragPoint.X)
                        {
                            if (ptInsert.X <= DragPoints[i].X
                                && DragPoints[i].X < PrevDragPoint.X)
                            {
                                DragPoints.RemoveAt(i);  // ptInsert <= DragPoints[i] < PrevDragPoint の点を削除
                            }
                        }
                        else if (PrevDragPoint.X == ptInsert.X)
                        {
                            if (ptInsert.X == DragPoints[i].X)
                            {
                                DragPoints.RemoveAt(i);  // ptInsert と一致する点を削除
                            }
                        }
                    }
                }
            }

            // DragPoints に追加
            DragPoints.Add(ptInsert);

            // ソート
            DragPoints.Sort(
                delegate (System.Windows.Point a, System.Windows.Point b)
                { return (int)(a.X - b.X); });

            PrevDragPoint = ptInsert;

            // ノミニー追加
            ClearNominees();
            NomineeTempoBreakPoint? prevBp = null;
            foreach (System.Windows.Point pt in DragPoints)
            {
                var bp = new NomineeTempoBreakPoint
                {
                    RelPosTick = (VSMRelTick)(long)pt.X,
                    Value = (int)pt.Y,
                    Minimum = WIVSMTempo.MinValue,
                    Maximum = WIVSMTempo.MaxValue,
                    ViewHeight = TrackHeight,
                };
                // A run of points with equal values adds only its first point, so the preview
                // keeps a point only where the value changes.
                if (prevBp == null)
                {
                    xNomineeTempo.Bps.Add(bp);
                }
                else if (prevBp.Value != bp.Value)
                {
                    xNomineeTempo.Bps.Add(bp);
                }
                prevBp = bp;
            }
            xNomineeTempo.InvalidateVisual();
        }

        /// <summary>
        /// Updates the line-tool preview. Both ends are converted to (tick, value), and DragPoints
        /// is replaced by start and end, sorted by tick. When both fall on the same tick only the
        /// start is kept. Unlike the pencil preview, no equal-value points are filtered out.
        /// </summary>
        public void UpdateDragLineNominee(System.Windows.Point startPoint, System.Windows.Point endPoint)
        {
            if (DataContext is not TrackEditorViewModel vm)
            {
                return;
            }

            // Data
            (VSMRelTick posTickStart, int valueStart) = ConvertViewPointToTempoValue(startPoint);
            startPoint.X = posTickStart.Value;
            startPoint.Y = valueStart;
            (VSMRelTick posTickEnd, int valueEnd) = ConvertViewPointToTempoValue(endPoint);
            endPoint.X = posTickEnd.Value;
            endPoint.Y = valueEnd;

            DragPoints.Clear();

            // DragPoints に追加
            DragPoints.Add(startPoint);
            if (startPoint.X != endPoint.X)
            {
                DragPoints.Add(endPoint);

                // ソート
                DragPoints.Sort(
                    delegate (System.Windows.Point a, System.Windows.Point b)
                    { return (int)(a.X - b.X); });
            }

            // 矩形リドロー
            ClearNominees();
            foreach (System.Windows.Point pt in DragPoints)
            {
                var bp = new NomineeTempoBreakPoint
                {
                    RelPosTick = (VSMRelTick)(long)pt.X,
                    Value = (int)pt.Y,
                    Minimum = WIVSMTempo.MinValue,
                    Maximum = WIVSMTempo.MaxValue,
                    ViewHeight = TrackHeight,
                };
                xNomineeTempo.Bps.Add(bp);
            }
            xNomineeTempo.InvalidateVisual();
        }

        /// <summary>
        /// Shows the value under a free cursor as value / 100 with no decimals, so 12080 shows
        /// "121". The label starts at the tooltip offsets and is clamped to the viewport, top first
        /// then bottom, so the bottom wins. On right overflow it moves left of the cursor without
        /// the offset. Its size comes from ActualWidth and ActualHeight of the last layout.
        /// </summary>
        public void UpdateMouseCursorGuide(System.Windows.Point pt)
        {
            (VSMRelTick PosTick, int Value) = ConvertViewPointToTempoValue(pt);
            var roundedPt = new System.Windows.Point(PosTick.Value, Value);
            xMouseCursorGuide.Content = $"{(double)(roundedPt.Y / 100):F0}"; // X.00＝段となるような四捨五入
            Thickness thickness = new Thickness(
                pt.X + ToolTipHorizontalOffset, pt.Y + ToolTipVerticalOffset,
                0,
                0);
            // Right and Bottom hold the label's far edges here, in the same coordinates as the
            // viewport rect used for clamping.
            thickness.Bottom = thickness.Top + xMouseCursorGuide.ActualHeight;
            thickness.Right = thickness.Left + xMouseCursorGuide.ActualWidth;

            if ((Application.Current?.MainWindow as MainWindow)?.xTrackEditorDiv?.xTempoTrackViewer is not ScrollViewerBase viewer)
            {
                return;
            }
            Rect rect = viewer.ViewportRect();

            if (thickness.Top < rect.Top)
            {
                thickness.Top = rect.Top;
                thickness.Bottom = thickness.Top + xMouseCursorGuide.ActualHeight;
            }
            if (rect.Bottom < thickness.Bottom)
            {
                thickness.Bottom = rect.Bottom;
                thickness.Top = thickness.Bottom - xMouseCursorGuide.ActualHeight;
            }
            if (thickness.Left < rect.Left)
            {
                thickness.Left = rect.Left;
            }
            if (rect.Right < thickness.Right)
            {
                thickness.Left = pt.X - xMouseCursorGuide.ActualWidth;
            }

            xMouseCursorGuide.Margin = thickness;
            xMouseCursorGuide.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Shows the value of a nominee during a drag. The value is rounded by RoundTempoValue and
        /// then divided by 100 in integers, so 12080 shows "120". On right overflow the label moves
        /// left of the cursor by its width plus the offset.
        /// </summary>
        public void UpdateMouseCursorGuide(System.Windows.Point pt, NomineeTempoBreakPoint? nomineeBp)
        {
            if (nomineeBp == null || DataContext is not TrackEditorViewModel vm)
            {
                return;
            }
            int roundedValue = vm.RoundTempoValue(nomineeBp.Value);
            xMouseCursorGuide.Content = (roundedValue / 100).ToString(System.Globalization.CultureInfo.InvariantCulture);
            Thickness thickness = new Thickness(
                pt.X + ToolTipHorizontalOffset, pt.Y + ToolTipVerticalOffset,
                0,
                0);
            thickness.Bottom = thickness.Top + xMouseCursorGuide.ActualHeight;
            thickness.Right = thickness.Left + xMouseCursorGuide.ActualWidth;

            if ((Application.Current?.MainWindow as MainWindow)?.xTrackEditorDiv?.xTempoTrackViewer is not ScrollViewerBase viewer)
            {
                return;
            }
            Rect rect = viewer.ViewportRect();

            if (thickness.Top < rect.Top)
            {
                thickness.Top = rect.Top;
                thickness.Bottom = thickness.Top + xMouseCursorGuide.ActualHeight;
            }
            if (rect.Bottom < thickness.Bottom)
            {
                thickness.Bottom = rect.Bottom;
                thickness.Top = thickness.Bottom - xMouseCursorGuide.ActualHeight;
            }
            if (thickness.Left < rect.Left)
            {
                thickness.Left = rect.Left;
            }
            if (rect.Right < thickness.Right)
            {
                thickness.Left = pt.X - ToolTipHorizontalOffset - xMouseCursorGuide.ActualWidth;
            }

            xMouseCursorGuide.Margin = thickness;
            xMouseCursorGuide.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Shows a breakpoint's value with up to two decimals: 12050 gives "120.5" and 12000 gives
        /// "120". The label is clamped to the viewport like the cursor guide.
        /// </summary>
        public void UpdateToolTip(TempoBreakPoint bp, System.Windows.Point ptCursor)
        {
            if (bp == null) { return; }
            xToolTip.Content = (bp.Value / 100.0).ToString("#.##", System.Globalization.CultureInfo.InvariantCulture);
            Thickness thickness = new Thickness(
                ptCursor.X + ToolTipHorizontalOffset, ptCursor.Y + ToolTipVerticalOffset,
                0,
                0);
            thickness.Bottom = thickness.Top + xToolTip.ActualHeight;
            thickness.Right = thickness.Left + xToolTip.ActualWidth;

            if ((Application.Current?.MainWindow as MainWindow)?.xTrackEditorDiv?.xTempoTrackViewer is not ScrollViewerBase viewer)
            {
                return;
            }
            Rect rect = viewer.ViewportRect();

            if (thickness.Top < rect.Top)
            {
                thickness.Top = rect.Top;
                thickness.Bottom = thickness.Top + xToolTip.ActualHeight;
            }
            if (rect.Bottom < thickness.Bottom)
            {
                thickness.Bottom = rect.Bottom;
                thickness.Top = thickness.Bottom - xToolTip.ActualHeight;
            }
            if (thickness.Left < rect.Left)
            {
                thickness.Left = rect.Left;
            }
            if (rect.Right < thickness.Right)
            {
                thickness.Left = ptCursor.X - ToolTipHorizontalOffset - xToolTip.ActualWidth;
            }

            xToolTip.Margin = thickness;
            xToolTip.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Builds the move preview from the selected tempos. Nominees record their original tick
        /// and value, so UpdateMoveNominee can reapply offsets from them. targetNomineeTempo is set
        /// to the nominee made for targetTempo and is left unchanged when that tempo is not among
        /// them.
        /// </summary>
        public void CreateMoveNominee(TempoBreakPoint? targetTempo, ref NomineeTempoBreakPoint? targetNomineeTempo)
        {
            if (DataContext is not TrackEditorViewModel vm || vm.VSMSequence is not WIVSMSequence sequence || (Application.Current?.MainWindow as MainWindow)?.xTrackEditorDiv?.xTempoTrackViewer is not ScrollViewerBase viewer)
            {
                return;
            }

            // The window reaches one viewport width beyond each side of the view. At offset 1000
            // px with width 800, it covers pixels 200 to 2600, converted to ticks and rounded
            // down.
            VSMAbsTick startTick = vm.CalcViewPositionToTick(viewer.HorizontalOffset - viewer.ViewportWidth, QuantizeStrategy.Down);
            VSMAbsTick endTick = vm.CalcViewPositionToTick(viewer.HorizontalOffset + (viewer.ViewportWidth * 2.0), QuantizeStrategy.Down);

            double height = TrackHeight;

            TempoBreakPoint? tempoBp = targetTempo;

            if (tempoBp?.Tempo == null) { return; }

            PrepareDragTempo(tempoBp);

            bool isFirstSelected = true;

            bool isTempoAtEndTickEx = false;
            WIVSMTempo? prevTempo = null;
            NomineeTempoBreakPoint? tempoBpAtEndTickEx = null;
            // Move previews are painted with this brush instead of the one set in OnLoaded.
            Brush brush = this.GetFreezedBrush("BrushFF65A8DF");
            xNomineeTempo.BrushControl = brush;

            int minValue = WIVSMTempo.MinValue; // メソッド終了時に依存しないように現在値を取得
            int maxValue = WIVSMTempo.MaxValue;
            for (ulong i = 0; i < sequence.NumTempos; ++i)
            {
                WIVSMTempo? tempo = sequence.GetTempo(i);
                if (tempo != null)
                {
                    if (tempo.RelPosTick.Value < startTick.Value)
                    {
                        // 表示範囲外のテンポは描画リストに追加しないが、その Tick のテンポが保存されているテンポかどうかは辿っておく
                        prevTempo = tempo;
                        continue;
                    }
                    else if (endTick.Value < tempo.RelPosTick.Value)
                    {
                        // The first tempo past the window ends the scan; if it is unselected, no
                        // trailing nominee is made.
                        if (!tempo.IsSelected) { break; }
                        tempoBpAtEndTickEx = new NomineeTempoBreakPoint
                        {
                            Tempo = tempo,
                            RelPosTick = tempo.RelPosTick,
                            OriginalRelPosTick = tempo.RelPosTick,
                            Value = tempo.Value,
                            OriginalValue = tempo.Value,
                            Minimum = minValue,
                            Maximum = maxValue,
                            ViewHeight = height,
                        };
                        isTempoAtEndTickEx = true;
                        // The trailing nominee is added after the loop in either case; this only
                        // checks whether it is the drag target.
                        if (!tempoBp.Tempo.Equals(tempo)) { break; }
                        targetNomineeTempo = tempoBpAtEndTickEx;
                        break;
                    }

                    if (tempo.IsSelected)
                    {
                        if (isFirstSelected)
                        {
                            isFirstSelected = false;

                            ulong selectedTempoCount = sequence.NumSelectedTempo;
                            // The last tempo before the window is added only when it is selected
                            // and other tempos are selected too. The segment entering from the
                            // left then moves with the rest, for example a selected tempo at tick
                            // 100 left of a window starting at tick 2000.
                            if (prevTempo != null && prevTempo.IsSelected && 1 < selectedTempoCount)
                            {
                                var bp = new NomineeTempoBreakPoint
                                {
                                    Tempo = prevTempo,
                                    RelPosTick = prevTempo.RelPosTick,
                                    OriginalRelPosTick = prevTempo.RelPosTick,
                                    Value = prevTempo.Value,
                                    OriginalValue = prevTempo.Value,
                                    Minimum = minValue,
                                    Maximum = maxValue,
                                    ViewHeight = height,
                                };
                                xNomineeTempo.Bps.Add(bp);
                            }
                        }

                        var tempoBp2 = new NomineeTempoBreakPoint
                        {
                            Tempo = tempo,
                            RelPosTick = tempo.RelPosTick,
                            OriginalRelPosTick = tempo.RelPosTick,
                            Value = tempo.Value,
                            OriginalValue = tempo.Value,
                            Minimum = minValue,
                            Maximum = maxValue,
                            ViewHeight = height,
                        };
                        xNomineeTempo.Bps.Add(tempoBp2);
                        // Holding the latest in-window nominee here is overwritten if a selected
                        // tempo past the window is found. Only that later one is added after the
                        // loop, guarded by isTempoAtEndTickEx, so in-window nominees are never
                        // added twice.
                        tempoBpAtEndTickEx = tempoBp2;
                        if (tempoBp.Tempo.Equals(tempo))
                        {
                            targetNomineeTempo = tempoBp2;
                        }
                    }
                }
            }

            if (isTempoAtEndTickEx && tempoBpAtEndTickEx != null)
            {
                xNomineeTempo.Bps.Add(tempoBpAtEndTickEx);
            }
        }

        /// <summary>
        /// Called before every preview rebuild, so the nominee control holds only the current
        /// preview.
        /// </summary>
        public void ClearNominees()
        {
            xNomineeTempo.Bps.Clear();
            xNomineeTempo.InvalidateVisual();
        }

        /// <summary>
        /// Moves the preview by the drag distance. Each nominee becomes its original tick plus the
        /// horizontal offset and its original value plus the vertical offset, clamped to the tempo
        /// range. Both offsets are returned through the ref parameters.
        /// </summary>
        public void UpdateMoveNominee(System.Windows.Point pt, System.Windows.Point ptStart, TempoBreakPoint? bp, ref VSMRelTick horizontalOffset, ref int verticalOffset)
        {
            if (DataContext is not TrackEditorViewModel vm || vm.MainVM is not MainViewModel mainVM || vm.VSMSequence is not WIVSMSequence sequence || bp == null || bp.Tempo == null)
            {
                return;
            }

            VSMAbsTick originalTick = (VSMAbsTick)bp.Tempo.RelPosTick.Value;

            VSMAbsTick tick = vm.CalcViewPositionToTick(pt.X, QuantizeStrategy.None);
            tick = tick.Normalized;
            VSMAbsTick absTickOffset;

            // Warp in Move Note or Move Parameter
            if (mainVM.Quantize != QuantizeTypeEnum.Off)
            {
                QuantizeTypeEnum quantizeType = mainVM.Quantize;

                VSMAbsTick quantizedTick = sequence.GetQuantizedTick(tick, QuantizeStrategy.Nearest, quantizeType); // 現在 Tick の直近の Quantize Tick
                VSMAbsTick quantizedTickOfOriginalTick = sequence.GetQuantizedTick(originalTick, QuantizeStrategy.Down, quantizeType); // 元の直前の Quantize Tick
                VSMRelTick tickDiffOriginalTickFromQuantized = originalTick - quantizedTickOfOriginalTick; //  元の直前の Quantize Tick からの差
                VSMAbsTick quantizedTickOffset = sequence.GetQuantizedTick(tick, QuantizeStrategy.Down, quantizeType) + tickDiffOriginalTickFromQuantized; // 現在 Tick の直前の Quantize Tick から、元の直前の Quantize Tick からの差でオフセット
                // Example with a 480-tick grid: an original at tick 500 lies 20 ticks past its
                // grid line. With the cursor at tick 1000, the candidates are the nearest grid
                // tick 960 and 960 + 20 = 980. tick.Nearest picks between them, so the original's
                // offset from the grid can be kept.
                absTickOffset = tick.Nearest(quantizedTick, quantizedTickOffset);
            }
            else
            {
                absTickOffset = tick;
            }

            int minValue = WIVSMTempo.MinValue; // メソッド終了時に依存しないように現在値を取得
            int maxValue = WIVSMTempo.MaxValue;
            // Only the difference is used: newValue - originalValue = (int)(ptStart.Y /
            // TrackHeight * R) - (int)(pt.Y / TrackHeight * R), where R = max - min. Dragging
            // upward therefore gives a positive offset. With a height of 200, moving from y 150 to
            // 50 gives (int)(0.75R) - (int)(0.25R).
            int originalValue = (maxValue - minValue) - (int)(ptStart.Y / TrackHeight * (maxValue - minValue)) - maxValue; // y軸が上下反転のため、maxValue でオフセット
            int newValue = (maxValue - minValue) - (int)(pt.Y / TrackHeight * (maxValue - minValue)) - maxValue;

            VSMRelTick horizontalOffset2 = absTickOffset - originalTick;
            int verticalOffset2 = newValue - originalValue;

            // 最左はみ出し処理
            if (sequence.HeadSelectedTempo?.RelPosTick + horizontalOffset2 < 0)
            {
                horizontalOffset2 -= sequence.HeadSelectedTempo.RelPosTick + horizontalOffset2;
            }

            // With both offsets zero the nominees stay as they are. Values are clamped one by one,
            // so a group dragged past a limit flattens against it.
            if (horizontalOffset2 != 0 || verticalOffset2 != 0)
            {
                for (int i = 0; i < xNomineeTempo.Bps.Count; i++)
                {
                    NomineeTempoBreakPoint? tempoBP = xNomineeTempo.Bps[i];
                    if (tempoBP != null)
                    {
                        tempoBP.RelPosTick = tempoBP.OriginalRelPosTick + horizontalOffset2;
                        tempoBP.Value = tempoBP.OriginalValue + verticalOffset2;
                        tempoBP.Value = Math.Max(minValue, Math.Min(maxValue, tempoBP.Value));
                    }
                }
            }

            // The ref outputs are written even when unchanged, so the caller always holds the
            // offsets of the latest call.
            horizontalOffset = horizontalOffset2;
            verticalOffset = verticalOffset2;

            xNomineeTempo.InvalidateVisual();
        }

        /// <summary>
        /// Shows a zero-size selection overlay at the press point, which UpdateRectangleSelection
        /// then stretches.
        /// </summary>
        public void BeginRectangleSelection(System.Windows.Point pt)
        {
            tmpThickness.Left = pt.X;
            tmpThickness.Top = pt.Y;
            tmpThickness.Right = 0;
            tmpThickness.Bottom = 0;
            xDragRectangle.Margin = tmpThickness;
            xDragRectangle.Width = 0;
            xDragRectangle.Height = 0;
            xDragRectangle.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Works only while the overlay is visible, that is between BeginRectangleSelection and
        /// EndRectangleSelection. Left and Top become the smaller coordinates of the two points,
        /// and Width and Height their absolute differences, with one branch per drag direction. For
        /// example, a start at (100, 50) with the cursor at (40, 80) gives left 40, top 50, width
        /// 60 and height 30.
        /// </summary>
        public void UpdateRectangleSelection(System.Windows.Point pt, System.Windows.Point ptStart)
        {
            if (xDragRectangle.Visibility == Visibility.Visible)
            {
                if (0 <= pt.X - ptStart.X && 0 <= pt.Y - ptStart.Y)
                {
                    tmpThickness.Left = ptStart.X;
                    tmpThickness.Top = ptStart.Y;
                    tmpThickness.Right = 0;
                    tmpThickness.Bottom = 0;
                    xDragRectangle.Margin = tmpThickness;
                    xDragRectangle.Width = pt.X - ptStart.X;
                    xDragRectangle.Height = pt.Y - ptStart.Y;
                }
                else if (pt.X - ptStart.X < 0 && 0 <= pt.Y - ptStart.Y)
                {
                    tmpThickness.Left = pt.X;
                    tmpThickness.Top = ptStart.Y;
                    tmpThickness.Right = 0;
                    tmpThickness.Bottom = 0;
                    xDragRectangle.Margin = tmpThickness;
                    xDragRectangle.Width = ptStart.X - pt.X;
                    xDragRectangle.Height = pt.Y - ptStart.Y;
                }
                else if (0 <= pt.X - ptStart.X && pt.Y - ptStart.Y < 0)
                {
                    tmpThickness.Left = ptStart.X;
                    tmpThickness.Top = pt.Y;
                    tmpThickness.Right = 0;
                    tmpThickness.Bottom = 0;
                    xDragRectangle.Margin = tmpThickness;
                    xDragRectangle.Width = pt.X - ptStart.X;
                    xDragRectangle.Height = ptStart.Y - pt.Y;
                }
                else
                {
                    tmpThickness.Left = pt.X;
                    tmpThickness.Top = pt.Y;
                    tmpThickness.Right = 0;
                    tmpThickness.Bottom = 0;
                    xDragRectangle.Margin = tmpThickness;
                    xDragRectangle.Width = Math.Abs(ptStart.X - pt.X);
                    xDragRectangle.Height = Math.Abs(ptStart.Y - pt.Y);
                }
            }
        }

        /// <summary>
        /// Hides the overlay and sets its size to zero, so the next BeginRectangleSelection starts
        /// empty.
        /// </summary>
        public void EndRectangleSelection()
        {
            xDragRectangle.Width = 0;
            xDragRectangle.Height = 0;
            xDragRectangle.Visibility = Visibility.Hidden;
        }

        #endregion
    }
}
