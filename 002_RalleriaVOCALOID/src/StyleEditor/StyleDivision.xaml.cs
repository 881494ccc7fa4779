using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows;

namespace Ralleria.VOCALOID.StyleEditor
{
    public partial class StyleDivision : System.Windows.Controls.UserControl
    {
        public StyleDivision()
        {
            InitializeComponent();
        }
        private void OnStyleSearchDisclosureButtonClick(object sender, RoutedEventArgs e)
        {
            if (!(sender is ToggleButton toggleButton))
            {
                return;
            }
            var isChecked = toggleButton.IsChecked ?? false;
            // The ToggleButton's IsChecked value is stored as the preset section's closed state. A
            // null (indeterminate) value is saved as false.
            UserSettings.Instance.RegisterMidiPartInspectorStylePresetClosed(isChecked);
        }
        private void OnStyleCustomizeDisclosureButtonClick(object sender, RoutedEventArgs e)
        {
            if (!(sender is ToggleButton toggleButton))
            {
                return;
            }
            var isChecked = toggleButton.IsChecked ?? false;
            // Same rule as the preset section, applied to the customize section's closed state.
            UserSettings.Instance.RegisterMidiPartInspectorStyleClosed(isChecked);
        }
    }
}
