/*
 * Draws a knob needle: a line with a rounded end from the control's center, plus a filled dot over
 * the pivot, both in NeedleBrush. The needle is angled by where Value sits between Minimum and
 * Maximum, which come from RangeBase through AddOwner. Changing NeedleBrush or Value invalidates
 * the visual, so OnRender runs and BuildView recomputes everything from the current properties and
 * actual size. Nothing is cached between renders.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Ralleria.VOCALOID {
    /// <summary>
    /// KnobTextNeedleImageクラス
    /// </summary>
    public class KnobTextNeedleImage : Control {
        /// <summary>
        /// 針ブラシプロパティ
        /// </summary>
        public static readonly DependencyProperty NeedleBrushProperty = DependencyProperty.Register(
            "NeedleBrush",
            typeof(System.Windows.Media.SolidColorBrush),
            typeof(KnobTextNeedleImage),
            new PropertyMetadata(null, (d, e) => {
                // A brush change only needs a redraw; no other state depends on it.
                KnobTextNeedleImage target = d as KnobTextNeedleImage;
                if (target is not null) {
                    target.InvalidateVisual();
                }
            }));

        /// <summary>
        /// MaximumプロパティAddOwner
        /// </summary>
        public static readonly DependencyProperty MaximumProperty = RangeBase.MaximumProperty.AddOwner(typeof(KnobTextNeedleImage));

        /// <summary>
        /// MinimumプロパティAddOwner
        /// </summary>
        public static readonly DependencyProperty MinimumProperty = RangeBase.MinimumProperty.AddOwner(typeof(KnobTextNeedleImage));

        /// <summary>
        /// ValueプロパティAddOwner
        /// </summary>
        public static readonly DependencyProperty ValueProperty = RangeBase.ValueProperty.AddOwner(typeof(KnobTextNeedleImage), 
            new PropertyMetadata(0.0, (d, e) => {
                KnobTextNeedleImage target = d as KnobTextNeedleImage;
                if (target is not null) {
                    target.InvalidateVisual();
                }
            }));

        #region Property
        /// <summary>
        /// 針ブラシゲッタ、セッタ
        /// </summary>
        public System.Windows.Media.SolidColorBrush NeedleBrush {
            get { return (System.Windows.Media.SolidColorBrush)GetValue(NeedleBrushProperty); }
            set { SetValue(NeedleBrushProperty, value); }
        }

        /// <summary>
        /// 最大値ゲッタ、セッタ
        /// </summary>
        public double Maximum {
            get { return (double)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        /// <summary>
        /// 最小値ゲッタ、セッタ
        /// </summary>
        public double Minimum {
            get { return (double)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        /// <summary>
        /// 値ゲッタ、セッタ
        /// </summary>
        public double Value {
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }
        #endregion // Property

        #region Overrides

        /// <summary>
        /// レンダラオーバーライド
        /// </summary>
        /// <param name="drawingContext">描画内容</param>
        protected override void OnRender(System.Windows.Media.DrawingContext drawingContext) {
            base.OnRender(drawingContext);
            if (drawingContext is null) {
                return;
            }
            this.BuildView(drawingContext);
        }
        #endregion // Overrides

        #region Method
        /// <summary>
        /// ビュー構築
        /// </summary>
        /// <param name="drawingContext">描画内容</param>
        private void BuildView(System.Windows.Media.DrawingContext drawingContext) {
            if (drawingContext is null) {
                return;
            }

            System.Windows.Media.SolidColorBrush needle = this.NeedleBrush;
            // Six 15-degree steps give a 90-degree arc with no travel, leaving 270 degrees for the
            // range. limit_angle is degrees per value unit: with Minimum 0 and Maximum 100 it is
            // 2.7.
            var hold_angle = 15.0 + 15.0 + 15.0 + 15.0 + 15.0 + 15.0;    //中央値に持たせている針の動かない領域角度
            var limit_angle = (360.0-hold_angle) / (this.Maximum - this.Minimum);   //最大-最小で360度で動かしたいため、何度刻みで動くかを算出する
            // Angles are screen angles, with 0 pointing right and values growing clockwise because
            // Y grows downward. Minimum maps to 135 degrees (lower left) and Maximum to 405, that
            // is 45 (lower right), leaving the dead zone at the bottom. With a range of 0 to 100,
            // Value 50 gives 135 + 135 = 270, pointing straight up.
            var new_angle = (this.Value * limit_angle + (-1.0 * this.Minimum * limit_angle)) + ((180.0 - hold_angle) / 2.0 + hold_angle);  //指針の角度を算出（角度制限する場合は、最小値-最大値を再考する可能性あり）

            // Sizes scale with the shorter side. For a side of 72, the stroke is 4, the dot radius
            // 4.5 and the needle 18 long, reaching halfway to the edge.
            var size = Math.Min(base.ActualWidth, base.ActualHeight);
            var stroke = size / (9.0 * 2.0);
            var center_r = size / (8.0 * 2.0);
            var length = size / 4.0;

            System.Windows.Media.Pen needlePen = new System.Windows.Media.Pen(needle, stroke);
            Point center = new Point(base.ActualWidth / 2.0, base.ActualHeight / 2.0);
            Point end = new Point(
                center.X + length * Math.Cos(new_angle * Math.PI / 180.0),
                center.Y + length * Math.Sin(new_angle * Math.PI / 180.0));
            needlePen.EndLineCap = System.Windows.Media.PenLineCap.Round;
            drawingContext.DrawLine(needlePen, center, end);
            // The dot is drawn after the line, so it covers the line's start at the pivot.
            drawingContext.DrawEllipse(needle, null, center, center_r, center_r);
        }
        #endregion // Method
    }
}
