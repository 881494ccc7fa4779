/*
 * Draws waveform columns as one-pixel-wide bars, each spanning the gap between a stored pair of
 * points. Points keeps one list per channel and Channel sets how many leading lists are drawn; an
 * empty list draws nothing. Bars are shifted so the first stored column lands at the control's
 * left edge.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.WaveEditor
{
    public class UIWave : UIControl
    {
        #region Fields (Private)

        /// <summary>
        /// Scratch values overwritten for every bar drawn.
        /// </summary>
        private Rect tmpRect;
        private Point tmpPt0;
        private Point tmpPt1;
        private Point tmpPt2;

        #endregion
        #region Properties (Public)

        /// <summary>
        /// Index 0 and 1 are channels; each tuple holds the two ends of one column, in view
        /// coordinates.
        /// </summary>
        public List<Tuple<Point, Point>>[] Points { get; set; } = {new List<Tuple<Point, Point>>(), new List<Tuple<Point, Point>>()};
        public WIVSMAudioPart Part { get; set; }
        public int Channel { get; set; } = 1;
        public Brush BrushWave { get; set; }

        #endregion

        #region Static Constructor

        static UIWave()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(UIWave),
                new FrameworkPropertyMetadata(typeof(UIWave)));
        }

        #endregion

        #region Methods (Protected)

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            if(drawingContext == null) return;

            for(var ch = 0; ch < Channel; ch++)
            {
                for (int i = 0; i < Points[ch].Count; i++) 
                {
                    // Subtracting the first X makes columns at view X 1000 to 1999 draw at local X
                    // 0 to 999.
                    tmpPt0 = Points[ch][0].Item1;
                    tmpPt1 = Points[ch][i].Item1;
                    tmpPt2 = Points[ch][i].Item2;
                   
                    // The smaller Y becomes the top so the height stays positive: Y values 30 and
                    // 10 give Y 10, height 20.
                    if(tmpPt1.Y < tmpPt2.Y) 
                    {
                        tmpRect.X = tmpPt1.X - tmpPt0.X;
                        tmpRect.Y = tmpPt1.Y;
                        tmpRect.Width = 1;
                        tmpRect.Height = tmpPt2.Y - tmpPt1.Y;
                    }
                    else 
                    {
                        tmpRect.X = tmpPt1.X - tmpPt0.X;
                        tmpRect.Y = tmpPt2.Y;
                        tmpRect.Width = 1;
                        tmpRect.Height = tmpPt1.Y - tmpPt2.Y;
                    }
                    drawingContext.DrawRectangle(BrushWave, null, tmpRect);
                }
            }
        }

        #endregion
    }
}
