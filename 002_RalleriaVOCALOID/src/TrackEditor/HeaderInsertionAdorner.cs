/*
 * Draws a 2-pixel green horizontal line across the full width of the adorned element, placed at
 * its top or bottom edge, as an insertion marker.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Ralleria.VOCALOID.TrackEditor
{
    public class HeaderInsertionAdorner : ControlAdornerBase
    {
        /// <summary>
        /// Chooses which edge of the adorned element the marker line sits on.
        /// </summary>
        public enum Position
        {
            Top = 0,
            Bottom = 1,
        }

        #region Private Property

        /// <summary>
        /// Grid that holds the line; it stretches horizontally, so the line spans the adorned
        /// element's width.
        /// </summary>
        private readonly Grid insertionCursor;

        #endregion

        #region Constructor

        public HeaderInsertionAdorner(UIElement adornedElement, Position position) : base(adornedElement)
        {
            this.insertionCursor = new Grid();

            // Only the height is fixed; the width comes from the stretching Grid.
            Rectangle line = new Rectangle
            {
                Fill = new SolidColorBrush(Colors.Green),
                Height = 2,
            };
            this.insertionCursor.Children.Add(line);

            // The cursor is added to the base class's AdornerVisual, which is what gets rendered
            // over the adorned element.
            this.AdornerVisual.Children.Add(this.insertionCursor);
            this.insertionCursor.HorizontalAlignment = HorizontalAlignment.Stretch;

            switch (position)
            {
                case Position.Top:
                    this.insertionCursor.VerticalAlignment = VerticalAlignment.Top;
                    break;
                case Position.Bottom:
                // Any value other than Top, including undefined enum values, places the line at
                // the bottom.
                default:
                    this.insertionCursor.VerticalAlignment = VerticalAlignment.Bottom;
                    break;
            }
        }

        #endregion
    }
}
