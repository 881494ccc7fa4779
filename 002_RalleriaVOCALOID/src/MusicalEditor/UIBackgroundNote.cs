/*
 * Draws a note's background as a filled bar, 4 units tall and as wide as the control, centred
 * vertically and painted with the Background brush with no outline.
 */
using System.Windows;
using System.Windows.Media;

namespace Ralleria.VOCALOID.MusicalEditor
{
    public class UIBackgroundNote : UINoteBase
    {
        /// <summary>
        /// Holds the three corners after the top-left start point and is refilled on each render.
        /// </summary>
        private readonly Point[] tmpPt3 = new Point[3];

        private const int height = 4;

        private Rect tmpRect;

        #region Methods
        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            if (drawingContext == null) return;

            tmpRect.X = 0;
            // With ActualHeight 20 the bar spans Y 8 to 12.
            tmpRect.Y = (ActualHeight / 2) - 2;   //-2は矩形のライン1本分
            tmpRect.Width = ActualWidth;
            tmpRect.Height = height;

            var geometry = new StreamGeometry();
            using (var context = geometry.Open())
            {
                context.BeginFigure(tmpRect.TopLeft, true, true);

                tmpPt3[0] = tmpRect.TopRight;
                tmpPt3[1] = tmpRect.BottomRight;
                tmpPt3[2] = tmpRect.BottomLeft;

                // A zero width moves the right corners to X 1, so the bar stays one unit wide.
                if (tmpRect.Width == 0d)
                {
                    tmpPt3[0].X = 1;
                    tmpPt3[1].X = 1;
                }
                context.PolyLineTo(tmpPt3, false, true);
            }
            geometry.Freeze();

            drawingContext.DrawGeometry(Background, null, geometry);
        }
        #endregion
    }
}
