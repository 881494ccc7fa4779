using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace Ralleria.VOCALOID
{
    /// <summary>
    /// Adorner that hosts its drawing in one Grid (AdornerVisual) laid over the adorned element.
    /// It puts itself on the element's adorner layer when made, and Detach takes it off again.
    /// </summary>
    public abstract class ControlAdornerBase : Adorner
    {
        /// <summary>
        /// The layer the adorner was put on; null when the element has no adorner layer.
        /// </summary>
        protected AdornerLayer AdornerLayer { get; }

        /// <summary>
        /// The panel that the subclasses fill; it is sized to the adorned element.
        /// </summary>
        protected Grid AdornerVisual { get; } = new Grid();

        protected override int VisualChildrenCount => 1;

        protected ControlAdornerBase(UIElement adornedElement) : base(adornedElement)
        {
            AddVisualChild(AdornerVisual);
            AdornerLayer = AdornerLayer.GetAdornerLayer(adornedElement);
            AdornerLayer?.Add(this);
        }

        /// <summary>
        /// Takes the adorner off its layer.
        /// </summary>
        public void Detach()
        {
            AdornerLayer?.Remove(this);
        }

        protected override Visual GetVisualChild(int index)
        {
            return AdornerVisual;
        }

        protected override Size MeasureOverride(Size constraint)
        {
            AdornerVisual.Measure(constraint);
            return AdornedElement.RenderSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            AdornerVisual.Arrange(new Rect(finalSize));
            return finalSize;
        }
    }
}
