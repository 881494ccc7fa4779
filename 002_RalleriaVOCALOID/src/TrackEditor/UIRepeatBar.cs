/*
 * Fills the whole control with its Background while IsRepeatPlayback is true; otherwise only the
 * base rendering happens.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.TrackEditor
{
    public class UIRepeatBar : Control
    {
        private Rect tmpRect;

        public bool IsRepeatPlayback { get; set; }

        public VSMAbsTick AbsPosTick { get; set; }

        public VSMRelTick DurationTick { get; set; }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            if (drawingContext == null)
                return;

            if (IsRepeatPlayback)
            {
                // Uses the laid-out size, so on each render the fill follows the control's
                // arranged bounds.
                tmpRect.X = 0;
                tmpRect.Y = 0;
                tmpRect.Width = ActualWidth;
                tmpRect.Height = ActualHeight;
                drawingContext.DrawRectangle(Background, null, tmpRect);
            }
        }
    }
}
