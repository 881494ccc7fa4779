/*
 * Paints alternating row bands behind a list. BuildView clears the canvas and adds one horizontal
 * Line for every two rows, styled by the GridLineStyle resource. It runs again on load and on each
 * size change, so the bands follow the current size.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;

namespace Ralleria.VOCALOID
{
    public partial class ListboxBackgroundCanvas : UserControl
    {
        public static readonly DependencyProperty RowHeightProperty =
            DependencyProperty.Register(nameof(RowHeight), typeof(int), typeof(ListboxBackgroundCanvas));

        private int GRID_SIZE
        {
            get { return RowHeight * 2; }
        }

        public int RowHeight
        {
            get { return (int)GetValue(RowHeightProperty); }
            set { SetValue(RowHeightProperty, value); }
        }

        public ListboxBackgroundCanvas()
        {
            RowHeight = 20;
            InitializeComponent();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            BuildView();
        }

        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            BuildView();
        }

        private void BuildView()
        {
            xCanvas.Children.Clear();
            var lineStyle = FindResource("GridLineStyle") as Style;
            // With RowHeight 20, GRID_SIZE is 40, so lines sit at y = 10, 50, 90 with thickness
            // 20. Each centred stroke covers 0 to 20, 40 to 60 and so on, leaving every other row
            // bare.
            for (int y = GRID_SIZE / 4; y < ActualHeight; y += GRID_SIZE)
            {
                var line = new Line
                {
                    StrokeThickness = GRID_SIZE / 2,
                    X1 = 0,
                    Y1 = y,
                    X2 = ActualWidth,
                    Y2 = y,
                    Style = lineStyle
                };
                xCanvas.Children.Add(line);
            }
        }
    }
}
