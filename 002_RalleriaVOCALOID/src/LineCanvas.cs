/*
 * A Border that carries LineBrush, which the horizontal and vertical line subclasses use to draw
 * their dividers. LineBrush defaults to mid grey (#808080).
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Ralleria.VOCALOID
{
    public class LineCanvas : Border
    {
        public static readonly DependencyProperty LineBrushProperty = DependencyProperty.Register("LineBrush",
                                      typeof(SolidColorBrush),
                                      typeof(LineCanvas),
                                      new PropertyMetadata(new SolidColorBrush((Color)ColorConverter.ConvertFromString("#808080"))));

        public SolidColorBrush LineBrush
        {
            get { return (SolidColorBrush)GetValue(LineBrushProperty); }
            set { SetValue(LineBrushProperty, value); }
        }
    }
}
