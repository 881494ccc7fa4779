/*
 * Marks a horizontal zoom request in the shared flags and lets the base class apply it.
 */
namespace Ralleria.VOCALOID.MusicalEditor
{
    public class MusicalEditorHorizontalSliderTriggerAction :
        MusicalEditorSliderTriggerActionBase
    {
        protected override void Invoke(object parameter)
        {
            ActionType |= ZoomSliderActionType.HorizontalZoomed;
            Update();
        }
    }
}
