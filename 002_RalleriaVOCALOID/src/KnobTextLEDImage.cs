/*
 * Draws a ring of small round LEDs that shows a value as a lit arc, and redraws whenever Value or
 * OnOff changes. OnRender hands the drawing context to BuildView. BuildView maps Value between
 * Minimum and Maximum onto a 270° sweep, places 39 LED positions around the centre and draws only
 * the ones inside that sweep. When OnOff is true, LEDs up to the value are filled with a colour
 * blended by ShadeColorBrush and the rest are left undrawn. When it is false, every LED in the
 * sweep is drawn in one dark brush, whatever Value is.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace Ralleria.VOCALOID
{
    public class KnobTextLEDImage : Control
    {


        /// <summary>
        /// Defaults to true. The change callback only forces a redraw, because BuildView works out
        /// the lit state from scratch on every render.
        /// </summary>
        public static readonly DependencyProperty OnOffProperty = DependencyProperty.Register(
                                                                  "OnOff",
                                                                  typeof(bool),
                                                                  typeof(KnobTextLEDImage),
                                                                  new PropertyMetadata(true,
                                                                      (d, e) =>
                                                                      {
                                                                          KnobTextLEDImage? control = d as KnobTextLEDImage;
                                                                          if (control is not null)
                                                                          {
                                                                              control.InvalidateVisual();
                                                                          }
                                                                      }));

        public bool OnOff
        {
            get { return (bool)GetValue(OnOffProperty); }
            set { SetValue(OnOffProperty, value); }
        }

        /// <summary>
        /// Shares the RangeBase Maximum and Minimum properties. Unlike Value and OnOff, this
        /// registration attaches no redraw callback of its own.
        /// </summary>
        public static readonly DependencyProperty MaximumProperty = RangeBase.MaximumProperty.AddOwner(typeof(KnobTextLEDImage));

        public double Maximum
        {
            get { return (double)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        public static readonly DependencyProperty MinimumProperty = RangeBase.MinimumProperty.AddOwner(typeof(KnobTextLEDImage));

        public double Minimum
        {
            get { return (double)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        public static readonly DependencyProperty ValueProperty = RangeBase.ValueProperty.AddOwner(
                                                                typeof(KnobTextLEDImage),
                                                                new PropertyMetadata(0.0,
                                                                    (d, e) =>
                                                                    {
                                                                        KnobTextLEDImage? control = d as KnobTextLEDImage;
                                                                        if (control is not null)
                                                                        {
                                                                            control.InvalidateVisual();
                                                                        }
                                                                    }));

        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            if (drawingContext is null) { 
                return;
            }

            BuildView(drawingContext);
        }

        /// <summary>
        /// Blends linearly, channel by channel, from (255,161,36) at v = 0 to (41,171,226) at v =
        /// 1. For v = 0.5, red is 41·0.5 + 255·0.5 = 148. The only caller passes v strictly between
        /// 0 and 1, so each channel stays within the byte range.
        /// </summary>
        private SolidColorBrush ShadeColorBrush(double v)
        {
            SolidColorBrush ret = new SolidColorBrush();
            byte r = (byte)(41 * v + 255 * (1 - v));
            byte g = (byte)(171 * v + 161 * (1 - v));
            byte b = (byte)(226 * v + 36 * (1 - v));
            ret.Color = Color.FromArgb(0xFF, r, g, b);
            return ret;
        }

        private void BuildView(DrawingContext drawingContext)
        {
            if (drawingContext is null)
            {
                return;
            }

            var posBrush = new SolidColorBrush();
            // Dark grey used for every LED in the sweep while OnOff is false.
            posBrush.Color = Color.FromArgb(0xFF, 0x10, 16, 0x10);

            var rangeAngle = 90.0;
            // Degrees per value unit: the 270° sweep spread over the range, so Minimum 0 and
            // Maximum 100 give 2.7.
            var toAngle = (360.0 - rangeAngle) / (Maximum - Minimum);
            // Offset of Value from Minimum in degrees, 0 to 270 for in-range values. Value 50 in a
            // 0–100 range gives 135.
            var valueAngle = Value * toAngle + (-1.0) * Minimum * toAngle;
            // Half of the 90° gap, 45°, so the sweep runs from 135° to 405° with the gap centred
            // at 90°. Angles grow clockwise on screen because the y axis points down.
            var outSideAngleSpace = (180.0 - rangeAngle) / 2;
            var startAngle = 2.0;
            var ledSize = 2;
            var ledNum = 39;
            var centerX = this.ActualWidth / 2;
            var centerY = this.ActualHeight / 2;
            // The ring radius, kept in diameter, is 80% of the smaller half-size. A 100×80 control
            // gives rect 40 and a radius of 32.
            var rect = Math.Min(centerX, centerY);
            var diameter = 4 * rect / 5;

            // LED表示の輪を作る
            var startLEDNum = (int)Math.Round((180 - rangeAngle) / 2 * ledNum / 360);
            // startLEDNum is round(45 × 39 / 360) = round(4.875) = 5, so cnt runs 0–43 and wraps
            // past 360° to reach the end of the sweep near 405°. Positions are 360/39 ≈ 9.23°
            // apart, shifted by startAngle's 2°.
            for (var cnt = 0; cnt < ledNum + startLEDNum; cnt++)
            {
                var angle = Math.PI * 2 * cnt / ledNum + (startAngle) / 180 * Math.PI;
                var roundX = centerX + diameter * Math.Cos(angle);
                var roundY = centerY + diameter * Math.Sin(angle);

                Point center = new Point(roundX, roundY);

                var angle2 = (double)(angle * 180.0 / Math.PI);
                // Only positions past 135° belong to the sweep. cnt 14 falls at about 131.2° and
                // is skipped, cnt 15 at about 140.5° is the first LED, and cnt 43 at about 398.9°
                // is the last, giving 29 positions.
                if (angle2 > rangeAngle + outSideAngleSpace)
                {

                    if (OnOff == true)
                    {
                        // An LED is lit when its angle is below the value's end angle. With
                        // Minimum 0, Maximum 100 and Value 50 that end is 135 + 135 = 270°, so cnt
                        // 15 to 29 (up to about 269.7°) light up.
                        if (valueAngle + outSideAngleSpace + rangeAngle > angle2)
                        {
                            // f = 1 − cos(90° × angle2 / end) grows toward 1 as the LED nears the
                            // end angle. With the 270° end above, the first LED gets about 0.32
                            // (nearer the (255,161,36) colour) and the last almost 1 (nearer
                            // (41,171,226)).
                            double f = 1 - Math.Cos((Math.PI / 2) * (angle2 / (valueAngle + outSideAngleSpace + rangeAngle)));
                            drawingContext.DrawEllipse(ShadeColorBrush(f), null, center, ledSize, ledSize);
                        }
                    }
                    else
                    {
                        drawingContext.DrawEllipse(posBrush, null, center, ledSize, ledSize);
                    }
                }
            }
        }
    }
}
