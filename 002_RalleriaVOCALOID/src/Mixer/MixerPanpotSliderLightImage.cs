/*
 * Draws the filled part of the pan slider as a thick horizontal bar that starts at a centre point
 * and grows right for positive values and left for negative ones. Positive values are scaled
 * against Maximum and negative ones against Minimum, each covering up to half the inset track
 * width. Each change to Value triggers a redraw.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Ralleria.VOCALOID.Mixer;

public class MixerPanpotSliderLightImage : Control
{
    #region Dependency Properties Section

    public static readonly DependencyProperty ThumbSizeProperty =
        DependencyProperty.Register(nameof(ThumbSize), typeof(Size), typeof(MixerPanpotSliderLightImage));

    public static readonly DependencyProperty MaximumProperty =
        System.Windows.Controls.Primitives.RangeBase.MaximumProperty.AddOwner(typeof(MixerPanpotSliderLightImage));

    public static readonly DependencyProperty MinimumProperty =
        System.Windows.Controls.Primitives.RangeBase.MinimumProperty.AddOwner(typeof(MixerPanpotSliderLightImage));

    public static readonly DependencyProperty ValueProperty =
        System.Windows.Controls.Primitives.RangeBase.ValueProperty.AddOwner(typeof(MixerPanpotSliderLightImage), new PropertyMetadata(0.0, (d, e) =>
        {
            var me = d as MixerPanpotSliderLightImage;
            me?.InvalidateVisual();
        }));
    #endregion


    #region CLR Properties Section

    public Size ThumbSize
    {
        get => (Size)GetValue(ThumbSizeProperty);
        set => SetValue(ThumbSizeProperty, value);
    }

    public double Maximum
    {
        get => (double)GetValue(MaximumProperty);
        set => SetValue(MaximumProperty, value);
    }

    public double Minimum
    {
        get => (double)GetValue(MinimumProperty);
        set => SetValue(MinimumProperty, value);
    }

    public double Value
    {
        get => (double)GetValue(ValueProperty);
        set => SetValue(ValueProperty, value);
    }


    #endregion


    protected override void OnRender(DrawingContext drawingContext)
    {
        base.OnRender(drawingContext);

        if (drawingContext == null)
        {
            return;
        }

        var maxWidth = ActualWidth / 10;
        var thumbWidth = Math.Min(maxWidth, ThumbSize.Width);

        var rect = new Rect()
        {
            X = thumbWidth / 2,
            Y = 0,
            Width = ActualWidth - thumbWidth,
            Height = ActualHeight
        };

        Rect valueRect;
        // Example with ActualWidth 200 and thumbWidth 20 (track x 10, width 180): Value 32 with
        // Maximum 64 gives x 90 and width 45, so the bar runs from 90 to 135.
        if (Value >= 0)
        {
            valueRect = new Rect()
            {
                X = rect.Width / 2,
                Y = rect.Y,
                Width = (rect.Width / 2) * (Value / Maximum),
                Height = rect.Height
            };
        }
        else
        {
            // When both are negative, Value / Minimum is positive; Value -32 with Minimum -64
            // gives width 45 and x 90 - 45 = 45, so the bar ends at x 90.
            valueRect = new Rect()
            {
                X = rect.Width / 2 - (rect.Width / 2) * (Value / Minimum),
                Y = rect.Y,
                Width = (rect.Width / 2) * (Value / Minimum),
                Height = rect.Height
            };
        }

        // The start point is always valueRect.Left, so the flat cap sits on the bar's left end and
        // the round cap on its right end, whichever side of the centre the bar is on.
        var pan = new Pen()
        {
            Thickness = 8,
            Brush = Background,
            StartLineCap = PenLineCap.Flat,
            EndLineCap = PenLineCap.Round
        };
        pan.Freeze();

        var geometry = new StreamGeometry();
        using (var ctx = geometry.Open())
        {
            ctx.BeginFigure(
                startPoint: new(valueRect.Left, ActualHeight / 2),
                isFilled: false, isClosed: false);
            ctx.LineTo(
                point: new(valueRect.Right, ActualHeight / 2),
                isStroked: true, isSmoothJoin: false);
        }
        geometry.Freeze();

        drawingContext.DrawGeometry(null, pan, geometry);
    }
}
