/*
 * Draws the filled part of the fader as a 4-unit vertical bar at the control's horizontal centre,
 * growing upward in proportion to Value over Maximum. Its inset range is computed the same way as
 * the dark track image's: half the thumb height off the top and the full thumb height off the
 * length. Each change to Value invalidates the visual so the bar is redrawn.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Ralleria.VOCALOID.Mixer;

public class MixerVolumeSliderLightImage : Control
{
    #region Dependency Properties Section

    public static readonly DependencyProperty ThumbSizeProperty =
        DependencyProperty.Register(nameof(ThumbSize), typeof(Size), typeof(MixerVolumeSliderLightImage));

    public static readonly DependencyProperty MaximumProperty =
        System.Windows.Controls.Primitives.RangeBase.MaximumProperty.AddOwner(typeof(MixerVolumeSliderLightImage));

    public static readonly DependencyProperty MinimumProperty =
        System.Windows.Controls.Primitives.RangeBase.MinimumProperty.AddOwner(typeof(MixerVolumeSliderLightImage));

    public static readonly DependencyProperty ValueProperty =
        System.Windows.Controls.Primitives.RangeBase.ValueProperty.AddOwner(typeof(MixerVolumeSliderLightImage), new PropertyMetadata(0.0, (d, e) =>
        {
            var me = d as MixerVolumeSliderLightImage;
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

        var maxHeight = ActualHeight / 10;
        var thumbHeight = Math.Min(maxHeight, ThumbSize.Height);

        var rect = new Rect()
        {
            X = ActualWidth / 2,
            Y = thumbHeight / 2,
            Width = ActualWidth,
            Height = ActualHeight - thumbHeight
        };

        Rect valueRect;
        // Negative values produce an all-zero rectangle, so both endpoints land on ActualHeight
        // and the segment has zero length.
        if (0 <= Value)
        {
            valueRect = new Rect()
            {
                X = rect.X,
                Y = rect.Y,
                Width = rect.Width,
                Height = rect.Height * (Value / Maximum)
            };
        }
        else
        {
            valueRect = new Rect()
            {
                X = 0,
                Y = 0,
                Width = 0,
                Height = 0
            };
        }

        // Square caps extend the bar 2 units past each endpoint, the same pen shape as the
        // background track's.
        var pen = new Pen()
        {
            Thickness = 4,
            Brush = Background,
            StartLineCap = PenLineCap.Square,
            EndLineCap = PenLineCap.Square
        }.SafeFreeze();

        var geometry = new StreamGeometry();
        using (var ctx = geometry.Open())
        {
            // Y is flipped by subtracting from ActualHeight. Example: ActualHeight 300 and thumb
            // height 20 give rect.Y 10 and height 280, and Value 0.5 with Maximum 1 gives height
            // 140, so the bar runs from y 290 up to y 150.
            ctx.BeginFigure(
                startPoint: new(ActualWidth / 2, ActualHeight - valueRect.Y),
                isFilled: false, isClosed: false);
            ctx.LineTo(
                point: new(ActualWidth / 2, ActualHeight - (valueRect.Y + valueRect.Height)),
                isStroked: true, isSmoothJoin: false);
        }
        geometry.Freeze();

        drawingContext.DrawGeometry(null, pen, geometry);
    }
}
