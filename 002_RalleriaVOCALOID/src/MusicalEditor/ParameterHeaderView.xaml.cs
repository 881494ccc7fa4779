using System.Windows;
using System.Windows.Controls;
using Ralleria.VOCALOID.Design.UI;

namespace Ralleria.VOCALOID.MusicalEditor
{
    /// <summary>
    /// ParameterView
    /// ヘッダー部分
    /// </summary>
    public partial class ParameterHeaderView : UserControl
    {
        public ParameterHeaderView()
        {
            InitializeComponent();
            Loaded += OnLoaded;
        }

        /// <summary>
        /// ロード完了イベント
        /// </summary>
        /// <param name="sender">イベントのソース</param>
        /// <param name="e">イベント引数</param>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Checked means expanded, so it is the negation of the stored folded setting.
            xToggleControlParameterAreaButton.IsChecked = !UserSettings.Instance.ControlParameterAreaFolded;
            // Setting IsChecked does not run the button's command, so the area is opened or closed
            // here as the setting says, once the parameter view has loaded too.
            if (DataContext is MusicalEditorViewModel viewModel)
            {
                bool open = xToggleControlParameterAreaButton.IsChecked == true;
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Loaded, () => { if (open) viewModel.OpenParameterView(); else viewModel.CloseParameterView(); });
            }

            // Runs once so later Loaded events do not reset the toggle to the stored setting.
            Loaded -= OnLoaded;
        }

        /// <summary>
        /// エリアを右クリックしたときのイベントハンドラ
        /// </summary>
        /// <param name="sender">イベントのソース</param>
        /// <param name="e">イベント引数</param>
        private void OnContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // 強調表示を解除
            (DataContext as MusicalEditorViewModel)?.EditorMode?.ClearTemporarySettings();

            if (DataContext is not MusicalEditorViewModel viewModel)
            {
                return;
            }

            // Temporary quantize settings are cleared on each right-click, unless there is no view
            // model.
            viewModel.ClearTemporaryQuantizeSettings();
        }
    }
}
