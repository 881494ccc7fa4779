/*
 * Draws a straight line with PitchCurvePen from PreviousPitchPoint's Point to this control's
 * Point, so controls chained through PreviousPitchPoint form a polyline; a point with no
 * predecessor draws nothing.
 */
using System.Windows;
using System.Windows.Media;

namespace Ralleria.VOCALOID.MusicalEditor
{
    public class UINomineePitchPoint : UIControl
    {
        public Pen PitchCurvePen { get; set; }
        public Point Point { get; set; }
        /// <summary>
        /// 直前の点
        /// </summary>
        public UINomineePitchPoint PreviousPitchPoint { get; set; }

        protected override void OnRender(DrawingContext drawingContext)
        {
            if (drawingContext is null || PreviousPitchPoint is null) return;

            drawingContext.DrawLine(PitchCurvePen, PreviousPitchPoint.Point, Point);
        }
    }
}
