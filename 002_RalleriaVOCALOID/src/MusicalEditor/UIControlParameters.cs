/*
 * Control lanes that draw a list of parameter items. The base holds the settings every item needs:
 * the viewer, the value range from Minimum to Maximum, pixels per tick, view height and lane type.
 */
using System.Windows.Media;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.MusicalEditor
{
    public class UIControlParametersBase : System.Windows.Controls.Control
    {
        #region Properties

        public ZoomScrollViewer? ZSV { get; set; }
        public int Minimum { get; set; }
        public int Maximum { get; set; }
        public double WidthPerTick { get; set; }
        public double ViewHeight { get; set; }
        public ControlParameterTypeEnum ControlParameterType { get; set; }

        #endregion
    }

    /// <summary>
    /// Renders each UIControlParameter in list order and passes the shared lane settings to its
    /// Render; RelPosTick is not used while rendering.
    /// </summary>
    public class UIControlParameters : UIControlParametersBase
    {
        #region Properties

        public List<UIControlParameter> ControlParameters { get; private set; } = new();
        public VSMRelTick RelPosTick { get; set; }

        #endregion

        #region Overrides

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            // An empty list or a missing ZoomScrollViewer draws nothing.
            if (drawingContext == null || ControlParameters == null || ControlParameters.Count == 0 || ZSV == null)
            {
                return;
            }

            for (int i = 0; i < ControlParameters.Count; ++i)
            {
                ControlParameters[i].Render(drawingContext, ControlParameterType, ZSV, Minimum, Maximum, WidthPerTick, ViewHeight);
            }
        }

        #endregion
    }

    /// <summary>
    /// Same rendering loop for UINomineeControlParameter items, which also receive the lane's
    /// NomineeType so they can render according to the nominee edit tool.
    /// </summary>
    public class UINomineeControlParameters : UIControlParametersBase
    {
        #region Properties

        public List<UINomineeControlParameter> ControlParameters { get; private set; } = new();
        public VSMRelTick RelPosTick { get; set; }

        public NomineeEditToolType NomineeType { get; set; }

        #endregion

        #region Overrides

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            if (drawingContext == null || ControlParameters == null || ControlParameters.Count == 0 || ZSV == null)
            {
                return;
            }

            for (int i = 0; i < ControlParameters.Count; ++i)
            {
                ControlParameters[i].Render(drawingContext, ControlParameterType, ZSV, Minimum, Maximum, WidthPerTick, ViewHeight, NomineeType);
            }
        }

        #endregion
    }
}
