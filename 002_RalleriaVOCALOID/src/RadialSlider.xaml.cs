/*
 * Turns a Slider into a knob: the value's position between Minimum and Maximum becomes a rotation
 * of the template's PART_RadialThumb grid. The value callback applies the rotation, and
 * OnApplyTemplate runs it again once layout has run, so the initial value is shown. If the
 * template has no such Grid, nothing rotates.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Media;

namespace Ralleria.VOCALOID
{
    [TemplatePart(Name = nameRadialThumb, Type = typeof(Grid))]
    public class RadialSlider : System.Windows.Controls.Slider
    {
        private const string nameRadialThumb = "PART_RadialThumb";
        private Grid gridRadialThumb;

        static RadialSlider()
        {
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(RadialSlider),
                new FrameworkPropertyMetadata(typeof(RadialSlider))
            );

            // Adds a change callback for RadialSlider, so each value change recomputes the angle.
            ValueProperty.OverrideMetadata(
                typeof(RadialSlider),
                new FrameworkPropertyMetadata((d, e) => {
                    if (d is RadialSlider slider)
                    {
                        slider.ValuePropertyChanged(e);
                    }
                })
            );
        }

        /// <summary>
        /// テンプレート読み込み完了時に呼ばれる
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // テンプレート内のパーツを取得し、保存する
            gridRadialThumb = GetTemplateChild(nameRadialThumb) as Grid;

            // レイアウト後に現在の値で角度を反映する
            Dispatcher.BeginInvoke(
                new Action(() => ValuePropertyChanged(new DependencyPropertyChangedEventArgs(ValueProperty, Value, Value))),
                DispatcherPriority.Loaded);
        }

        private void ValuePropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            // Value changes before the template is applied are not drawn here; the angle is applied
            // once the template is loaded.
            if (gridRadialThumb == null)
            {
                return;
            }
            // Proportion of the value within the range from Minimum to Maximum.
            var v = ((double)e.NewValue - Minimum) / (Maximum - Minimum);
            // The knob sweeps 300 degrees starting at 210. For a range of 0 to 100, value 50 gives
            // 0.5 * 300 + 210 = 360 degrees, Minimum gives 210 and Maximum gives 510.
            var angle = v * 300.0 + 210.0;
            // The rotation centre comes from the grid's actual size, which is why the first update
            // waits for layout at Loaded priority.
            gridRadialThumb.RenderTransform =
                new RotateTransform(angle, gridRadialThumb.ActualWidth / 2.0, gridRadialThumb.ActualHeight / 2.0);
        }
    }
}
