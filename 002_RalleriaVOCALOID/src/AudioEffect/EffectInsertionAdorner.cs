/*
 * Overlays an adorned element with a green vertical bar 2 pixels wide that stretches to the
 * element's full height as an insertion cursor. The bar sits at the element's left edge, or at its
 * right edge when isShowRight is true.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Ralleria.VOCALOID.AudioEffect;

public class EffectInsertionAdorner : ControlAdornerBase
{
    private readonly Grid insertionCursor;
    public EffectInsertionAdorner(UIElement adornedElement, bool isShowRight = false) : base(adornedElement)
    {
        // The rectangle sits inside a Grid, and the alignments are set on that Grid within
        // AdornerVisual.
        insertionCursor = new Grid();

        var insertionCursor1 = new Rectangle
        {
            Fill = new SolidColorBrush(Colors.Green),
            Width = 2,
        };
        insertionCursor.Children.Add(insertionCursor1);
        AdornerVisual.Children.Add(insertionCursor);

        insertionCursor.HorizontalAlignment = isShowRight ? HorizontalAlignment.Right : HorizontalAlignment.Left;
        insertionCursor.VerticalAlignment = VerticalAlignment.Stretch;
    }
}
