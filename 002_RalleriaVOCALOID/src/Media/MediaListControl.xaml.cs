/*
 * Hosts the media ListView, attaches MediaDragBehavior to it in code, and re-raises list activity
 * as its own bubbling routed events: Click, DoubleClick, Select and DragWillBegin. A single click
 * is deferred. Mouse-up starts a 200 ms one-shot timer, and Click is raised on the UI thread only
 * if no double-click came close in time and clickEventController accepts the current selected
 * index. Selection changes feed the same controller. Both selection changes and mouse-ups clear
 * the list's IsDraggingItem flag. It also finds and selects a list item by clip ID.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Xaml.Behaviors;

namespace Ralleria.VOCALOID.Media
{
    /// <summary>
    /// Interaction logic for MediaListControl.xaml
    /// </summary>
    public partial class MediaListControl : UserControl
    {
        /// <summary>
        /// Shared by the selection handler, which appends each new selected index, and the deferred
        /// click check, which asks whether a click is valid for the current index.
        /// </summary>
        readonly ClickEventController clickEventController = new ClickEventController();

        #region RoutedEvent's
        // Define the DoubleClick event
        public static readonly RoutedEvent DoubleClickEvent = EventManager.RegisterRoutedEvent("DoubleClick", RoutingStrategy.Bubble,
            typeof(RoutedEventHandler), typeof(MediaListControl));

        public event RoutedEventHandler DoubleClick
        {
            add { AddHandler(DoubleClickEvent, value); }
            remove { RemoveHandler(DoubleClickEvent, value); }
        }

        /// <summary>
        /// The given sender becomes the event source. The event itself is raised on this control,
        /// not on the inner list.
        /// </summary>
        void RaiseDoubleClickEvent(object sender)
        {
            RoutedEventArgs newEventArgs = new RoutedEventArgs(DoubleClickEvent, sender);
            RaiseEvent(newEventArgs);
        }

        public static readonly RoutedEvent ClickEvent = EventManager.RegisterRoutedEvent("Click", RoutingStrategy.Bubble,
            typeof(RoutedEventHandler), typeof(MediaListControl));

        public event RoutedEventHandler Click
        {
            add { AddHandler(ClickEvent, value); }
            remove { RemoveHandler(ClickEvent, value); }
        }

        void RaiseClickEvent(object sender)
        {
            RoutedEventArgs newEventArgs = new RoutedEventArgs(ClickEvent, sender);
            RaiseEvent(newEventArgs);
        }

        public static readonly RoutedEvent SelectEvent = EventManager.RegisterRoutedEvent("Select", RoutingStrategy.Bubble,
            typeof(RoutedEventHandler), typeof(MediaListControl));

        public event RoutedEventHandler Select
        {
            add { AddHandler(SelectEvent, value); }
            remove { RemoveHandler(SelectEvent, value); }
        }

        void RaiseSelectEvent(object sender)
        {
            RoutedEventArgs newEventArgs = new RoutedEventArgs(SelectEvent, sender);
            RaiseEvent(newEventArgs);
        }

        /// <summary>
        /// Fix for Drag-n-drop and preventing selection changed on item.
        /// </summary>
        public static readonly RoutedEvent DragWillBeginEvent = EventManager.RegisterRoutedEvent(
            "DragWillBegin", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(MediaListControl));

        // Provide CLR accessors for the event
        public event RoutedEventHandler DragWillBegin
        {
            add => AddHandler(DragWillBeginEvent, value);
            remove => RemoveHandler(DragWillBeginEvent, value);
        }

        // This method raises the DragWillBegin event
        public void RaiseDragWillBegin(object sender)
        {
            RoutedEventArgs newEventArgs = new RoutedEventArgs(DragWillBeginEvent, sender);
            RaiseEvent(newEventArgs);
        }
        #endregion

        /// <summary>
        /// Null when there is no running application or its main window is not a MainWindow.
        /// </summary>
        public MainWindow MainWindow => Application.Current?.MainWindow as MainWindow;
        /// <summary>
        /// Forwards to the inner list's flag, which MediaDragBehavior sets to true when a drag
        /// starts.
        /// </summary>
        bool IsDraggingItem { get => xMediaListView.IsDraggingItem; set => xMediaListView.IsDraggingItem = value; }

        public MediaListControl()
        {
            InitializeComponent();
            // Added once per control instance. The behavior hooks the list's preview mouse events
            // when it is attached.
            Interaction.GetBehaviors(xMediaListView).Add(new MediaDragBehavior());
        }
        private void OnListViewDragWillBegin(object sender, RoutedEventArgs e)
        {
            // Re-raised with this control as the source, so handlers above it see the control and
            // not the inner list.
            RaiseDragWillBegin(this);
        }
        private void OnSelectionChangedMediaListView(object sender, SelectionChangedEventArgs e)
        {
            IsDraggingItem = false;
            clickEventController.AppendSelectEvent(xMediaListView.SelectedIndex);
            RaiseSelectEvent(sender);
        }
        private void OnListViewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Captured at mouse-up so the timer callback can compare it with the time of the last
            // double-click.
            DateTime beginDate = DateTime.Now;
            IsDraggingItem = false;
            double doubleClickTime = 200;
            Timer getClicked = null;
            // The Timer(callback) constructor does not schedule the timer. getClicked is therefore
            // assigned before the callback can run, and the timer only starts at Change below.
            getClicked = new Timer((object state) =>
            {
                // The callback runs on a thread-pool thread, so it disposes the timer and then
                // marshals the check onto the UI thread through the Dispatcher.
                getClicked.Dispose();
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    // Example: mouse-up at 0 ms and double-click at 120 ms gives 120, which is not
                    // above 200, so no Click is raised. If no double-click has ever fired,
                    // doubleClickFireDate is default(DateTime), the difference is huge, and only
                    // the controller decides.
                    if (Math.Abs(doubleClickFireDate.Subtract(beginDate).TotalMilliseconds) > doubleClickTime && clickEventController.ValidClickEvent(xMediaListView.SelectedIndex))
                    {
                        RaiseClickEvent(sender);
                    }
                }));
            });

            // A period of -1 fires the timer once, 200 ms after this mouse-up.
            getClicked.Change((int)doubleClickTime, -1);
        }
        /// <summary>
        /// Holds default(DateTime) until the first double-click. It is read by every pending click
        /// timer.
        /// </summary>
        DateTime doubleClickFireDate;
        private void OnListViewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            doubleClickFireDate = DateTime.Now;
            e.Handled = true;       // don't deselect items in the mediaListView.  This sometimes causes us to have nothing selected and Media could break.
            RaiseDoubleClickEvent(sender);
        }

        private void OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Only the first press of a click sequence can trigger a preview.
            if (e.ClickCount != 1)
                return;

            var lvi = sender as ListViewItem;

            // Does nothing unless the sender is a ListViewItem that is already selected, so only a
            // press on the current selection refreshes the preview.
            if (lvi != null && lvi.IsSelected)
            {
                // Each step is null-conditional, so this is a no-op when the main window or any
                // zone on the way is missing.
                MainWindow?.xRightZone?.xMediaBrowser?.SelectedClipPreview();
            }
        }

        public void RefreshMediaListView()
        {
            // Re-queries the existing items view without replacing the source.
            xMediaListView.Items.Refresh();
        }
        /// <summary>
        /// Null when nothing is selected or when the selected item is not a MediaInfo.
        /// </summary>
        public MediaInfo SelectedMediaInfo => xMediaListView.SelectedItem as MediaInfo;

        public void SelectMedia(Ralleria.VOCALOID.VMM.Clip clip)
        {
            if (clip == null) return;

            foreach (var item in xMediaListView.Items)
            {
                // Clip IDs are compared ordinally. The first match is selected and scrolled into
                // view. When nothing matches, the current selection stays as it is.
                if (item is MediaInfo mi && mi.Clip.ID.Equals(clip.ID, StringComparison.Ordinal))
                {
                    xMediaListView.SelectedItem = mi;
                    xMediaListView.ScrollIntoView(mi);
                    return;
                }
            }
        }
    }
}
