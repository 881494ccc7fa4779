/*
 * Marks a vertical zoom request in the shared flags and lets the base class apply it.
 */
namespace Ralleria.VOCALOID.MusicalEditor
{
    public class MusicalEditorVerticalSliderTriggerAction :
        MusicalEditorSliderTriggerActionBase
    {
        protected override void Invoke(object parameter)
        {
            ActionType |= ZoomSliderActionType.VerticalZoomed;
            Update();
        }
    }
}
