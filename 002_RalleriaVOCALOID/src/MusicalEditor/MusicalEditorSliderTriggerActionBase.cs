/*
 * Base class for slider trigger actions that push a changed zoom level from the slider into the
 * drawn view. A subclass's Invoke sets its direction flag in the shared static ActionType and then
 * calls Update. Update compares the view model's drawn zoom with its slider zoom and copies each
 * flagged, changed value across. It then raises one view update of a matching type and resets the
 * flags. The view model is taken from the slider's DataContext when the action is attached.
 */
using Microsoft.Xaml.Behaviors;
using System.Windows.Controls;
using static Ralleria.VOCALOID.MusicalEditor.MusicalEditorSliderTriggerActionBase;

namespace Ralleria.VOCALOID.MusicalEditor
{
    public abstract class MusicalEditorSliderTriggerActionBase :
        TriggerAction<Slider>
    {
        [System.Flags]
        protected enum ZoomSliderActionType
        {
            None = 0,
            HorizontalZoomed = (1 << 0),
            VerticalZoomed = (1 << 1)
        }

        /// <summary>
        /// Static, so every instance of every subclass shares one set of flags.
        /// </summary>
        protected static ZoomSliderActionType ActionType
            {get; set;}
        private MusicalEditorViewModel vm;
        protected MusicalEditorSliderTriggerActionBase() : base()
        {
            // Each new instance resets the shared flags, including any that other instances have
            // set.
            ActionType = ZoomSliderActionType.None;
        }

        protected override void OnAttached()
        {
            base.OnAttached();
            var slider = AssociatedObject;
            if (slider is not null)
            {
                // Read once at attach time, so a later DataContext change is not picked up. A
                // DataContext of another type leaves vm null, and Update then does nothing.
                vm = (slider.DataContext as MusicalEditorViewModel);
            }
        }

        protected void Update()
        {
            if (vm is null)
            {
                // Returning here skips the reset at the end, so the flag just set stays in
                // ActionType.
                return;
            }
            var needHorizontalRedraw = vm.ViewDrawHorizontalZoom != vm.SliderHorizontalZoom;
            var needVerticalRedraw = vm.ViewDrawVerticalZoom != vm.SliderVerticalZoom;
            // A direction counts only when its flag is set and its drawn zoom differs from the
            // slider value. For example, with only HorizontalZoomed set and both horizontal values
            // equal, no update is raised.
            var horizontalZoomed = (ZoomSliderActionType.HorizontalZoomed &
                ActionType) != ZoomSliderActionType.None &&
                needHorizontalRedraw;
            var verticalZoomed = (ZoomSliderActionType.VerticalZoomed &
                ActionType) != ZoomSliderActionType.None &&
                needVerticalRedraw;
            switch (horizontalZoomed)
            {
                // When both directions changed, a single update is raised with the Scrolled type.
                case true when verticalZoomed:
                    vm.ViewDrawHorizontalZoom = vm.SliderHorizontalZoom;
                    vm.ViewDrawVerticalZoom = vm.SliderVerticalZoom;
                    vm.DoUpdateView(this, UpdateViewTypeFlag.Scrolled);
                    break;
                case true:
                    vm.ViewDrawHorizontalZoom = vm.SliderHorizontalZoom;
                    vm.DoUpdateView(this, UpdateViewTypeFlag.HorizontalZoomed);
                    break;
                default:
                    if (verticalZoomed)
                    {
                        vm.ViewDrawVerticalZoom = vm.SliderVerticalZoom;
                        vm.DoUpdateView(this, UpdateViewTypeFlag.VerticalZoomed);
                    }
                    break;
            }
            ActionType = ZoomSliderActionType.None;
        }
    }
}
