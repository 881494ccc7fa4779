/*
 * Lets a knob's text box edit an integer value. The template binds the box to ValuePreview through
 * an integer converter. Tab or Enter commits the typed text through SetValue, while Escape only
 * sets a flag and moves focus. The LostFocus handler then either restores the committed Value
 * (flag set) or commits the text, and clears the flag for the next edit.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Globalization;

namespace Ralleria.VOCALOID.StyleEditor
{
	public class BreathKnobTextSlider : KnobTextSlider
	{
		/// <summary>
		/// Set by Escape in KeyDown, then read and cleared by the LostFocus that the focus move
		/// raises.
		/// </summary>
		private bool isEsc = false;

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			if (ValueTextbox != null)
			{
				// FindAncestor with the runtime type and level 1 binds the box to the nearest
				// enclosing control of this slider's own type.
				Binding b = new Binding
				{
					Path = new PropertyPath(nameof(ValuePreview)),
					RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, GetType(), 1),
					Mode = BindingMode.TwoWay,
					Converter = new DoubleToIntegerConverter()
				};
				ValueTextbox.SetBinding(TextBox.TextProperty, b);
			}
		}

		protected override void ValueTextBox_LostFocus(object? sender, RoutedEventArgs e)
		{
			if (sender is TextBox)
			{
				if (isEsc)
				{
					if (ValueTextbox != null)
					{
						ValueTextbox.Text = Value.ToString(CultureInfo.InvariantCulture);
					}
					if (ValuePreview != Value)
					{
						ValuePreview = Value;
					}
				}
				else
				{
					SetValue();
				}
			}

			isEsc = false;
		}

		protected override void ValueTextBox_KeyDown(object? sender, KeyEventArgs e)
		{
			if (e == null) return;

			if (sender is TextBox tb && (e.Key is Key.Tab || e.Key is Key.Enter))
			{
				SetValue();
				tb.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
			}
			else if (sender is TextBox tb2 && e.Key == Key.Escape)
			{
				isEsc = true;
				tb2.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
			}
		}

		private void SetValue()
		{
			// Parsed text is clamped into Minimum..Maximum, e.g. with 0..100 "150" becomes 100 and
			// "-3" becomes 0; unparsable text such as "abc" sets Value to 0 without clamping.
			if (ValueTextbox != null && int.TryParse(ValueTextbox.Text, out int num))
			{
				if (num < Minimum)
				{
					num = (int)Minimum;
				}
				else if (Maximum < num)
				{
					num = (int)Maximum;
				}
				ValueTextbox.Text = num.ToString(CultureInfo.InvariantCulture);
				Value = num;
			}
			else
			{
				Value = 0;
				if (ValueTextbox != null)
				{
					ValueTextbox.Text = Value.ToString(CultureInfo.InvariantCulture);
				}
			}
		}
	}
}
