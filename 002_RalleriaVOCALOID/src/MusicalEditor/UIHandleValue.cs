/*
 * Speech-bubble label that shows an edit handle's name and its current value beside the handle. A
 * Set...NameFormattedText method builds the name text from the handle type, and the matching
 * Set...ValueFormattedText method formats the value string. Show or Update then triggers a render.
 * OnRender draws a rounded body inset by a fixed margin, adds a small triangular pointer on the
 * side chosen by speechBubbleType, and stacks the name above the value. Hide clears the value but
 * keeps the name.
 */
using System.Windows;
using System.Windows.Media;
using Ralleria.VOCALOID.Design;
using Ralleria.VOCALOID.VSM;
using VSMAbsTick = Ralleria.VOCALOID.VSM.VSMAbsTick;

namespace Ralleria.VOCALOID.MusicalEditor
{
  // 表情編集パラメータ編集用吹き出し
  public class UIHandleValue : UIControl
  {
    /// <summary>
    /// Inset of the body on every side. The 10-pixel pointer is drawn inside this strip, between
    /// the body and the control's edge.
    /// </summary>
    const int speechBubbleMargin = 10;
    /// <summary>
    /// May be null. Then no outline is drawn, and penOffset falls back to 1.
    /// </summary>
    Pen speechBubbleFramePen;
    const int topTextMargin = 5;
    const int leftRightTextMargin = 5;
    /// <summary>
    /// Used as the corner radius of the body rectangle.
    /// </summary>
    const int contentsMargin = 5;

    /// <summary>
    /// Scratch values reused across renders, so geometry set-up allocates no Rect or Point.
    /// </summary>
    Rect tmpRect;
    Point tmpPoint;
    Point[] tmpPoints = new Point[2];

    /// <summary>
    /// Public field, not a property, so assigning it does not trigger a render by itself. It picks
    /// both the pointer side and the text alignment.
    /// </summary>
    public SpeechBubbleType speechBubbleType;

    /// <summary>
    /// Built by the Set...NameFormattedText methods. While null, OnRender draws the bubble but no
    /// text.
    /// </summary>
    FormattedText NameFormattedText { get; set; }
    /// <summary>
    /// Changed only by the Set...ValueFormattedText methods and by Hide.
    /// </summary>
    public string ParameterValue { get; private set; } = string.Empty;

    public VSMAbsTick AbsPosTick { get; set; }

    public void SetFramePen(Pen framePen)
    {
      this.speechBubbleFramePen = framePen;
    }

    protected override void OnRender(DrawingContext drawingContext)
    {

      base.OnRender(drawingContext);

      if (drawingContext == null) return;

      if (Visibility != Visibility.Visible) return;

      // Half the pen thickness, so a 2-pixel pen gives 1. Each pointer's base is pushed this far
      // into the body, so the pointer's fill covers the body's outline where they meet.
      double penOffset = speechBubbleFramePen?.Thickness / 2 ?? 1.0;



      // The value text is rebuilt on each render so it uses the current font, brush and DPI.
      FormattedText valueText = new FormattedText(ParameterValue, System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface(FontFamily, FontStyle, FontWeight, FontStretch), FontSize, Foreground, VisualTreeHelper.GetDpi(this).PixelsPerDip);

      // The body fills the control minus the margin on each side: a 120 by 60 control gives a 100
      // by 40 rectangle at (10,10).
      tmpRect.X = speechBubbleMargin;
      tmpRect.Y = speechBubbleMargin;
      tmpRect.Width = Width - (speechBubbleMargin * 2);
      tmpRect.Height = Height - (speechBubbleMargin * 2);
      drawingContext.DrawGeometry(this.Background, speechBubbleFramePen, new RectangleGeometry(tmpRect, contentsMargin, contentsMargin));

      switch (speechBubbleType)
      {
        case SpeechBubbleType.Top:
          // Top pointer: 10 pixels wide and centred on the width. Its apex is on the control's top
          // edge and its base is at y = 10 + penOffset, just inside the body.
          tmpRect.X = (Width - 10.0) / 2.0;
          tmpRect.Y = 0;
          tmpRect.Width = 10;
          tmpRect.Height = 10 + penOffset;
          StreamGeometry top = new StreamGeometry();
          using (StreamGeometryContext topContent = top.Open())
          {
            // The figure is filled but left open, so only the two slanted sides are stroked and no
            // line crosses the join with the body.
            topContent.BeginFigure(tmpRect.BottomLeft, true, false);
            tmpPoints[0].X = Width / 2.0;
            tmpPoints[0].Y = 0;
            tmpPoints[1] = tmpRect.BottomRight;
            topContent.PolyLineTo(tmpPoints, true, true);
          }
          // Freezing makes the geometry read-only, so WPF need not track changes to it.
          top.Freeze();

          drawingContext.DrawGeometry(this.Background, speechBubbleFramePen, top);
          break;

        case SpeechBubbleType.TopLeft:
          // TopLeft puts the pointer base between x = 20 and 30, with the apex at x = 25.
          tmpRect.X = 20.0;
          tmpRect.Y = 0;
          tmpRect.Width = 10;
          tmpRect.Height = 10 + penOffset;
          StreamGeometry topLeft = new StreamGeometry();
          using (StreamGeometryContext topLeftContent = topLeft.Open())
          {
            topLeftContent.BeginFigure(tmpRect.BottomLeft, true, false);
            tmpPoints[0].X = tmpRect.Left + tmpRect.Width / 2.0;
            tmpPoints[0].Y = 0;
            tmpPoints[1] = tmpRect.BottomRight;
            topLeftContent.PolyLineTo(tmpPoints, true, true);
          }
          topLeft.Freeze();
          drawingContext.DrawGeometry(this.Background, speechBubbleFramePen, topLeft);
          break;

        case SpeechBubbleType.TopRight:
          // TopRight mirrors TopLeft: the base runs from Width - 30 to Width - 20 and the apex is
          // at Width - 25.
          tmpRect.X = this.Width - 30.0;
          tmpRect.Y = 0;
          tmpRect.Width = 10;
          tmpRect.Height = 10 + penOffset;
          StreamGeometry topRight = new StreamGeometry();
          using (StreamGeometryContext topRightContent = topRight.Open())
          {
            topRightContent.BeginFigure(tmpRect.BottomLeft, true, false);
            tmpPoints[0].X = tmpRect.Left + tmpRect.Width / 2.0;
            tmpPoints[0].Y = 0;
            tmpPoints[1] = tmpRect.BottomRight;
            topRightContent.PolyLineTo(tmpPoints, true, true);
          }
          topRight.Freeze();
          drawingContext.DrawGeometry(this.Background, speechBubbleFramePen, topRight);
          break;

        case SpeechBubbleType.Bottom:
          tmpRect.X = (Width - 10.0) / 2.0;
          // Bottom pointers place their base penOffset above the body's bottom edge at Height -
          // 10, with the apex on the control's bottom edge.
          tmpRect.Y = this.Height - 10.0 - penOffset;
          tmpRect.Width = 10;
          tmpRect.Height = 10;
          StreamGeometry bottom = new StreamGeometry();
          using (StreamGeometryContext bottomContent = bottom.Open())
          {
            // Starts at the top corners because the base is the upper edge here; the figure is
            // again left open.
            bottomContent.BeginFigure(tmpRect.TopLeft, true, false);
            tmpPoints[0].X = Width / 2.0;
            tmpPoints[0].Y = this.Height;
            tmpPoints[1] = tmpRect.TopRight;
            bottomContent.PolyLineTo(tmpPoints, true, true);
          }
          bottom.Freeze();
          drawingContext.DrawGeometry(this.Background, speechBubbleFramePen, bottom);
          break;

        case SpeechBubbleType.BottomLeft:
          tmpRect.X = 20.0;
          tmpRect.Y = this.Height - 10.0 - penOffset;
          tmpRect.Width = 10;
          tmpRect.Height = 10;
          StreamGeometry bottomLeft = new StreamGeometry();
          using (StreamGeometryContext bottomLeftContent = bottomLeft.Open())
          {
            bottomLeftContent.BeginFigure(tmpRect.TopLeft, true, false);
            tmpPoints[0].X = tmpRect.Left + tmpRect.Width / 2.0;
            tmpPoints[0].Y = this.Height;
            tmpPoints[1] = tmpRect.TopRight;
            bottomLeftContent.PolyLineTo(tmpPoints, true, true);
          }
          bottomLeft.Freeze();
          drawingContext.DrawGeometry(this.Background, speechBubbleFramePen, bottomLeft);
          break;

        case SpeechBubbleType.BottomRight:
          tmpRect.X = this.Width - 30.0;
          tmpRect.Y = this.Height - 10.0 - penOffset;
          tmpRect.Width = 10;
          tmpRect.Height = 10;
          StreamGeometry bottomRight = new StreamGeometry();
          using (StreamGeometryContext bottomRightContent = bottomRight.Open())
          {
            bottomRightContent.BeginFigure(tmpRect.TopLeft, true, false);
            tmpPoints[0].X = tmpRect.Left + tmpRect.Width / 2.0;
            tmpPoints[0].Y = this.Height;
            tmpPoints[1] = tmpRect.TopRight;
            bottomRightContent.PolyLineTo(tmpPoints, true, true);
          }
          bottomRight.Freeze();
          drawingContext.DrawGeometry(this.Background, speechBubbleFramePen, bottomRight);
          break;

        case SpeechBubbleType.Left:
          // Left pointer: the base lies at x = 10 + penOffset inside the body, and the apex is at
          // (0, Height / 2).
          tmpRect.X = 0.0;
          tmpRect.Y = (Height - 10.0) / 2.0;
          tmpRect.Width = 10 + penOffset;
          tmpRect.Height = 10;
          StreamGeometry left = new StreamGeometry();
          using (StreamGeometryContext leftContent = left.Open())
          {
            leftContent.BeginFigure(tmpRect.TopRight, true, false);
            tmpPoints[0].X = 0.0;
            tmpPoints[0].Y = Height / 2.0;
            tmpPoints[1] = tmpRect.BottomRight;
            leftContent.PolyLineTo(tmpPoints, true, true);
          }
          left.Freeze();
          drawingContext.DrawGeometry(this.Background, speechBubbleFramePen, left);
          break;

        case SpeechBubbleType.Right:
          // Right pointer: the base lies at x = Width - 10 - penOffset, and the apex is at (Width,
          // Height / 2).
          tmpRect.X = Width - 10.0 - penOffset;
          tmpRect.Y = (Height - 10.0) / 2.0;
          tmpRect.Width = 10;
          tmpRect.Height = 10;
          StreamGeometry right = new StreamGeometry();
          using (StreamGeometryContext rightContent = right.Open())
          {
            rightContent.BeginFigure(tmpRect.TopLeft, true, false);
            tmpPoints[0].X = Width;
            tmpPoints[0].Y = Height / 2.0;
            tmpPoints[1] = tmpRect.BottomLeft;
            rightContent.PolyLineTo(tmpPoints, true, true);
          }
          right.Freeze();
          drawingContext.DrawGeometry(this.Background, speechBubbleFramePen, right);
          break;
      }

      // Without a name, no text is drawn, including the value.
      if (NameFormattedText == null) return;

      switch (speechBubbleType)
      {
        case SpeechBubbleType.Top:
        case SpeechBubbleType.TopLeft:
        case SpeechBubbleType.TopRight:
        case SpeechBubbleType.Bottom:
        case SpeechBubbleType.BottomLeft:
        case SpeechBubbleType.BottomRight:
          // With centre alignment and no maximum width, DrawText centres each line on tmpPoint.X,
          // so both lines centre on the bubble.
          NameFormattedText.TextAlignment = TextAlignment.Center;
          valueText.TextAlignment = TextAlignment.Center;
          tmpPoint.X = Width / 2.0;
          break;

        case SpeechBubbleType.Left:
          NameFormattedText.TextAlignment = TextAlignment.Left;
          // Text starts 15 pixels in: the body margin plus 5.
          tmpPoint.X = (float)(10 + 5);
          break;
        case SpeechBubbleType.Right:
          NameFormattedText.TextAlignment = TextAlignment.Right;
          valueText.TextAlignment = TextAlignment.Right;
          // Right alignment makes X the right end of each line, 15 pixels in from the control's
          // right edge.
          tmpPoint.X = Width - 10 - 5;
          break;
      }
      // The name starts 15 pixels down. The value goes below it at the name's height plus 5
      // pixels.
      tmpPoint.Y = 10.0f + 5;
      drawingContext.DrawText(NameFormattedText, tmpPoint);
      tmpPoint.Y = tmpPoint.Y + NameFormattedText.Height + 5;
      drawingContext.DrawText(valueText, tmpPoint);
    }

    /// <summary>
    /// Only moves and reveals the bubble; the name and value must already be set.
    /// </summary>
    public void Show(Thickness margin)
    {
      this.Margin = margin;
      this.Visibility = Visibility.Visible;
      InvalidateVisual();
    }
    /// <summary>
    /// Re-renders the bubble without changing its margin or visibility, e.g. after a value setter
    /// has run.
    /// </summary>
    public void Update()
    {
      InvalidateVisual();
    }

    static readonly Thickness hideThickness = new Thickness(0.0, 0.0, 0.0, 0.0);
    public void Hide()
    {
      this.Margin = UIHandleValue.hideThickness;
      // The value is cleared but the name is kept. A Show right after Hide displays the old name
      // with an empty value until a value setter runs.
      ParameterValue = string.Empty;
      this.Visibility = Visibility.Hidden;

      InvalidateVisual();
    }

    public void SetPitchParameterNameFormattedText(PitchHandleType type)
    {
      // The name is measured with the font settings current at this call. A later font change
      // shows only after this is called again.
      NameFormattedText = new FormattedText(UIPitchHandle.HandleTypeName(type), System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface(FontFamily, FontStyle, FontWeight, FontStretch), FontSize, Foreground, VisualTreeHelper.GetDpi(this).PixelsPerDip);
    }

    /// <summary>
    /// Each pitch type is shown rounded to a whole number in invariant culture: 12.5f gives 13 and
    /// -3.4f gives -3. A type not listed leaves the previous value in place.
    /// </summary>
    public void SetPitchParameterValueFormattedText(PitchHandleType type, float value)
    {
      switch (type)
      {
        case PitchHandleType.Fine:  // ファインのパラメータは"セント"で加減算する
          this.ParameterValue = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:0}", value);
          break;
        case PitchHandleType.DriftStart:  // ドリフトのスタートは"セント"で加減算する
          this.ParameterValue = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:0}", value);
          break;
        case PitchHandleType.DriftEnd:  // ドリフトのエンドは"セント"で加減算する
          this.ParameterValue = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:0}", value);
          break;
        case PitchHandleType.ScalingOrigin:
          this.ParameterValue = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:0}", value);
          break;
        case PitchHandleType.TransitionStart:
          this.ParameterValue = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:0}", value);
          break;
        case PitchHandleType.TransitionEnd:
          this.ParameterValue = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:0}", value);
          break;
      }
    }

    public void SetVibratoParameterNameFormattedText(VibratoHandleType type)
    {
      NameFormattedText = new FormattedText(UIVibratoHandle.HandleTypeName(type), System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface(FontFamily, FontStyle, FontWeight, FontStretch), FontSize, Foreground, VisualTreeHelper.GetDpi(this).PixelsPerDip);
    }

    /// <summary>
    /// The value is already an int, so "{0:0}" only formats it. Only Duration gets a percent sign,
    /// so 50 shows as 50%. Other types leave the previous value.
    /// </summary>
    public void SetVibratoParameterValueFormattedText(VibratoHandleType type, int value)
    {
      switch (type)
      {
        case VibratoHandleType.Rate:
          this.ParameterValue = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:0}", value); // 相対値として加減算する
          break;

        case VibratoHandleType.Duration:
          this.ParameterValue = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:0}", value) + "%";   // こっちは絶対値だから整数だしパーセント表示として表示
          break;

        case VibratoHandleType.Depth:
        case VibratoHandleType.LeadingDepth:
        case VibratoHandleType.FollowingDepth:
          this.ParameterValue = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:0}", value); ; // 内部値はパーセント表示だけど相対値として加減算するので小数以下の値は表示したところで精度がない
          break;
      }
    }

    public void SetAmplitudeParameterNameFormattedText(AmplitudeHandleType type)
    {
      // Same as the pitch version, with the name taken from the amplitude handle's type table.
      NameFormattedText = new FormattedText(UIAmplitudeHandle.HandleTypeName(type), System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface(FontFamily, FontStyle, FontWeight, FontStretch), FontSize, Foreground, VisualTreeHelper.GetDpi(this).PixelsPerDip);
    }

    /// <summary>
    /// Same whole-number rounding as pitch. None leaves the previous value in place.
    /// </summary>
    public void SetAmplitudeParameterValueFormattedText(AmplitudeHandleType type, float value)
    {
      switch (type)
      {
        case AmplitudeHandleType.Whole:
          this.ParameterValue = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:0}", value);
          break;

        case AmplitudeHandleType.Start:
          this.ParameterValue = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:0}", value);
          break;

        case AmplitudeHandleType.End:
          this.ParameterValue = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:0}", value);
          break;
      }
    }
  }
}
