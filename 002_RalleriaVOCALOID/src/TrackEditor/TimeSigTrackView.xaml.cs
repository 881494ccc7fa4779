/*
 * Draws a strip of time signature markers along the track editor timeline and handles their inline
 * editing, drag preview and rubber-band selection. Markers are rebuilt from the view model's
 * sequence: each bar's start tick is multiplied by WidthPerTick to get its left edge. A single
 * ScaleTransform shared by the guide and marker canvases follows the horizontal zoom. UpdateView
 * redraws whichever parts a view update flag touches, while mouse interaction is handled by
 * behaviors swapped per EditMode. OnLoaded must run first, as it creates the pen, brushes, song
 * position line and edit text box and subscribes to UpdateViewEvent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Data;
using Microsoft.Xaml.Behaviors;

using Ralleria.VOCALOID;
using Ralleria.VOCALOID.VSM;


namespace Ralleria.VOCALOID.TrackEditor
{
    /// <summary>
    /// Interaction logic for TimeSigTrackView.xaml
    /// </summary>
    public partial class TimeSigTrackView : TrackViewBase
    {
        /// <summary>
        /// Reused for the drag rectangle's Margin; Right and Bottom stay zero, so only Left and Top
        /// place the rectangle and Width and Height size it.
        /// </summary>
        private Thickness tmpThickness;
        /// <summary>
        /// Height used while the track is unfolded; a folded track gets height 0 instead.
        /// </summary>
        private const double timeSigTrackHeight = 20;
        private const double fontSize = 10;

        private double TrackHeight
        {
            get
            {
                // A missing view model or sequence counts as folded through "?? true", giving 0.
                // Otherwise the result is 20. Markers, the edit text box and the song position
                // line all take this height.
                return ((this.DataContext as TrackEditorViewModel)?.VSMSequence?.IsTimeSigTrackFolded ?? true) ? 0 : timeSigTrackHeight;
            }
        }

        /// <summary>
        /// Stays null until OnLoaded creates it, so SetEditableTimeSig checks for null before using
        /// it.
        /// </summary>
        TimeSigTextBox timeSigTextBox = null;
        /// <summary>
        /// Cleared while the text box's context menu is open, or when an already focused box is
        /// moved to another time signature. The next loss of keyboard focus then leaves the box
        /// visible and sets the flag back to true, so it is skipped only once.
        /// </summary>
        private bool hideWhenLostFocus = true;

        /// <summary>
        /// Resolved from resources and frozen in OnLoaded; markers built before that would get null
        /// pens and brushes.
        /// </summary>
        private Pen timeSigEdgeLinePen;
        private Brush timeSigNormalBackgroundBrush;
        private Brush timeSigSelectedBackgroundBrush;
        private Brush timeSigForegroundBrush;

        public double ViewCanvasHorizontalZoom
        {
            get { return (double)GetValue(ViewCanvasHorizontalZoomProperty); }
            set { SetValue(ViewCanvasHorizontalZoomProperty, value); }
        }

        /// <summary>
        /// Shares the editor's zoom property. The callback writes the new zoom into ScaleX of the
        /// transform used by both canvases, with a default of 1.
        /// </summary>
        public static readonly DependencyProperty ViewCanvasHorizontalZoomProperty =
            TrackEditorViewModel.ViewCanvasHorizontalZoomProperty.AddOwner(typeof(TimeSigTrackView), new PropertyMetadata(
                1d, (d, e) =>
                {
                    if (d is TimeSigTrackView view)
                    {
                        view.scaleTransform.ScaleX = (double)e.NewValue;
                    }
                }
                ));

        public EditMode EditMode
        {
            get { return (EditMode)GetValue(EditModeProperty); }
            set { SetValue(EditModeProperty, value); }
        }

        /// <summary>
        /// Shares the track view's edit mode. Each change swaps the installed behavior set through
        /// EditModePropertyChanged.
        /// </summary>
        public static readonly DependencyProperty EditModeProperty =
            TrackView.EditModeProperty.AddOwner(typeof(TimeSigTrackView), new PropertyMetadata(
                EditMode.Arrow, (d, e) => (d as TimeSigTrackView)?.EditModePropertyChanged(e)));

        public VSMAbsTick SongPosition
        {
            get { return (VSMAbsTick)GetValue(SongPositionProperty); }
            set { SetValue(SongPositionProperty, value); }
        }

        /// <summary>
        /// Defaults to tick -1. Each change only moves the song position line sideways.
        /// </summary>
        public static readonly DependencyProperty SongPositionProperty =
            MainViewModel.SongPositionProperty.AddOwner(typeof(TimeSigTrackView), new PropertyMetadata(
                (VSMAbsTick)(-1L),
                (d, e) =>
                {
                    (d as TimeSigTrackView)?.SongPositionPropertyChanged();
                }
            ));

        public TimeSigTrackView()
        {
            InitializeComponent();

            // Both canvases get the same transform instance, so a single ScaleX change stretches
            // them together.
            xGuideCanvas.RenderTransform = scaleTransform;
            xTimeSigCanvas.RenderTransform = scaleTransform;

            // Source is this view rather than the DataContext, so the context menu's placement
            // rectangle follows this view's ContextMenuPlacementRectangle property.
            var binding = new Binding("ContextMenuPlacementRectangle") { Source = this, Mode = BindingMode.OneWay };
            BindingOperations.SetBinding(xContextMenu, ContextMenu.PlacementRectangleProperty, binding);

            // Brushes, the pen and the view model are only reachable once the view is loaded, so
            // the rest of the setup waits for Loaded.
            this.Loaded += OnLoaded;
        }

        private readonly ScaleTransform scaleTransform = new ScaleTransform(1, 1);

        public int PointToBar(Point pt)
        {
            // Divides X by WidthPerTick, truncates toward zero, clamps into 0..SongEndTick and
            // asks the sequence which bar holds that tick. For example, X 250 with WidthPerTick
            // 0.5 gives tick 500, clamped to 400 if the song ends there. Negative X clamps to tick
            // 0. Without a sequence the result is 0.
            TrackEditorViewModel vm = this.DataContext as TrackEditorViewModel;
            if (vm?.VSMSequence is null)
            {
                return 0;
            }

            VSMAbsTick tick = (VSMAbsTick)(long)(pt.X / vm.WidthPerTick);
            tick = VSMAbsTick.Max(VSMAbsTick.Zero, VSMAbsTick.Min(vm.SongEndTick, tick));
            return vm.VSMSequence.GetMostRecentBarFromTick(tick);
        }

        public UITimeSig FindUITimeSig(Point pt)
        {
            // Point hit test on the marker canvas. WPF reports hits from the top of the z-order
            // down and the callback stops at the first UITimeSig, so overlapping markers resolve
            // to the one added last. Returns null when nothing is hit.
            UITimeSig timesigHit = null;

            void HitResultClosure(HitTestResult r)
            {
                timesigHit = r.VisualHit as UITimeSig;
            }

            HitTestResultBehavior HitTestResultClosure(HitTestResult r)
            {
                HitResultClosure(r);
                if (timesigHit is not null)
                {
                    return HitTestResultBehavior.Stop;
                }
                return HitTestResultBehavior.Continue;
            }

            HitTestFilterBehavior HitTestFilterClosure(DependencyObject o)
            {
                // The exact type is compared, so subclasses do not match. Canvases are crossed
                // without being reported. A UITimeSig is reported itself but its inner visuals are
                // not, so VisualHit is the marker. Any other element is pruned together with its
                // subtree.
                if (o.GetType() == typeof(Canvas))
                {
                    return HitTestFilterBehavior.ContinueSkipSelf;
                }
                else if (o.GetType() == typeof(UITimeSig))
                {
                    return HitTestFilterBehavior.ContinueSkipChildren;
                }
                return HitTestFilterBehavior.ContinueSkipSelfAndChildren;
            }
            VisualTreeHelper.HitTest(xTimeSigCanvas, HitTestFilterClosure, HitTestResultClosure, new PointHitTestParameters(pt));
            return timesigHit;
        }

        public List<UITimeSig> FindUITimeSigs(Rect rc)
        {
            // Collects every UITimeSig whose geometry meets the rectangle and never stops early;
            // the result is an empty list when nothing is hit. Unlike the point search, other
            // elements are skipped but their children are still searched.
            List<UITimeSig> hitTimeSigs = new List<UITimeSig>();

            void HitResultClosure(HitTestResult r)
            {
                if (r.VisualHit is UITimeSig hitTimeSig)
                {
                    hitTimeSigs.Add(hitTimeSig);
                }
            }

            HitTestResultBehavior HitTestResultClosure(HitTestResult r)
            {
                HitResultClosure(r);
                return HitTestResultBehavior.Continue;
            }

            HitTestFilterBehavior HitTestFilterClosure(DependencyObject o)
            {
                return o.GetType() == typeof(UITimeSig) ? HitTestFilterBehavior.ContinueSkipChildren : HitTestFilterBehavior.ContinueSkipSelf;
            }
            VisualTreeHelper.HitTest(xTimeSigCanvas, HitTestFilterClosure, HitTestResultClosure, new GeometryHitTestParameters(new RectangleGeometry(rc)));
            return hitTimeSigs;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Returns while still subscribed to Loaded, so setup runs again on a later load once
            // the DataContext is set.
            if (!(this.DataContext is TrackEditorViewModel vm))
            {
                return;
            }

            // Shifts the canvases by the editor's left margin so tick 0 lines up with the other
            // tracks.
            this.xCanvasGrid.Margin = new Thickness(vm.ViewLeftMargin, 0, 0, 0);
            timeSigEdgeLinePen = new Pen(this.FindResource("Brush_TimeSig_Bar") as Brush, 1);
            if (timeSigEdgeLinePen.CanFreeze)
            {
                timeSigEdgeLinePen.Freeze();
            }

            this.timeSigNormalBackgroundBrush = this.GetFreezedBrush("Brush_TimeSig_Normal_Background");
            this.timeSigSelectedBackgroundBrush = this.GetFreezedBrush("Brush_TimeSig_Selected_Background");
            this.timeSigForegroundBrush = this.GetFreezedBrush("Brush_TextColor");

            // Starts as an empty line. DrawSongPosition sets its length and songPosTranslate sets
            // its horizontal place.
            pathSongPos.Data = new LineGeometry();
            pathSongPos.Style = this.FindResource("SongPositionStyle") as Style;
            pathSongPos.RenderTransform = songPosTranslate;
            pathSongPos.Name = "SongPos";
            xGuideCanvas.Children.Add(pathSongPos);

            // Hidden until SetEditableTimeSig moves it over a time signature.
            timeSigTextBox = new TimeSigTextBox()
            {
                Background = new SolidColorBrush(Colors.White),
                Foreground = new SolidColorBrush(Colors.Black),
                FontSize = fontSize,
                Visibility = Visibility.Hidden,
                GotFocusHandler = OnTextBoxGotFocus,
                LostKeyboardFocusHandler = OnTextBoxLostKeyboardFocus,
                UseCreateMenu = true,
            };
            xGuideCanvas.Children.Add(timeSigTextBox);
            // Opening the context menu takes keyboard focus from the text box. Clearing the flag
            // first keeps the box from being hidden by that.
            timeSigTextBox.ContextMenuOpening += OnTimeSigContextMenuOpening;
            timeSigTextBox.ContextMenuClosing += OnTimeSigContextMenuClosing;

            // From here on, view updates reach UpdateView.
            vm.UpdateViewEvent += UpdateView;

            // Unsubscribes after the first load so that reloading the view does not subscribe
            // UpdateViewEvent again or add a second song position path and text box.
            // Attaches the behaviors of the edit mode already set, as the property callback only
            // runs when the mode changes.
            EditModePropertyChanged(new DependencyPropertyChangedEventArgs(EditModeProperty, EditMode, EditMode));
            this.Loaded -= OnLoaded;
        }

        private void OnTimeSigContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            this.hideWhenLostFocus = false;
        }
        private void OnTimeSigContextMenuClosing(object sender, ContextMenuEventArgs e)
        {
            this.hideWhenLostFocus = true;
        }


        /// <summary>
        /// Rebuilds the song position line at the current TrackHeight.
        /// </summary>
        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            DrawSongPosition();
        }

        protected override void UpdateView(object sender, UpdateViewTypeFlag typeFlags, UpdateObserverNotifyEventArgs observer = null, object addition = null)
        {
            // Flags not listed in the switch are ignored.
            if (typeFlags == UpdateViewTypeFlag.Null) { return; }
            if (!(this.DataContext is TrackEditorViewModel vm)) { return; }

            switch (typeFlags)
            {
                case UpdateViewTypeFlag.SequenceChanged:
                    // A fold sets the height to 0. ClipToBounds is then turned on so markers drawn
                    // earlier at full height don't spill outside the view.
                    this.Height = TrackHeight;
                    this.ClipToBounds = TrackHeight == 0;
                    DrawTimeSigCanvas(vm);
                    DrawSongPosition();
                    break;
                // Marker positions depend on WidthPerTick, so they are rebuilt. The song position
                // line only needs a new X, so it is moved instead of redrawn.
                case UpdateViewTypeFlag.HorizontalZoomed:
                    DrawTimeSigCanvas(vm);
                    MoveSongPosition();
                    break;
                case UpdateViewTypeFlag.TimeSigSectionInfosChanged:
                    DrawTimeSigCanvas(vm);
                    break;
                case UpdateViewTypeFlag.TimeSigTrackHeightChanged:
                    this.Height = TrackHeight;
                    this.ClipToBounds = TrackHeight == 0;
                    // While folded, nothing is redrawn and the clipped old content stays as it is.
                    if (TrackHeight > 0)
                    {
                        DrawTimeSigCanvas(vm);
                        DrawSongPosition();
                    }
                    break;
                case UpdateViewTypeFlag.AllParameterSelectionChanged:
                    DrawTimeSigCanvas(vm);
                    break;
                case UpdateViewTypeFlag.TimeSigSelectionChanged:
                    DrawTimeSigCanvas(vm);
                    break;
                case UpdateViewTypeFlag.TimeSigBeginEdit:
                    // The EditableTimeSig arrives in addition; any other payload is ignored.
                    if (addition is EditableTimeSig editableTimeSig)
                    {
                        SetEditableTimeSig(editableTimeSig);
                    }
                    break;

                case UpdateViewTypeFlag.ModelChanged:
                    // Only inserts, value updates, removals and position updates of time signature
                    // objects trigger a rebuild; other notifications are ignored.
                    if (observer != null && observer.ObjectsType == typeof(WIVSMTimeSig))
                    {
                        VSMNotifyType notifyType = observer.NotifyType;
                        if (notifyType == VSMNotifyType.DidInsert ||
                            notifyType == VSMNotifyType.DidUpdateValue ||
                            notifyType == VSMNotifyType.DidRemove ||
                            notifyType == VSMNotifyType.DidUpdatePos)
                        {
                            DrawTimeSigCanvas(vm);
                        }
                    }
                    break;
            }
        }

        private void DrawTimeSigCanvas(TrackEditorViewModel vm)
        {
            // Rebuilds the whole canvas from the sequence on every call, with no incremental
            // update.
            WIVSMSequence vsmsequence = vm?.VSMSequence;
            if (vsmsequence == null) { return; }

            if (!(Application.Current?.MainWindow is MainWindow mainWindow)) { return; }

            // Clearing the canvas removes a focused marker from the tree, so keyboard focus is
            // first moved to this view.
            if (FocusManager.GetFocusedElement(mainWindow) is UITimeSig)
            {
                Keyboard.Focus(this);
            }

            xTimeSigCanvas.Children.Clear();
            foreach (WIVSMTimeSig timesig in vsmsequence.TimeSigs)
            {
                // Label is numerator over denominator, for example "3/4".
                string valueString = $"{timesig.Numer}/{timesig.Denom}";
                var typeface = new Typeface(this.FontFamily, this.FontStyle, this.FontWeight, this.FontStretch);
                // Text is measured at fontSize 10 with the view's typeface and the DPI scale of
                // this view.
                var formattedText = new FormattedText(valueString, System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, fontSize, Brushes.Black, VisualTreeHelper.GetDpi(this).PixelsPerDip);

                var uitimesig = new UITimeSig()
                {
                    TimeSig = timesig,
                    Background = timesig.IsSelected ? timeSigSelectedBackgroundBrush : timeSigNormalBackgroundBrush,
                    Foreground = timeSigForegroundBrush,
                    EdgeLinePen = timeSigEdgeLinePen,
                    FormattedTimeSig = formattedText,
                    Height = TrackHeight,
                    FontSize = fontSize,
                    SnapsToDevicePixels = false,
                };

                // The left edge is the bar's start tick times WidthPerTick; for example tick 1920
                // at 0.05 gives 96. Every marker sits at the top of the canvas.
                Canvas.SetLeft(uitimesig, vsmsequence.GetTickFromBar(timesig.PosBar).Value * vm.WidthPerTick);
                Canvas.SetTop(uitimesig, 0);

                xTimeSigCanvas.Children.Add(uitimesig);
            }
        }

        private void EditModePropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            // Clears the installed behaviors and adds one set. Arrow and Scissors get idle,
            // double-click, drag, rectangle select and song position jump behaviors. Pencil and
            // Line get idle, double-click, write and drag behaviors. Any other mode leaves the
            // current behaviors in place.
            switch ((EditMode)args.NewValue)
            {
                case EditMode.Arrow:
                case EditMode.Scissors:
                    {
                        var behaviors = Interaction.GetBehaviors(this);
                        behaviors.Clear();
                        behaviors.Add(new TimeSigTrackViewArrowIdleBehavior());
                        behaviors.Add(new TimeSigTrackViewIsDoubleClickBehavior());
                        behaviors.Add(new TimeSigTrackViewArrowDragWaitBehavior());
                        behaviors.Add(new TimeSigTrackViewRectangleSelectBehavior());
                        behaviors.Add(new TimeSigTrackViewTimeSigDragWaitBehavior());
                        behaviors.Add(new TimeSigTrackViewTimeSigsDragBehavior());
                        behaviors.Add(new TimeSigTrackViewSongPositionJumpBehavior());
                    }
                    break;
                case EditMode.Pencil:
                case EditMode.Line:
                    {
                        var behaviors = Interaction.GetBehaviors(this);
                        behaviors.Clear();
                        behaviors.Add(new TimeSigTrackViewPencilIdleBehavior());
                        behaviors.Add(new TimeSigTrackViewIsDoubleClickBehavior());
                        behaviors.Add(new TimeSigTrackViewTimeSigWriteBehavior());
                        behaviors.Add(new TimeSigTrackViewTimeSigDragWaitBehavior());
                        behaviors.Add(new TimeSigTrackViewTimeSigsDragBehavior());
                    }
                    break;
            }
        }

        private void SongPositionPropertyChanged()
        {
            MoveSongPosition();
        }

        /// <summary>
        /// 曲の再生位置先頭を表す紫紅線の初期描画位置あわせ
        /// </summary>
        private void DrawSongPosition()
        {
            // A vertical line from 0 to TrackHeight at x 0. Only its length is set here, since the
            // horizontal place comes from songPosTranslate.
            pathSongPos.Data = new LineGeometry() { StartPoint = new Point(0, 0), EndPoint = new Point(0, TrackHeight) };
        }

        private TranslateTransform songPosTranslate = new TranslateTransform(0, 0);
        private Path pathSongPos = new Path();

        /// <summary>
        /// 曲の再生位置先頭を表す紫紅線の移動
        /// </summary>
        private void MoveSongPosition()
        {
            if (this.DataContext is TrackEditorViewModel vm)
            {
                // X is the tick times WidthPerTick; for example tick 960 at 0.1 gives 96. The
                // default tick of -1 puts the line slightly left of 0.
                songPosTranslate.X = (int)(long)SongPosition * vm.WidthPerTick;
            }
        }

        private void OnTextBoxGotFocus(object sender)
        {
            // Only TextBox senders are handled. Selecting all the text lets typing replace the
            // whole value.
            if (sender is not TextBox textBox)
            {
                return;
            }
            Dispatcher.InvokeAsync(() =>
            {
                // なるべく他の処理が終ってから呼びたいので、
                // 即時は呼ばない(nullで即時呼べると、text出してるわりに、cursor位置がtextboxと1タイミングずれることがある)
                Task.Delay(0);
                textBox.SelectAll();
            });
        }
        private void OnTextBoxLostKeyboardFocus(object sender)
        {
            if (sender is not TextBox textBox)
            {
                return;
            }

            // By default the box is hidden and keyboard focus returns to this view. When the flag
            // is cleared, the box stays visible once and the flag is reset.
            if (this.hideWhenLostFocus)
            {
                textBox.Visibility = Visibility.Hidden;
                Keyboard.Focus(this);
            }
            else
            {
                hideWhenLostFocus = true;
            }
        }

        public void SetEditableTimeSig(EditableTimeSig editableTimeSig)
        {
            // Does nothing without a sequence. A non-null time signature shows the text box over
            // its bar. A null one only removes keyboard focus from a focused box.
            TrackEditorViewModel vm = this.DataContext as TrackEditorViewModel;
            WIVSMSequence vsmSequence = vm?.VSMSequence;
            if (vsmSequence == null) { return; }

            if (editableTimeSig != null && timeSigTextBox is not null)
            {
                // Re-targeting a focused box moves focus around. Clearing the flag keeps that from
                // hiding the box being shown.
                if (timeSigTextBox.IsFocused)
                {
                    this.hideWhenLostFocus = false;
                }

                timeSigTextBox.VSMSequence = vsmSequence;
                timeSigTextBox.SetEditableTimeSig(editableTimeSig);
                // Fixed width of 40. The left edge uses the same bar-to-pixel rule as the markers,
                // so the box covers the marker.
                timeSigTextBox.Width = 40;
                timeSigTextBox.Height = TrackHeight;
                double left = vm.VSMSequence.GetTickFromBar(editableTimeSig.PosBar).Value * vm.WidthPerTick;
                Canvas.SetTop(timeSigTextBox, 0);
                Canvas.SetLeft(timeSigTextBox, left);
                timeSigTextBox.Visibility = Visibility.Visible;

                // Focus is queued on the dispatcher so it lands after the box has been made
                // visible.
                base.Dispatcher.BeginInvoke(new System.Action(() => { timeSigTextBox.Focus(); }));
            }
            else
            {
                if (timeSigTextBox is not null && timeSigTextBox.IsFocused)
                {
                    // Clearing keyboard focus makes the text box lose focus. Nothing else is
                    // changed here.
                    Keyboard.ClearFocus();
                }
            }
        }

        /// <summary>
        /// ドラッグ中のtimesigを表示する。
        /// </summary>
        public void SetDragTimeSigs(DragTimeSigs dragTimeSigs)
        {
            // The preview canvas is emptied first, so the Idle state leaves no preview behind.
            xDragCanvas.Children.Clear();

            if (dragTimeSigs.State == DragTimeSigsState.Idle)
            {
                return;
            }

            TrackEditorViewModel vm = this.DataContext as TrackEditorViewModel;
            if (vm?.VSMSequence is null) { return; }

            for (int i = 0; i < dragTimeSigs.TimeSigs.Count; i++)
            {
                var timeSig = dragTimeSigs.TimeSigs[i];
                // The entry's PosBar is shifted in place and the result stays on the DragTimeSigs
                // entry; for example PosBar 4 with PosBarDiff 2 becomes 6.
                timeSig.PosBar += dragTimeSigs.PosBarDiff;
                // Entries without a time signature object are shifted but not drawn.
                if (timeSig.VSMTimeSig is not null)
                {
                    string valueString = $"{timeSig.VSMTimeSig.Numer}/{timeSig.VSMTimeSig.Denom}";
                    var typeface = new Typeface(this.FontFamily, this.FontStyle, this.FontWeight, this.FontStretch);
                    var formattedText = new FormattedText(valueString, System.Globalization.CultureInfo.CurrentCulture, System.Windows.FlowDirection.LeftToRight, typeface, fontSize, Brushes.Black, VisualTreeHelper.GetDpi(this).PixelsPerDip);

                    // Previews always use the normal background at half opacity, whatever their
                    // selection state.
                    var uitimesig = new UITimeSig()
                    {
                        TimeSig = timeSig.VSMTimeSig,
                        Background = timeSigNormalBackgroundBrush,
                        Foreground = timeSigForegroundBrush,
                        EdgeLinePen = timeSigEdgeLinePen,
                        FormattedTimeSig = formattedText,
                        Height = TrackHeight,
                        FontSize = fontSize,
                        Opacity = 0.5,
                        SnapsToDevicePixels = false,
                    };

                    Canvas.SetLeft(uitimesig, vm.VSMSequence.GetTickFromBar(timeSig.PosBar).Value * vm.WidthPerTick);
                    Canvas.SetTop(uitimesig, 0);
                    xDragCanvas.Children.Add(uitimesig);
                }
            }
        }


        #region Rectangle Selection

        /// <summary>
        /// Rectangle選択開始
        /// </summary>
        /// <param name="pt"></param>
        public void BeginRectangleSelection(Point pt)
        {
            // Starts a zero-size rectangle at pt and makes it visible. UpdateRectangleSelection
            // ignores calls until this has run.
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
        /// Rectangle選択時のDeltaUpdate
        /// </summary>
        /// <param name="pt"></param>
        public void UpdateRectangleSelection(Point pt, Point ptStart)
        {
            // Ignored unless BeginRectangleSelection has made the rectangle visible.
            if (xDragRectangle.Visibility != Visibility.Visible)
            {
                return;
            }

            // Each branch puts the top-left corner in Margin and keeps Width and Height at zero or
            // more. For example, start (100,10) and pt (60,30) take the second branch: Left 60,
            // Top 10, Width 40, Height 20.
            if (0 <= pt.X - ptStart.X && 0 <= pt.Y - ptStart.Y)
            {
                // 1st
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
                // 2nd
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
                // 3rd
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
                // 4th
                tmpThickness.Left = pt.X;
                tmpThickness.Top = pt.Y;
                tmpThickness.Right = 0;
                tmpThickness.Bottom = 0;
                xDragRectangle.Margin = tmpThickness;
                // Both offsets are negative here, so the absolute values equal start minus pt.
                xDragRectangle.Width = Math.Abs(ptStart.X - pt.X);
                xDragRectangle.Height = Math.Abs(ptStart.Y - pt.Y);
            }
        }

        /// <summary>
        /// Rectagle選択終了
        /// </summary>
        public void EndRectangleSelection()
        {
            /// ここではrectangle関連情報の後始末だけ。
            xDragRectangle.Width = 0;
            // Hidden and zero-sized, so later updates are ignored until the next
            // BeginRectangleSelection.
            xDragRectangle.Height = 0;
            xDragRectangle.Visibility = Visibility.Hidden;
        }




        #endregion
    }
}
