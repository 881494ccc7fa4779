/*
 * Provides a slider trigger action that pushes the slider's horizontal zoom into the wave editor
 * view only when it differs from the drawn zoom. Subclasses set flags in ActionType and then call
 * Update.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Xaml.Behaviors;

namespace Ralleria.VOCALOID.WaveEditor
{
    public abstract class WaveEditorSliderTriggerActionBase : TriggerAction<Slider>
    {
        [Flags]
        protected enum ZoomSliderActionType
        {
            None = 0,
            HorizontalZoomed = 1
        }
        /// <summary>
        /// Static, so every instance shares it, and constructing any instance resets it to None.
        /// </summary>
        protected static ZoomSliderActionType ActionType { get; set; }

        #region  Attach/Detach

        protected WaveEditorSliderTriggerActionBase()
        {
            ActionType = ZoomSliderActionType.None;
        }

        protected override void OnAttached()
        {
            base.OnAttached();
            var slider = AssociatedObject;
            if (slider == null) return;
            // The view model is read once, at attach time, from the slider's DataContext.
            vm = slider.DataContext as WaveEditorViewModel;
        }

        private WaveEditorViewModel? vm = null;

        protected void Update()
        {
            if (vm == null) return;

            // The view is redrawn only when the horizontal flag is set and the slider value
            // actually differs from the drawn zoom.
            bool updatedHorizontalZoom = vm.ViewDrawHorizontalZoom != vm.SliderHorizontalZoom;

            if ((ActionType & ZoomSliderActionType.HorizontalZoomed) != 0 && updatedHorizontalZoom)
            {
                vm.ViewDrawHorizontalZoom = vm.SliderHorizontalZoom;
                vm.DoUpdateView(this, UpdateViewTypeFlag.HorizontalZoomed, null, null);
            }

            // Cleared after every call, so each pending flag is used by one Update only.
            ActionType = ZoomSliderActionType.None;
        }

        #endregion
    }
}
