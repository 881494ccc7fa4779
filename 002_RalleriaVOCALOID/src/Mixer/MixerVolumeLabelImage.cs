/*
 * Draws the volume scale beside the fader. For each level in volumeScales, it places a short tick
 * and a text label at the height that Common.CalcVolume gives that level. The vertical range is
 * inset by half the thumb height at the top, and the 0 level is drawn in Foreground while all
 * others use Background.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;


namespace Ralleria.VOCALOID.Mixer;

public class MixerVolumeLabelImage : Control
{
    #region Dependency Properties Section

    public static readonly DependencyProperty ThumbSizeProperty =
        DependencyProperty.Register(nameof(ThumbSize), typeof(Size), typeof(MixerVolumeLabelImage));
    #endregion


    #region CLR Properties Section

    /// <summary>
    /// Tick levels in drawing order; positive entries get a leading plus sign, so 6 is labelled +6,
    /// 0 stays 0 and -5 stays -5.
    /// </summary>
    private static readonly double[] volumeScales = new[] { 6.0, 0.0, -5.0, -10.0, -15.0, -20.0, -30.0, -40.0, -80.0 };

    public Size ThumbSize
    {
        get => (Size)GetValue(ThumbSizeProperty);
        set => SetValue(ThumbSizeProperty, value);
    }

    #endregion


    protected override void OnRender(DrawingContext drawingContext)
    {
        base.OnRender(drawingContext);

        var maxHeight = ActualHeight / 10;
        var thumbHeight = Math.Min(maxHeight, ThumbSize.Height);

        var rect = new Rect()
        {
            X = ActualWidth / 2,
            Y = thumbHeight / 2,
            Width = ActualWidth,
            Height = ActualHeight - thumbHeight
        };

        var outlineLeftPoint = new Point(0, 0);

        foreach (var scale in volumeScales)
        {
            // CalcVolume's result is subtracted from 1 so the fraction is measured downward from
            // the top of the inset range. Y is that fraction of the range height added to the
            // half-thumb offset, while X stays 0, so every tick starts at the left edge.
            var volume = 1 - Common.CalcVolume(scale);
            outlineLeftPoint.Y = rect.Y + (rect.Height * volume);

            var brush = scale == 0.0 ? Foreground : Background;
            var prefix = 0 < scale ? "+" : "";
            var label = string.Format(CultureInfo.InvariantCulture, prefix + scale.ToString(CultureInfo.InvariantCulture));
            DrawLineAndLabel(drawingContext, outlineLeftPoint, label, brush);
        }
    }


    private void DrawLineAndLabel(DrawingContext dc, Point leftpd, string lb, Brush brush)
    {
        if (dc == null)
        {
            return;
        }

        var pan = new Pen()
        {
            Thickness = 2,
            Brush = brush,
            StartLineCap = PenLineCap.Round,
            EndLineCap = PenLineCap.Round
        }.SafeFreeze();

        var geometry = new StreamGeometry();
        using (var ctx = geometry.Open())
        {
            ctx.BeginFigure(
                startPoint: new(leftpd.X, leftpd.Y),
                isFilled: false, isClosed: false);
            ctx.LineTo(
                point: new(leftpd.X + 4, leftpd.Y),
                isStroked: true, isSmoothJoin: false);
        }
        geometry.Freeze();

        dc.DrawGeometry(null, pan, geometry);

        var formattedText = new FormattedText(
            lb, CultureInfo.GetCultureInfo("en-us"),
            FlowDirection.LeftToRight,
            new Typeface("Verdana"),
            9, brush,
            VisualTreeHelper.GetDpi(this).PixelsPerDip);

        // The label sits 10 units right of the tick's start, 6 past its 4-unit end, and 5.5 units
        // above its Y.
        dc.DrawText(formattedText, new Point(leftpd.X + 10, leftpd.Y - 5.5));
    }
}
