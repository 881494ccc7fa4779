/*
 * Base control for a control parameter lane: it holds the lane's parameter list, drawing brush and
 * pen, and owning part, plus static helpers that map values and ticks to pixels.
 */
using System.Windows.Media;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.MusicalEditor
{
    public class UIControlParameterBase : System.Windows.Controls.Control
    {
        #region Properties

        public List<ControlParameter> Ctrls { get; private set; } = new();
        public Brush? BrushControl { get; set; }
        public Pen? PenControl { get; set; }
        public WIVSMMidiPart? Part { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Linear map from value to pixel height: with min 0, max 127 and a height of 254, the
        /// value 64 yields 128.
        /// </summary>
        protected static double CalcHeight(double value, double height, double min, double max)
        {
            return (value - min) * (height / (max - min));
        }

        /// <summary>
        /// A null parameter maps to x 0; otherwise the x is the relative tick times the pixel width
        /// per tick, for example 480 × 0.25 = 120.
        /// </summary>
        protected static double CalcX(ControlParameter? ctrl, double widthPerTick)
        {
            if (ctrl == null)
            {
                return 0;
            }

            return ctrl.RelPosTick.Value * widthPerTick;
        }

        #endregion
    }
}
