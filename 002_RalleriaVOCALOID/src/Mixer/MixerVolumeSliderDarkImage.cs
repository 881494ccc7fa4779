/*
 * Draws the fader's background track as a 4-unit, square-capped vertical line in the Background
 * brush, through the control's horizontal centre and starting half a thumb height below the top.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Ralleria.VOCALOID.Mixer;

public class MixerVolumeSliderDarkImage : Control
{
    #region Dependency Properties Section

    public static readonly DependencyProperty ThumbSizeProperty =
        DependencyProperty.Register(nameof(ThumbSize), typeof(Size), typeof(MixerVolumeSliderDarkImage));
    #endregion


    #region CLR Properties Section

    public Size ThumbSize
    {
        get => (Size)GetValue(ThumbSizeProperty);
        set => SetValue(ThumbSizeProperty, value);
    }
    #endregion


    protected override void OnRender(DrawingContext drawingContext)
    {
        base.OnRender(drawingContext);

        if (drawingContext == null)
        {
            return;
        }

        // Example: ActualHeight 300 and ThumbSize.Height 20 give a cap of 30 and a thumb height of
        // 20, so the line runs from y 10 to y 280, the value of rect.Height. Square caps extend
        // each end by a further 2 units.
        var maxHeight = ActualHeight / 10;
        var thumbHeight = Math.Min(maxHeight, ThumbSize.Height);

        var rect = new Rect()
        {
            X = ActualWidth / 2,
            Y = thumbHeight / 2,
            Width = ActualWidth,
            Height = ActualHeight - thumbHeight
        };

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
            ctx.BeginFigure(
                startPoint: new(ActualWidth / 2, rect.Y),
                isFilled: false, isClosed: false);
            ctx.LineTo(
                point: new(ActualWidth / 2, rect.Height),
                isStroked: true, isSmoothJoin: false);
        }
        geometry.Freeze();

        drawingContext.DrawGeometry(null, pen, geometry);
    }
}
