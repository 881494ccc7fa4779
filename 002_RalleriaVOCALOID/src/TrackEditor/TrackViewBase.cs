/*
 * Base control for track views that keeps a context menu placement rectangle in step with the
 * scroll offsets and viewport size, and routes view model redraw requests to an abstract
 * UpdateView. Each of the four offset and size dependency properties rebuilds
 * ContextMenuPlacementRectangle in its change callback from its own new value and the current
 * values of the other three. The constructor makes the control focusable, clears temporary editor
 * and quantize settings whenever a context menu opens, and takes keyboard focus on mouse down.
 * AddUpdateViewEvent and RemoveUpdateViewEvent attach and detach UpdateView on the
 * TrackEditorViewModel found in DataContext.
 */
namespace Ralleria.VOCALOID.TrackEditor
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using Ralleria.VOCALOID.VSM;

    public abstract class TrackViewBase : UserControl
    {
        /// <summary>
        /// The default is written as 0.0 because a dependency property's default must match its
        /// registered type, and an int 0 would be rejected at registration. Setting
        /// HorizontalOffset to 120 with VerticalOffset 40 and a viewport of 800 by 300 yields a
        /// placement rect at (120, 40) sized 800 by 300.
        /// </summary>
        public static readonly DependencyProperty HorizontalOffsetProperty =
            DependencyProperty.Register(
                nameof(HorizontalOffset),
                typeof(double),
                typeof(TrackViewBase),
                new(0.0, new PropertyChangedCallback((d, e) =>
                {
                    if (d is TrackViewBase target)
                    {
                        target.ContextMenuPlacementRectangle = new(
                            (double)e.NewValue,
                            target.VerticalOffset,
                            target.ViewportWidth,
                            target.ViewportHeight);
                    }
                })));

        public static readonly DependencyProperty VerticalOffsetProperty =
            DependencyProperty.Register(
                nameof(VerticalOffset),
                typeof(double),
                typeof(TrackViewBase),
                new(0.0, new PropertyChangedCallback((d, e) =>
                {
                    if (d is TrackViewBase target)
                    {
                        target.ContextMenuPlacementRectangle = new(
                            target.HorizontalOffset,
                            (double)e.NewValue,
                            target.ViewportWidth,
                            target.ViewportHeight);
                    }
                })));

        public static readonly DependencyProperty ViewportWidthProperty =
            DependencyProperty.Register(
                nameof(ViewportWidth),
                typeof(double),
                typeof(TrackViewBase),
                new(0.0, new PropertyChangedCallback((d, e) =>
                {
                    if (d is TrackViewBase target)
                    {
                        // Rect refuses a negative width or height, so ViewportWidth and
                        // ViewportHeight must not be set below zero.
                        target.ContextMenuPlacementRectangle = new(
                            target.HorizontalOffset,
                            target.VerticalOffset,
                            (double)e.NewValue,
                            target.ViewportHeight);
                    }
                })));

        public static readonly DependencyProperty ViewportHeightProperty =
            DependencyProperty.Register(
                nameof(ViewportHeight),
                typeof(double),
                typeof(TrackViewBase),
                new(0.0, new PropertyChangedCallback((d, e) =>
                {
                    if (d is TrackViewBase target)
                    {
                        target.ContextMenuPlacementRectangle = new(
                            target.HorizontalOffset,
                            target.VerticalOffset,
                            target.ViewportWidth,
                            (double)e.NewValue);
                    }
                })));

        /// <summary>
        /// Has no callback and no default of its own, so it holds default(Rect), all zeros, until
        /// one of the four properties above first changes value.
        /// </summary>
        public static readonly DependencyProperty ContextMenuPlacementRectangleProperty =
            DependencyProperty.Register(
                nameof(ContextMenuPlacementRectangle),
                typeof(Rect),
                typeof(TrackViewBase));

        /// <summary>
        /// Like VerticalDirectScroll, registered without metadata, so it defaults to 0 and setting
        /// it does not rebuild the placement rectangle.
        /// </summary>
        public static readonly DependencyProperty HorizontalDirectScrollProperty =
            DependencyProperty.Register(
                nameof(HorizontalDirectScroll),
                typeof(double),
                typeof(TrackViewBase));

        public static readonly DependencyProperty VerticalDirectScrollProperty =
            DependencyProperty.Register(
                nameof(VerticalDirectScroll),
                typeof(double),
                typeof(TrackViewBase));

        public double HorizontalOffset
        {
            get { return (double)GetValue(HorizontalOffsetProperty); }
            set { SetValue(HorizontalOffsetProperty, value); }
        }

        public double VerticalOffset
        {
            get { return (double)GetValue(VerticalOffsetProperty); }
            set { SetValue(VerticalOffsetProperty, value); }
        }

        public double ViewportWidth
        {
            get { return (double)GetValue(ViewportWidthProperty); }
            set { SetValue(ViewportWidthProperty, value); }
        }

        public double ViewportHeight
        {
            get { return (double)GetValue(ViewportHeightProperty); }
            set { SetValue(ViewportHeightProperty, value); }
        }

        public Rect ContextMenuPlacementRectangle
        {
            get { return (Rect)GetValue(ContextMenuPlacementRectangleProperty); }
            set { SetValue(ContextMenuPlacementRectangleProperty, value); }
        }

        public double HorizontalDirectScroll
        {
            get { return (double)GetValue(HorizontalDirectScrollProperty); }
            set { SetValue(HorizontalDirectScrollProperty, value); }
        }

        public double VerticalDirectScroll
        {
            get { return (double)GetValue(VerticalDirectScrollProperty); }
            set { SetValue(VerticalDirectScrollProperty, value); }
        }

        protected TrackViewBase()
        {
            // Needed so that Focus() in OnTrackViewMouseDown can give the view keyboard focus.
            Focusable = true;
            ContextMenuOpening += OnContextMenuOpening;
            MouseDown += OnTrackViewMouseDown;
        }

        /// <summary>
        /// The signature must fit UpdateViewEvent's delegate, because AddUpdateViewEvent subscribes
        /// this method to it directly.
        /// </summary>
        protected abstract void UpdateView(
            object sender,
            UpdateViewTypeFlag typeFlags,
            UpdateObserverNotifyEventArgs observer = null,
            object addition = null);

        private void OnContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // Does nothing when there is no application main window of type MainWindow or its
            // DataContext is not a MainViewModel.
            if (Application.Current?.MainWindow is MainWindow mainWindow &&
                mainWindow.DataContext is MainViewModel mainVM)
            {
                // EditorMode may be null and is then skipped, while the quantize reset runs
                // whenever a MainViewModel was found.
                mainVM.EditorMode?.ClearTemporarySettings();
                mainVM.ClearTemporaryQuantizeSettings();
            }
        }

        private void OnTrackViewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // The press is marked handled only if focus was taken, so ancestors' ordinary
            // MouseDown handlers see it only when focusing fails.
            if (Focus() is true)
            {
                e.Handled = true;
            }
        }

        public void AddUpdateViewEvent()
        {
            // Silent no-op until DataContext holds a TrackEditorViewModel, so this should be
            // called after DataContext is set.
            if (DataContext is not TrackEditorViewModel vm)
            {
                return;
            }

            vm.UpdateViewEvent += UpdateView;
        }

        public void RemoveUpdateViewEvent()
        {
            // Removes the handler from whatever view model DataContext holds now, so it must run
            // before DataContext is replaced to undo the subscription made by AddUpdateViewEvent.
            if (DataContext is not TrackEditorViewModel vm)
            {
                return;
            }

            vm.UpdateViewEvent -= UpdateView;
        }
    }
}
