/*
 * Base classes for the wave view's input behaviors. They reach the main window's view models
 * through static lookups and share one static Mode, which moves from Idle to SongPositionJump
 * after a captured left press. The idle base adds Ctrl+Shift+wheel horizontal zoom around the
 * pointer and Ctrl+wheel scrolling of the ruler and wave viewers together. During playback, it
 * also sets auto-scroll to a temporary off state when the user interacts with the view.
 */
using Microsoft.Xaml.Behaviors;
using System.Windows;
using System.Windows.Input;

namespace Ralleria.VOCALOID.WaveEditor
{
    public class WaveViewBehaviorBase : Behavior<WaveView>
    {
        /// <summary>
        /// Resolved on every access, so each returns null when the application, main window or its
        /// DataContext is missing or not of the expected type.
        /// </summary>
        protected static MainWindow MainWin =>
            Application.Current?.MainWindow as MainWindow;
        protected static MainViewModel MainVM => MainWin?.DataContext as MainViewModel;
        protected static WaveEditorViewModel WaveEditorVM => MainVM?.WaveEditorVM;

        protected enum BehaviorMode
        {
            Idle,
            SongPositionJump,
        }

        /// <summary>
        /// Static, so a mode set by one behavior is seen by every other, and each handler checks it
        /// first.
        /// </summary>
        protected static BehaviorMode Mode { get; set; } = BehaviorMode.Idle;

        protected override void OnAttached()
        {
            base.OnAttached();
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
        }

        /// <summary>
        /// Raises a synthetic MouseMove with a zero timestamp on the view, so move handlers run for
        /// the current pointer without the mouse moving.
        /// </summary>
        protected void InvokeMouseMove()
        {
            MouseEventArgs mouseArgs =
                new MouseEventArgs(Mouse.PrimaryDevice, 0) { RoutedEvent = Mouse.MouseMoveEvent };
            AssociatedObject.RaiseEvent(mouseArgs);
        }
    }

    public class WaveViewIdleBehaviorBase : WaveViewBehaviorBase
    {
        protected override void OnAttached()
        {
            AssociatedObject.MouseWheel += OnMouseWheel;
            AssociatedObject.MouseLeftButtonDown += OnMouseLeftButtonDown;
            AssociatedObject.KeyDown += OnKeyDown;
        }

        protected override void OnDetaching()
        {
            AssociatedObject.MouseWheel -= OnMouseWheel;
            AssociatedObject.MouseLeftButtonDown -= OnMouseLeftButtonDown;
            AssociatedObject.KeyDown -= OnKeyDown;
        }

        private void OnMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (Mode != BehaviorMode.Idle) return;
            var vm = WaveEditorVM;
            if (vm == null) return;


            // Ctrl+Shift is tested first because the Ctrl-only branch would also match it.
            if ((Keyboard.Modifiers & ModifierKeys.Shift) != 0 &&
                (Keyboard.Modifiers & ModifierKeys.Control) != 0)
            {
                // Horizontal Zoom
                var viewer = WaveEditorViewModel.WaveViewer;
                if (viewer != null)
                {
                    // Zoom centre in content coordinates: the scroll offset plus the pointer's X
                    // within the viewer.
                    vm.HorizontalZoomCenter = viewer.HorizontalOffset + e.GetPosition(viewer).X;
                    vm.ShouldHoldViewCenterPositionOnZoom = true;
                }

                // A positive Delta raises the slider by one step and zero or negative lowers it,
                // each clamped to the view model's limits.
                vm.SliderHorizontalZoom = e.Delta > 0
                    ?
                    Math.Min(vm.HorizontalZoomMaximum, vm.SliderHorizontalZoom
                                                       + Design.UI.Wave.horizontalZoomStep)
                    :
                    Math.Max(vm.HorizontalZoomMinimum, vm.SliderHorizontalZoom
                                                       - Design.UI.Wave.horizontalZoomStep);
                e.Handled = true;
            }
            else if ((Keyboard.Modifiers & ModifierKeys.Control) != 0)
            {
                // Horizontal Scroll
                ChangeAutoScrollModeToTemporaryOff();

                var rulerViewer = WaveEditorViewModel.RulerViewer;
                if (rulerViewer != null)
                {
                    var waveViewer = WaveEditorViewModel.WaveViewer;
                    if (waveViewer != null)
                    {
                        // Both viewers move by the same amount, against the wheel direction unless
                        // the setting reverses it; a Delta of 120 shifts the offset by 120.
                        var reverseValue = UserSettings.Instance.ReverseHorizontalScrollDirectionWithMouseWheel ? -1 : 1;
                        rulerViewer.ScrollToHorizontalOffset(
                                rulerViewer.ContentHorizontalOffset - (e.Delta * reverseValue));
                        waveViewer.ScrollToHorizontalOffset(
                                waveViewer.ContentHorizontalOffset - (e.Delta * reverseValue));
                    }
                }
                e.Handled = true;
            }
        }

        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (Mode != BehaviorMode.Idle) return;
            ChangeAutoScrollModeToTemporaryOff();
        }

        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Left:
                case Key.Right:
                case Key.Up:
                case Key.Down:
                    e.Handled = true;
                    break;
            }
        }

        /// <summary>
        /// Only switches auto-scroll from On to TemporaryOff, and only while playing and not
        /// recording.
        /// </summary>
        private static void ChangeAutoScrollModeToTemporaryOff()
        {
            if (MainVM is not { } mainVm) return;
            if (App.AudioPlayer is not { } player) return;

            if (player.IsPlaying && !mainVm.IsRecording && mainVm.AutoScrollMode == AutoScrollMode.On)
            {
                mainVm.AutoScrollMode = AutoScrollMode.TemporaryOff;
            }
        }
    }
}
