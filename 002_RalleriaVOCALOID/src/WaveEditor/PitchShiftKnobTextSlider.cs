/*
 * Specializes KnobTextSlider so that its text box shows and accepts only whole numbers. After the
 * template is applied, the text box is bound two-way to this control's ValuePreview through an
 * integer converter. When the box loses focus, the text is accepted only if it is an integer
 * within Minimum and Maximum; any other text is replaced with the current Value.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Ralleria.VOCALOID.Design;

namespace Ralleria.VOCALOID.WaveEditor
{
    public class PitchShiftKnobTextSlider : KnobTextSlider
    {
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            if (ValueTextbox != null)
            {
                // FindAncestor with this control's own type at level 1 binds the template's text
                // box to this slider instance.
                Binding binding = new("ValuePreview")
                {
                    RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, GetType(), 1),
                    Mode = BindingMode.TwoWay,
                    Converter = new DoubleToIntegerConverter(),
                };
                ValueTextbox.SetBinding(TextBox.TextProperty, binding);
            }
        }
        protected override void ValueTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            if (ValueTextbox == null)
            {
                return;
            }
            string temp_s = ValueTextbox.Text;
            if (string.IsNullOrWhiteSpace(temp_s))
            {
                ValueTextbox.Text = Value.ToString(CultureInfo.InvariantCulture);
                return;
            }

            if (!int.TryParse(temp_s, out int temp_i))
            {
                ValueTextbox.Text = Value.ToString(CultureInfo.InvariantCulture);
                return;
            }

            // With Minimum -12 and Maximum 12, "13" and "5.5" are both rejected, the latter by
            // int.TryParse, and the text is rewritten from Value.
            if ((int)Minimum <= temp_i && temp_i <= (int)Maximum)
            {
                Value = temp_i;
            }
            else
            {
                ValueTextbox.Text = Value.ToString(CultureInfo.InvariantCulture);
            }
        }
    }
}
