/*
 * Decides what a left press that started in ArrowDragWait turns into. Moving the pointer out of
 * the shared RectAsobiOnView starts a rectangle selection. Releasing the button first hands over
 * to SongPositionJump, and losing capture drops back to Idle. Each handler acts only in
 * ArrowDragWait, so it can stay attached alongside the other behaviors that share the static Mode.
 */
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Microsoft.Xaml.Behaviors;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.TrackEditor
{
	public class MasterTrackViewArrowDragWaitBehavior : MasterTrackViewBehaviorBase
	{
		protected override void OnAttached()
		{
			base.OnAttached();
			AssociatedObject.MouseMove += OnMouseMove;
			AssociatedObject.MouseLeftButtonUp += OnMouseLeftButtonUp;
			AssociatedObject.LostMouseCapture += OnLostMouseCapture;
		}

		protected override void OnDetaching()
		{
			base.OnDetaching();
			AssociatedObject.MouseMove -= OnMouseMove;
			AssociatedObject.MouseLeftButtonUp -= OnMouseLeftButtonUp;
			AssociatedObject.LostMouseCapture -= OnLostMouseCapture;
		}

		private void OnMouseMove(object sender, MouseEventArgs e)
		{
			if(Mode != BehaviorMode.ArrowDragWait) { return; }

			var pt = e.GetPosition(AssociatedObject);
			// 遊び領域内にマウスがあるときはなにもしない。
			if(RectAsobiOnView.Contains(pt)) { return; }

			// The rectangle selection starts at the current pointer position, not at the press
			// point.
			AssociatedObject.BeginRectangleSelection(pt);
			Mode = BehaviorMode.RectangleSelect;
		}

		private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			if(Mode != BehaviorMode.ArrowDragWait) { return; }
			Mode = BehaviorMode.SongPositionJump;
		}

		private void OnLostMouseCapture(object sender, MouseEventArgs e)
		{
			if(Mode != BehaviorMode.ArrowDragWait) { return; }
			Mode = BehaviorMode.Idle;
		}
	}
}
