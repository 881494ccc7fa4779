/*
 * A slider that jumps to and follows the pointer. A left press off the thumb captures the mouse on
 * the thumb and sets isForcedThumbCapture, and thumb drag deltas keep remapping the pointer until
 * the button is released. The pointer is mapped through an edge-based or centre-based converter,
 * and FindNearestRoundedValue snaps the result to SmallChange steps. Value hides Slider.Value; its
 * callback feeds base.Value and raises this class's ValueChanged.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Ralleria.VOCALOID
{
    public class MouseChasableSlider : Slider
    {
        private Thumb thumb;
        private bool isForcedThumbCapture;

        /// <summary>
        /// The callback pushes each new value into the base slider so its thumb moves, then raises
        /// the routed event. Setting base.Value re-enters OnValueChanged, which writes the same
        /// number back; an unchanged value fires no callback, which ends the loop.
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register(nameof(Value), typeof(double), typeof(MouseChasableSlider),
                new FrameworkPropertyMetadata(0.0,
                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    new PropertyChangedCallback((sender, e) => {
                        if (sender is MouseChasableSlider slider)
                        {
                            if (e.OldValue is double oldValue)
                            {
                                if (e.NewValue is double newValue)
                                {
                                    slider.BaseValue = newValue;
                                    slider.RaiseEvent(new RoutedPropertyChangedEventArgs<double>(oldValue, newValue, ValueChangedEvent));
                                }
                            }
                        }
                    }))
                );

        public new double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        private double BaseValue
        {
            set { base.Value = value; }
        }

        public static readonly RoutedEvent ValueChangedEvent =
            EventManager.RegisterRoutedEvent(
                nameof(ValueChanged),
                RoutingStrategy.Bubble,
                typeof(RoutedPropertyChangedEventHandler<double>),
                typeof(MouseChasableSlider)
            );

        public new event RoutedPropertyChangedEventHandler<double> ValueChanged
        {
            add { AddHandler(ValueChangedEvent, value); }
            remove { RemoveHandler(ValueChangedEvent, value); }
        }

        public FrameworkElement ActualTrackObject { get; set; }
        /// <summary>
        /// False when no Thumb was found after load.
        /// </summary>
        public bool HasCapturedThumb => thumb?.IsMouseCaptured ?? false;
        public bool IsDragging { get; private set; }

        public enum PointConversionBase
        {
            Edge,
            Center,
        }

        public PointConversionBase PointConversion
        {
            get
            {
                // Delegates made from the same static method compare equal, so this reports Edge
                // only while ConvertPointByEdge is installed.
                return pointConverter == ConvertPointByEdge
                    ? PointConversionBase.Edge
                    : PointConversionBase.Center;
            }

            set
            {
                switch (value)
                {
                    case PointConversionBase.Edge:
                        pointConverter = ConvertPointByEdge;
                        break;
                    default:
                        pointConverter = ConvertPointByCenter;
                        break;
                }
            }
        }

        private Func<MouseChasableSlider, Point, FrameworkElement, double> pointConverter = ConvertPointByEdge;

        public MouseChasableSlider()
        {
            // Pointer positions are measured against this element. Point it at the visible track
            // so that the track's ends map to Minimum and Maximum.
            ActualTrackObject = this;
            Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // IsDragging follows the thumb's drag-started and drag-completed events, which bubble
            // up to the slider.
            thumb = this.FindChildren<Thumb>(true)?.FirstOrDefault();
            AddHandler(Thumb.DragStartedEvent, new DragStartedEventHandler((s, d) => {
                IsDragging = true;
            }));
            AddHandler(Thumb.DragCompletedEvent, new DragCompletedEventHandler((s, g) => {
                IsDragging = false;
            }));
        }

        /// <summary>
        /// ロード中は値更新を行わない
        /// </summary>
        protected override void OnValueChanged(double oldValue, double newValue)
        {
            if (!IsLoaded)
            {
                return;
            }
            // While the pointer drives the slider, base changes are ignored, because Value is
            // already set from the pointer.
            if (isForcedThumbCapture)
            {
                return;
            }

            // base.OnValueChanged is not called, so RangeBase's own ValueChanged is not raised;
            // listeners get this class's event from the Value callback instead.
            Value = newValue;
        }

        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            if (e == null)
            {
                return;
            }
            if (e.ChangedButton != MouseButton.Left)
            {
                return;
            }
            if (thumb == null)
            {
                return;
            }
            // A press on the thumb itself is left to the normal thumb drag.
            if (thumb.IsMouseOver)
            {
                return;
            }

            // Until the mouse goes up, OnThumbDragDelta turns thumb drags into pointer-based
            // values.
            isForcedThumbCapture = true;
            thumb?.CaptureMouse();

            if (ActualTrackObject != null)
            {
                // The press position sets the value at once, so the thumb jumps to the pointer.
                Value = pointConverter(this, ((MouseEventArgs)e).GetPosition(ActualTrackObject), ActualTrackObject);
            }
        }

        protected override void OnThumbDragDelta(DragDeltaEventArgs e)
        {
            if (isForcedThumbCapture)
            {
                if (ActualTrackObject != null)
                {
                    // DragDeltaEventArgs carries only offsets, so the current pointer position is
                    // read from Mouse.
                    Value = pointConverter(this, Mouse.GetPosition(ActualTrackObject), ActualTrackObject);
                }
            }
            else
            {
                base.OnThumbDragDelta(e);
            }
        }

        protected override void OnPreviewMouseUp(MouseButtonEventArgs e)
        {
            // Runs on any button release and ends the forced capture.
            thumb?.ReleaseMouseCapture();
            isForcedThumbCapture = false;
        }

        /** マウスの見た目位置からはクリーンに値変換を行うコンバータ */
        private static double ConvertPointByEdge(MouseChasableSlider slider, Point mousePoint, FrameworkElement obj)
        {
            // Vertical sliders count from the bottom, because Y grows downward. For example, with
            // a horizontal track of width 200, pointer X 50, range 0 to 100 and SmallChange 10,
            // the rate is 0.25 and the value 25. That is 2.5 steps, which rounds away from zero to
            // 3, giving 30.
            var rate = slider.Orientation == Orientation.Horizontal
                ? mousePoint.X / obj.ActualWidth
                : 1.0 - mousePoint.Y / obj.ActualHeight;
            rate = Math.Clamp(rate, 0.0, 1.0);
            if (slider.IsDirectionReversed)
            {
                rate = 1.0 - rate;
            }
            var value = (slider.Maximum - slider.Minimum)*rate + slider.Minimum;
            return FindNearestRoundedValue(value, slider.Minimum, slider.Maximum, slider.SmallChange);
        }

        /** マウスの見た目位置からはクリーンに値変換を行うコンバータ */
        private static double ConvertPointByCenter(MouseChasableSlider slider, Point mousePoint, FrameworkElement obj)
        {
            // Uses only X, whatever the orientation. The track centre maps to 0, the right half
            // scales up to Maximum and the left half down to Minimum. With a positive SmallChange,
            // Minimum must be below 0 and Maximum above 0, or FindNearestRoundedValue throws. A
            // rate of exactly 0 takes the Minimum branch.
            var half = obj.ActualWidth / 2;
            var rate = Math.Clamp((mousePoint.X - half) / half, -1.0, 1.0);
            if (slider.IsDirectionReversed)
            {
                rate = -rate;
            }

            if (0.0 < rate)
            {
                var sWidth = rate * slider.Maximum;
                return FindNearestRoundedValue(sWidth, 0.0, slider.Maximum, slider.SmallChange);
            }
            else
            {
                // For example, with width 200, pointer X 50, Minimum -50 and SmallChange 10, the
                // rate is -0.5 and mWidth is -25. Stepping down by 10 from 0 gives -30.
                var mWidth = -rate * slider.Minimum;
                return FindNearestRoundedValue(mWidth, 0.0, slider.Minimum, -slider.SmallChange);
            }
        }

        /** スライダーからの値変換に共通する後継処理、規定値のクリーン化を行う */
        private static double FindNearestRoundedValue(double value, double first, double last, double interval)
        {
            // The interval must point from first toward last. A zero interval, or first equal to
            // last, also throws.
            if ((last - first) * interval <= 0.0)
            {
                throw new ArgumentException("Invalid slider value");
            }

            // A value on the far side of first, away from last, returns first.
            if (interval > 0.0 && value - first < 0.0
                || interval < 0.0 && first - value < 0.0)
            {
                return first;
            }

            var changedWidth = Math.Abs(value - first);
            var fullWidth = Math.Abs(last - first);
            var intervalWidth = Math.Abs(interval);

            var roundedWidth = Math.Round(changedWidth / intervalWidth, 0, MidpointRounding.AwayFromZero) * intervalWidth;
            // Returns last when the rounded step overshoots the range, or when the value is nearer
            // to last than to the rounded step. For example, with first 0, last 95, interval 10
            // and value 93, the rounded step is 90; 93 is 2 from last but 3 from 90, so the result
            // is 95.
            if (fullWidth < roundedWidth || Math.Abs(fullWidth - changedWidth) < Math.Abs(changedWidth - roundedWidth))
            {
                return last;
            }
            else
            {
                return first + Math.CopySign(roundedWidth, interval);
            }
        }
    }
}
