/*
 * A ScrollViewer that tracks whether any Thumb inside it is being dragged. Whenever a context menu
 * opens over it, it clears the temporary editor-mode and quantize settings of the main window's
 * view models. It also reports its visible area in content coordinates.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Ralleria.VOCALOID.Controls;
using Ralleria.VOCALOID.MusicalEditor;

namespace Ralleria.VOCALOID
{
    public class ScrollViewerBase : ScrollViewer
    {
        public bool IsDragging { get; private set; }

        public ScrollViewerBase()
        {
            ContextMenuOpening += OnContextMenuOpening;
            Loaded += OnLoaded;
        }

        void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Drag events bubble up from descendant thumbs such as scroll bar thumbs, so
            // IsDragging stays true from DragStarted until DragCompleted.
            AddHandler(Thumb.DragStartedEvent, new DragStartedEventHandler((s, a) => { IsDragging = true; }));
            AddHandler(Thumb.DragCompletedEvent, new DragCompletedEventHandler((s, b) => { IsDragging = false; }));
        }

        void OnContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // Each view model is cleared on its own; a missing main window or a DataContext of
            // another type just skips that one.
            var mainWindow = Application.Current?.MainWindow as MainWindow;
            if (mainWindow?.DataContext is MainViewModel viewModel)
            {
                viewModel.EditorMode?.ClearTemporarySettings();
                viewModel.ClearTemporaryQuantizeSettings();
            }

            if (mainWindow?.xMusicalEditorDiv?.DataContext is MusicalEditorViewModel musicalEditorViewModel)
            {
                musicalEditorViewModel.EditorMode?.ClearTemporarySettings();
                musicalEditorViewModel.ClearTemporaryQuantizeSettings();
            }
        }

        public Rect ViewportRect()
        {
            return new Rect(HorizontalOffset, VerticalOffset, ViewportWidth, ViewportHeight);
        }
    }
}
