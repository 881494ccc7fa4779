/*
 * Bridges a press on a control parameter and the start of a drag while Mode is ParameterMoveWait.
 * The first mouse move hides the tooltip and asks CreateMoveNominee to build a move preview from
 * MouseDownControlParameter. On success it hands over to ParameterMove, otherwise to Idle.
 * Releasing without moving on a Bar or BreakPoint switches to ParameterSingleSelect, and losing
 * capture returns to Idle.
 */
namespace Ralleria.VOCALOID.MusicalEditor
{
    using System.Windows;
    using System.Windows.Input;

    //==========================================================================
    //
    // 演奏画面のパラメータビュー用振る舞い (移動処理：押されたパラメータのマーク中)
    //
    //==========================================================================
    public class ParameterViewParameterMoveWaitBehavior : ParameterViewBehaviorBase
    {
        //----------------------------------------------------------------------
        // OnAttached
        // OnDetaching
        //----------------------------------------------------------------------

        protected override void OnAttached()
        {
            base.OnAttached();
            this.AssociatedObject.MouseMove += this.OnMouseMove;
            this.AssociatedObject.MouseLeftButtonUp += this.OnMouseLeftButtonUp;
            this.AssociatedObject.LostMouseCapture += this.OnLostMouseCapture;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            this.AssociatedObject.MouseMove -= this.OnMouseMove;
            this.AssociatedObject.MouseLeftButtonUp -= this.OnMouseLeftButtonUp;
            this.AssociatedObject.LostMouseCapture -= this.OnLostMouseCapture;
        }

        //----------------------------------------------------------------------
        // ParameterMoveWait モード時のイベントハンドラ
        // マウスを移動した。
        //----------------------------------------------------------------------
        private void OnMouseMove(object? sender, MouseEventArgs e)
        {
            if (this.Mode != BehaviorMode.ParameterMoveWait)
                return;
            // Any movement at all starts the drag; there is no minimum distance.
            this.AssociatedObject.xToolTip.Visibility = Visibility.Hidden;

            // コントロールパラメータがマウスで押されたので ParameterMove モードになる。
            if (this.AssociatedObject.CreateMoveNominee(MouseDownControlParameter, ref MouseDownNomineeControlParameter))
            {
                // CreateMoveNominee filled MouseDownNomineeControlParameter by ref, and the move
                // behavior uses it for the cursor guide. From here on, MouseMove is handled there.
                this.AssociatedObject.Cursor = Cursors.Hand;
                this.Mode = BehaviorMode.ParameterMove;
            }
            else
            {
                // No preview could be made, so the press ends with the default cursor and no drag.
                this.AssociatedObject.Cursor = null;
                this.Mode = BehaviorMode.Idle;
            }
        }

        //----------------------------------------------------------------------
        // ParameterMoveWait モード時のイベントハンドラ
        //
        // マウスのボタンをリリースした。
        //----------------------------------------------------------------------
        private void OnMouseLeftButtonUp(object? sender, MouseButtonEventArgs e)
        {
            if (this.Mode != BehaviorMode.ParameterMoveWait)
                return;

            // For other parameter types Mode stays ParameterMoveWait after the release.
            if (MouseDownControlParameter is Bar || MouseDownControlParameter is BreakPoint)
            {
                // Only Mode changes here; the single-select behavior acts on it.
                this.Mode = BehaviorMode.ParameterSingleSelect;
            }
        }

        //----------------------------------------------------------------------
        // ParameterMoveWait モード時のイベントハンドラ
        //
        // 操作中にキャンセルされた場合
        //----------------------------------------------------------------------
        private void OnLostMouseCapture(object? sender, MouseEventArgs e)
        {
            if (this.Mode != BehaviorMode.ParameterMoveWait)
                return;
            // No preview exists yet in this mode, so returning to Idle is the only clean-up
            // needed.
            this.Mode = BehaviorMode.Idle;
        }
    }
}
