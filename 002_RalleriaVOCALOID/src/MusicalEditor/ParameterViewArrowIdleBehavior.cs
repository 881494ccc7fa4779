/*
 * Handles idle mouse input for the parameter view. Hovering over a control parameter shows a hand
 * cursor and its tooltip. A left click works out selection changes from the hit target and the
 * Ctrl and Shift keys, then picks the next Mode. base.OnAttached subscribes the inherited wheel,
 * key and left-click handlers first, so the base left-click handler (focus, auto-scroll) runs
 * before this class's handler. Every handler except OnMouseLeave returns early unless Mode is
 * Idle. Once a click moves Mode elsewhere, this class ignores input until Mode is Idle again.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.MusicalEditor
{
    public class ParameterViewArrowIdleBehavior : ParameterViewIdleBehaviorBase
    {
        protected override void OnAttached()
        {
            // The base handlers are added before these four, and OnDetaching removes the same four
            // after base.OnDetaching, so the subscriptions stay paired.
            base.OnAttached();

            AssociatedObject.MouseMove += OnMouseMove;
            AssociatedObject.MouseLeftButtonDown += OnMouseLeftButtonDown;
            AssociatedObject.MouseRightButtonDown += OnMouseRightButtonDown;
            AssociatedObject.MouseLeave += OnMouseLeave;
            // Called only after OnMouseMove is subscribed, so any move it raises is handled by
            // this class.
            InvokeMouseMove();
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();

            AssociatedObject.MouseMove -= OnMouseMove;
            AssociatedObject.MouseLeftButtonDown -= OnMouseLeftButtonDown;
            AssociatedObject.MouseRightButtonDown -= OnMouseRightButtonDown;
            AssociatedObject.MouseLeave -= OnMouseLeave;
        }

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (Mode != BehaviorMode.Idle) return;

            // Hit-test at the pointer. A miss sets Cursor to null, so the element falls back to
            // its inherited cursor, and hides the tooltip. A hit shows the hand cursor and moves
            // the tooltip to that parameter.
            var point = e.GetPosition(AssociatedObject);
            ControlParameter? controlParameter = AssociatedObject.FindControlParameter(point);
            if (controlParameter == null)
            {
                AssociatedObject.Cursor = null;
                AssociatedObject.xToolTip.Visibility = Visibility.Collapsed;
            }
            else
            {
                AssociatedObject.Cursor = Cursors.Hand;
                AssociatedObject.UpdateToolTip(controlParameter, point);
            }
        }

        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (Mode != BehaviorMode.Idle) return;

            // The tooltip hides on every idle left click, even when the view model check below
            // returns early.
            AssociatedObject.xToolTip.Visibility = Visibility.Collapsed;

            MusicalEditorViewModel? viewModel = AssociatedObject.DataContext as MusicalEditorViewModel;
            Sequence? sequence = viewModel?.Sequence;
            if (viewModel == null || sequence == null) { return; }

            // If capture fails the click is dropped: nothing is selected and Mode stays Idle.
            bool catchMouse = AssociatedObject.CaptureMouse();
            if (!catchMouse) { return; }

            // All selection changes below happen inside this one notifier scope. It is disposed on
            // every return path, including the early Mode returns.
            using (new SelectionNotifier(sequence))
            {
                MouseDownPoint = e.GetPosition(AssociatedObject);
                // The hit result is kept in MouseDownControlParameter for whichever state Mode
                // enters; null means the click landed on empty space.
                MouseDownControlParameter = AssociatedObject.FindControlParameter(MouseDownPoint);

                // 対象がなければ
                if (MouseDownControlParameter == null)
                {
                    // 何も選択されていなければ
                    if ((Keyboard.Modifiers & ModifierKeys.Control) == 0)
                    {
                        // An empty-space click without Ctrl deselects every note in the active
                        // track. With Ctrl held, note selection is kept and only the active part
                        // and Mode change.
                        sequence.SelectAllNotesInActiveTrack(false);
                        viewModel.DoUpdateView(this, UpdateViewTypeFlag.NoteSelectionChanged);
                    }

                    // アクティブパートを変更する
                    viewModel.ChangeActivePart(MouseDownPoint);

                    // Empty-space clicks always end in SongPositionJump, whatever modifiers are
                    // held.
                    Mode = BehaviorMode.SongPositionJump;
                    return;
                }

                // 範囲選択
                if ((Keyboard.Modifiers & ModifierKeys.Shift) != 0)
                {
                    // On a hit, Shift is checked before Ctrl, so Shift+Ctrl behaves as Shift.
                    // Selection is left untouched here.
                    Mode = BehaviorMode.ParameterShiftSelect;
                    return;
                }

                // 追加選択
                if ((Keyboard.Modifiers & ModifierKeys.Control) != 0)
                {
                    {
                        if (MouseDownControlParameter is Bar bar)
                        {
                            // OrgIsSelected records the state before the forced select, because
                            // after this block the bar is always selected.
                            OrgIsSelected = bar.IsSelected;
                            if (!bar.IsSelected)
                            {
                                bar.IsSelected = true;
                                viewModel.DoUpdateView(this, UpdateViewTypeFlag.ControlParameterSelectionChanged);
                            }
                        }

                        else if (MouseDownControlParameter is BreakPoint bp)
                        {
                            // A breakpoint with no controller changes nothing, yet Mode still
                            // becomes ParameterCtrlSelect.
                            WIVSMMidiController? controller = bp.Controller;
                            if (controller != null)
                            {
                                OrgIsSelected = controller.Selected;
                                if (!controller.Selected)
                                {
                                    controller.Selected = true;
                                    viewModel.DoUpdateView(this, UpdateViewTypeFlag.ControlParameterSelectionChanged);
                                }
                            }
                        }
                    }

                    Mode = BehaviorMode.ParameterCtrlSelect;
                    return;
                }

                // A plain click on a hit clears note selection in the active track before any
                // control parameter is touched.
                sequence.SelectAllNotesInActiveTrack(false);
                viewModel.DoUpdateView(this, UpdateViewTypeFlag.NoteSelectionChanged);

                {
                    if (MouseDownControlParameter is Bar bar)
                    {
                        WIVSMMidiPart? midiPart = bar.Note?.Parent;
                        if (midiPart != null)
                        {
                            // 対象が属するパートがアクティブパートと異なれば
                            // 対象が属するパートに変更する
                            if (!midiPart.Equals(viewModel.ActivePart))
                            {
                                viewModel.ChangeActivePart(midiPart);
                            }

                            // Other control parameters are cleared only when the clicked bar was
                            // unselected. Clicking a bar that is already one of, say, three
                            // selected bars keeps all three selected.
                            if (!bar.IsSelected)
                            {
                                viewModel.SelectAllControlParametersInActiveTrack(false);

                                bar.IsSelected = true;
                            }
                        }
                    }
                    else if (MouseDownControlParameter is BreakPoint bp)
                    {
                        WIVSMMidiPart? midiPart = bp.Controller?.Parent;
                        if (midiPart != null)
                        {
                            // 対象が属するパートがアクティブパートと異なれば
                            // 対象が属するパートに変更する
                            if (!midiPart.Equals(viewModel.ActivePart))
                            {
                                viewModel.ChangeActivePart(midiPart);
                            }

                            // Controller cannot be null here. midiPart came from
                            // bp.Controller?.Parent and was checked non-null, which the
                            // null-forgiving operator relies on.
                            if (!bp.Controller!.Selected)
                            {
                                viewModel.SelectAllControlParametersInActiveTrack(false);

                                bp.Controller.Selected = true;
                            }
                        }
                    }
                }

                // Raised every time on a plain click, even when the target was already selected
                // and nothing changed.
                viewModel.DoUpdateView(this, UpdateViewTypeFlag.ControlParameterSelectionChanged);

                // The selection above is already applied in both cases. Only the next Mode
                // differs: IsDoubleClick for ClickCount 2, ParameterMoveWait otherwise.
                if (e.ClickCount == 2)
                {
                    Mode = BehaviorMode.IsDoubleClick;
                    return;
                }

                Mode = BehaviorMode.ParameterMoveWait;
            }
        }

        private void OnMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (Mode != BehaviorMode.Idle) return;
            AssociatedObject.xToolTip.Visibility = Visibility.Collapsed;

            // Enters ParameterSingleSelect without capture, hit-test or any selection change.
            Mode = BehaviorMode.ParameterSingleSelect;
        }

        private void OnMouseLeave(object sender, MouseEventArgs e)
        {
            // Not gated by Mode, so leaving the element hides the tooltip in any state.
            AssociatedObject.xToolTip.Visibility = Visibility.Collapsed;
        }
    }
}
