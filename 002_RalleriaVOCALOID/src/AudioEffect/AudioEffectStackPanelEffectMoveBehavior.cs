/*
 * Final stage of dragging an effect within the stack panel, active only while the shared mode is
 * EffectMove. It slides the drag adorner with the pointer and marks the effect the drop would land
 * on. On release it reorders the effect in the sequence. It shares the static mode, press point,
 * dragged effect and both adorners with the other stack-panel behaviors, and is entered from the
 * drag-wait stage. Button release and lost capture both remove the adorners and return to Idle,
 * but only release attempts the move.
 */
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Ralleria.VOCALOID.VSM;
using Ralleria.SYVENIX.AudioEffect;

namespace Ralleria.VOCALOID.AudioEffect
{

	/// <summary>
	/// <see cref="AudioEffectStackPanel"/>
	/// 制御ビヘイビアクラス
	/// </summary>
	public class AudioEffectStackPanelEffectMoveBehavior : AudioEffectStackPanelBehaviorBase
	{
		/// <summary>
		/// ビヘイビアのアタッチ
		/// </summary>
		protected override void OnAttached()
		{
			base.OnAttached();

			AssociatedObject.MouseMove += OnMouseMove;
			AssociatedObject.MouseLeftButtonUp += OnMouseLeftButtonUp;

			AssociatedObject.LostMouseCapture += OnLostMouseCapture;
		}
		/// <summary>
		/// ビヘイビアのデタッチ
		/// </summary>
		protected override void OnDetaching()
		{
			base.OnDetaching();

			AssociatedObject.MouseMove -= OnMouseMove;
			AssociatedObject.MouseLeftButtonUp -= OnMouseLeftButtonUp;

			AssociatedObject.LostMouseCapture -= OnLostMouseCapture;
		}

		/// <summary>
		/// マウスが移動したとき
		/// </summary>
		/// <param name="sender">sender object</param>
		/// <param name="e">event args</param>
		private void OnMouseMove(object sender, MouseEventArgs e)
		{
			if (_s_Mode != BehaviorMode.EffectMove)
			{
				return;
			}

			Point ptMoveAudioEffectStackPanel = e.GetPosition(AssociatedObject);
			Point ptMoveScreen = AssociatedObject.PointToScreen(ptMoveAudioEffectStackPanel);
			Point ptMoveScreenL = AssociatedObject.PointToScreen(_s_PtDownAudioEffectStackPanel);

			// X follows the pointer while Y stays at the press point, so the dragged image moves
			// only horizontally.
			_s_DragAdorner?.SetScreenPosition(new Point(ptMoveScreen.X, ptMoveScreenL.Y));

			AudioEffectStackPanel.FindEffectControlArgs args = AssociatedObject.FindEffectControl(ptMoveAudioEffectStackPanel);

			// Inside the panel but over no effect, the last effect child becomes the target, so a
			// drop past the end moves to the last position. Outside the panel there is no target.
			EffectBase? control = args.IsInsideStackPanel ? args.EffectControl ?? AssociatedObject.Children.OfType<EffectBase>().Last() : null;

			if (null == control)
			{
				_s_InsertionAdorner?.Detach();
				_s_InsertionAdorner = null;
			}
			else
			{
				// The insertion adorner is rebuilt only when the target effect changes, not on
				// every mouse move.
				if (false == control.Equals(_s_InsertionAdorner?.AdornedElement))
				{
					_s_InsertionAdorner?.Detach();
					int indexTarget = AssociatedObject.Children.IndexOf(_s_EffectControl);
					int index = AssociatedObject.Children.IndexOf(control);
					if (index == indexTarget)
					{
						_s_InsertionAdorner = null;
					}
					else
					{
						// No marker is shown on the dragged effect itself. The second argument is
						// false when the target lies before the dragged effect and true when it
						// lies after: dragged index 3 over index 1 gives false.
						_s_InsertionAdorner = index < indexTarget ? new EffectInsertionAdorner(control, false) : new EffectInsertionAdorner(control, true);
					}
				}
			}

			// The pointer's X is passed to the panel so it can scroll during the drag.
			AssociatedObject.HorizontalDragScroll = ptMoveAudioEffectStackPanel.X;
		}

		/// <summary>
		/// マウスボタンが放されたとき
		/// </summary>
		/// <param name="sender">sender object</param>
		/// <param name="e">event args</param>
		private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			if (_s_Mode != BehaviorMode.EffectMove)
			{
				return;
			}

			Point ptMoveAudioEffectStackPanel = e.GetPosition(AssociatedObject);

			AudioEffectStackPanel.FindEffectControlArgs args = AssociatedObject.FindEffectControl(ptMoveAudioEffectStackPanel);
			EffectBase? control = args.IsInsideStackPanel ? args.EffectControl ?? AssociatedObject.Children.OfType<EffectBase>().Last() : null;

			// A drop on the dragged effect itself, outside the panel, or without a view model
			// skips the move. The cleanup below still runs.
			if ((null != _vm) && (null != control) && (false == control.Equals(_s_EffectControl)))
			{
				WIVSMEffectManager? effectManager = _vm.UITargetEffectManager;
				if (null != effectManager)
				{
					// The target's index among the panel's children becomes the new position in
					// the effect manager.
					ulong position = (ulong)AssociatedObject.Children.IndexOf(control);
					if (null != _s_EffectControl
						&& effectManager.GetAudioEffect(_s_EffectControl.EffectGuid) is WIVSMAudioEffect movedEffect)
					{
						// The move runs inside a transaction on the sequence, and its Result is
						// set from MoveAudioEffect. A false result also shows an error message.
						using (Transaction transaction = new(_vm.VSMSequence))
						{
							transaction.Result = effectManager.MoveAudioEffect(position, movedEffect);
							if (false == transaction.Result)
							{
								MessageBoxDeliverer.GeneralError(Properties.Resources.MsgBox_Move_AudioEffect_Error);
							}
						}
					}
				}
			}

			_s_DragAdorner?.Detach();
			_s_DragAdorner = null;
			_s_InsertionAdorner?.Detach();
			_s_InsertionAdorner = null;

			// The mode becomes Idle before capture is released, so the LostMouseCapture handler
			// that the release triggers returns at its mode check.
			_s_Mode = BehaviorMode.Idle;
			AssociatedObject.Cursor = null;
			AssociatedObject.ReleaseMouseCapture();
		}

		/// <summary>
		/// MouseCapture失敗
		/// </summary>
		/// <param name="sender">sender object</param>
		/// <param name="e">args</param>
		private void OnLostMouseCapture(object sender, MouseEventArgs e)
		{
			if (_s_Mode != BehaviorMode.EffectMove)
			{
				return;
			}
			// Capture is already gone here, so only the adorners, mode and cursor are reset and no
			// move is made.
			_s_DragAdorner?.Detach();
			_s_DragAdorner = null;
			_s_InsertionAdorner?.Detach();
			_s_InsertionAdorner = null;

			_s_Mode = BehaviorMode.Idle;
			AssociatedObject.Cursor = null;
		}
	}
}
