/*
 * Pushes guidelines at the rect's four edges, each shifted by half of lineWidth so strokes snap to
 * device pixels; e.g. Left 10 with lineWidth 1 gives an X guideline at 10.5. A null context pushes
 * nothing, so the caller should pop only after a push.
 */
using System.Windows;
using System.Windows.Media;

namespace Ralleria.VOCALOID
{
    public static class RenderUtilites
    {
        public static void AddGuidelines(
            DrawingContext? drawingContext,
            Rect rect,
            double lineWidth = 0.0)
        {
            if (drawingContext is not null)
            {
                var guidePoints = new GuidelineSet();
                guidePoints.GuidelinesX.Add(rect.Left + lineWidth / 2);
                guidePoints.GuidelinesX.Add(rect.Right + lineWidth / 2);
                guidePoints.GuidelinesY.Add(rect.Top + lineWidth / 2);
                guidePoints.GuidelinesY.Add(rect.Bottom + lineWidth / 2);
                drawingContext.PushGuidelineSet(guidePoints);
            }
        }
    }
}
