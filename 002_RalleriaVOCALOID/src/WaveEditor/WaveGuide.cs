/*
 * Paints the background and frame behind the waveform and, for two-channel audio, a line dividing
 * the channel bands. Nothing is drawn until vm has an active part with a wave file path and a
 * WaveReader. Colors from UpdateColor take effect on the next render.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Ralleria.VOCALOID.WaveEditor
{
    public class WaveGuide : Control
    {
        #region Properties (Public)

        /// <summary>
        /// Set by the owning view on a sequence change; while null, rendering stops early.
        /// </summary>
        public WaveEditorViewModel vm { get; set; }

        private Rect tmpRect;
        private Point tmpPt1;
        private Point tmpPt2;
        private Brush brushBackground;
        private Pen penFrame;

        #endregion

        #region Methods (Protected)

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            if (drawingContext == null) return;

            var part = vm?.ActivePart;
            if (part == null || String.IsNullOrEmpty(part.GetWaveFilePath())) return;
            if (vm.WaveReader == null) return;

            var hzoom = vm.ViewCanvasHorizontalZoom;
            // tmpRect keeps X and Y at 0, so the box starts at the control's origin and spans the
            // view width.
            tmpRect.Width = vm.ViewWidth;
            tmpRect.Height = this.ActualHeight;
            drawingContext.DrawRectangle(brushBackground, penFrame, tmpRect);

            if (vm.WaveReader.ChannelCount == 2)
            {
                var sg = new StreamGeometry();
                using (StreamGeometryContext sgc = sg.Open())
                {
                    tmpPt1.X = 0;
                    tmpPt2.X = vm.ViewWidth;
                    // Half the height is the border between channel 0's upper band and channel 1's
                    // lower band.
                    tmpPt1.Y = tmpPt2.Y = this.ActualHeight / 2;
                    sgc.BeginFigure(tmpPt1, false, false);
                    sgc.LineTo(tmpPt2, true, true);
                }
                sg.Freeze();
                drawingContext.DrawGeometry(null, penFrame, sg);
            }
        }

        #endregion

        #region Methods (Public)

        public void UpdateColor(Brush brushBackground, Pen penFrame) 
        {
            this.brushBackground = brushBackground;
            this.penFrame = penFrame;
        }

        #endregion
    }
}
