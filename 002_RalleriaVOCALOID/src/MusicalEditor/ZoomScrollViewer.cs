/*
 * A scroll viewer for the musical editor that adds horizontal and vertical zoom sliders, zoom in
 * and out repeat buttons, and scrolling driven by drags and playback. OnApplyTemplate detaches
 * handlers from the previous template parts, finds the new ones, attaches handlers and slider
 * triggers, takes the view model from DataContext and copies the zoom ranges. When a slider value
 * changes, the offset is computed from the old and new zoom magnitudes so that one content point
 * stays at the same place on screen. Changes to the drag and song position dependency properties
 * scroll the view, either after a short timer wait or at once. Mouse handlers send keyboard focus
 * back to the piano roll view and set or clear ShouldDisableAutoScroll.
 */
using Microsoft.Xaml.Behaviors;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Effects;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using Ralleria.VOCALOID.Design.UI;
using static Ralleria.VOCALOID.Design.UI.Musical;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.MusicalEditor
{
    /// <summary>
    /// Each declared part is fetched by name in OnApplyTemplate. A part that is missing or has
    /// another type leaves its field null, and the features tied to that part are skipped.
    /// </summary>
    [TemplatePart(Name = namePartHorizontalScrollBar, Type = typeof(FlatScrollBar))]
    [TemplatePart(Name = namePartVerticalScrollBar, Type = typeof(FlatScrollBar))]
    [TemplatePart(Name = namePartHorizontalZoomSlider, Type = typeof(ZoomSlider))]
    [TemplatePart(Name = namePartHorizontalZoomSliderZoomInButton, Type = typeof(ZoomRepeatButton))]
    [TemplatePart(Name = namePartHorizontalZoomSliderZoomOutButton, Type = typeof(ZoomRepeatButton))]
    [TemplatePart(Name = namePartVerticalZoomSlider, Type = typeof(ZoomSlider))]
    [TemplatePart(Name = namePartVerticalZoomSliderZoomInButton, Type = typeof(ZoomRepeatButton))]
    [TemplatePart(Name = namePartVerticalZoomSliderZoomOutButton, Type = typeof(ZoomRepeatButton))]
    public class ZoomScrollViewer : ScrollViewerBase
    {
        // auto scroll が始まってからスクロールするまでの待ち時間
        private const double delayAutoScroll = 100;

        // テンプレートで定義している部品
        private const string namePartHorizontalScrollBar = "PART_HorizontalScrollBar";
        private const string namePartVerticalScrollBar = "PART_VerticalScrollBar";
        /// <summary>
        /// Besides the template lookup, the slider and button names are compared with the sender's
        /// Name in the wheel and click handlers. Renaming a part in the template without changing
        /// its constant breaks both the lookup and those comparisons.
        /// </summary>
        private const string namePartHorizontalZoomSlider = "PART_HorizontalZoomSlider";
        private const string namePartHorizontalZoomSliderZoomInButton = "PART_HorizontalZoomSliderZoomInButton";
        private const string namePartHorizontalZoomSliderZoomOutButton = "PART_HorizontalZoomSliderZoomOutButton";
        private const string namePartVerticalZoomSlider = "PART_VerticalZoomSlider";
        private const string namePartVerticalZoomSliderZoomInButton = "PART_VerticalZoomSliderZoomInButton";
        private const string namePartVerticalZoomSliderZoomOutButton = "PART_VerticalZoomSliderZoomOutButton";

        /// <summary>
        /// These fields stay null until a template is applied, and every use checks them for null
        /// first.
        /// </summary>
        private FlatScrollBar? horizontalScrollBar = null;
        private FlatScrollBar? verticalScrollBar = null;
        private ZoomSlider? horizontalZoomSlider = null;
        private ZoomRepeatButton? horizontalZoomSliderZoomInButton = null;
        private ZoomRepeatButton? horizontalZoomSliderZoomOutButton = null;
        private ZoomSlider? verticalZoomSlider = null;
        private ZoomRepeatButton? verticalZoomSliderZoomInButton = null;
        private ZoomRepeatButton? verticalZoomSliderZoomOutButton = null;

        /// <summary>
        /// Both timers are created once per instance, but their Interval and Tick handler are set
        /// in OnApplyTemplate. Until a template is applied, starting them scrolls nothing.
        /// </summary>
        private readonly DispatcherTimer timerHorizontalAutoScrollWait = new DispatcherTimer();
        private readonly DispatcherTimer timerVerticalAutoScrollWait = new DispatcherTimer();
        /// <summary>
        /// Target offsets are written by the drag-position handlers and read by the timer ticks.
        /// Only the last value written before a tick is used.
        /// </summary>
        private double posHorizontalAutoScroll;
        private double posVerticalAutoScroll;

        // ズームスライダーの値バインディング用のプロパティ
        public static readonly DependencyProperty SliderHorizontalZoomProperty = DependencyProperty.Register(nameof(SliderHorizontalZoom), typeof(double), typeof(ZoomScrollViewer), new PropertyMetadata(0.0));
        public static readonly DependencyProperty SliderVerticalZoomProperty = DependencyProperty.Register(nameof(SliderVerticalZoom), typeof(double), typeof(ZoomScrollViewer), new PropertyMetadata(0.0));


        /// <summary>
        /// The view model is taken from DataContext in OnApplyTemplate and is only refreshed when
        /// the template is applied again. While it is null, the zoom and song-position handlers
        /// return early and the focus handlers do nothing.
        /// </summary>
        protected MusicalEditorViewModel? VM { get; set; } = null;
        /// <summary>
        /// Set to true when the user scrolls horizontally by wheel or presses the horizontal scroll
        /// bar while audio is playing. Set back to false by zoom button clicks and by slider value
        /// changes.
        /// </summary>
        public bool ShouldDisableAutoScroll { get; set; } = false;

        /// <summary>
        /// 横ズーム値
        /// </summary>
        public double SliderHorizontalZoom
        {
            get { return (double)GetValue(SliderHorizontalZoomProperty); }
            set { SetValue(SliderHorizontalZoomProperty, value); }
        }

        /// <summary>
        /// 縦ズーム値
        /// </summary>
        public double SliderVerticalZoom
        {
            get { return (double)GetValue(SliderVerticalZoomProperty); }
            set { SetValue(SliderVerticalZoomProperty, value); }
        }

        #region dependency properties

        /// <summary>
        /// 横スクロール／ドラッグ移動の割合
        /// </summary>
        public static readonly DependencyProperty HorizontalDragScrollProperty = MusicalEditorViewModel.HorizontalDragScrollProperty.AddOwner(typeof(ZoomScrollViewer), new PropertyMetadata(0.0,
            (DependencyObject d, DependencyPropertyChangedEventArgs e) => (d as ZoomScrollViewer)?.HorizontalDragScrollPropertyChanged(e)
        ));
        /// <summary>
        /// Shares the property with MusicalEditorViewModel through AddOwner, and every change goes
        /// to HorizontalDragScrollPropertyChanged. Although it is described as a ratio, that
        /// handler compares it directly with HorizontalOffset and ViewportWidth, so it works in the
        /// same units as the scroll offset.
        /// </summary>
        public double HorizontalDragScroll
        {
            get { return (double)GetValue(HorizontalDragScrollProperty); }
            set { SetValue(HorizontalDragScrollProperty, value); }
        }

        /// <summary>
        /// 縦スクロール／ドラッグ移動の割合
        /// </summary>
        public static readonly DependencyProperty VerticalDragScrollProperty = MusicalEditorViewModel.VerticalDragScrollProperty.AddOwner(typeof(ZoomScrollViewer), new PropertyMetadata(0.0,
            (DependencyObject d, DependencyPropertyChangedEventArgs e) => (d as ZoomScrollViewer)?.VerticalDragScrollPropertyChanged(e)
        ));
        /// <summary>
        /// Like HorizontalDragScroll, but compared with VerticalOffset and ViewportHeight in
        /// VerticalDragScrollPropertyChanged.
        /// </summary>
        public double VerticalDragScroll
        {
            get { return (double)GetValue(VerticalDragScrollProperty); }
            set { SetValue(VerticalDragScrollProperty, value); }
        }


        /// <summary>
        /// 曲の再生位置
        /// </summary>
        public static readonly DependencyProperty SongPositionProperty = MainViewModel.SongPositionProperty.AddOwner(typeof(ZoomScrollViewer), new PropertyMetadata((VSMAbsTick)(-1),
            (DependencyObject d, DependencyPropertyChangedEventArgs e) => (d as ZoomScrollViewer)?.SongPositionPropertyChanged(e)
        ));
        /// <summary>
        /// Defaults to tick -1. Each change goes to SongPositionPropertyChanged, which acts only
        /// while the view model's auto scroll mode is On.
        /// </summary>
        public VSMAbsTick SongPosition
        {
            get { return (VSMAbsTick)GetValue(SongPositionProperty); }
            set { SetValue(SongPositionProperty, value); }
        }

        #endregion


        /// <summary>
        /// Points the default style key at this type, so the style for ZoomScrollViewer supplies
        /// the template that must contain the PART_ elements.
        /// </summary>
        static ZoomScrollViewer()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(ZoomScrollViewer), new FrameworkPropertyMetadata(typeof(ZoomScrollViewer)));
        }


        /// <summary>
        /// Steps run in this order: detach from the old parts, fetch the new parts, then attach.
        /// This keeps handlers off discarded elements and prevents a part from being subscribed
        /// twice when the template is applied again.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            if (horizontalScrollBar is not null)
            {
                horizontalScrollBar.PreviewMouseUp -= OnScrollBarPreviewMouseUp;
                horizontalScrollBar.PreviewMouseWheel -= OnHorizontalScrollBarPreviewMouseWheel;
                horizontalScrollBar.PreviewMouseLeftButtonDown -= OnHorizontalScrollBarPreviewMouseLeftButtonDown;
                horizontalScrollBar.FlatScrollBarPreviewMouseDownDelegate -= FlatScrollBarPreviewMouseDown;
            }
            if (verticalScrollBar is not null)
            {
                verticalScrollBar.PreviewMouseUp -= OnScrollBarPreviewMouseUp;
                verticalScrollBar.PreviewMouseWheel -= OnVerticalScrollBarPreviewMouseWheel;
                verticalScrollBar.FlatScrollBarPreviewMouseDownDelegate -= FlatScrollBarPreviewMouseDown;
            }
            if (horizontalZoomSliderZoomInButton is not null)
            {
                horizontalZoomSliderZoomInButton.Click -= ZoomSliderZoomInOutButtonClick;
                horizontalZoomSliderZoomInButton.ZoomRepeatButtonMouseDownDelegate -= ZoomRepeatButtonMouseDown;
            }
            if (horizontalZoomSliderZoomOutButton is not null)
            {
                horizontalZoomSliderZoomOutButton.Click -= ZoomSliderZoomInOutButtonClick;
                horizontalZoomSliderZoomOutButton.ZoomRepeatButtonMouseDownDelegate -= ZoomRepeatButtonMouseDown;
            }
            if (verticalZoomSliderZoomInButton is not null)
            {
                verticalZoomSliderZoomInButton.Click -= ZoomSliderZoomInOutButtonClick;
                verticalZoomSliderZoomInButton.ZoomRepeatButtonMouseDownDelegate -= ZoomRepeatButtonMouseDown;
            }
            if (verticalZoomSliderZoomOutButton is not null)
            {
                verticalZoomSliderZoomOutButton.Click -= ZoomSliderZoomInOutButtonClick;
                verticalZoomSliderZoomOutButton.ZoomRepeatButtonMouseDownDelegate -= ZoomRepeatButtonMouseDown;
            }
            if (horizontalZoomSlider is not null)
            {
                horizontalZoomSlider.ValueChanged -= HorizontalZoomSliderValueChanged;
                horizontalZoomSlider.PreviewMouseUp -= OnZoomSliderPreviewMouseUp;
                horizontalZoomSlider.PreviewMouseWheel -= ZoomSliderPreviewMouseWheel;
                horizontalZoomSlider.ZoomSliderPreviewMouseDownDelegate -= ZoomSliderPreviewMouseDown;
            }
            if (verticalZoomSlider is not null)
            {
                verticalZoomSlider.ValueChanged -= VerticalZoomSliderValueChanged;
                verticalZoomSlider.PreviewMouseUp -= OnZoomSliderPreviewMouseUp;
                verticalZoomSlider.PreviewMouseWheel -= ZoomSliderPreviewMouseWheel;
                verticalZoomSlider.ZoomSliderPreviewMouseDownDelegate -= ZoomSliderPreviewMouseDown;
            }

            // GetTemplateChild with "as" yields null for a part that is absent or of another type,
            // and later code treats that as "feature not present".
            horizontalScrollBar = base.GetTemplateChild(namePartHorizontalScrollBar) as FlatScrollBar;
            verticalScrollBar = base.GetTemplateChild(namePartVerticalScrollBar) as FlatScrollBar;
            horizontalZoomSlider = base.GetTemplateChild(namePartHorizontalZoomSlider) as ZoomSlider;
            horizontalZoomSliderZoomInButton = base.GetTemplateChild(namePartHorizontalZoomSliderZoomInButton) as ZoomRepeatButton;
            horizontalZoomSliderZoomOutButton = base.GetTemplateChild(namePartHorizontalZoomSliderZoomOutButton) as ZoomRepeatButton;
            verticalZoomSlider = base.GetTemplateChild(namePartVerticalZoomSlider) as ZoomSlider;
            verticalZoomSliderZoomInButton = base.GetTemplateChild(namePartVerticalZoomSliderZoomInButton) as ZoomRepeatButton;
            verticalZoomSliderZoomOutButton = base.GetTemplateChild(namePartVerticalZoomSliderZoomOutButton) as ZoomRepeatButton;

            if (horizontalScrollBar is not null)
            {
                horizontalScrollBar.PreviewMouseUp += OnScrollBarPreviewMouseUp;
                horizontalScrollBar.PreviewMouseWheel += OnHorizontalScrollBarPreviewMouseWheel;
                horizontalScrollBar.PreviewMouseLeftButtonDown += OnHorizontalScrollBarPreviewMouseLeftButtonDown;
                horizontalScrollBar.FlatScrollBarPreviewMouseDownDelegate += FlatScrollBarPreviewMouseDown;
            }
            if (verticalScrollBar is not null)
            {
                verticalScrollBar.PreviewMouseUp += OnScrollBarPreviewMouseUp;
                verticalScrollBar.PreviewMouseWheel += OnVerticalScrollBarPreviewMouseWheel;
                verticalScrollBar.FlatScrollBarPreviewMouseDownDelegate += FlatScrollBarPreviewMouseDown;
            }
            if (horizontalZoomSliderZoomInButton is not null)
            {
                horizontalZoomSliderZoomInButton.Click += ZoomSliderZoomInOutButtonClick;
                horizontalZoomSliderZoomInButton.ZoomRepeatButtonMouseDownDelegate += ZoomRepeatButtonMouseDown;
            }
            if (horizontalZoomSliderZoomOutButton is not null)
            {
                horizontalZoomSliderZoomOutButton.Click += ZoomSliderZoomInOutButtonClick;
                horizontalZoomSliderZoomOutButton.ZoomRepeatButtonMouseDownDelegate += ZoomRepeatButtonMouseDown;
            }
            if (verticalZoomSliderZoomInButton is not null)
            {
                verticalZoomSliderZoomInButton.Click += ZoomSliderZoomInOutButtonClick;
                verticalZoomSliderZoomInButton.ZoomRepeatButtonMouseDownDelegate += ZoomRepeatButtonMouseDown;
            }
            if (verticalZoomSliderZoomOutButton is not null)
            {
                verticalZoomSliderZoomOutButton.Click += ZoomSliderZoomInOutButtonClick;
                verticalZoomSliderZoomOutButton.ZoomRepeatButtonMouseDownDelegate += ZoomRepeatButtonMouseDown;
            }
            if (horizontalZoomSlider is not null)
            {
                horizontalZoomSlider.ValueChanged += HorizontalZoomSliderValueChanged;
                horizontalZoomSlider.PreviewMouseUp += OnZoomSliderPreviewMouseUp;
                horizontalZoomSlider.PreviewMouseWheel += ZoomSliderPreviewMouseWheel;
                horizontalZoomSlider.ZoomSliderPreviewMouseDownDelegate += ZoomSliderPreviewMouseDown;
            }
            if (verticalZoomSlider is not null)
            {
                verticalZoomSlider.ValueChanged += VerticalZoomSliderValueChanged;
                verticalZoomSlider.PreviewMouseUp += OnZoomSliderPreviewMouseUp;
                verticalZoomSlider.PreviewMouseWheel += ZoomSliderPreviewMouseWheel;
                verticalZoomSlider.ZoomSliderPreviewMouseDownDelegate += ZoomSliderPreviewMouseDown;
            }

            // A zoom slider's change redraws the views at the new zoom.
            if (horizontalZoomSlider is not null)
            {
                Interaction.GetTriggers(horizontalZoomSlider).Add(new Microsoft.Xaml.Behaviors.EventTrigger("ValueChanged") { Actions = { new MusicalEditorHorizontalSliderTriggerAction() } });
            }
            if (verticalZoomSlider is not null)
            {
                Interaction.GetTriggers(verticalZoomSlider).Add(new Microsoft.Xaml.Behaviors.EventTrigger("ValueChanged") { Actions = { new MusicalEditorVerticalSliderTriggerAction() } });
            }

            // The view model must be set before the range step below, which reads the zoom limits
            // from it.
            VM = this.DataContext as MusicalEditorViewModel;

            // zoom range setting
            if (horizontalZoomSlider is not null && VM is not null)
            {
                // The limits are copied only here. SetHorizontalSliderMinimum can change the
                // horizontal minimum later, for example when the window is resized.
                horizontalZoomSlider.Minimum = VM.HorizontalZoomMinimum;
                horizontalZoomSlider.Maximum = VM.HorizontalZoomMaximum;
            }
            if (verticalZoomSlider is not null && VM is not null)
            {
                verticalZoomSlider.Minimum = VM.VerticalZoomMinimum;
                verticalZoomSlider.Maximum = VM.VerticalZoomMaximum;
            }


            // Wait with DispatchTimer for ScrollToHorizontalOffset to be running continuously
            timerHorizontalAutoScrollWait.Interval = TimeSpan.FromMilliseconds(delayAutoScroll);
            // The tick stops the timer first, so each Start produces exactly one scroll to the
            // most recent stored target. For example, drag updates outside the viewport during the
            // 100 ms wait only move the target, and the next update after the scroll starts a new
            // wait.
            timerHorizontalAutoScrollWait.Tick += (s, e) =>
            {
                timerHorizontalAutoScrollWait.Stop();
                ScrollToHorizontalOffset(posHorizontalAutoScroll);
            };
            timerVerticalAutoScrollWait.Interval = TimeSpan.FromMilliseconds(delayAutoScroll);
            timerVerticalAutoScrollWait.Tick += (s, e) =>
            {
                timerVerticalAutoScrollWait.Stop();
                ScrollToVerticalOffset(posVerticalAutoScroll);
            };
        }

        /// <summary>
        /// Pressing a zoom button, slider or scroll bar moves keyboard focus to the piano roll
        /// view, so keyboard input keeps going there and not to the control that was clicked.
        /// </summary>
        private void ZoomRepeatButtonMouseDown(object sender, MouseButtonEventArgs e)
        {
            VM?.PianorollView?.Focus();
        }

        private void ZoomSliderPreviewMouseDown(object? sender, MouseButtonEventArgs e)
        {
            VM?.PianorollView?.Focus();
        }

        private void FlatScrollBarPreviewMouseDown(object? sender, MouseButtonEventArgs e)
        {
            VM?.PianorollView?.Focus();
        }

        /// <summary>
        /// Without Shift, each wheel event moves the slider by one zoom step. The direction follows
        /// the sign of Delta and its size is ignored, and the result is clamped to the slider
        /// range. For example, with a step of 1, a value of 9.5 and a maximum of 10, an upward
        /// notch gives 10. With Shift the value stays the same.
        /// </summary>
        private void ZoomSliderPreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            var source = sender as ZoomSlider;
            if (source is null)
            {
                return;
            }
            // The sender is told apart by its template part name, because both sliders share this
            // handler.
            if (source.Name == namePartHorizontalZoomSlider && horizontalZoomSlider is not null)
            {
                if ((Keyboard.Modifiers & ModifierKeys.Shift) == 0)
                {
                    double diff = (e.Delta > 0) ? horizontalZoomStep : -horizontalZoomStep;
                    horizontalZoomSlider.Value = Math.Clamp(horizontalZoomSlider.Value + diff, horizontalZoomSlider.Minimum, horizontalZoomSlider.Maximum);
                }
            }
            else if (source.Name == namePartVerticalZoomSlider && verticalZoomSlider is not null)
            {
                if ((Keyboard.Modifiers & ModifierKeys.Shift) == 0)
                {
                    double diff = (e.Delta > 0) ? verticalZoomStep : -verticalZoomStep;
                    verticalZoomSlider.Value = Math.Clamp(verticalZoomSlider.Value + diff, verticalZoomSlider.Minimum, verticalZoomSlider.Maximum);
                }
            }
            // The event is marked handled in every case, including Shift and an unknown sender, so
            // the wheel never reaches the slider's own handling or the scrolling of its ancestors.
            e.Handled = true;
        }

        /// <summary>
        /// One handler serves all four buttons and picks the slider and direction from the button's
        /// name. Zoom in clamps only to the maximum and zoom out only to the minimum. For example,
        /// with a step of 1, a value of 1.5 and a minimum of 1, zoom out gives 1.
        /// </summary>
        private void ZoomSliderZoomInOutButtonClick(object sender, RoutedEventArgs e)
        {
            var source = sender as RepeatButton;
            if (source is null) { return; }
            ShouldDisableAutoScroll = false;
            if (source.Name == namePartHorizontalZoomSliderZoomInButton && horizontalZoomSlider is not null)
            {
                double value = horizontalZoomSlider.Value;
                double max = horizontalZoomSlider.Maximum;
                value += horizontalZoomStep;
                value = value > max ? max : value;
                horizontalZoomSlider.Value = value;
            }
            else if (source.Name == namePartHorizontalZoomSliderZoomOutButton && horizontalZoomSlider is not null)
            {
                double value = horizontalZoomSlider.Value;
                double min = horizontalZoomSlider.Minimum;
                value -= horizontalZoomStep;
                value = value < min ? min : value;
                horizontalZoomSlider.Value = value;
            }
            else if (source.Name == namePartVerticalZoomSliderZoomInButton && verticalZoomSlider is not null)
            {
                double value = verticalZoomSlider.Value;
                double max = verticalZoomSlider.Maximum;
                value += verticalZoomStep;
                value = value > max ? max : value;
                verticalZoomSlider.Value = value;
            }
            else if (source.Name == namePartVerticalZoomSliderZoomOutButton && verticalZoomSlider is not null)
            {
                double value = verticalZoomSlider.Value;
                double min = verticalZoomSlider.Minimum;
                value -= verticalZoomStep;
                value = value < min ? min : value;
                verticalZoomSlider.Value = value;
            }
            return;
        }

        /// <summary>
        /// Keeps one content point at a fixed screen position across a zoom. The point is
        /// VM.HorizontalZoomCenter if it is set, otherwise the middle of the viewport in content
        /// coordinates. Its distance from the left edge is the measured distance when the hold flag
        /// and the center are both set, otherwise half the viewport. VM.HorizontalZoomMagnitude is
        /// used as the new magnitude, so the view model must already hold the new zoom when this
        /// runs.
        /// </summary>
        private void HorizontalZoomSliderValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            ShouldDisableAutoScroll = false;
            if (VM is null) { return; }
            // 初期化中にIsDirty が書き換わることを防ぐ
            if (e.OldValue != 0.0)
            {
                var width = ViewportWidth / 2;
                double center = VM.HorizontalZoomCenter ?? (HorizontalOffset + width);
                double diff = (VM.ShouldHoldViewCenterPositionOnZoom && VM.HorizontalZoomCenter.HasValue)
                    ? VM.HorizontalZoomCenter.Value - HorizontalOffset
                    : width;
                var zoomMagOld = EditorViewModelBase.ZoomSliderValueToMagnitude(
                    e.OldValue,
                    horizontalZoomRate,
                    minHorizontalZoomRange,
                    horizontalZoomStep,
                    0);
                // The old position is scaled by the new-to-old magnitude ratio and then shifted
                // back by the kept distance. For example, with center 1000, old magnitude 1, new
                // magnitude 2 and diff 400, the offset is 2000 - 400 = 1600, so the point that was
                // at 1000 now sits 400 pixels from the left edge.
                double offset = center * VM.HorizontalZoomMagnitude / zoomMagOld - diff;

                // The layout is updated first, so the extent reflects the new zoom before
                // scrolling. Otherwise the new offset would be limited by the old, smaller
                // scrollable width.
                UpdateLayout();
                ScrollToHorizontalOffset(offset);
            }
            // The center and the hold flag apply to one zoom change only. The next change, for
            // example from a button, centers on the middle of the viewport again.
            VM.HorizontalZoomCenter = null;
            VM.ShouldHoldViewCenterPositionOnZoom = false;
        }
        /// <summary>
        /// Mirrors the horizontal handler on the vertical axis, with two differences: the old
        /// slider value is rounded before it is converted to a magnitude, and
        /// VM.VerticalScrollAfterZoom is added to the resulting offset.
        /// </summary>
        private void VerticalZoomSliderValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            ShouldDisableAutoScroll = false;
            if (VM is null) { return; }
            if (e.OldValue != 0.0)
            {
                var height = ViewportHeight / 2;
                double center = VM.VerticalZoomCenter ?? (VerticalOffset + height);
                double diff = (VM.ShouldHoldViewCenterPositionOnZoom && VM.VerticalZoomCenter.HasValue)
                    ? VM.VerticalZoomCenter.Value - VerticalOffset
                    : height;
                // The old value is rounded to one decimal, away from zero, before conversion. For
                // example, 3.25 becomes 3.3 and 3.24 becomes 3.2.
                var zoomMagOld = EditorViewModelBase.ZoomSliderValueToMagnitude(
                    Math.Round(e.OldValue, 1, MidpointRounding.AwayFromZero),
                    verticalZoomRate,
                    minVerticalZoomRange,
                    verticalZoomStep,
                    0);
                double offset = center * VM.VerticalZoomMagnitude / zoomMagOld - diff;

                UpdateLayout();
                ScrollToVerticalOffset(offset + VM.VerticalScrollAfterZoom);
            }
            VM.VerticalZoomCenter = null;
            VM.ShouldHoldViewCenterPositionOnZoom = false;
        }

        /// <summary>
        /// 画面サイズ変更時などにスライダー最小値を変更する時に使用する処理
        /// </summary>
        /// <param name="min"></param>
        public void SetHorizontalSliderMinimum(double min)
        {
            if (horizontalZoomSlider is not null)
            {
                horizontalZoomSlider.Minimum = min;
            }
        }

        /// <summary>
        /// ドラッグアンドドロップ移動中の横位置の値（割合）の変更通知
        /// </summary>
        /// <param name="args"></param>
        private void HorizontalDragScrollPropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            // There are three cases. Past the right edge, the target places pos at the right edge:
            // with offset 200, viewport 800 and pos 1100, the target is 300. Before the left edge,
            // the target is pos itself. Inside the viewport, the timer stops and any pending
            // scroll is cancelled.
            double pos = (double)args.NewValue;

            if (HorizontalOffset + ViewportWidth < pos)
            {
                posHorizontalAutoScroll = pos - ViewportWidth;
                // A timer that is already running is not restarted. A stream of drag updates
                // therefore does not keep pushing the scroll back; it only replaces the target.
                if (!timerHorizontalAutoScrollWait.IsEnabled)
                {
                    timerHorizontalAutoScrollWait.Start();
                }
            }
            else if (pos < HorizontalOffset)
            {
                posHorizontalAutoScroll = pos;
                if (!timerHorizontalAutoScrollWait.IsEnabled)
                {
                    timerHorizontalAutoScrollWait.Start();
                }
            }
            else
            {
                timerHorizontalAutoScrollWait.Stop();
            }
        }

        /// <summary>
        /// ドラッグアンドドロップ移動中の縦位置の値（割合）の変更通知
        /// </summary>
        /// <param name="args"></param>
        private void VerticalDragScrollPropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            // Same three cases as the horizontal handler, using VerticalOffset and ViewportHeight.
            // For example, with offset 100, viewport 300 and pos 450, the target is 150.
            double pos = (double)args.NewValue;

            if (VerticalOffset + ViewportHeight < pos)
            {
                posVerticalAutoScroll = pos - ViewportHeight;
                if (!timerVerticalAutoScrollWait.IsEnabled)
                {
                    timerVerticalAutoScrollWait.Start();
                }
            }
            else if (pos < VerticalOffset)
            {
                posVerticalAutoScroll = pos;
                if (!timerVerticalAutoScrollWait.IsEnabled)
                {
                    timerVerticalAutoScrollWait.Start();
                }
            }
            else
            {
                timerVerticalAutoScrollWait.Stop();
            }
        }

        /// <summary>
        /// 曲の再生位置の変更通知
        /// </summary>
        /// <param name="args"></param>
        private void SongPositionPropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            // Acts only when a view model is present and its auto scroll mode is On. Otherwise
            // playback position changes never move the view.
            if (VM is null) { return; }
            if (VM.AutoScrollMode != AutoScrollMode.On) { return; }

            // The tick is converted to a pixel position by multiplying its integer value by the
            // view model's width per tick. For example, tick 12000 at 0.1 per tick gives 1200.
            double songPosition = (int)(VSMAbsTick)args.NewValue * VM.WidthPerTick;

            // The view scrolls only when the position has left the visible range. With offset 200
            // and viewport 800, a position of 1200 scrolls to 1200 minus the left margin, while
            // 900 leaves the view unchanged.
            if (songPosition < HorizontalOffset || HorizontalOffset + ViewportWidth < songPosition)
            {
                // scroll so that the playback position sits at the left margin
                ScrollToHorizontalOffset(songPosition - Design.UI.Musical.ScrollPartLeftMargin);
            }
        }

        /// <summary>
        /// マウスボタンを離したら入力欄にフォーカスする
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnScrollBarPreviewMouseUp(object? sender, MouseButtonEventArgs e)
        {
            VM?.PianorollView?.Focus();
        }

        /// <summary>
        /// マウスボタンを離したら入力欄にフォーカスする
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnZoomSliderPreviewMouseUp(object? sender, MouseButtonEventArgs e)
        {
            VM?.PianorollView?.Focus();
        }

        /// <summary>
        /// Scrolls by the raw wheel delta in pixels. With no reversal, a positive delta moves left:
        /// offset 500 and delta 120 give 380. The event is handled so that the scroll bar does not
        /// scroll a second time.
        /// </summary>
        private void OnHorizontalScrollBarPreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            int dir = UserSettings.Instance.ReverseHorizontalScrollDirectionWithMouseWheel ? -1 : 1;
            ScrollToHorizontalOffset(ContentHorizontalOffset - e.Delta * dir);
            e.Handled = true;

            // Scrolling by hand during playback sets the flag that other code can read to stop
            // following the playback position.
            if (App.AudioPlayer?.IsPlaying ?? false)
            {
                ShouldDisableAutoScroll = true;
            }
        }
        /// <summary>
        /// The press is not marked handled, so dragging or clicking the scroll bar still works.
        /// Only the flag is set, and only during playback.
        /// </summary>
        private void OnHorizontalScrollBarPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (App.AudioPlayer?.IsPlaying ?? false)
            {
                ShouldDisableAutoScroll = true;
            }
        }

        /// <summary>
        /// A plain wheel is left unhandled, so the vertical scroll bar scrolls as usual. With
        /// Shift, the horizontal handler is reused, including its reverse-direction setting and the
        /// playback flag.
        /// </summary>
        private void OnVerticalScrollBarPreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if ((Keyboard.Modifiers & ModifierKeys.Shift) != 0)
            {
                OnHorizontalScrollBarPreviewMouseWheel(sender, e);
                e.Handled = true;
            }
        }

    }
}
