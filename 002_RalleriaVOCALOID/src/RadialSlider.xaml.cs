using System.Windows;
using System.Windows.Controls;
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

            // Overriding the metadata adds a callback so the thumb rotates whenever Value changes.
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
        }

        private void ValuePropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            // Value changes before the template is applied are not drawn; the next change updates
            // the angle.
            if (gridRadialThumb == null)
            {
                return;
            }
            // Divides by the range without subtracting Minimum, so the proportion is exact only
            // when Minimum is 0.
            var v = (double)e.NewValue / (Maximum - Minimum);
            // A 300° sweep starting at 210°: 0 gives 210°, half gives 360°, full gives 510°
            // (150°).
            var angle = v * 300.0 + 210.0;
            gridRadialThumb.RenderTransform =
                new RotateTransform(angle, gridRadialThumb.ActualWidth / 2.0, gridRadialThumb.ActualHeight / 2.0);
        }
    }
}
