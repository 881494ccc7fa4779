/*
 * Second stage of dragging an effect in the stack panel. After the idle stage has captured the
 * mouse on an effect, it waits for the pointer to leave a small dead zone and then creates the
 * drag adorner. It reads the static mode, press point, dead zone and dragged effect that all
 * stack-panel behaviors share. Leaving the dead zone switches the mode to EffectMove and keeps
 * capture. Releasing the button or losing capture first returns the mode to Idle.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Ralleria.SYVENIX.AudioEffect;

namespace Ralleria.VOCALOID.AudioEffect
{

	/// <summary>
	/// <see cref="AudioEffectStackPanel"/>
	/// 制御ビヘイビアクラス
	/// </summary>
	public class AudioEffectStackPanelEffectDragWaitBehavior : AudioEffectStackPanelBehaviorBase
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
			if (_s_Mode != BehaviorMode.EffectDragWait)
			{
				return;
			}

			Point ptMoveAudioEffectStackPanel = e.GetPosition(AssociatedObject);
			// The dead zone is the press point inflated by 2 on each side: a press at (10,10)
			// gives the rectangle (8,8)-(12,12). Contains includes the edges, so a move to (12,10)
			// is ignored and a move to (12.5,10) starts the drag.
			if (_s_RectAsobiAudioEffectStackPanel.Contains(ptMoveAudioEffectStackPanel)) // 過渡状態認識キャンセル範囲内
			{
				return;
			}

			if (null == _s_EffectControl)
			{
				return;
			}

			UserControl[] ctls = new UserControl[] { _s_EffectControl };

			Point ptDownAudioEffectStackPanel = AssociatedObject.PointToScreen(_s_PtDownAudioEffectStackPanel);
			// The press point, taken through screen coordinates into the effect control's own
			// coordinates, is the grab offset. It keeps the adorner at the same place under the
			// pointer as where the effect was grabbed.
			Point offsetPoint = _s_EffectControl.PointFromScreen(ptDownAudioEffectStackPanel);
			_s_DragAdorner?.Detach();
			_s_DragAdorner = new DragUserControlAdorner(AssociatedObject, ctls, offsetPoint);

			_s_InsertionAdorner?.Detach();
			_s_InsertionAdorner = null;

			AssociatedObject.Cursor = Cursors.Hand;
			// Capture is kept, so from here the move behavior handles the same mouse events.
			_s_Mode = BehaviorMode.EffectMove;
		}

		/// <summary>
		/// マウスボタンが放されたとき
		/// </summary>
		/// <param name="sender">sender object</param>
		/// <param name="e">event args</param>
		private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			if (_s_Mode != BehaviorMode.EffectDragWait)
			{
				return;
			}

			// The mode is reset before capture is released. The LostMouseCapture raised by the
			// release then finds a mode other than EffectDragWait and does nothing.
			_s_Mode = BehaviorMode.Idle;
			AssociatedObject.ReleaseMouseCapture();
		}

		/// <summary>
		/// MouseCapture失敗
		/// </summary>
		/// <param name="sender">sender object</param>
		/// <param name="e">args</param>
		private void OnLostMouseCapture(object sender, MouseEventArgs e)
		{
			if (_s_Mode != BehaviorMode.EffectDragWait)
			{
				return;
			}
			_s_Mode = BehaviorMode.Idle;
		}
	}

}
