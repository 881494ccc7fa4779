/*
 * Code-behind for the wave header view. On its first Loaded event it subscribes UpdateView, which
 * does nothing, to the view model's update event, and OnKeyDown marks arrow-key presses handled.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Input;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.WaveEditor
{
    /// <summary>
    /// WaveHeaderView.xaml の相互作用ロジック
    /// </summary>
    public partial class WaveHeaderView : ViewBase
    {
        public WaveHeaderView()
        {
            InitializeComponent();
            Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (DataContext is WaveEditorViewModel vm) vm.UpdateViewEvent += UpdateView;
            // Unhooking makes the subscription happen once, even if the view is loaded again
            // later.
            Loaded -= OnLoaded;
        }

        [SuppressMessage("Style", "IDE0060:未使用のパラメーターを削除します", Justification = "<保留中>")]
        protected override void UpdateView(
            object sender,
            UpdateViewTypeFlag typeFlags,
            UpdateObserverNotifyEventArgs observer = null,
            object addition = null)
        { }

        /// <summary>
        /// Marking the four arrow keys handled keeps later handlers on the route from acting on
        /// them; all other keys pass through untouched.
        /// </summary>
        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Left:
                case Key.Right:
                case Key.Up:
                case Key.Down:
                    e.Handled = true;
                    break;
            }
        }
    }
}
