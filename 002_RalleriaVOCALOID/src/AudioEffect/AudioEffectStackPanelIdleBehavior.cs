/*
 * First stage of dragging an effect. In Idle mode a left press captures the mouse, records the
 * press point and its dead zone, and enters EffectDragWait if the press hit an effect. The
 * drag-wait and move behaviors read the shared static state set here. While capture is held, key
 * presses are swallowed and Escape cancels the drag.
 */
using System.Windows;
using System.Windows.Input;
using Ralleria.SYVENIX.AudioEffect;

namespace Ralleria.VOCALOID.AudioEffect
{
	/// <summary>
	/// <see cref="AudioEffectStackPanel"/>
	/// 制御ビヘイビアクラス
	/// </summary>
	public class AudioEffectStackPanelIdleBehavior : AudioEffectStackPanelBehaviorBase
	{
		/// <summary>
		/// ビヘイビアのアタッチ
		/// </summary>
		protected override void OnAttached()
		{
			base.OnAttached();

			AssociatedObject.MouseLeftButtonDown += OnMouseLeftButtonDown;
			AssociatedObject.KeyDown += OnKeyDown;
		}
		/// <summary>
		/// ビヘイビアのデタッチ
		/// </summary>
		protected override void OnDetaching()
		{
			base.OnDetaching();

			AssociatedObject.MouseLeftButtonDown -= OnMouseLeftButtonDown;
			AssociatedObject.KeyDown -= OnKeyDown;
		}

		/// <summary>
		/// マウスボタンが押されたとき
		/// </summary>
		/// <param name="sender">sender object</param>
		/// <param name="e">event args</param>
		private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			if (BehaviorMode.Idle != _s_Mode)
			{
				return;
			}
			// If capture fails, nothing is recorded and the mode stays Idle.
			bool result = AssociatedObject.CaptureMouse();
			if (true == result)
			{
				_s_PtDownAudioEffectStackPanel = e.GetPosition(AssociatedObject);
				Rect rectAsobi = new Rect(_s_PtDownAudioEffectStackPanel.X, _s_PtDownAudioEffectStackPanel.Y, 0, 0);
				rectAsobi.Inflate(SizeAsobi);
				_s_RectAsobiAudioEffectStackPanel = rectAsobi;

				AudioEffectStackPanel.FindEffectControlArgs args = AssociatedObject.FindEffectControl(_s_PtDownAudioEffectStackPanel);

				EffectBase? effect = args.EffectControl;
				if (null != effect)
				{
					_s_EffectControl = effect;
					_s_Mode = BehaviorMode.EffectDragWait;
				}
				else
				{
					_s_EffectControl = null;
					// A press on empty space keeps the mode Idle and gives capture back at once.
					AssociatedObject.ReleaseMouseCapture();
				}
			}
		}
		/// <summary>
		/// キーボードが押されたとき
		/// </summary>
		/// <param name="sender">センダーオブジェクト</param>
		/// <param name="e">キーイベント</param>
		private void OnKeyDown(object sender, KeyEventArgs e)
		{
			// While a drag holds capture, every key press is marked handled. Escape releases
			// capture, which lets the drag-wait or move behavior's LostMouseCapture handler cancel
			// the drag.
			if (AssociatedObject.IsMouseCaptured)
			{
				if (e.Key == Key.Escape)
				{
					AssociatedObject.ReleaseMouseCapture();
				}
				e.Handled = true;
			}
		}



	}

}
