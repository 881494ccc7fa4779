/*
 * Runs the idle state of the cutter tool in a parameter row. It shows a hand cursor and tooltip
 * over a bar or break point, and on a press it sets the shared mode to decide which gesture
 * follows. A press on empty space clears note selection and leads to a song position jump, and
 * Shift leads to shift selection. Ctrl selects the item and leads to ParameterCtrlSelect, which
 * may undo that on release. A plain press selects the item and leads to ParameterMoveWait, and a
 * right press leads to single selection.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;

namespace Ralleria.VOCALOID.MusicalEditor
{
    /// <summary>
    /// パターン表示ペインで ファイルカッターモードアイドル中の振る舞いを定義します。
    /// </summary>
    public class ParameterViewScissorsIdleBehavior : ParameterViewIdleBehaviorBase
    {
        /// <summary>
        /// ビヘイビアがアタッチされたときに発生します。
        /// </summary>
        protected override void OnAttached()
        {
            base.OnAttached();

            AssociatedObject.MouseMove += OnMouseMove;
            AssociatedObject.MouseLeftButtonDown += OnMouseLeftButtonDown;
            AssociatedObject.MouseRightButtonDown += OnMouseRightButtonDown;
            AssociatedObject.MouseLeave += OnMouseLeave;

            // A move is raised at once so the cursor matches what is under the pointer as soon as
            // this tool becomes active.
            InvokeMouseMove();
        }

        /// <summary>
        /// ビヘイピアがデタッチされるときに発生します。
        /// </summary>
        protected override void OnDetaching()
        {
            base.OnDetaching();

            AssociatedObject.MouseMove -= OnMouseMove;
            AssociatedObject.MouseLeftButtonDown -= OnMouseLeftButtonDown;
            AssociatedObject.MouseRightButtonDown -= OnMouseRightButtonDown;
            AssociatedObject.MouseLeave -= OnMouseLeave;
        }

        #region イベントハンドラ

        /// <summary>
        /// マウスが移動したときに発生します。
        /// </summary>
        /// <param name="sender">イベントの発生源</param>
        /// <param name="e">イベントデータ</param>
        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (Mode != BehaviorMode.Idle)
            {
                return;
            }

            var mousePos = e.GetPosition(AssociatedObject);
            ControlParameter ctrl = null;

            // Velocity and mouth rows hit-test per-note bars; other rows hit-test break points.
            if (AssociatedObject.ControlParameterType == ControlParameterTypeEnum.Velocity || AssociatedObject.ControlParameterType == ControlParameterTypeEnum.Mouth)
            {
                ctrl = AssociatedObject.FindBarParameter(mousePos);
            }
            else
            {
                ctrl = AssociatedObject.FindBreakPointParameter(mousePos);
            }

            // Over empty space the cursor is reset and the tooltip hidden.
            if (ctrl == null)
            {
                AssociatedObject.Cursor = null;
                AssociatedObject.xToolTip.Visibility = Visibility.Collapsed;

                return;
            }

            AssociatedObject.Cursor = Cursors.Hand;

            AssociatedObject.UpdateToolTip(ctrl, mousePos);
        }

        /// <summary>
        /// パターン表示ペインでマウスの左ボタンが押されたときに発生します。
        /// </summary>
        /// <param name="sender">イベントの発生源</param>
        /// <param name="e">イベントデータ</param>
        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (Mode != BehaviorMode.Idle)
            {
                return;
            }

            // The tooltip stays hidden for the whole gesture.
            AssociatedObject.xToolTip.Visibility = Visibility.Collapsed;

            var vm = AssociatedObject.DataContext as MusicalEditorViewModel;
            var m_seq = vm?.Sequence;

            if (m_seq == null)
            {
                return;
            }

            // If capture fails the press is ignored and the mode stays Idle.
            if (!AssociatedObject.CaptureMouse())
            {
                return;
            }

            // A using declaration, so the notifier lives until the method returns and covers every
            // selection change below.
            using var selNotifier = new SelectionNotifier(m_seq);

            MouseDownPoint = e.GetPosition(AssociatedObject);
            if (AssociatedObject.ControlParameterType == ControlParameterTypeEnum.Velocity || AssociatedObject.ControlParameterType == ControlParameterTypeEnum.Mouth)
            {
                MouseDownControlParameter = AssociatedObject.FindBarParameter(MouseDownPoint);
            }
            else
            {
                MouseDownControlParameter = AssociatedObject.FindBreakPointParameter(MouseDownPoint);
            }
            // Empty space: note selection is cleared unless Ctrl is held, the part under the press
            // becomes active, and the gesture becomes a playback position jump.
            if (MouseDownControlParameter == null)
            {
                if ((Keyboard.Modifiers & ModifierKeys.Control) != ModifierKeys.Control)
                {
                    m_seq.SelectAllNotesInActiveTrack(false);
                    vm.DoUpdateView(this, UpdateViewTypeFlag.NoteSelectionChanged);
                }

                vm.ChangeActivePart(MouseDownPoint);

                Mode = BehaviorMode.SongPositionJump;
            }
            else if ((Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift)
            {
                Mode = BehaviorMode.ParameterShiftSelect;
            }
            else if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
            {
                // OrgIsSelected records the state before the press, so the Ctrl-select release can
                // deselect an item that was already selected.
                if (AssociatedObject.ControlParameterType == ControlParameterTypeEnum.Velocity || AssociatedObject.ControlParameterType == ControlParameterTypeEnum.Mouth)
                {
                    if (MouseDownControlParameter is Bar bar)
                    {
                        OrgIsSelected = bar.IsSelected;

                        if (!bar.IsSelected)
                        {
                            bar.IsSelected = true;
                            vm.DoUpdateView(this, UpdateViewTypeFlag.ControlParameterSelectionChanged);
                        }
                    }
                }
                else
                {
                    if (MouseDownControlParameter is BreakPoint bp)
                    {
                        if (bp.Controller != null)
                        {
                            OrgIsSelected = bp.Controller.Selected;

                            if (!bp.Controller.Selected)
                            {
                                bp.Controller.Selected = true;
                                vm.DoUpdateView(this, UpdateViewTypeFlag.ControlParameterSelectionChanged);
                            }
                        }
                    }
                }

                Mode = BehaviorMode.ParameterCtrlSelect;
            }
            else
            {
                // Plain press: note selection is cleared and the owning part becomes active.
                m_seq.SelectAllNotesInActiveTrack(false);
                vm.DoUpdateView(this, UpdateViewTypeFlag.NoteSelectionChanged);

                if (AssociatedObject.ControlParameterType == ControlParameterTypeEnum.Velocity || AssociatedObject.ControlParameterType == ControlParameterTypeEnum.Mouth)
                {
                    if (MouseDownControlParameter is Bar bar && bar.Note?.Parent != null)
                    {
                        vm.ChangeActivePart(bar.Note.Parent);

                        // An item that is already selected keeps the rest of the selection, so the
                        // whole group can be dragged; an unselected item replaces the selection.
                        if (!bar.IsSelected)
                        {
                            vm.SelectAllControlParametersInActiveTrack(false);
                            bar.IsSelected = true;
                        }
                    }
                }
                else
                {
                    if (MouseDownControlParameter is BreakPoint bp && bp.Controller?.Parent != null)
                    {
                        vm.ChangeActivePart(bp.Controller.Parent);

                        if (!bp.Controller.Selected)
                        {
                            vm.SelectAllControlParametersInActiveTrack(false);
                            bp.Controller.Selected = true;
                        }
                    }
                }

                vm.DoUpdateView(this, UpdateViewTypeFlag.ControlParameterSelectionChanged);

                // The next move or release is handled by the behavior that serves
                // ParameterMoveWait.
                Mode = BehaviorMode.ParameterMoveWait;
            }
        }

        /// <summary>
        /// パターン表示ペインでマウスの右ボタンが押されたときに発生します。
        /// </summary>
        /// <param name="sender">イベントの発生源</param>
        /// <param name="e">イベントデータ</param>
        private void OnMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (Mode != BehaviorMode.Idle)
            {
                return;
            }

            AssociatedObject.xToolTip.Visibility = Visibility.Collapsed;

            // The right press neither captures the mouse nor hit-tests here; the
            // ParameterSingleSelect behavior takes over.
            Mode = BehaviorMode.ParameterSingleSelect;
        }

        /// <summary>
        /// マウスカーソルがパターン表示ペインから出たときに発生します。
        /// </summary>
        /// <param name="sender">イベントの発生源</param>
        /// <param name="e">イベントデータ</param>
        private void OnMouseLeave(object sender, MouseEventArgs e)
        {
            // Runs in every mode, so the tooltip never lingers once the pointer leaves the view.
            AssociatedObject.xToolTip.Visibility = Visibility.Collapsed;
        }

        #endregion
    }
}
