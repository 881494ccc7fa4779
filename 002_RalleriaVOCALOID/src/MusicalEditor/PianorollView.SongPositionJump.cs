/*
 * Handles a click on the piano roll in SongPositionJump mode. Releasing without moving sets the
 * playback position to the clicked tick, while any move first turns the gesture into a rectangle
 * selection. Both paths deselect all notes in the active track unless Ctrl is held, so a Ctrl
 * gesture keeps the current selection.
 */
using System.Windows;
using System.Windows.Input;
using Microsoft.Xaml.Behaviors;
using System.Windows.Controls;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.MusicalEditor;

public class PianorollViewSongPositionJumpBehavior : PianorollViewBehaviorBase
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

    private void OnMouseMove(object sender, MouseEventArgs e)
    {
        if (Mode != BehaviorMode.SongPositionJump)
        {
            return;
        }

        var vm = MusicalEditorVM;
        if (vm?.Sequence is not Sequence sequence)
        {
            return;
        }

        // In scissors mode a drag does nothing and the gesture is dropped.
        if (vm.EditorMode.Mode == EditModeME.Scissors)
        {
            Mode = BehaviorMode.Idle;
            AssociatedObject.ReleaseMouseCapture();
            return;
        }

        using (new SelectionNotifier(sequence))
        {
            if ((Keyboard.Modifiers & ModifierKeys.Control) == 0)
            {
                sequence.SelectAllNotesInActiveTrack(false);
                vm.DoUpdateView(this,
                    UpdateViewTypeFlag.NoteSelectionChanged,
                    null, null);
            }

            // Once Mode changes, this behavior's handlers ignore the rest of the drag. The
            // selection rectangle starts at the mouse-down point, not at the current pointer.
            Mode = BehaviorMode.RectangleSelect;
            AssociatedObject.BeginRectangleSelection(MouseDownPoint);
        }
    }

    private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
        // ReSharper disable once InvertIf
        if (Mode != BehaviorMode.SongPositionJump)
        {
            return;
        }

        var vm = MusicalEditorVM;
        if (vm?.Sequence is not Sequence sequence)
        {
            Mode = BehaviorMode.Idle;
            AssociatedObject.ReleaseMouseCapture();
            return;
        }

        using (new SelectionNotifier(sequence))
        {
            if ((Keyboard.Modifiers & ModifierKeys.Control) == 0)
            {
                sequence.SelectAllNotesInActiveTrack(false);
                vm.DoUpdateView(this,
                    UpdateViewTypeFlag.NoteSelectionChanged,
                    null, null);
            }

            // The position is left unchanged during playback or recording, although the
            // deselection above has already happened.
            if ((App.AudioPlayer?.IsPlaying ?? false) || vm.IsRecording)
            {
                Mode = BehaviorMode.Idle;
                AssociatedObject.ReleaseMouseCapture();
                return;
            }

            Point p = e.GetPosition(AssociatedObject);
            // Uses QuantizeStrategy.Nearest, while the eraser converts its positions with
            // QuantizeStrategy.None.
            VSMAbsTick tick = vm.CalcViewPositionToTick(p.X,
                QuantizeStrategy.Nearest);
            MainVM?.SetCurrentPosition(tick);

            Mode = BehaviorMode.Idle;
            AssociatedObject.ReleaseMouseCapture();
        }
    }

    /// <summary>
    /// Only resets Mode, because capture is already gone and nothing else was started.
    /// </summary>
    private void OnLostMouseCapture(object sender, MouseEventArgs e)
    {
        if (Mode != BehaviorMode.SongPositionJump)
        {
            return;
        }

        Mode = BehaviorMode.Idle;
    }
}
