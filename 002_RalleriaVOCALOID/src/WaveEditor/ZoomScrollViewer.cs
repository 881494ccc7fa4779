/*
 * Hosts the wave editor's scrolling area and wires its horizontal scroll bar, zoom slider and zoom
 * in/out buttons, which it takes from the control template. Slider changes re-scroll the view so
 * that a chosen point stays put on screen while the content scale changes. A drag position near
 * the viewport edges moves the view after a short timer delay. The song position moves the view
 * when auto-scroll is on. Most mouse interactions on the parts hand keyboard focus back to the
 * wave view, and user scrolling during playback raises ShouldDisableAutoScroll.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

using Ralleria.VOCALOID.VSM;
using Ralleria.VOCALOID.Design.UI;

namespace Ralleria.VOCALOID.WaveEditor
{
    [TemplatePart(Name = namePartHorizontalScrollBar, Type = typeof(FlatScrollBar))]
    [TemplatePart(Name = namePartHorizontalZoomSlider, Type = typeof(ZoomSlider))]
    [TemplatePart(Name = namePartHorizontalZoomSliderZoomInButton, Type = typeof(ZoomRepeatButton))]
    [TemplatePart(Name = namePartHorizontalZoomSliderZoomOutButton, Type = typeof(ZoomRepeatButton))]
    public class ZoomScrollViewer : ScrollViewerBase
    {
        /// <summary>
        /// Wait in milliseconds before a pending drag auto-scroll is applied.
        /// </summary>
        private const double delayAutoScroll = 100;
        private const string namePartHorizontalScrollBar = "PART_HorizontalScrollBar";
        private const string namePartHorizontalZoomSlider = "PART_HorizontalZoomSlider";
        private const string namePartHorizontalZoomSliderZoomInButton = "PART_HorizontalZoomSliderZoomInButton";
        private const string namePartHorizontalZoomSliderZoomOutButton = "PART_HorizontalZoomSliderZoomOutButton";
        private FlatScrollBar horizontalScrollBar;
        private ZoomSlider horizontalZoomSlider;
        private ZoomRepeatButton horizontalZoomSliderZoomInButton;
        private ZoomRepeatButton horizontalZoomSliderZoomOutButton;

        /// <summary>
        /// One-shot timer: each Tick stops it and scrolls to posHorizontalAutoScroll, so only the
        /// latest target within the wait is used.
        /// </summary>
        private readonly DispatcherTimer timerHorizontalAutoScrollWait = new();
        /// <summary>
        /// Target horizontal offset for the pending drag auto-scroll, written by
        /// HorizontalDragScrollPropertyChanged and read on the timer tick.
        /// </summary>
        private double posHorizontalAutoScroll;
		protected WaveEditorViewModel VM { get; set; }
        /// <summary>
        /// Set to true when the user scrolls the horizontal bar while audio is playing; this class
        /// never resets it.
        /// </summary>
        public bool ShouldDisableAutoScroll { get; set; } = false;
        /// <summary>
        /// Each new value is copied into VM.ViewCanvasHorizontalZoom once a view model is attached.
        /// </summary>
        public static readonly DependencyProperty SliderHorizontalZoomProperty
            = DependencyProperty.Register(
                nameof(SliderHorizontalZoom),
                typeof(double),
                typeof(ZoomScrollViewer),
                new PropertyMetadata(
                    0.0,
                    (d, e) => (d as ZoomScrollViewer)?.SliderHorizontalZoomPropertyChanged(e)));
        public double SliderHorizontalZoom
        {
            get => (double)GetValue(SliderHorizontalZoomProperty);
            set => SetValue(SliderHorizontalZoomProperty, value);
        }

        /// <summary>
        /// Shares the view model's property identity through AddOwner; each change may queue a
        /// delayed edge auto-scroll.
        /// </summary>
        public static readonly DependencyProperty HorizontalDragScrollProperty
            = WaveEditorViewModel.HorizontalDragScrollProperty.AddOwner(
                typeof(ZoomScrollViewer),
                new PropertyMetadata(
                    0.0,
                    (d, e) => (d as ZoomScrollViewer)?.HorizontalDragScrollPropertyChanged(e)));
        public double HorizontalDragScroll
        {
            get => (double)GetValue(HorizontalDragScrollProperty);
            set => SetValue(HorizontalDragScrollProperty, value);
        }

        /// <summary>
        /// Defaults to tick -1; changes move the view only in AutoScrollMode.On.
        /// </summary>
        public static readonly DependencyProperty SongPositionProperty
            = MainViewModel.SongPositionProperty.AddOwner(
                typeof(ZoomScrollViewer),
                new PropertyMetadata(
                    (VSMAbsTick)(-1L),
                    (d, e) => (d as ZoomScrollViewer)?.SongPositionPropertyChanged(e)));
        public VSMAbsTick SongPosition
        {
            get => (VSMAbsTick)GetValue(SongPositionProperty);
            set => SetValue(SongPositionProperty, value);
        }

        static ZoomScrollViewer()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ZoomScrollViewer), new FrameworkPropertyMetadata(typeof(ZoomScrollViewer)));
        }

		public override void OnApplyTemplate()
        {
			base.OnApplyTemplate();

            // Initialize
			if (horizontalScrollBar != null)
			{
				// Detach from the previous template's parts before looking up new ones, so
				// re-applying a template neither leaves handlers on old parts nor subscribes
				// twice.
				horizontalScrollBar.PreviewMouseUp -= OnScrollBarPreviewMouseUp;
				horizontalScrollBar.PreviewMouseWheel -= OnHorizontalScrollBarPreviewMouseWheel;
				horizontalScrollBar.PreviewMouseLeftButtonDown -= OnHorizontalScrollBarPreviewMouseLeftButtonDown;
				horizontalScrollBar.FlatScrollBarPreviewMouseDownDelegate -= FlatScrollBarPreviewMouseDown;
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
			if (horizontalZoomSlider != null)
			{
				horizontalZoomSlider.ValueChanged -= HorizontalZoomSliderValueChanged;
				horizontalZoomSlider.PreviewMouseUp -= OnZoomSliderPreviewMouseUp;
				horizontalZoomSlider.PreviewMouseWheel -= ZoomSliderPreviewMouseWheel;
				horizontalZoomSlider.ZoomSliderPreviewMouseDownDelegate -= ZoomSliderPreviewMouseDown;
			}

            // Get parts
            horizontalScrollBar = GetTemplateChild(namePartHorizontalScrollBar) as FlatScrollBar;
            horizontalZoomSlider = GetTemplateChild(namePartHorizontalZoomSlider) as ZoomSlider;
            horizontalZoomSliderZoomInButton = GetTemplateChild(namePartHorizontalZoomSliderZoomInButton) as ZoomRepeatButton;
            horizontalZoomSliderZoomOutButton = GetTemplateChild(namePartHorizontalZoomSliderZoomOutButton) as ZoomRepeatButton;

            // Attach to event handler
            if (horizontalScrollBar != null)
            {
				horizontalScrollBar.PreviewMouseUp += OnScrollBarPreviewMouseUp;
				horizontalScrollBar.PreviewMouseWheel += OnHorizontalScrollBarPreviewMouseWheel;
				horizontalScrollBar.PreviewMouseLeftButtonDown += OnHorizontalScrollBarPreviewMouseLeftButtonDown;
				horizontalScrollBar.FlatScrollBarPreviewMouseDownDelegate +=  FlatScrollBarPreviewMouseDown;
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
            if (horizontalZoomSlider != null)
            {
				horizontalZoomSlider.ValueChanged += HorizontalZoomSliderValueChanged;
				horizontalZoomSlider.PreviewMouseUp += OnZoomSliderPreviewMouseUp;
				horizontalZoomSlider.PreviewMouseWheel += ZoomSliderPreviewMouseWheel;
                horizontalZoomSlider.ZoomSliderPreviewMouseDownDelegate += ZoomSliderPreviewMouseDown;
			}

            // VM is taken from DataContext only here, so it reflects the DataContext at the time
            // the template was applied.
            VM = DataContext as WaveEditorViewModel;
			if (horizontalZoomSlider != null && VM != null)
			{
                horizontalZoomSlider.Minimum = VM.HorizontalZoomMinimum;
                horizontalZoomSlider.Maximum = VM.HorizontalZoomMaximum;
                // Range comes from the view model, while SmallChange is fixed at one slider unit.
                horizontalZoomSlider.SmallChange = 1;
            }

			timerHorizontalAutoScrollWait.Interval = TimeSpan.FromMilliseconds(delayAutoScroll);
			timerHorizontalAutoScrollWait.Tick += (s, e) =>
			{
				timerHorizontalAutoScrollWait.Stop();
				ScrollToHorizontalOffset(posHorizontalAutoScroll);
			};
		}

		/// <summary>
		/// The focus handlers here and below return keyboard focus to the shared wave view after a
		/// part is pressed or released, if that view exists.
		/// </summary>
		private void ZoomRepeatButtonMouseDown(object sender, MouseButtonEventArgs e)
        {
            WaveEditorViewModel.WaveView?.Focus();
		}

		private void ZoomSliderPreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			WaveEditorViewModel.WaveView?.Focus();
		}

		private void FlatScrollBarPreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			WaveEditorViewModel.WaveView?.Focus();
		}

		private void ZoomSliderPreviewMouseWheel(object sender, MouseWheelEventArgs e)
		{
			// Only Slider senders are handled; the name check below limits the effect to the
			// horizontal zoom part.
			if ((sender as Slider) is not { } ctrl) return;

            // Horizontal
            if (ctrl.Name == namePartHorizontalZoomSlider && horizontalZoomSlider != null)
            {
                // Any wheel notch moves exactly one unit, whatever the size of Delta; for example,
                // with the value already at Maximum, wheel up leaves it at Maximum.
                var step = e.Delta > 0 ? 1 : -1;
                horizontalZoomSlider.Value = Math.Clamp(horizontalZoomSlider.Value + step, horizontalZoomSlider.Minimum, horizontalZoomSlider.Maximum);
			}

            // Marks the wheel event handled even when the name check fails, so the slider's own
            // wheel handling does not run.
            e.Handled = true;
		}

		private void ZoomSliderZoomInOutButtonClick(object sender, RoutedEventArgs e)
		{
			// The buttons step by Wave.horizontalZoomStep rather than by 1, clamped to the slider
			// range; without a slider part nothing happens.
			if (sender is not ZoomRepeatButton ctrl || horizontalZoomSlider == null) return;

			if (ctrl.Name == namePartHorizontalZoomSliderZoomInButton)
			{
				var v = horizontalZoomSlider.Value;
				var max = horizontalZoomSlider.Maximum;
                v += Wave.horizontalZoomStep;
				v = v > max ? max : v;
				horizontalZoomSlider.Value = v;
			}
			else if (ctrl.Name == namePartHorizontalZoomSliderZoomOutButton)
			{
				var v = horizontalZoomSlider.Value;
				var min = horizontalZoomSlider.Minimum;
                v -= Wave.horizontalZoomStep;
				v = v < min ? min : v;
				horizontalZoomSlider.Value = v;
			}
		}

		private void OnScrollBarPreviewMouseUp(object sender, MouseButtonEventArgs e)
		{
			WaveEditorViewModel.WaveView?.Focus();
		}
		
		private void OnZoomSliderPreviewMouseUp(object sender, MouseButtonEventArgs e)
		{
			WaveEditorViewModel.WaveView?.Focus();
		}

		private void OnHorizontalScrollBarPreviewMouseWheel(object sender, MouseWheelEventArgs e)
		{
			var reverseFactor = UserSettings.Instance.ReverseHorizontalScrollDirectionWithMouseWheel ? -1 : 1;
			// A positive Delta lowers the offset, scrolling left by Delta pixels; the user setting
			// flips the sign, so Delta 120 then scrolls 120 pixels right.
			ScrollToHorizontalOffset(ContentHorizontalOffset - e.Delta * reverseFactor);
			e.Handled = true;
			if (App.AudioPlayer?.IsPlaying == true)
			{
				ShouldDisableAutoScroll = true;
			}
		}

		private void OnHorizontalScrollBarPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// Pressing on the scroll bar during playback counts as a manual scroll as well.
			if (App.AudioPlayer?.IsPlaying == true)
			{
				ShouldDisableAutoScroll = true;
			}
		}

		/// <summary>
		/// Re-scrolls after a zoom so the zoom center keeps its screen position, then clears the
		/// one-shot center state in the view model.
		/// </summary>
		internal void HorizontalZoomSliderValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			if (VM == null) return;
			// A change from 0, such as the first coercion from the slider's default value, only
			// clears the center state and does not scroll.
			if (e.OldValue != 0)
			{
				var centerOffset = ViewportWidth / 2;
				// Zoom center in current content pixels: the view model's point if set, otherwise
				// the middle of the viewport.
				var zoomCenter = VM.HorizontalZoomCenter ?? HorizontalOffset + centerOffset;
				// Screen x where the center should land: the point's current position inside the
				// viewport when holding is requested and a center exists, otherwise the viewport
				// middle; a null center makes the subtraction null, which also falls back to the
				// middle.
				var scrollToCenter = VM.ShouldHoldViewCenterPositionOnZoom ? (VM.HorizontalZoomCenter - HorizontalOffset) ?? centerOffset : centerOffset;
				var base_old_range = EditorViewModelBase.ZoomSliderValueToMagnitude(e.OldValue, Wave.horizontalZoomRate, Wave.minHorizontalZoomRange, Wave.horizontalZoomStep);
				// Example: offset 1000, viewport 800, no center, so zoomCenter is 1400 and
				// scrollToCenter is 400; if the magnitude ratio is 2, scroll is 2800 - 400 = 2400,
				// keeping that content point at the viewport middle.
				var scroll = zoomCenter * VM.HorizontalZoomMagnitude / base_old_range - scrollToCenter;
				this.UpdateLayout();  // forcely run CalculatorExtentWidth (refer to the code: https://github.com/dotnet/wpf/blob/master/src/Microsoft.DotNet.Wpf/src/PresentationFramework/System/Windows/Controls/ScrollViewer.cs)
				ScrollToHorizontalOffset(scroll);
			}
			// Cleared after every change so the next zoom without an explicit center uses the
			// viewport middle.
			VM.HorizontalZoomCenter = null;
			VM.ShouldHoldViewCenterPositionOnZoom = false;
		}

		private void HorizontalDragScrollPropertyChanged(DependencyPropertyChangedEventArgs e)
		{
			var pos = (double)e.NewValue;
			// Example with offset 1000 and viewport 800: pos 1900 passes the right edge at 1800,
			// giving target 1100, which puts pos on the right edge; pos 900 gives target 900 on
			// the left edge.
			if (HorizontalOffset + ViewportWidth < pos)
			{
				posHorizontalAutoScroll = pos - ViewportWidth;
				// The timer is not restarted while running, so continued dragging updates the
				// target but the scroll still happens within one wait.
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
				// A position back inside the viewport cancels any pending scroll.
				timerHorizontalAutoScrollWait.Stop();
			}
		}

		private void SongPositionPropertyChanged(DependencyPropertyChangedEventArgs e)
		{
			if (VM == null) return;
			if (VM.AutoScrollMode != AutoScrollMode.On) return;

			// The tick is cast to int and then scaled, e.g. tick 480 with WidthPerTick 0.5 gives x
			// 240.
			var pos = (int)(VSMAbsTick)e.NewValue * VM.WidthPerTick;
			if (pos < HorizontalOffset || HorizontalOffset + ViewportWidth < pos)
			{
				// Only a position outside the viewport moves the view, placing it
				// ScrollPartLeftMargin pixels from the left edge.
				ScrollToHorizontalOffset(pos - Wave.ScrollPartLeftMargin);
			}
		}

		private void SliderHorizontalZoomPropertyChanged(DependencyPropertyChangedEventArgs e)
		{
			if (VM == null) return;

			VM.ViewCanvasHorizontalZoom = (double)e.NewValue;
		}

		/// <summary>
		/// Does nothing without the slider part; a new minimum above the current value makes WPF
		/// coerce Value, which raises ValueChanged and its re-scroll.
		/// </summary>
		public void SetHorizontalSliderMinimum(double min)
		{
			if (horizontalZoomSlider == null)
			{
				return;
			}

			horizontalZoomSlider.Minimum = min;
		}
	}
}
