/*
 * Draws the pan slider's background track as a thin horizontal line through the control's vertical
 * middle, inset at both ends by half the thumb width. The thumb width used is capped at a tenth of
 * the control width. Any change to Value triggers a redraw through InvalidateVisual, although the
 * line itself depends only on the control's size, ThumbSize and Background.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Ralleria.VOCALOID.Mixer;

public class MixerPanpotSliderDarkImage : Control
{
    #region Dependency Properties Section

    public static readonly DependencyProperty ImageHeightProperty =
        DependencyProperty.Register(nameof(ImageHeight), typeof(double), typeof(MixerPanpotSliderDarkImage));

    public static readonly DependencyProperty ThumbSizeProperty =
        DependencyProperty.Register(nameof(ThumbSize), typeof(Size), typeof(MixerPanpotSliderDarkImage));

    public static readonly DependencyProperty MaximumProperty =
        System.Windows.Controls.Primitives.RangeBase.MaximumProperty.AddOwner(typeof(MixerPanpotSliderDarkImage));

    public static readonly DependencyProperty MinimumProperty =
        System.Windows.Controls.Primitives.RangeBase.MinimumProperty.AddOwner(typeof(MixerPanpotSliderDarkImage));

    /// <summary>
    /// Reuses RangeBase's Value property; the change callback calls InvalidateVisual so OnRender
    /// runs again after every value change.
    /// </summary>
    public static readonly DependencyProperty ValueProperty =
        System.Windows.Controls.Primitives.RangeBase.ValueProperty.AddOwner(
            typeof(MixerPanpotSliderDarkImage), new PropertyMetadata(0.0, (d, e) =>
            {
                var me = d as MixerPanpotSliderDarkImage;
                me?.InvalidateVisual();
            }));
    #endregion


    #region CLR Properties Section

    public double ImageHeight
    {
        get => (double)GetValue(ImageHeightProperty);
        set => SetValue(ImageHeightProperty, value);
    }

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

        // Example: ActualWidth 200 and ThumbSize.Width 30 give a cap of 20, so thumbWidth is 20,
        // the rectangle starts at x 10 and is 180 wide, and the line runs from 10 to 190.
        var maxWidth = ActualWidth / 10;
        var thumbWidth = Math.Min(maxWidth, ThumbSize.Width);

        var rect = new Rect()
        {
            X = thumbWidth / 2,
            Y = 0,
            Width = ActualWidth - thumbWidth,
            Height = ActualHeight
        };

        // Two-unit pen in the control's Background brush with round caps; freezing it makes it
        // read-only, so WPF does not track changes to it during rendering.
        var pan = new Pen()
        {
            Thickness = 2,
            Brush = Background,
            StartLineCap = PenLineCap.Round,
            EndLineCap = PenLineCap.Round
        };
        pan.Freeze();

        var geometry = new StreamGeometry();
        using (var ctx = geometry.Open())
        {
            ctx.BeginFigure(
                startPoint: new(rect.Left, ActualHeight / 2),
                isFilled: false, isClosed: false);
            ctx.LineTo(
                point: new(rect.Right, ActualHeight / 2),
                isStroked: true, isSmoothJoin: false);
        }
        geometry.Freeze();

        drawingContext.DrawGeometry(null, pan, geometry);
    }
}
