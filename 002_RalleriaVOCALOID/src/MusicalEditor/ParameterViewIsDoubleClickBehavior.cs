using System.Windows.Input;

namespace Ralleria.VOCALOID.MusicalEditor
{
    /// <summary>
    /// コントロールパラメータのダブルクリックで、その値を入力する欄を開くビヘイビアです。
    /// 2 回目のクリックで待機状態のビヘイビアが IsDoubleClick に移り、ボタンを離したときに入力欄を開きます。
    /// </summary>
    public class ParameterViewIsDoubleClickBehavior : ParameterViewBehaviorBase
    {
        protected override void OnAttached()
        {
            base.OnAttached();

            AssociatedObject.MouseLeftButtonUp += OnMouseLeftButtonUp;
            AssociatedObject.LostMouseCapture += OnLostMouseCapture;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();

            AssociatedObject.MouseLeftButtonUp -= OnMouseLeftButtonUp;
            AssociatedObject.LostMouseCapture -= OnLostMouseCapture;
        }

        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (Mode != BehaviorMode.IsDoubleClick)
            {
                return;
            }

            // The value box opens at the point that was double-clicked, for the parameter found
            // there on the press.
            if (MouseDownControlParameter != null)
            {
                AssociatedObject.SetEditableParameter(MouseDownControlParameter, MouseDownPoint);
            }

            Mode = BehaviorMode.Idle;
            AssociatedObject.ReleaseMouseCapture();
        }

        private void OnLostMouseCapture(object sender, MouseEventArgs e)
        {
            if (Mode == BehaviorMode.IsDoubleClick)
            {
                Mode = BehaviorMode.Idle;
            }
        }
    }
}
