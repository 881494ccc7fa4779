/*
 * Decides whether a left press in the parameter view becomes a playhead jump or a rectangle
 * selection. It only acts while the inherited Mode is SongPositionJump. Any mouse move hands the
 * gesture over to RectangleSelect, starting from the inherited MouseDownPoint. A release without a
 * move converts the pointer's x position to a tick and sends it to the main window's view model as
 * the current position. Without Ctrl held, both paths first clear control parameter selection in
 * the active track.
 */
using System.Windows;
using System.Windows.Input;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.MusicalEditor
{
    public class ParameterViewSongPositionJumpBehavior : ParameterViewBehaviorBase
    {
        protected override void OnAttached()
        {
            base.OnAttached();

            AssociatedObject.MouseMove += OnMouseMove;
            AssociatedObject.MouseLeftButtonUp += OnMouseLeftButtonUp;
            AssociatedObject.LostMouseCapture += OnLostMouseCapture;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();

            AssociatedObject.MouseMove -= OnMouseMove;
            AssociatedObject.MouseLeftButtonUp -= OnMouseLeftButtonUp;
            AssociatedObject.LostMouseCapture -= OnLostMouseCapture;
        }

        #region Event handler

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (Mode != BehaviorMode.SongPositionJump)
            {
                return;
            }

            MusicalEditorViewModel? viewModel = AssociatedObject.DataContext as MusicalEditorViewModel;
            WIVSMMidiPart? activePart = viewModel?.ActivePart;
            if (activePart == null)
            {
                return;
            }

            // Holding Ctrl keeps the current parameter selection, so the rectangle adds to it
            // rather than replacing it.
            if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.None)
            {
                viewModel!.SelectAllControlParametersInActiveTrack(false);
                viewModel!.DoUpdateView(this, UpdateViewTypeFlag.ControlParameterSelectionChanged);
            }

            // Mode is switched before the drag starts, so later moves and the release are left to
            // the rectangle-select handling and this behavior ignores them.
            Mode = BehaviorMode.RectangleSelect;
            // Mouse pointer should not snap, so call not AssociatedObject.AdjustMousePointerMove but AssociatedObject.BeginDragRectangle.
            AssociatedObject.BeginDragRectangle(MouseDownPoint);
        }

        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (Mode != BehaviorMode.SongPositionJump)
            {
                return;
            }

            MusicalEditorViewModel? viewModel = AssociatedObject.DataContext as MusicalEditorViewModel;
            if (viewModel?.VSMSequence == null || viewModel!.ActivePart == null)
            {
                Mode = BehaviorMode.Idle;
                AssociatedObject.ReleaseMouseCapture();
                return;
            }

            // While audio plays or recording runs, the click is abandoned. The position does not
            // move and selection is not cleared.
            if ((App.AudioPlayer?.IsPlaying ?? false) || viewModel.IsRecording)
            {
                Mode = BehaviorMode.Idle;
                AssociatedObject.ReleaseMouseCapture();
                return;
            }

            if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.None)
            {
                viewModel.SelectAllControlParametersInActiveTrack(false);
                viewModel.DoUpdateView(this, UpdateViewTypeFlag.ControlParameterSelectionChanged);
            }

            Point p = e.GetPosition(AssociatedObject);
            // The x position is snapped to the nearest quantize step before becoming the new
            // current position.
            VSMAbsTick tick = viewModel.CalcViewPositionToTick(p.X, QuantizeStrategy.Nearest);
            ((App.Current?.MainWindow as MainWindow)?.DataContext as MainViewModel)?.SetCurrentPosition(tick);

            Mode = BehaviorMode.Idle;
            AssociatedObject.ReleaseMouseCapture();
        }

        private void OnLostMouseCapture(object sender, MouseEventArgs e)
        {
            if (Mode != BehaviorMode.SongPositionJump)
            {
                return;
            }

            Mode = BehaviorMode.Idle;
        }

        #endregion
    }
}
