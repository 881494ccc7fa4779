/*
 * Parameter view behavior that handles a left press made in the IsDoubleClick mode. It makes the
 * parameter at the inherited mouse-down point editable, returns to Idle and releases mouse
 * capture. The handler is attached and detached together with the behavior.
 */
using System.Drawing.Imaging;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Ralleria.VOCALOID.TrackEditor
{
    public class ParameterViewIsDoubleClickBehavior : MusicalEditor.ParameterViewIdleBehaviorBase
	{
		protected override void OnAttached()
		{
			base.OnAttached();
			AssociatedObject.MouseLeftButtonDown += OnMouseLeftButtonDown;
		}

		protected override void OnDetaching()
		{
			base.OnDetaching();
			AssociatedObject.MouseLeftButtonDown -= OnMouseLeftButtonDown;
		}

		private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			if (Mode != MusicalEditor.ParameterViewBehaviorBase.BehaviorMode.IsDoubleClick)
				return;

			// Uses the inherited MouseDownControlParameter and MouseDownPoint, not this event's
			// position.
			AssociatedObject.SetEditableParameter(MouseDownControlParameter, MouseDownPoint);
			Mode = MusicalEditor.ParameterViewBehaviorBase.BehaviorMode.Idle;
			AssociatedObject.ReleaseMouseCapture();
		}
	}
}
