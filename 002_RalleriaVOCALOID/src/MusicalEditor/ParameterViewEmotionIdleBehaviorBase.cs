/*
 * Handles idle mouse input for the emotion parameter view. Ctrl+Shift+wheel zooms horizontally
 * around the pointer, and Shift+wheel scrolls the ruler and piano roll together. A left click
 * switches the active part at the click point. Shift-scrolling and clicking both call
 * ChangeAutoScrollModeToTemporaryOff, which turns auto-scroll from On to TemporaryOff during
 * playback. The handlers act only while Mode is Idle, and neither captures the mouse nor changes
 * Mode.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Ralleria.VOCALOID.Design.UI;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.MusicalEditor
{
    public class ParameterViewEmotionIdleBehaviorBase : ParameterViewEmotionBehaviorBase
    {
        protected override void OnAttached()
        {
            AssociatedObject.MouseWheel += OnMouseWheel;
            AssociatedObject.MouseLeftButtonDown += OnMouseLeftButtonDown;
        }

        protected override void OnDetaching()
        {
            AssociatedObject.MouseWheel -= OnMouseWheel;
            AssociatedObject.MouseLeftButtonDown -= OnMouseLeftButtonDown;
        }

        private void OnMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (Mode != BehaviorMode.Idle) return;

            MusicalEditorViewModel? viewModel = AssociatedObject.DataContext as MusicalEditorViewModel;
            if (viewModel == null) { return; }

            // ズーム
            if ((Keyboard.Modifiers & ModifierKeys.Control) != 0 && (Keyboard.Modifiers & ModifierKeys.Shift) != 0)
            {
                ZoomScrollViewer? zoomScrollViewer = viewModel.PianorollViewer;
                if (zoomScrollViewer != null)
                {
                    // The zoom center is in content coordinates: scroll offset plus pointer X
                    // inside the viewer. For example, offset 1200 and pointer at 300 gives 1500.
                    viewModel.HorizontalZoomCenter = zoomScrollViewer.HorizontalOffset +
                                                     e.GetPosition(zoomScrollViewer).X;
                    viewModel.ShouldHoldViewCenterPositionOnZoom = true;
                }

                // Moves one step per wheel event and clamps to the view model's range. A positive
                // Delta raises the slider; zero or negative Delta lowers it.
                viewModel.SliderHorizontalZoom = e.Delta > 0
                    ? Math.Min(viewModel.HorizontalZoomMaximum,
                        viewModel.SliderHorizontalZoom + Musical.horizontalZoomStep)
                    : Math.Max(viewModel.HorizontalZoomMinimum,
                        viewModel.SliderHorizontalZoom - Musical.horizontalZoomStep);

                // Only zoom marks the event handled; Shift-scroll and an unmodified wheel leave it
                // to keep routing.
                e.Handled = true;
            }
            else if ((Keyboard.Modifiers & ModifierKeys.Shift) != 0)
            {
                // オートスクロールモードを「一時オフ」にする
                ChangeAutoScrollModeToTemporaryOff();

                {
                    // スクロール
                    ScrollViewer? rulerViewer = viewModel.RulerViewer;
                    ScrollViewer? pianorollViewer = viewModel.PianorollViewer;
                    if (rulerViewer != null && pianorollViewer != null)
                    {
                        // Both viewers shift by the same amount to stay aligned. With Delta 120
                        // the offset drops by 120, or rises by 120 when the reverse setting is on.
                        int invert = UserSettings.Instance.ReverseHorizontalScrollDirectionWithMouseWheel ? -1 : 1;
                        rulerViewer.ScrollToHorizontalOffset(rulerViewer.ContentHorizontalOffset -
                                                             e.Delta * invert);
                        pianorollViewer.ScrollToHorizontalOffset(pianorollViewer.ContentHorizontalOffset -
                                                                 e.Delta * invert);
                    }
                }
            }
        }

        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (Mode != BehaviorMode.Idle) return;

            MusicalEditorViewModel? viewModel = AssociatedObject.DataContext as MusicalEditorViewModel;
            Sequence? sequence = viewModel?.Sequence;
            if (viewModel == null || sequence == null) { return; }

            MouseDownPoint = e.GetPosition(AssociatedObject);
            using (new SelectionNotifier(sequence))
            {
                // The active part is chosen from the raw click point; no capture or Mode change
                // follows.
                viewModel.ChangeActivePart(MouseDownPoint);
            }

            // オートスクロールモードを「一時オフ」にする
            ChangeAutoScrollModeToTemporaryOff();
        }

        // オートスクロールモードを「一時オフ」にする
        private void ChangeAutoScrollModeToTemporaryOff()
        {
            MusicalEditorViewModel? viewModel = AssociatedObject.DataContext as MusicalEditorViewModel;
            if (viewModel == null) return;

            AudioPlayer? player = App.AudioPlayer;
            // Switches only when playback is running, not recording, and the mode is exactly On;
            // Off and TemporaryOff are left as they are.
            if (player is { IsPlaying: true } &&
                !viewModel.IsRecording &&
                viewModel.AutoScrollMode == AutoScrollMode.On)
            {
                // The check reads the editor view model but writes the main window's view model.
                // If the main window is not a MainWindow with a MainViewModel, nothing changes.
                if ((Application.Current?.MainWindow as MainWindow)?.DataContext is MainViewModel mainViewModel)
                {
                    mainViewModel.AutoScrollMode = AutoScrollMode.TemporaryOff;
                }
            }
        }
    }
}
