/*
 * Routes mouse input on the header view to its public methods. Moving highlights the key under the
 * pointer. A left press plays the guide sound and then marks the key pressed. Release clears the
 * press, leaving clears both the press and the highlight, and Ctrl+wheel steps the vertical zoom.
 */
using Microsoft.Xaml.Behaviors;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Ralleria.VOCALOID.MusicalEditor
{
	public class PianorollHeaderViewBehavior : Behavior<PianorollHeaderView>
	{
		protected override void OnAttached()
		{
			base.OnAttached();
			AssociatedObject.MouseWheel += OnMouseWheel;
			AssociatedObject.MouseMove += OnMouseMove;
			AssociatedObject.MouseLeftButtonDown += OnMouseLeftButtonDown;
			AssociatedObject.MouseLeftButtonUp += OnMouseLeftButtonUp;
			AssociatedObject.MouseLeave += OnMouseLeave;
		}
		protected override void OnDetaching()
		{
			base.OnDetaching();
			AssociatedObject.MouseWheel -= OnMouseWheel;
			AssociatedObject.MouseMove -= OnMouseMove;
			AssociatedObject.MouseLeftButtonDown -= OnMouseLeftButtonDown;
			AssociatedObject.MouseLeftButtonUp -= OnMouseLeftButtonUp;
			AssociatedObject.MouseLeave -= OnMouseLeave;
		}

		private void OnMouseWheel(object sender, MouseWheelEventArgs e)
		{
			if (AssociatedObject.DataContext is MusicalEditorViewModel vm)
			{
				// Wheel up adds verticalZoomStep, capped at VerticalZoomMaximum; wheel down
				// subtracts it, floored at VerticalZoomMinimum. Only this Ctrl case is marked
				// handled, so plain wheel events keep bubbling.
				if ((Keyboard.Modifiers & ModifierKeys.Control) != 0)
				{
					vm.SliderVerticalZoom = 0 < e.Delta
						? System.Math.Min(vm.VerticalZoomMaximum, vm.SliderVerticalZoom + Ralleria.VOCALOID.Design.UI.Musical.verticalZoomStep)
						: System.Math.Max(vm.VerticalZoomMinimum, vm.SliderVerticalZoom - Ralleria.VOCALOID.Design.UI.Musical.verticalZoomStep);
					e.Handled = true;
				}
			}
		}

		private void OnMouseMove(object sender, MouseEventArgs e)
		{
			Point pt = e.GetPosition(AssociatedObject);
			AssociatedObject.KeyboardHighlight(pt);
		}

		private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			Point pt = e.GetPosition(AssociatedObject);
			// The guide sound is requested before the press is drawn; both look up the key from
			// the same point.
			AssociatedObject.GuideSound(pt);
			AssociatedObject.KeyboardPressed(pt);
		}

		private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			AssociatedObject.ClearKeyboardPressed();
		}
		
		private void OnMouseLeave(object sender, MouseEventArgs e)
		{
			AssociatedObject.ClearKeyboardHighlight();
			AssociatedObject.ClearKeyboardPressed();
		}
	}
}
