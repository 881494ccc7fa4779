/*
 * Finishes a Ctrl-press on a velocity or mouth bar or on a controller break point. By this point
 * the idle behavior has already selected the hit item and saved its earlier state in
 * OrgIsSelected. If the mouse moves, the gesture turns into a move. If the button is released in
 * place, an item that was already selected is deselected, so Ctrl-click toggles.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;

namespace Ralleria.VOCALOID.MusicalEditor
{
    /// <summary>
    /// パターン表示ペインでパラメータ複数選択時の振る舞いを定義します。
    /// </summary>
    public class ParameterViewParameterCtrlSelectBehavior : ParameterViewBehaviorBase
    {
        /// <summary>
        /// ビヘイビアがアタッチされたときに発生します。
        /// </summary>
        protected override void OnAttached()
        {
            base.OnAttached();

            AssociatedObject.MouseMove += OnMouseMove;
            AssociatedObject.MouseLeftButtonUp += OnMouseLeftButtonUp;
            AssociatedObject.LostMouseCapture += OnLostMouseCapture;
        }

        /// <summary>
        /// ビヘイビアがデタッチされるときに発生します。
        /// </summary>
        protected override void OnDetaching()
        {
            base.OnDetaching();

            AssociatedObject.MouseMove -= OnMouseMove;
            AssociatedObject.MouseLeftButtonUp -= OnMouseLeftButtonUp;
            AssociatedObject.LostMouseCapture -= OnLostMouseCapture;
        }

        #region イベントハンドラ

        /// <summary>
        /// マウスが移動したときに発生します。
        /// </summary>
        /// <param name="sender">イベントの発生源</param>
        /// <param name="e">イベントデータ</param>
        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            // Any movement while the button is held turns the Ctrl-press into a move, and the item
            // stays selected.
            if (Mode != BehaviorMode.ParameterCtrlSelect)
            {
                return;
            }

            Mode = BehaviorMode.ParameterMoveWait;
        }

        /// <summary>
        /// マウスボタンが離されたときに発生します。
        /// </summary>
        /// <param name="sender">イベントの発生源</param>
        /// <param name="e">イベントデータ</param>
        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (Mode != BehaviorMode.ParameterCtrlSelect)
            {
                return;
            }

            var vm = AssociatedObject.DataContext as MusicalEditorViewModel;
            // Without an active part nothing is toggled; the gesture is only ended.
            if (vm?.ActivePart == null)
            {
                Mode = BehaviorMode.Idle;
                AssociatedObject.ReleaseMouseCapture();

                return;
            }

            // Velocity and mouth rows hit per-note bars, which carry their own selection; other
            // rows hit break points, whose selection lives on the controller.
            if (AssociatedObject.ControlParameterType == ControlParameterTypeEnum.Velocity || AssociatedObject.ControlParameterType == ControlParameterTypeEnum.Mouth)
            {
                // Deselects only when the item was selected before the press; an item newly
                // selected at mouse down keeps that selection.
                if (MouseDownControlParameter is Bar bar && OrgIsSelected)
                {
                    bar.IsSelected = false;
                }
            }
            else
            {
                if (MouseDownControlParameter is BreakPoint bp && bp.Controller != null && OrgIsSelected)
                {
                    bp.Controller.Selected = false;
                }
            }

            vm.DoUpdateView(this, UpdateViewTypeFlag.ControlParameterSelectionChanged);

            // The mode becomes Idle before capture is released, so the LostMouseCapture raised by
            // the release finds another mode and returns.
            Mode = BehaviorMode.Idle;
            AssociatedObject.ReleaseMouseCapture();
        }

        /// <summary>
        /// マウスキャプチャが失われたときに発生します。
        /// </summary>
        /// <param name="sender">イベントの発生源</param>
        /// <param name="e">イベントデータ</param>
        private void OnLostMouseCapture(object sender, MouseEventArgs e)
        {
            if (Mode != BehaviorMode.ParameterCtrlSelect)
            {
                return;
            }

            // Capture lost from outside ends the gesture but keeps whatever selection the press
            // made.
            Mode = BehaviorMode.Idle;
        }

        #endregion
    }
}
