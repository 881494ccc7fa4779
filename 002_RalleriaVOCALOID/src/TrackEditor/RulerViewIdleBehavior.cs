/*
 * Handles the ruler while Mode is Idle: it sets the hover cursor, decides on mouse down which mode
 * comes next, and handles keys. A left press that captures the mouse picks a marker jump when Ctrl
 * or Shift is held, a marker move wait when it hits a loop marker, and a song-position jump
 * otherwise. When loop editing is off, and for every right press, it goes straight to a
 * song-position jump. With no capture held, Left and Right keys move the part selection.
 */
using System.Windows;
using System.Windows.Input;

namespace Ralleria.VOCALOID.TrackEditor
{
    public class RulerViewIdleBehavior : RulerViewBehaviorBase
    {
        /// <summary>
        /// With no audio player present, loop editing counts as allowed.
        /// </summary>
        private static bool CanEditLoop => App.AudioPlayer?.CanEditLoop ?? true;

        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.MouseMove += OnMouseMove;
            AssociatedObject.MouseLeftButtonDown += OnMouseLeftButtonDown;
            AssociatedObject.MouseRightButtonDown += OnMouseRightButtonDown;
            AssociatedObject.KeyDown += OnKeyDown;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.MouseMove -= OnMouseMove;
            AssociatedObject.MouseLeftButtonDown -= OnMouseLeftButtonDown;
            AssociatedObject.MouseRightButtonDown -= OnMouseRightButtonDown;
            AssociatedObject.KeyDown -= OnKeyDown;
        }

        /// <summary>
        /// The hand cursor appears only in Idle mode, with loop editing allowed, over a loop
        /// marker; in every other case the cursor is reset to the default.
        /// </summary>
        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (Mode != BehaviorMode.Idle)
            {
                return;
            }

            if (CanEditLoop)
            {
                Point mousePosition = e.GetPosition(AssociatedObject);
                RulerView.FindObjectArgs args = AssociatedObject.FindObject(mousePosition);
                if (args.TargetMarker is not null)
                {
                    AssociatedObject.Cursor = Cursors.Hand;
                }
                else
                {
                    AssociatedObject.Cursor = null;
                }
            }
            else
            {
                AssociatedObject.Cursor = null;
            }
        }

        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (Mode != BehaviorMode.Idle)
            {
                return;
            }

            // Mode changes only when capture succeeds; if it fails, the behavior stays Idle and
            // the press is ignored.
            if (AssociatedObject.CaptureMouse())
            {
                // Stored in the shared static state so the behavior for the next mode can read it.
                MouseDownPoint = e.GetPosition(AssociatedObject);

                if (CanEditLoop)
                {
                    RulerView.FindObjectArgs args = AssociatedObject.FindObject(MouseDownPoint);
                    // Modifiers are tested before the marker hit, and Ctrl before Shift, so
                    // Ctrl+Shift moves the start marker and a Ctrl-click on a marker jumps rather
                    // than drags.
                    if ((Keyboard.Modifiers & ModifierKeys.Control) != 0)
                    {
                        IsStartMarker = true;
                        Mode = BehaviorMode.StartEndMarkerJump;
                    }
                    else if ((Keyboard.Modifiers & ModifierKeys.Shift) != 0)
                    {
                        IsStartMarker = false;
                        Mode = BehaviorMode.StartEndMarkerJump;
                    }
                    else if (args.TargetMarker is not null)
                    {
                        TargetMarker = args.TargetMarker;
                        IsStartMarker = args.TargetMarker.IsStartMarker;
                        Mode = BehaviorMode.StartEndMarkerMoveWait;
                    }
                    else
                    {
                        Mode = BehaviorMode.SongPositionJump;
                    }
                }
                else
                {
                    Mode = BehaviorMode.SongPositionJump;
                }
            }
        }

        private void OnMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (Mode != BehaviorMode.Idle)
            {
                return;
            }

            // A right press ignores loop editing and markers and always leads to a song-position
            // jump.
            if (AssociatedObject.CaptureMouse())
            {
                Mode = BehaviorMode.SongPositionJump;
            }
        }

        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            // While a drag holds capture, every key is swallowed; Escape releases capture, which
            // raises LostMouseCapture, and the other behaviors use that event to return to Idle.
            if (AssociatedObject.IsMouseCaptured)
            {
                if (e.Key == Key.Escape)
                {
                    AssociatedObject.ReleaseMouseCapture();
                }
                e.Handled = true;
                return;
            }

            if (TrackEditorVM is not TrackEditorViewModel editor ||
                editor.Sequence is not Sequence sequence)
            {
                return;
            }
            if (AssociatedObject?.IsMouseCaptured ?? true)
            {
                return;
            }
            // Left and Right move the selected part and are marked handled; Up and Down are marked
            // handled with no action, so no later handler processes them.
            switch (e.Key)
            {
                case Key.Left:
                    using (new SelectionNotifier(sequence))
                    {
                        editor.ChangeSelectedPartToLeft();
                        ChangeAutoScrollModeToTemporaryOff();
                        e.Handled = true;
                    }
                    break;

                case Key.Right:
                    using (new SelectionNotifier(sequence))
                    {
                        editor.ChangeSelectedPartToRight();
                        ChangeAutoScrollModeToTemporaryOff();
                        e.Handled = true;
                    }
                    break;

                case Key.Up:
                case Key.Down:
                    e.Handled = true;
                    break;
                default:
                    break;
            }
        }

        private void ChangeAutoScrollModeToTemporaryOff()
        {
            if (MainVM is not MainViewModel vm ||
                TrackEditorVM is not TrackEditorViewModel editor ||
                App.AudioPlayer is not AudioPlayer player)
            {
                return;
            }

            // Auto-scroll is lowered only from On to TemporaryOff, and only while playing and not
            // recording; any other mode is left alone.
            if (player.IsPlaying && !vm.IsRecording && editor.AutoScrollMode == AutoScrollMode.On)
            {
                vm.AutoScrollMode = AutoScrollMode.TemporaryOff;
            }
        }
    }
}
