/*
 * Extends a WPF scroll viewer with horizontal and vertical zoom sliders, zoom step buttons and
 * automatic scrolling. OnApplyTemplate finds the named template parts, moves event handlers onto
 * them, and reads the zoom ranges from the DataContext view model (vm), which most handlers need.
 * A zoom change reaches the same handler from either the slider's ValueChanged event or the
 * SliderHorizontalZoom/SliderVerticalZoom properties. That handler rescales the scroll offset
 * around an anchor point and then clears the one-shot zoom-center settings on the view model. Drag
 * positions arrive through HorizontalDragScroll/VerticalDragScroll and are scrolled to after a
 * delay by a one-shot timer per axis. Song position changes scroll the view to keep the playhead
 * visible.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using Ralleria.VOCALOID.Design.UI;
using Track = Ralleria.VOCALOID.Design.UI.Track;

namespace Ralleria.VOCALOID.TrackEditor
{
    /// <summary>
    /// Represents a custom ScrollViewer capable of horizontal and vertical zooming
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
        // parameters
        private const double delayAutoScroll = 100.0;

        // name of component parts
        private const string namePartHorizontalScrollBar = "PART_HorizontalScrollBar";
        /// <summary>
        /// Each name must match an x:Name in the control template, because GetTemplateChild looks
        /// parts up by it. The zoom handlers also compare a sender's Name with these constants to
        /// tell which slider or button raised the event.
        /// </summary>
        private const string namePartVerticalScrollBar = "PART_VerticalScrollBar";
        private const string namePartHorizontalZoomSlider = "PART_HorizontalZoomSlider";
        private const string namePartHorizontalZoomSliderZoomInButton = "PART_HorizontalZoomSliderZoomInButton";
        private const string namePartHorizontalZoomSliderZoomOutButton = "PART_HorizontalZoomSliderZoomOutButton";
        private const string namePartVerticalZoomSlider = "PART_VerticalZoomSlider";
        private const string namePartVerticalZoomSliderZoomInButton = "PART_VerticalZoomSliderZoomInButton";
        private const string namePartVerticalZoomSliderZoomOutButton = "PART_VerticalZoomSliderZoomOutButton";

        // component parts
        private FlatScrollBar horizontalScrollBar;
        /// <summary>
        /// These parts are filled in OnApplyTemplate with "as" casts, so a part stays null if the
        /// template lacks it or it has another type. Every use checks for null.
        /// </summary>
        private FlatScrollBar verticalScrollBar;
        private ZoomSlider horizontalZoomSlider;
        private ZoomRepeatButton horizontalZoomSliderZoomInButton;
        private ZoomRepeatButton horizontalZoomSliderZoomOutButton;
        private ZoomSlider verticalZoomSlider;
        private ZoomRepeatButton verticalZoomSliderZoomInButton;
        private ZoomRepeatButton verticalZoomSliderZoomOutButton;

        // timers
        private readonly DispatcherTimer timerHorizontalAutoScrollWait = new DispatcherTimer();
        /// <summary>
        /// The interval and Tick handler are set in OnApplyTemplate. The drag handlers start a
        /// timer, and it stops itself on its first tick, so it scrolls once per start to the target
        /// held in posHorizontalAutoScroll/posVerticalAutoScroll.
        /// </summary>
        private readonly DispatcherTimer timerVerticalAutoScrollWait = new DispatcherTimer();

        // works
        private double posHorizontalAutoScroll;
        /// <summary>
        /// The drag handlers overwrite this target offset on every update, and the timer reads it
        /// only when it ticks. Several drag updates within one delay therefore produce a single
        /// scroll to the latest target.
        /// </summary>
        private double posVerticalAutoScroll;

        /// <summary>
        /// Assigned in OnApplyTemplate from DataContext. It is null when DataContext is not a
        /// TrackEditorViewModel, and then the zoom and song-position handlers return without doing
        /// anything.
        /// </summary>
        protected TrackEditorViewModel vm { get; set; }

        /// <summary>
        /// Determine to disable playback auto scrolling or not
        /// </summary>
        public bool ShouldDisableAutoScroll { get; set; }

        /// <summary>
        /// Gets or sets the horizontal zoom value of the associated <see cref="ZoomSlider"/>.
        /// </summary>
        public double SliderHorizontalZoom
        {
            // The property's change callback passes the old and new values to
            // HorizontalZoomSliderValueChanged. This is the same handler the slider's ValueChanged
            // uses, so a bound zoom change re-anchors the scroll position just as dragging the
            // slider does.
            get { return (double)GetValue(SliderHorizontalZoomProperty); }
            set { SetValue(SliderHorizontalZoomProperty, value); }
        }
        /// <summary>
        /// Gets or sets the vertical zoom value of the associated <see cref="ZoomSlider"/>.
        /// </summary>
        public double SliderVerticalZoom
        {
            // The change callback forwards old and new values to VerticalZoomSliderValueChanged,
            // the handler also wired to the vertical slider's ValueChanged.
            get { return (double)GetValue(SliderVerticalZoomProperty); }
            set { SetValue(SliderVerticalZoomProperty, value); }
        }
        /// <summary>
        /// Gets or sets the distance user scrolls horizontally on an auto scroll operation.
        /// </summary>
        public double HorizontalDragScroll
        {
            // The backing property is shared with TrackEditorViewModel through AddOwner and
            // defaults to 0. Each new value is a content x position, which
            // HorizontalDragScrollPropertyChanged checks against the visible range.
            get { return (double)GetValue(HorizontalDragScrollProperty); }
            set { SetValue(HorizontalDragScrollProperty, value); }
        }
        /// <summary>
        /// Gets or sets the distance user scrolls vertically on an auto scroll operation.
        /// </summary>
        public double VerticalDragScroll
        {
            // Shared with TrackEditorViewModel through AddOwner. Each new value is a content y
            // position, which VerticalDragScrollPropertyChanged checks against the visible range.
            get { return (double)GetValue(VerticalDragScrollProperty); }
            set { SetValue(VerticalDragScrollProperty, value); }
        }
        /// <summary>
        /// Gets or sets the distance to scroll horizontally from the auto scroll start position.
        /// </summary>
        public double HorizontalDirectScroll
        {
            // The change callback scrolls by the new value relative to the current offset, so the
            // value acts as a delta. For example, offset 300 and a new value of 50 scroll to 350.
            // Setting the same value twice in a row raises no change, so the second set does not
            // scroll.
            get { return (double)GetValue(HorizontalDirectScrollProperty); }
            set { SetValue(HorizontalDirectScrollProperty, value); }
        }
        /// <summary>
        /// Gets or sets the distance to scroll vertically from the auto scroll start position.
        /// </summary>
        public double VerticalDirectScroll
        {
            // Works like HorizontalDirectScroll on the vertical axis: the new value is added to
            // VerticalOffset.
            get { return (double)GetValue(VerticalDirectScrollProperty); }
            set { SetValue(VerticalDirectScrollProperty, value); }
        }
        /// <summary>
        /// Gets or sets the play position tick.
        /// </summary>
        public VOCALOID.VSM.VSMAbsTick SongPosition
        {
            // Shared with MainViewModel through AddOwner, with a default tick of -1. Each change
            // goes to SongPositionPropertyChanged, which pages the view to follow the playhead.
            get { return (VOCALOID.VSM.VSMAbsTick)GetValue(SongPositionProperty); }
            set { SetValue(SongPositionProperty, value); }
        }

        /// <summary>
        /// A dependency property as the backing store for <see cref="SliderHorizontalZoom"/>
        /// </summary>
        public static readonly DependencyProperty SliderHorizontalZoomProperty =
            DependencyProperty.Register(
                nameof(SliderHorizontalZoom),
                typeof(double),
                typeof(ZoomScrollViewer),
                new PropertyMetadata(0.0, (d, e)
                    => (d as ZoomScrollViewer)?.HorizontalZoomSliderValueChanged(d, new RoutedPropertyChangedEventArgs<double>((double)e.OldValue, (double)e.NewValue))));
        /// <summary>
        /// Identifie a dependency property as the backing store for <see cref="SliderVerticalZoom"/>.
        /// </summary>
        public static readonly DependencyProperty SliderVerticalZoomProperty =
            DependencyProperty.Register(
                nameof(SliderVerticalZoom),
                typeof(double),
                typeof(ZoomScrollViewer),
                new PropertyMetadata(0.0, (d, e)
                    => (d as ZoomScrollViewer)?.VerticalZoomSliderValueChanged(d, new RoutedPropertyChangedEventArgs<double>((double)e.OldValue, (double)e.NewValue))));
        /// <summary>
        /// Identifies a dependency property as the backing store for <see cref="HorizontalDragScroll"/>.
        /// </summary>
        public static readonly DependencyProperty HorizontalDragScrollProperty =
            TrackEditorViewModel.HorizontalDragScrollProperty.AddOwner(
                typeof(ZoomScrollViewer),
                new PropertyMetadata(0.0, (d, e)
                    => (d as ZoomScrollViewer)?.HorizontalDragScrollPropertyChanged(e)));
        /// <summary>
        /// Identifies a dependency property as the backing store for <see cref="VerticalDragScroll"/>.
        /// </summary>
        public static readonly DependencyProperty VerticalDragScrollProperty =
            TrackEditorViewModel.VerticalDragScrollProperty.AddOwner(
                typeof(ZoomScrollViewer),
                new PropertyMetadata(0.0, (d, e)
                    => (d as ZoomScrollViewer)?.VerticalDragScrollPropertyChanged(e)));
        /// <summary>
        /// Identifies a dependency property as the backing store for <see cref="HorizontalDirectScroll"/>.
        /// </summary>
        public static readonly DependencyProperty HorizontalDirectScrollProperty =
            DependencyProperty.Register(
                nameof(HorizontalDirectScroll),
                typeof(double),
                typeof(ZoomScrollViewer),
                new PropertyMetadata(0.0, (d, e)
                    => (d as ZoomScrollViewer)?.ScrollToHorizontalOffset((d as ZoomScrollViewer).HorizontalOffset + (double)e.NewValue)));
        /// <summary>
        /// Identifies a dependency property as the backing store for <see cref="VerticalDirectScroll"/>.
        /// </summary>
        public static readonly DependencyProperty VerticalDirectScrollProperty =
            DependencyProperty.Register(
                nameof(VerticalDirectScroll),
                typeof(double),
                typeof(ZoomScrollViewer),
                new PropertyMetadata(0.0, (d, e)
                    => (d as ZoomScrollViewer)?.ScrollToVerticalOffset((d as ZoomScrollViewer).VerticalOffset + (double)e.NewValue)));
        /// <summary>
        /// Identifies a dependency property as the backing store for <see cref="SongPosition"/>.
        /// </summary>
        public static readonly DependencyProperty SongPositionProperty =
            MainViewModel.SongPositionProperty.AddOwner(
                typeof(ZoomScrollViewer),
                new PropertyMetadata(
                    (VOCALOID.VSM.VSMAbsTick)(-1L),
                    (d, e) => (d as ZoomScrollViewer)?.SongPositionPropertyChanged(e)));

        /// <summary>
        /// Overrides the default style key so WPF applies the implicit style keyed by
        /// ZoomScrollViewer instead of the base class's style.
        /// </summary>
        static ZoomScrollViewer()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ZoomScrollViewer), new FrameworkPropertyMetadata(typeof(ZoomScrollViewer)));
        }

        /// <inheritdoc/>
        public override void OnApplyTemplate()
        {
            // A template can be applied more than once. Handlers are removed from the previous
            // parts first, so old parts stop calling back and re-found parts do not get duplicate
            // subscriptions. Only the horizontal scroll bar has a left-button-down handler.
            base.OnApplyTemplate();

            if (horizontalScrollBar != null)
            {
                horizontalScrollBar.PreviewMouseUp -= OnScrollBarPreviewMouseUp;
                horizontalScrollBar.PreviewMouseWheel -= OnHorizontalScrollBarPreviewMouseWheel;
                horizontalScrollBar.PreviewMouseLeftButtonDown -= OnHorizontalScrollBarPreviewMouseLeftButtonDown;
                horizontalScrollBar.FlatScrollBarPreviewMouseDownDelegate -= FlatScrollBarPreviewMouseDown;
            }
            if (verticalScrollBar != null)
            {
                verticalScrollBar.PreviewMouseUp -= OnScrollBarPreviewMouseUp;
                verticalScrollBar.PreviewMouseWheel -= OnVerticalScrollBarPreviewMouseWheel;
                verticalScrollBar.FlatScrollBarPreviewMouseDownDelegate -= FlatScrollBarPreviewMouseDown;
            }
            if (horizontalZoomSliderZoomInButton != null)
            {
                horizontalZoomSliderZoomInButton.Click -= ZoomSliderZoomInOutButtonClick;
                horizontalZoomSliderZoomInButton.ZoomRepeatButtonMouseDownDelegate -= ZoomRepeatButtonMouseDown;
            }
            if (horizontalZoomSliderZoomOutButton != null)
            {
                horizontalZoomSliderZoomOutButton.Click -= ZoomSliderZoomInOutButtonClick;
                horizontalZoomSliderZoomOutButton.ZoomRepeatButtonMouseDownDelegate -= ZoomRepeatButtonMouseDown;
            }
            if (verticalZoomSliderZoomInButton != null)
            {
                verticalZoomSliderZoomInButton.Click -= ZoomSliderZoomInOutButtonClick;
                verticalZoomSliderZoomInButton.ZoomRepeatButtonMouseDownDelegate -= ZoomRepeatButtonMouseDown;
            }
            if (verticalZoomSliderZoomOutButton != null)
            {
                verticalZoomSliderZoomOutButton.Click -= ZoomSliderZoomInOutButtonClick;
                verticalZoomSliderZoomOutButton.ZoomRepeatButtonMouseDownDelegate -= ZoomRepeatButtonMouseDown;
            }
            if (horizontalZoomSlider != null)
            {
                horizontalZoomSlider.ValueChanged -= HorizontalZoomSliderValueChanged;
                horizontalZoomSlider.PreviewMouseUp -= OnZoomSliderPreviewMouseUp;
                horizontalZoomSlider.PreviewMouseWheel -= ZoomSliderPreviewMouseWheel;
                horizontalZoomSlider.ZoomSliderPreviewMouseDownDelegate -= ZoomSliderPreviewMouseDown;
            }
            if (verticalZoomSlider != null)
            {
                verticalZoomSlider.ValueChanged -= VerticalZoomSliderValueChanged;
                verticalZoomSlider.PreviewMouseUp -= OnZoomSliderPreviewMouseUp;
                verticalZoomSlider.PreviewMouseWheel -= ZoomSliderPreviewMouseWheel;
                verticalZoomSlider.ZoomSliderPreviewMouseDownDelegate -= ZoomSliderPreviewMouseDown;
            }

            // GetTemplateChild with "as" yields null for a missing or mistyped part, and every
            // later use is guarded for that case.
            horizontalScrollBar = GetTemplateChild(namePartHorizontalScrollBar) as FlatScrollBar;
            verticalScrollBar = GetTemplateChild(namePartVerticalScrollBar) as FlatScrollBar;
            horizontalZoomSlider = GetTemplateChild(namePartHorizontalZoomSlider) as ZoomSlider;
            horizontalZoomSliderZoomInButton = GetTemplateChild(namePartHorizontalZoomSliderZoomInButton) as ZoomRepeatButton;
            horizontalZoomSliderZoomOutButton = GetTemplateChild(namePartHorizontalZoomSliderZoomOutButton) as ZoomRepeatButton;
            verticalZoomSlider = GetTemplateChild(namePartVerticalZoomSlider) as ZoomSlider;
            verticalZoomSliderZoomInButton = GetTemplateChild(namePartVerticalZoomSliderZoomInButton) as ZoomRepeatButton;
            verticalZoomSliderZoomOutButton = GetTemplateChild(namePartVerticalZoomSliderZoomOutButton) as ZoomRepeatButton;

            if (horizontalScrollBar != null)
            {
                horizontalScrollBar.PreviewMouseUp += OnScrollBarPreviewMouseUp;
                horizontalScrollBar.PreviewMouseWheel += OnHorizontalScrollBarPreviewMouseWheel;
                horizontalScrollBar.PreviewMouseLeftButtonDown += OnHorizontalScrollBarPreviewMouseLeftButtonDown;
                horizontalScrollBar.FlatScrollBarPreviewMouseDownDelegate += FlatScrollBarPreviewMouseDown;
            }
            if (verticalScrollBar != null)
            {
                verticalScrollBar.PreviewMouseUp += OnScrollBarPreviewMouseUp;
                verticalScrollBar.PreviewMouseWheel += OnVerticalScrollBarPreviewMouseWheel;
                verticalScrollBar.FlatScrollBarPreviewMouseDownDelegate += FlatScrollBarPreviewMouseDown;
            }
            if (horizontalZoomSliderZoomInButton != null)
            {
                horizontalZoomSliderZoomInButton.Click += ZoomSliderZoomInOutButtonClick;
                horizontalZoomSliderZoomInButton.ZoomRepeatButtonMouseDownDelegate += ZoomRepeatButtonMouseDown;
            }
            if (horizontalZoomSliderZoomOutButton != null)
            {
                horizontalZoomSliderZoomOutButton.Click += ZoomSliderZoomInOutButtonClick;
                horizontalZoomSliderZoomOutButton.ZoomRepeatButtonMouseDownDelegate += ZoomRepeatButtonMouseDown;
            }
            if (verticalZoomSliderZoomInButton != null)
            {
                verticalZoomSliderZoomInButton.Click += ZoomSliderZoomInOutButtonClick;
                verticalZoomSliderZoomInButton.ZoomRepeatButtonMouseDownDelegate += ZoomRepeatButtonMouseDown;
            }
            if (verticalZoomSliderZoomOutButton != null)
            {
                verticalZoomSliderZoomOutButton.Click += ZoomSliderZoomInOutButtonClick;
                verticalZoomSliderZoomOutButton.ZoomRepeatButtonMouseDownDelegate += ZoomRepeatButtonMouseDown;
            }
            if (horizontalZoomSlider != null)
            {
                horizontalZoomSlider.ValueChanged += HorizontalZoomSliderValueChanged;
                horizontalZoomSlider.PreviewMouseUp += OnZoomSliderPreviewMouseUp;
                horizontalZoomSlider.PreviewMouseWheel += ZoomSliderPreviewMouseWheel;
                horizontalZoomSlider.ZoomSliderPreviewMouseDownDelegate += ZoomSliderPreviewMouseDown;
            }
            if (verticalZoomSlider != null)
            {
                verticalZoomSlider.ValueChanged += VerticalZoomSliderValueChanged;
                verticalZoomSlider.PreviewMouseUp += OnZoomSliderPreviewMouseUp;
                verticalZoomSlider.PreviewMouseWheel += ZoomSliderPreviewMouseWheel;
                verticalZoomSlider.ZoomSliderPreviewMouseDownDelegate += ZoomSliderPreviewMouseDown;
            }

            // The zoom ranges are copied once from the view model. SetHorizontalSliderMinimum can
            // later change the horizontal minimum.
            vm = DataContext as TrackEditorViewModel;
            if (horizontalZoomSlider != null && vm != null)
            {
                horizontalZoomSlider.Minimum = vm.HorizontalZoomMinimum;
                horizontalZoomSlider.Maximum = vm.HorizontalZoomMaximum;
            }
            if (verticalZoomSlider != null && vm != null)
            {
                verticalZoomSlider.Minimum = vm.VerticalZoomMinimum;
                verticalZoomSlider.Maximum = vm.VerticalZoomMaximum;
            }

            // Each tick stops the timer before scrolling, so one Start gives one scroll. The
            // scroll calls the base ScrollToHorizontalOffset directly with the latest drag target.
            timerHorizontalAutoScrollWait.Interval = TimeSpan.FromMilliseconds(delayAutoScroll);
            timerHorizontalAutoScrollWait.Tick += (s, e) =>
            {
                timerHorizontalAutoScrollWait.Stop();
                base.ScrollToHorizontalOffset(posHorizontalAutoScroll);
            };
            timerVerticalAutoScrollWait.Interval = TimeSpan.FromMilliseconds(delayAutoScroll);
            timerVerticalAutoScrollWait.Tick += (s, e) =>
            {
                timerVerticalAutoScrollWait.Stop();
                base.ScrollToVerticalOffset(posVerticalAutoScroll);
            };
        }

        /// <summary>
        /// Pressing a zoom button, zoom slider or scroll bar gives keyboard focus back to the view
        /// model's TrackView, so keyboard input keeps going there.
        /// </summary>
        private void ZoomRepeatButtonMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            vm?.TrackView?.Focus();
        }

        private void ZoomSliderPreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            vm?.TrackView?.Focus();
        }

        private void FlatScrollBarPreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            vm?.TrackView?.Focus();
        }

        /// <summary>
        /// Each wheel event moves the slider by one zoom step in the wheel's direction, whatever
        /// the size of Delta, clamped to the slider range. For example, value 4.5, step 1 and
        /// maximum 5 give 5. With Shift held the value is left unchanged.
        /// </summary>
        private void ZoomSliderPreviewMouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            var slider = sender as ZoomSlider;
            if (slider is null)
            {
                return;
            }

            // The sender is identified by its template name rather than by reference.
            if (slider.Name == namePartHorizontalZoomSlider && horizontalZoomSlider != null)
            {
                if ((Keyboard.Modifiers & ModifierKeys.Shift) == 0)
                {
                    var step = (e.Delta > 0) ? Track.horizontalZoomStep : -Track.horizontalZoomStep;
                    horizontalZoomSlider.Value = Math.Clamp(
                        horizontalZoomSlider.Value + step,
                        horizontalZoomSlider.Minimum,
                        horizontalZoomSlider.Maximum);
                }
            }
            else if (slider.Name == namePartVerticalZoomSlider && verticalZoomSlider != null)
            {
                if ((Keyboard.Modifiers & ModifierKeys.Shift) == 0)
                {
                    var step = (e.Delta > 0) ? Track.verticalZoomStep : -Track.verticalZoomStep;
                    verticalZoomSlider.Value = Math.Clamp(
                        verticalZoomSlider.Value + step,
                        verticalZoomSlider.Minimum,
                        verticalZoomSlider.Maximum);
                }
            }
            // The event is marked handled in every case past the sender check, including with
            // Shift held. This stops the wheel from also scrolling the viewer or reaching the
            // slider's own handling.
            e.Handled = true;
        }

        /// <summary>
        /// A RepeatButton raises Click repeatedly while held, so holding a button keeps stepping
        /// the zoom. Each step is clamped to the slider's Minimum/Maximum, and setting Value raises
        /// ValueChanged, which re-anchors the scroll.
        /// </summary>
        private void ZoomSliderZoomInOutButtonClick(object sender, System.Windows.RoutedEventArgs e)
        {
            var button = sender as RepeatButton;
            if (button is null)
            {
                return;
            }

            // Any zoom button click clears the flag set when the user scrolled horizontally during
            // playback.
            ShouldDisableAutoScroll = false;
            if (button.Name == namePartHorizontalZoomSliderZoomInButton && horizontalZoomSlider != null)
            {
                var value = horizontalZoomSlider.Value;
                var max = horizontalZoomSlider.Maximum;
                value += Track.horizontalZoomStep;
                value = value > max ? max : value;
                horizontalZoomSlider.Value = value;
            }
            else if (button.Name == namePartHorizontalZoomSliderZoomOutButton && horizontalZoomSlider != null)
            {
                var value = horizontalZoomSlider.Value;
                var min = horizontalZoomSlider.Minimum;
                value -= Track.horizontalZoomStep;
                value = value < min ? min : value;
                horizontalZoomSlider.Value = value;
            }
            else if (button.Name == namePartVerticalZoomSliderZoomInButton && verticalZoomSlider != null)
            {
                var value = verticalZoomSlider.Value;
                var max = verticalZoomSlider.Maximum;
                value += Track.verticalZoomStep;
                value = value > max ? max : value;
                verticalZoomSlider.Value = value;
            }
            else if (button.Name == namePartVerticalZoomSliderZoomOutButton && verticalZoomSlider != null)
            {
                var value = verticalZoomSlider.Value;
                var min = verticalZoomSlider.Minimum;
                value -= Track.verticalZoomStep;
                value = value < min ? min : value;
                verticalZoomSlider.Value = value;
            }
        }

        /// <summary>
        /// Rescales the horizontal offset so a chosen content point stays put. That point is
        /// vm.HorizontalZoomCenter if set, otherwise the viewport's center in content coordinates.
        /// Its x is multiplied by the current vm.HorizontalZoomMagnitude divided by the magnitude
        /// computed from the old slider value, then the view is scrolled so the point sits at
        /// anchorX. Example: viewport 800, offset 1000, no center: point 1400, anchor 400. Going
        /// from magnitude 1 to 2 gives 2800 − 400 = 2400, plus vm.HorizontalScrollAfterZoom.
        /// </summary>
        private void HorizontalZoomSliderValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (vm is null)
            {
                return;
            }

            ShouldDisableAutoScroll = false;
            // Re-anchoring is skipped when the old value is 0, the properties' default, as on the
            // first value assigned.
            if (e.OldValue != 0)
            {
                var viewportCenterPosX = ViewportWidth / 2;

                var zoomCenterPositionX = vm.HorizontalZoomCenter ?? HorizontalOffset + viewportCenterPosX;

                // When holding the view position, the anchor is the center's current screen x.
                // Nullable lifting makes a null center give null, which falls back to the viewport
                // middle.
                var anchorX =
                    vm.ShouldHoldViewCenterPositionOnZoom ?
                        (vm.HorizontalZoomCenter - HorizontalOffset) ?? viewportCenterPosX :
                        viewportCenterPosX;

                var oldMagnitude = EditorViewModelBase.ZoomSliderValueToMagnitude(
                    e.OldValue, Track.horizontalZoomRate, Track.minHorizontalZoomRange, Track.horizontalZoomStep, Track.offsetHorizontalZoom);

                var moveXOfPos = (zoomCenterPositionX * vm.HorizontalZoomMagnitude / oldMagnitude) - anchorX;

                // Layout is updated first so the extent reflects the new zoom before scrolling.
                // Otherwise the scroll could be limited by the extent from before the zoom.
                UpdateLayout();
                ScrollToHorizontalOffset(moveXOfPos + vm.HorizontalScrollAfterZoom);
            }
            // These one-shot settings are cleared even when no scrolling happened, so a center set
            // for one zoom does not affect the next.
            vm.HorizontalZoomCenter = null;
            vm.ShouldHoldViewCenterPositionOnZoom = false;
        }

        /// <summary>
        /// Two modes are used. Track-anchored mode keeps a fractional y inside one track at the
        /// viewport center. Otherwise the offset is scaled by new/old slider value around the
        /// viewport center.
        /// </summary>
        private void VerticalZoomSliderValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (vm is null)
            {
                return;
            }

            ShouldDisableAutoScroll = false;
            var viewportCenterPosY = ViewportHeight / 2;

            // Track heights are recomputed at the new zoom, and each enabled lane is normalized
            // separately before being summed. Example: target trackNo 1, y 0.5, track 0 totalling
            // 120 and track 1 totalling 100, viewport height 400: (120 + 50) − 200 = −30, plus
            // vm.VerticalScrollAfterZoom.
            if (vm.VerticalZoomCenterTrackParam.enable)
            {
                if (vm.VSMSequence is { } seq && vm.TrackView != null)
                {
                    double curPos = 0.0;
                    // The index pairs each track with the trackNo being searched for. If no index
                    // matches, or there is no sequence or TrackView, no scroll happens, but the
                    // settings are still reset below.
                    foreach (var (track, i) in seq.Tracks.Select((track, index) => (track, index)))
                    {
                        void normalize(ref double value)
                        {
                            value = TrackEditorViewModel.NormalizeTrackHeight(value);
                        }
                        var trackHeight = (e.NewValue * track.HeightTrackLane);
                        normalize(ref trackHeight);
                        // A folded lane adds no height, so folded and unfolded tracks contribute
                        // different amounts.
                        if (!track.IsFoldedVolumeLane)
                        {
                            var laneHeight = (e.NewValue * track.HeightVolumeLane);
                            normalize(ref laneHeight);
                            trackHeight += laneHeight;
                        }
                        if (!track.IsFoldedPanpotLane)
                        {
                            var laneHeight = (e.NewValue * track.HeightPanpotLane);
                            normalize(ref laneHeight);
                            trackHeight += laneHeight;
                        }

                        if (vm.VerticalZoomCenterTrackParam.trackNo == i)
                        {
                            var moveYOfPos = (curPos + trackHeight * vm.VerticalZoomCenterTrackParam.y) - viewportCenterPosY;
                            ScrollToVerticalOffset(moveYOfPos + vm.VerticalScrollAfterZoom);
                            break;
                        }
                        curPos += trackHeight;
                    }
                }
            }
            else
            {
                // The slider value is used directly as the scale factor. Example: offset 100,
                // viewport 400, old 1, new 2: center 300 becomes 600, minus 200 gives offset 400.
                // An old value of 0 is skipped so the division is never by zero.
                if (e.OldValue != 0)
                {
                    var zoomCenterPositionY = VerticalOffset + viewportCenterPosY;
                    var moveYOfPos = (e.NewValue * zoomCenterPositionY / e.OldValue) - viewportCenterPosY;
                    ScrollToVerticalOffset(moveYOfPos + vm.VerticalScrollAfterZoom);
                }
            }
            // Resetting the track-anchor settings leaves later zooms in proportional mode unless
            // they are set again.
            vm.VerticalZoomCenterTrackParam = (false, 0, 0);
            vm.ShouldHoldViewCenterPositionOnZoom = false;
        }

        /// <summary>
        /// Does nothing before a template with the horizontal slider is applied. Changing Minimum
        /// makes the slider coerce its Value into range, and if that changes Value, ValueChanged
        /// runs the re-anchoring handler.
        /// </summary>
        public void SetHorizontalSliderMinimum(double min)
        {
            if (horizontalZoomSlider == null)
            {
                return;
            }
            horizontalZoomSlider.Minimum = min;
        }

        /// <summary>
        /// A position right of the viewport targets pos − ViewportWidth, so pos lands on the right
        /// edge; a position left of it targets pos itself. Example: offset 0, width 800, pos 900
        /// gives target 100. A running timer is not restarted, so ongoing updates only move the
        /// target. A position inside the view stops the timer and cancels the pending scroll.
        /// </summary>
        private void HorizontalDragScrollPropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            var pos = (double)args.NewValue;
            if (HorizontalOffset + ViewportWidth < pos)
            {
                posHorizontalAutoScroll = pos - ViewportWidth;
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
        /// Same rules as the horizontal case using VerticalOffset and ViewportHeight. Example:
        /// offset 200, height 300, pos 550 gives target 250 after the delay.
        /// </summary>
        private void VerticalDragScrollPropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            var pos = (double)args.NewValue;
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
        /// Only AutoScrollMode.On follows the playhead. The tick is converted to an integer and
        /// multiplied by WidthPerTick to get a content x. Example: WidthPerTick 0.1 and tick 12000
        /// give x 1200, which is outside offset 0 with width 800, so the view scrolls to 1200 −
        /// ScrollPartLeftMargin. A position inside the view causes no scroll.
        /// </summary>
        private void SongPositionPropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            if (vm is null)
            {
                return;
            }

            if (vm.AutoScrollMode != AutoScrollMode.On)
            {
                return;
            }

            var x = (int)(long)(VOCALOID.VSM.VSMAbsTick)args.NewValue * vm.WidthPerTick;

            if (x < HorizontalOffset || HorizontalOffset + ViewportWidth < x)
            {
                base.ScrollToHorizontalOffset(x - Track.ScrollPartLeftMargin);
            }
        }

        /// <summary>
        /// On mouse up the track view is reached through the main window rather than through vm.
        /// This refocuses it even when vm is null, as long as that path resolves.
        /// </summary>
        private void OnScrollBarPreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            ((System.Windows.Application.Current?.MainWindow as MainWindow)?.xTrackEditorDiv?.xTrackView)?.Focus();
        }

        /// <summary>
        /// Gives keyboard focus back to the same track view after a zoom slider is released.
        /// </summary>
        private void OnZoomSliderPreviewMouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            ((System.Windows.Application.Current?.MainWindow as MainWindow)?.xTrackEditorDiv?.xTrackView)?.Focus();
        }

        /// <summary>
        /// Scrolls by the raw wheel Delta in pixels from ContentHorizontalOffset, with the sign
        /// flipped by the user setting. For example, Delta +120 without reversal moves 120 pixels
        /// left. The event is marked handled so the scroll bar does not scroll again, and during
        /// playback the auto-scroll flag is set.
        /// </summary>
        private void OnHorizontalScrollBarPreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            var direction = UserSettings.Instance.ReverseHorizontalScrollDirectionWithMouseWheel ? -1 : 1;
            ScrollToHorizontalOffset(ContentHorizontalOffset - e.Delta * direction);
            e.Handled = true;

            if (App.AudioPlayer?.IsPlaying ?? false)
            {
                ShouldDisableAutoScroll = true;
            }
        }

        /// <summary>
        /// Pressing the horizontal scroll bar during playback sets ShouldDisableAutoScroll; only
        /// zoom actions clear it.
        /// </summary>
        private void OnHorizontalScrollBarPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (App.AudioPlayer?.IsPlaying ?? false)
            {
                ShouldDisableAutoScroll = true;
            }
        }

        /// <summary>
        /// With Shift held, the vertical bar's wheel scrolls horizontally through the horizontal
        /// handler. Without Shift the event is left unhandled, so normal vertical wheel scrolling
        /// proceeds.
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
