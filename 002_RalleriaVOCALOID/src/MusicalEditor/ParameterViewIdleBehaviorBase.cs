/*
 * Provides the idle input shared by the parameter view tools: wheel zoom and scroll, arrow-key
 * note editing, and focus on left click. ParameterViewArrowIdleBehavior,
 * ParameterViewLineIdleBehavior and ParameterViewPencilIdleBehavior call base.OnAttached before
 * adding their own handlers, so these handlers run first for the same event. After a Shift-scroll,
 * an arrow key or a left click, ChangeAutoScrollModeToTemporaryOff puts auto-scroll into
 * TemporaryOff if playback is running. IsInsidePart lets derived tools refuse clicks outside every
 * part of the active track.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows;
using Ralleria.VOCALOID.Design.UI;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.MusicalEditor
{
    public class ParameterViewIdleBehaviorBase : ParameterViewBehaviorBase
    {
        protected override void OnAttached()
        {
            AssociatedObject.MouseWheel += OnMouseWheel;
            AssociatedObject.KeyDown += OnKeyDown;
            AssociatedObject.MouseLeftButtonDown += OnMouseLeftButtonDown;
        }

        protected override void OnDetaching()
        {
            AssociatedObject.MouseWheel -= OnMouseWheel;
            AssociatedObject.KeyDown -= OnKeyDown;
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
                    // Zoom center equals scroll offset plus pointer X in the viewer; for example,
                    // offset 800 with the pointer at 250 gives 1050.
                    viewModel.HorizontalZoomCenter = zoomScrollViewer.HorizontalOffset +
                                                     e.GetPosition(zoomScrollViewer).X;
                    viewModel.ShouldHoldViewCenterPositionOnZoom = true;
                }

                // Clamped, so repeated wheel events stop at HorizontalZoomMaximum or
                // HorizontalZoomMinimum. A Delta of zero takes the decreasing branch.
                viewModel.SliderHorizontalZoom = e.Delta > 0
                    ? Math.Min(viewModel.HorizontalZoomMaximum,
                        viewModel.SliderHorizontalZoom + Musical.horizontalZoomStep)
                    : Math.Max(viewModel.HorizontalZoomMinimum,
                        viewModel.SliderHorizontalZoom - Musical.horizontalZoomStep);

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
                        // Ruler and piano roll move by the same amount. A Delta of 120 moves the
                        // offset by -120 normally, or by +120 with the reverse setting.
                        int invert = UserSettings.Instance.ReverseHorizontalScrollDirectionWithMouseWheel ? -1 : 1;
                        rulerViewer.ScrollToHorizontalOffset(rulerViewer.ContentHorizontalOffset -
                                                             e.Delta * invert);
                        pianorollViewer.ScrollToHorizontalOffset(pianorollViewer.ContentHorizontalOffset -
                                                                 e.Delta * invert);
                    }
                }
            }
        }

        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            // KeyDown is not gated by Mode. While the mouse is captured, every key is marked
            // handled and no edit below runs; Esc also releases the capture.
            if (AssociatedObject.IsMouseCaptured)
            {
                // マウスキャプチャ中にEscキーが押されたらキャプチャを解除する
                if (e.Key == Key.Escape)
                {
                    AssociatedObject.ReleaseMouseCapture();
                }

                e.Handled = true;
                return;
            }

            // Reads the static MusicalEditorVM rather than DataContext, unlike the other handlers
            // in this class.
            MusicalEditorViewModel? viewModel = ParameterViewBehaviorBase.MusicalEditorVM;
            Sequence? sequence = viewModel?.Sequence;
            if (viewModel == null || sequence == null) { return; }

            // Only the four arrow keys are handled; any other key leaves e.Handled false.
            switch (e.Key)
            {
                case Key.Left:
                    using (new SelectionNotifier(sequence))
                    {
                        // The Shift state is passed as a flag. The selection move and the
                        // auto-scroll change share one notifier scope.
                        viewModel.ChangeSelectedNoteToLeft((Keyboard.Modifiers & ModifierKeys.Shift) != 0);
                        ChangeAutoScrollModeToTemporaryOff();
                        e.Handled = true;
                    }
                    break;
                case Key.Right:
                    using (new SelectionNotifier(sequence))
                    {
                        viewModel.ChangeSelectedNoteToRight((Keyboard.Modifiers & ModifierKeys.Shift) != 0);
                        ChangeAutoScrollModeToTemporaryOff();
                        e.Handled = true;
                    }
                    break;
                case Key.Up:
                    // Shift moves by 12 note numbers (one octave), otherwise by 1. Up and Down run
                    // outside any SelectionNotifier.
                    int transUp = (Keyboard.Modifiers & ModifierKeys.Shift) != 0 ? 12 : 1;
                    viewModel.ChangeNoteNumberOfSelectedNote(transUp);
                    ChangeAutoScrollModeToTemporaryOff();
                    e.Handled = true;
                    break;
                case Key.Down:
                    int transDown = (Keyboard.Modifiers & ModifierKeys.Shift) != 0 ? -12 : -1;
                    viewModel.ChangeNoteNumberOfSelectedNote(transDown);
                    ChangeAutoScrollModeToTemporaryOff();
                    e.Handled = true;
                    break;
            }
        }

        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (Mode != BehaviorMode.Idle) return;

            // WPF raises key events at the focused element, so focusing here is what lets
            // OnKeyDown receive arrow keys after a click.
            AssociatedObject.Focus();

            // オートスクロールモードを「一時オフ」にする
            ChangeAutoScrollModeToTemporaryOff();
        }

        // オートスクロールモードを「一時オフ」にする
        private void ChangeAutoScrollModeToTemporaryOff()
        {
            MusicalEditorViewModel? viewModel = AssociatedObject.DataContext as MusicalEditorViewModel;
            if (viewModel == null) return;

            AudioPlayer? player = App.AudioPlayer;
            if (player is { IsPlaying: true } &&
                !viewModel.IsRecording &&
                viewModel.AutoScrollMode == AutoScrollMode.On)
            {
                if ((Application.Current?.MainWindow as MainWindow)?.DataContext is MainViewModel mainViewModel)
                {
                    mainViewModel.AutoScrollMode = AutoScrollMode.TemporaryOff;
                }
            }
        }

        // 位置がアクティブトラックのいずれかのパートの範囲内にあるか
        protected bool IsInsidePart(double x)
        {
            MusicalEditorViewModel? viewModel = AssociatedObject.DataContext as MusicalEditorViewModel;
            if (viewModel == null) return false;
            WIVSMMidiTrack? track = viewModel.ActiveTrack;
            if (track == null) return false;

            // Unquantized, so the test uses the exact pointer position rather than a snapped one.
            VSMAbsTick tick = viewModel.CalcViewPositionToTick(x, QuantizeStrategy.None);

            List<WIVSMPart> parts = track.Parts;
            for (int i = 0; i < parts.Count; ++i)
            {
                // Both ends are inclusive: for a part spanning ticks 480 to 1920, tick 1920 counts
                // as inside. An empty Parts list returns false, as does no view model or no active
                // track.
                if (parts[i].AbsBeginTick.Value <= tick && tick <= parts[i].AbsEndTick.Value)
                {
                    // 範囲内
                    return true;
                }
            }

            // 全部外れていた
            return false;
        }
    }
}
