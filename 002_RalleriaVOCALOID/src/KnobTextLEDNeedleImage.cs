/*
 * Draws a knob's pointer as one short, round-capped line whose direction follows Value. It uses
 * the same 135°-to-405° sweep as the LED ring in KnobTextLEDImage. Changes to Value or NeedleBrush
 * invalidate the visual, and OnRender passes the drawing context to BuildView. BuildView
 * recomputes the angle, sizes everything from the smaller of the control's width and height, and
 * draws the line outward from an inner radius.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace Ralleria.VOCALOID
{
    public class KnobTextLEDNeedleImage : Control
    {
        /// <summary>
        /// Brush for the pointer line. It defaults to null, and each change triggers a redraw.
        /// </summary>
        public static readonly DependencyProperty NeedleBrushProperty = DependencyProperty.Register(
                                         "NeedleBrush",
                                         typeof(SolidColorBrush),
                                         typeof(KnobTextLEDNeedleImage),
                                         new PropertyMetadata(null, (d, e) =>
                                         {
                                             KnobTextLEDNeedleImage? control = d as KnobTextLEDNeedleImage;
                                             if (control is not null)
                                             {
                                                 control.InvalidateVisual();
                                             }
                                         }));

        public SolidColorBrush NeedleBrush
        {
            get { return (SolidColorBrush)GetValue(NeedleBrushProperty); }
            set { SetValue(NeedleBrushProperty, value); }
        }

        /// <summary>
        /// Shared with RangeBase. This registration attaches no redraw callback, unlike Value and
        /// NeedleBrush.
        /// </summary>
        public static readonly DependencyProperty MaximumProperty = RangeBase.MaximumProperty.AddOwner(typeof(KnobTextLEDNeedleImage));

        public double Maximum
        {
            get { return (double)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        public static readonly DependencyProperty MinimumProperty = RangeBase.MinimumProperty.AddOwner(typeof(KnobTextLEDNeedleImage));

        public double Minimum
        {
            get { return (double)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        public static readonly DependencyProperty ValueProperty = RangeBase.ValueProperty.AddOwner(
                                                                typeof(KnobTextLEDNeedleImage),
                                                                new PropertyMetadata(0.0, (d, e) =>
                                                                {
                                                                    KnobTextLEDNeedleImage? control = d as KnobTextLEDNeedleImage;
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

        private void BuildView(DrawingContext drawingContext)
        {
            if (drawingContext is null)
            {
                return;
            }

            SolidColorBrush needleBrush = NeedleBrush;

            var rangeAngle = 90.0;
            var toAngle = (360.0 - rangeAngle) / (Maximum - Minimum);
            // Maps Value to screen degrees: (Value − Minimum) × 270 / range, plus 45 and 90.
            // Minimum points to 135° (lower left), mid-range to 270° (straight up, since y grows
            // downward) and Maximum to 405° (lower right). With range 0–100 and Value 25 the angle
            // is 67.5 + 135 = 202.5°.
            var valueAngle = Value * toAngle + (-1.0) * Minimum * toAngle + (180.0 - rangeAngle) / 2 + rangeAngle;
            // Unlike the LED ring, sizes here use the full smaller side rather than half of it.
            var rect = Math.Min(this.ActualWidth, this.ActualHeight);

            // All three sizes scale with rect. For an 84-pixel control the stroke is about 2.33
            // thick, starts 20 from the centre and is about 3.36 long.
            var strokeThickness = rect / 36;
            var innerOffset = rect / 4.2;
            var outOffset = rect / 25.0;

            var needlePen = new Pen(needleBrush, strokeThickness);
            needlePen.StartLineCap = PenLineCap.Round;
            needlePen.EndLineCap = PenLineCap.Round;

            // The start point lies innerOffset out from the control centre along the angle. The
            // end point extends outOffset further in the same direction, so the segment always
            // sits on a ray from the centre.
            var innerPosition = new Point(this.ActualWidth / 2 + innerOffset * Math.Cos(valueAngle * Math.PI / 180),
                                   this.ActualHeight / 2 + innerOffset * Math.Sin(valueAngle * Math.PI / 180));
            var outPosition = new Point(innerPosition.X + outOffset * Math.Cos(valueAngle * Math.PI / 180),
                                        innerPosition.Y + outOffset * Math.Sin(valueAngle * Math.PI / 180));

            drawingContext.DrawLine(needlePen, innerPosition, outPosition);
        }
    }
}
