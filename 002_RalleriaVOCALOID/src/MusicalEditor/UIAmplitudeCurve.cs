using System.Windows;
using System.Windows.Media;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.MusicalEditor
{
    public class UIAmplitudeCurve : UIControl
    {
        public VSMRelTick RelPosTick { get; set; }
        public Pen NormalPen { get; set; }
        public Point LeftPoint { get; set; }
        /// <summary>
        /// 中間時点の点
        /// </summary>
        public Point CenterPoint { get; set; }
        public Point RightPoint { get; set; }

        protected override void OnRender(DrawingContext drawingContext)
        {
            if (drawingContext is null) return;

            var geometry = new StreamGeometry();
            using (var gc = geometry.Open())
            {
                // The figure is open and unfilled, so only the two-segment bend from left through
                // center to right is stroked.
                gc.BeginFigure(LeftPoint, false, false);
                gc.LineTo(CenterPoint, true, false);
                gc.LineTo(RightPoint, true, false);
            }
            // Frozen after the context is closed and before drawing, so the geometry can no
            // longer change once handed to the context.
            geometry.Freeze();
            drawingContext.DrawGeometry(Background, NormalPen, geometry);
        }
    }
}
