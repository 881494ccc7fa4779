/*
 * Snaps a slider's value to whole steps of SmallChange counted from Minimum, then truncates it to
 * one decimal place. A value more than half a step below Minimum, or one that would snap past
 * Maximum, is left as it is.
 */
using Microsoft.Xaml.Behaviors;
using System;
using System.Windows.Controls;

namespace Ralleria.VOCALOID.MusicalEditor
{
    public class AttackReleaseEffectSliderBehavior : Behavior<Slider>
    {


        protected override void OnAttached()
        {
            base.OnAttached();

            this.AssociatedObject.ValueChanged += ValueChanged;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();

            // Removing the attached behavior
            this.AssociatedObject.ValueChanged -= ValueChanged;
        }


        private void ValueChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e)
        {
            // Step index: with Minimum 0 and SmallChange 0.05, a NewValue of 0.46 gives round(9.2)
            // = 9.
            double value = Math.Round((e.NewValue - this.AssociatedObject.Minimum) / this.AssociatedObject.SmallChange);

            if (value < 0)
            {
                return;
            }

            
            double calcValue = this.AssociatedObject.Minimum + (value * this.AssociatedObject.SmallChange);

            if (calcValue > this.AssociatedObject.Maximum)
            {
                return;
            }

            // ここで+0.05msはWIVSMNote::Length_msの間隔が秒単位の浮動小数点表記では"0.45"といった数値で実装している際、
            // シーケンサ内では切り捨て(WIVSMNote::setLength_ms関数)、UI内では四捨五入として計算するためズレることが運動検査で判明。

            calcValue += 0.05;

            var k = Math.Pow(10, 1);
            // In the example, step 9 gives 0.45, plus 0.05 is 0.5, which truncates to 0.5.
            // Assigning Value re-enters this handler, where 0.5 maps back to itself, so the
            // recursion ends.
            this.AssociatedObject.Value = (0 < calcValue) ? Math.Floor(calcValue * k) / k : Math.Ceiling(calcValue * k) / k;
        }
    }
}
