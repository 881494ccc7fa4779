/*
 * Draws a thick horizontal bar along a slider track whose length shows where Value lies between
 * Minimum and Maximum. The track is the control's width minus one thumb width and starts half a
 * thumb in, so the bar runs from the thumb's centre at Minimum. Value carries a callback that
 * invalidates the visual, so each change re-renders through OnRender. The pen is taken from
 * Background and built once.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Ralleria.VOCALOID.MusicalEditor
{
    public class AttackReleaseEffectSliderLightImage : Control
    {
        // ◆DependencyProperty
        
        public static readonly DependencyProperty ThumbSizeProperty = DependencyProperty.Register(nameof(ThumbSize), typeof(Size), typeof(AttackReleaseEffectSliderLightImage), new PropertyMetadata());
        
        /// <summary>
        /// Only Width is read, in OnRender; the default zero size makes the track span the full
        /// ActualWidth.
        /// </summary>
        public Size ThumbSize
        {
            get => (Size)this.GetValue(AttackReleaseEffectSliderLightImage.ThumbSizeProperty);
            set => this.SetValue(AttackReleaseEffectSliderLightImage.ThumbSizeProperty, value);
        }

        public static readonly DependencyProperty DivideCountProperty = DependencyProperty.Register(nameof(DivideCount), typeof(int), typeof(AttackReleaseEffectSliderLightImage), new PropertyMetadata());
        
        public int DivideCount
        {
            get => (int)this.GetValue(AttackReleaseEffectSliderLightImage.DivideCountProperty);
            set => this.SetValue(AttackReleaseEffectSliderLightImage.DivideCountProperty, value);
        }
        
        public static new readonly DependencyProperty MaximumProperty = System.Windows.Controls.Primitives.RangeBase.MaximumProperty.AddOwner(typeof(AttackReleaseEffectSliderLightImage));

        public new double Maximum
        {
            get => (double)this.GetValue(AttackReleaseEffectSliderLightImage.MaximumProperty);
            set => this.SetValue(AttackReleaseEffectSliderLightImage.MaximumProperty, value);
        }

        public static new readonly DependencyProperty MinimumProperty = System.Windows.Controls.Primitives.RangeBase.MinimumProperty.AddOwner(typeof(AttackReleaseEffectSliderLightImage));

        public new double Minimum
        {
            get => (double)this.GetValue(AttackReleaseEffectSliderLightImage.MinimumProperty);
            set => this.SetValue(AttackReleaseEffectSliderLightImage.MinimumProperty, value);
        }

        //DependencyPropertyを実装していなければXAML側で指定しても値がうまく伝わらないため以下のプロパティを実装しました。
        ///<summary>
        ///依存関係プロパティの定義
        ///</summary>
        public static readonly System.Windows.DependencyProperty ValueProperty = System.Windows.Controls.Primitives.RangeBase.ValueProperty.AddOwner(
                                                        typeof(AttackReleaseEffectSliderLightImage),
                                                        new PropertyMetadata(
                                                            0.0d,
                                                            (d, e) =>
                                                            {
                                                                // Any Value change asks WPF to run OnRender again.
                                                                if (d is AttackReleaseEffectSliderLightImage a)

                                                                { a.InvalidateVisual(); }
                                                            }
                                                        )
                                                    );

        public new double Value
        {
            get { return (double)GetValue(AttackReleaseEffectSliderLightImage.ValueProperty); }
            set { SetValue(AttackReleaseEffectSliderLightImage.ValueProperty, value); }
        }

        // ◆Pen

        private Pen? pen;

        [SuppressMessage("Performance", "CA1822:メンバーを static に設定します", Justification = "<保留中>")]
        private Pen MyPen
        {
            get
            {
                // Built on first access from the Background brush, 8 units thick with flat caps,
                // so the stroke ends exactly at the bar's end points. Later Background changes do
                // not replace the cached pen.
                this.pen ??= new Pen(this.Background, 8)
                {
                    StartLineCap = PenLineCap.Flat,
                    EndLineCap = PenLineCap.Flat
                }.SafeFreeze();

                return this.pen;
            }
        }


        // ◆Rect

        private Rect canvasRect;
        /// <summary>
        /// Both rects are reused across renders; canvasRect is the usable track and lightRect the
        /// filled part, whose bottom edge becomes the drawn line.
        /// </summary>
        private Rect lightRect;

        protected override void OnRender(DrawingContext? drawingContext)
        {
            base.OnRender(drawingContext);

            if (drawingContext is null) return;

            double thumbWidth = ThumbSize.Width;

            // Nothing is drawn when the control is no wider than the thumb, which keeps the track
            // width from being zero or negative.
            if (this.ActualWidth - thumbWidth <= 0)
            {
                return;
            }

            this.canvasRect.X = thumbWidth / 2;
            this.canvasRect.Y = 0;
            this.canvasRect.Width = this.ActualWidth - thumbWidth;
            this.canvasRect.Height = this.ActualHeight;

            this.lightRect.X = thumbWidth / 2;
            this.lightRect.Y = 0;
            // Example: ActualWidth 110 and thumb width 10 give a track starting at x 5 with width
            // 100; Value 0.3 with Minimum 0 and Maximum 1 gives a bar 30 wide, ending at x 35.
            this.lightRect.Width = this.canvasRect.Width * (this.Value - this.Minimum) / (this.Maximum - this.Minimum);
            // Half the height puts the bottom edge, and so the line, through the vertical middle
            // of the control.
            this.lightRect.Height = this.ActualHeight / 2;

            StreamGeometry geometry = new StreamGeometry();
            using (StreamGeometryContext ctx = geometry.Open())
            {

                // The figure is open and unfilled: a single stroked segment along lightRect's
                // bottom edge.
                ctx.BeginFigure(lightRect.BottomLeft, false, false);
                ctx.LineTo(lightRect.BottomRight, true /* is stroked */, false /* is smooth join */);
            }
            // Freezing makes the geometry read-only, so WPF need not track changes to it.
            geometry.Freeze();

            drawingContext.DrawGeometry(null, this.MyPen, geometry);

        }
    }
}
