using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows;
using System.Windows.Threading;

namespace Ralleria.VOCALOID.StyleEditor
{
    public partial class StyleDivision : System.Windows.Controls.UserControl
    {
        public StyleDivision()
        {
            InitializeComponent();
        }
        private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The MIDI part inspector has been opened: the preset list and the customize views
            // catch up with the selected part, as they only follow it while shown. Posted below
            // the Loaded priority, so that on the first opening the views have subscribed (on
            // Loaded) before the refresh reaches them.
            if (e.NewValue is true)
            {
                Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => _vm.DoUpdateView(this, UpdateViewTypeFlag.RefreshMidiPartInspector)));
            }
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
