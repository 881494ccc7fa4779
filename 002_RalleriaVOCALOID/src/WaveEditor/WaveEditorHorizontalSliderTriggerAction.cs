/*
 * Marks a horizontal zoom as pending, then lets the base Update copy the slider's zoom into the
 * view.
 */
using System.Windows;
using System.Windows.Controls;

namespace Ralleria.VOCALOID.WaveEditor
{
    public class WaveEditorHorizontalSliderTriggerAction : WaveEditorSliderTriggerActionBase
    {
        protected override void Invoke(object? parameter)
        {
            ActionType |= ZoomSliderActionType.HorizontalZoomed;
            Update();
        }
    }
}
