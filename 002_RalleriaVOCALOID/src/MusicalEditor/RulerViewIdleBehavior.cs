/*
 * Handles wheel, mouse-move, button and key input on the ruler while Mode is Idle, and turns a
 * button press into the next interaction mode. Each handler first checks Mode, so these handlers
 * do nothing while another ruler behavior's mode is active. A left press captures the mouse,
 * hit-tests the point with FindObject, and picks a mode from the modifier keys and from what lies
 * under the pointer. The chosen Mode, MouseDownPoint, TargetUIPart and edge flags stay on the
 * behavior for later handlers; the part-resize behaviors in this document read TargetUIPart and
 * MouseDownPoint. Wheel, arrow-key and manual-scroll paths also demote auto-scroll through
 * ChangeAutoScrollModeToTemporaryOff.
 */
using System;
using System.Windows.Input;
using System.Windows;
using System.Windows.Controls;
using Ralleria.VOCALOID.Design.UI;

namespace Ralleria.VOCALOID.MusicalEditor
{
    public class RulerViewIdleBehavior : RulerViewBehaviorBase
    {
        /// <summary>
        /// True when there is no audio player; otherwise the player decides. This gates both the
        /// marker hover cursor and every marker-related press branch.
        /// </summary>
        private static bool CanEditLoop
        {
            get { return App.AudioPlayer?.CanEditLoop ?? true; }
        }

        /// <summary>
        /// Subscribes all five handlers; OnDetaching removes the same set, so the two lists must be
        /// kept in step.
        /// </summary>
        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.MouseWheel += OnMouseWheel;
            AssociatedObject.MouseMove += OnMouseMove;
            AssociatedObject.MouseLeftButtonDown += OnMouseLeftButtonDown;
            AssociatedObject.MouseRightButtonDown += OnMouseRightButtonDown;
            AssociatedObject.KeyDown += OnKeyDown;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.MouseWheel -= OnMouseWheel;
            AssociatedObject.MouseMove -= OnMouseMove;
            AssociatedObject.MouseLeftButtonDown -= OnMouseLeftButtonDown;
            AssociatedObject.MouseRightButtonDown -= OnMouseRightButtonDown;
            AssociatedObject.KeyDown -= OnKeyDown;
        }

        /// <summary>
        /// Ctrl+Shift is tested before Ctrl alone, so that combination zooms horizontally instead
        /// of falling into vertical zoom. A wheel event with none of these modifiers is left
        /// unhandled.
        /// </summary>
        private void OnMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (Mode != BehaviorMode.Idle)
                return;

            var musicalEditorVM = MusicalEditorVM;
            if (musicalEditorVM == null)
                return;

            if ((Keyboard.Modifiers & ModifierKeys.Control) != 0 && (Keyboard.Modifiers & ModifierKeys.Shift) != 0)
            {
                ZoomScrollViewer pianorollViewer = musicalEditorVM.PianorollViewer;
                if (pianorollViewer != null)
                {
                    // The zoom center is in content coordinates, meaning the scroll offset plus
                    // the pointer position inside the viewer. For example, an offset of 300 and a
                    // pointer X of 120 give 420.
                    musicalEditorVM.HorizontalZoomCenter = pianorollViewer.HorizontalOffset + e.GetPosition(pianorollViewer).X;
                    musicalEditorVM.ShouldHoldViewCenterPositionOnZoom = true;
                }

                // Each notch moves the slider by one fixed step, whatever the size of e.Delta, and
                // the result is clamped to the allowed range. If the slider sits 0.5 below the
                // maximum and the step is larger than that, the slider lands exactly on the
                // maximum.
                musicalEditorVM.SliderHorizontalZoom = e.Delta > 0 ?
                    Math.Min(musicalEditorVM.HorizontalZoomMaximum, musicalEditorVM.SliderHorizontalZoom + Musical.horizontalZoomStep) :
                    Math.Max(musicalEditorVM.HorizontalZoomMinimum, musicalEditorVM.SliderHorizontalZoom - Musical.horizontalZoomStep);
                e.Handled = true;
            }
            else if ((Keyboard.Modifiers & ModifierKeys.Control) != 0)
            {
                ZoomScrollViewer pianorollViewer = musicalEditorVM.PianorollViewer;
                if (pianorollViewer != null)
                {
                    // This is the vertical counterpart of the horizontal center: the vertical
                    // offset plus the pointer's Y position inside the piano roll.
                    musicalEditorVM.VerticalZoomCenter = pianorollViewer.VerticalOffset + e.GetPosition(pianorollViewer).Y;
                    musicalEditorVM.ShouldHoldViewCenterPositionOnZoom = true;
                }

                musicalEditorVM.SliderVerticalZoom = e.Delta > 0 ?
                    Math.Min(musicalEditorVM.VerticalZoomMaximum, musicalEditorVM.SliderVerticalZoom + Musical.verticalZoomStep) :
                    Math.Max(musicalEditorVM.VerticalZoomMinimum, musicalEditorVM.SliderVerticalZoom - Musical.verticalZoomStep);
                e.Handled = true;
            }
            else if ((Keyboard.Modifiers & ModifierKeys.Shift) != 0)
            {
                // Manual horizontal scrolling during playback drops auto-scroll from On to
                // TemporaryOff.
                ChangeAutoScrollModeToTemporaryOff();

                ScrollViewer rulerScroll = musicalEditorVM.RulerViewer;
                if (rulerScroll != null)
                {
                    ScrollViewer pianorollScroll = musicalEditorVM.PianorollViewer;
                    if (pianorollScroll != null)
                    {
                        // The ruler and the piano roll are both scrolled by the same amount. They
                        // scroll only when both viewers exist, yet the event is marked handled
                        // either way. Positive Delta moves toward the start: an offset of 500 with
                        // Delta 120 goes to 380, or to 620 when the reverse setting is on.
                        int inverting = UserSettings.Instance.ReverseHorizontalScrollDirectionWithMouseWheel ? -1 : 1;

                        rulerScroll.ScrollToHorizontalOffset(rulerScroll.ContentHorizontalOffset - e.Delta * inverting);
                        pianorollScroll.ScrollToHorizontalOffset(pianorollScroll.ContentHorizontalOffset - e.Delta * inverting);
                    }
                }
                e.Handled = true;
            }
        }

        /// <summary>
        /// Marker hits take priority over parts, but only while loops are editable. Part edges show
        /// SizeWE. Everywhere else the cursor is set to null, which restores the inherited cursor.
        /// </summary>
        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (Mode != BehaviorMode.Idle)
                return;

            Point curPos = e.GetPosition(AssociatedObject);
            RulerView.FindObjectArgs args = AssociatedObject.FindObject(curPos);

            if (CanEditLoop && args.TargetMarker != null)
            {
                AssociatedObject.Cursor = Cursors.Hand;
            }
            else if (args.TargetUIPart == null)
            {
                AssociatedObject.Cursor = null;
            }
            else
            {
                if (args.IsEdgeLeft || args.IsEdgeRight)
                {
                    AssociatedObject.Cursor = Cursors.SizeWE;
                }
                else
                {
                    AssociatedObject.Cursor = null;
                }
            }
        }

        /// <summary>
        /// The mouse is captured before any mode is chosen; if capture fails, the press is ignored.
        /// The branches are tested in this order: Ctrl, Alt, marker, empty space, part.
        /// </summary>
        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (Mode != BehaviorMode.Idle)
                return;

            var vm = MusicalEditorVM;
            if (vm == null)
                return;

            var sequence = vm.Sequence;
            if (sequence == null)
                return;

            if (!AssociatedObject.CaptureMouse())
                return;

            using (var _ = new SelectionNotifier(sequence))
            {
                MouseDownPoint = e.GetPosition(AssociatedObject);
                RulerView.FindObjectArgs args = AssociatedObject.FindObject(MouseDownPoint);

                // With Ctrl or Alt held, the start or end marker jump is chosen no matter what
                // lies under the pointer; args is not consulted in these branches.
                if (CanEditLoop && (Keyboard.Modifiers & ModifierKeys.Control) != 0)
                {
                    IsStartMarker = true;
                    Mode = BehaviorMode.StartEndMarkerJump;
                }
                else if (CanEditLoop && (Keyboard.Modifiers & ModifierKeys.Alt) != 0)
                {
                    IsStartMarker = false;
                    Mode = BehaviorMode.StartEndMarkerJump;
                }
                else if (CanEditLoop && args.TargetMarker != null)
                {
                    TargetMarker = args.TargetMarker;
                    IsStartMarker = args.TargetMarker.IsStartMarker;
                    Mode = BehaviorMode.StartEndMarkerMoveWait;
                }
                else if (args.TargetUIPart == null)
                {
                    // Clears the part state left from any earlier press, so later handlers do not
                    // act on a stale part.
                    TargetUIPart = null;
                    IsPartEdgeLeft = false;
                    IsPartEdgeRight = false;
                    Mode = BehaviorMode.SongPositionJump;
                }
                else
                {
                    TargetUIPart = args.TargetUIPart;
                    IsPartEdgeLeft = args.IsEdgeLeft;
                    IsPartEdgeRight = args.IsEdgeRight;
                    if (IsPartEdgeLeft)
                    {
                        Mode = BehaviorMode.PartResizeLeftWait;
                    }
                    else if (IsPartEdgeRight)
                    {
                        Mode = BehaviorMode.PartResizeRightWait;
                    }
                    else
                    {
                        Mode = BehaviorMode.SongPositionJump;
                    }
                }
            }

        }

        /// <summary>
        /// A right press always starts a song-position jump, whatever is under the pointer,
        /// provided the mouse can be captured.
        /// </summary>
        private void OnMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (Mode != BehaviorMode.Idle)
                return;

            if (AssociatedObject.CaptureMouse())
            {
               Mode = BehaviorMode.SongPositionJump;
            }
        }

        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            // While the mouse is captured, a drag is in progress and every key is swallowed.
            // Escape releases the capture, which raises LostMouseCapture; the resize behaviors'
            // LostMouseCapture handlers then return Mode to Idle without applying the resize.
            if (AssociatedObject.IsMouseCaptured)
            {
                if (e.Key == Key.Escape)
                {
                    AssociatedObject.ReleaseMouseCapture();
                }
                e.Handled = true;
                return;
            }

            var vm = MusicalEditorVM;
            if (vm == null)
                return;

            var sequence = vm.Sequence;
            if (sequence == null)
                return;

            switch (e.Key)
            {
                // Left and Right pass whether Shift is held to the view model as a flag.
                case Key.Left:
                    using (var _ = new SelectionNotifier(sequence))
                    {
                        vm.ChangeSelectedNoteToLeft((Keyboard.Modifiers & ModifierKeys.Shift) != 0);
                        ChangeAutoScrollModeToTemporaryOff();
                        e.Handled = true;
                    }
                    break;

                case Key.Right:
                    using (var _ = new SelectionNotifier(sequence))
                    {
                        vm.ChangeSelectedNoteToRight((Keyboard.Modifiers & ModifierKeys.Shift) != 0);
                        ChangeAutoScrollModeToTemporaryOff();
                        e.Handled = true;
                    }
                    break;

                case Key.Up:
                    {
                        // Up and Down change the selected note's number by 1, or by 12 when Shift
                        // is held.
                        int offset = (Keyboard.Modifiers & ModifierKeys.Shift) != 0 ? 12 : 1;
                        vm.ChangeNoteNumberOfSelectedNote(offset);
                        ChangeAutoScrollModeToTemporaryOff();
                        e.Handled = true;
                    }
                    break;

                case Key.Down:
                    {
                        int offset = (Keyboard.Modifiers & ModifierKeys.Shift) != 0 ? -12 : -1;
                        vm.ChangeNoteNumberOfSelectedNote(offset);
                        ChangeAutoScrollModeToTemporaryOff();
                        e.Handled = true;
                    }
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Demotes auto-scroll only when all three are true: audio is playing, the editor is not
        /// recording, and the mode is On. The mode is read from the editor view model but written
        /// to the main view model. If any dependency is null, it returns without changing anything.
        /// </summary>
        private static void ChangeAutoScrollModeToTemporaryOff()
        {
            var mainVM = MainVM;
            if (mainVM == null)
                return;

            var musicalEditorVM = MusicalEditorVM;
            if (musicalEditorVM == null)
                return;

            var audioPlayer = App.AudioPlayer;
            if (audioPlayer == null)
                return;

            if (audioPlayer.IsPlaying && !musicalEditorVM.IsRecording && musicalEditorVM.AutoScrollMode == AutoScrollMode.On)
            {
                mainVM.AutoScrollMode = AutoScrollMode.TemporaryOff;
            }
        }
    }
}
