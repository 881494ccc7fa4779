/*
 * Amplitude handle that the user drags up or down to pick a new amplitude value. Show records the
 * starting margin and derives from the current value the lowest and highest top margins allowed;
 * Redraw moves the handle to a cursor Y clamped to that range. CalcHandleOffsetY converts cursor
 * movement into a value offset added to LastCalculatedOffset, measured from LastCalculatedCursorY
 * or else from the start. A finer scale applies while Ctrl is held. Hide resets Type and both of
 * these drag values.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Ralleria.VOCALOID.Design;
using Ralleria.VOCALOID.VSM;
using VSMAbsTick = Ralleria.VOCALOID.VSM.VSMAbsTick;
using DesignNote = Ralleria.VOCALOID.Design.UI.Note;

namespace Ralleria.VOCALOID.MusicalEditor
{
  // 振幅用ポイント
  public class UINomineeAmplitudeHandle : UIAmplitudeHandle
  {
    Rect tmpRect;
    Point tmpPoint;

    Thickness tmpMargin;
    double minTop;
    double maxTop;
    Thickness startMargin;

    public double CursorOffsetY { get; set; }
    public double? LastCalculatedCursorY { get; set; }
    public float LastCalculatedOffset { get; set; }

    protected override void OnRender(DrawingContext drawingContext)
    {
      if (drawingContext == null) return;

      if (Type == AmplitudeHandleType.None) return;

      if (Visibility != Visibility.Visible) return;

      tmpRect = RenderHandleRect();

      tmpPoint.X = tmpRect.Left + DesignNote.editHandleRadius;
      // The circle is lifted by CursorOffsetY from its box, and it uses editHandleRadius rather
      // than the base class's draw radius.
      tmpPoint.Y = tmpRect.Top + DesignNote.editHandleRadius - CursorOffsetY;

      if (this.IsDraggingHandle)
      {
        drawingContext.DrawEllipse(this.DraggingHandleFillBrush, this.DraggingHandleFramePen, tmpPoint, DesignNote.editHandleRadius, DesignNote.editHandleRadius);
      }
      else if (this.IsMouseOverHandle)
      {
        drawingContext.DrawEllipse(this.MouseOverHandleFillBrush, this.MouseOverHandleFramePen, tmpPoint, DesignNote.editHandleRadius, DesignNote.editHandleRadius);
      }
      else
      {
        drawingContext.DrawEllipse(this.HandleFillBrush, null, tmpPoint, DesignNote.editHandleRadius, DesignNote.editHandleRadius);
      }
    }

    /// <summary>
    /// Does not call the base Show and leaves IsMouseOverHandle unchanged.
    /// </summary>
    public override void Show(Thickness margin, WIVSMNote note, double noteWidth, double noteHeight, double value)
    {
      this.Margin = margin;
      this.startMargin = margin;
      this.Note = note;
      this.NoteWidth = noteWidth;
      this.NoteHeight = noteHeight;

      // The range is in pixels. Moving up to minTop raises the value to maxAmplitudeHandleValue,
      // and moving down to maxTop lowers it to zero. For example, with value 40, maximum 100 and a
      // scale product of 1, the range runs from top - 60 to top + 40.
      minTop = margin.Top - ((DesignNote.maxAmplitudeHandleValue - value) * DesignNote.nomineeEditHandleDisplayValueCoef * DesignNote.nomineeEditHandlePixelPerValue);
      maxTop = margin.Top + (value * DesignNote.nomineeEditHandleDisplayValueCoef * DesignNote.nomineeEditHandlePixelPerValue);

      this.Visibility = Visibility.Visible;
      this.InvalidateVisual();
    }

    public void Redraw(double y)
    {
      tmpMargin = Margin;
      // y is clamped between minTop and maxTop, so the handle cannot leave the value range however
      // far the cursor goes.
      tmpMargin.Top = Math.Min(maxTop, Math.Max(minTop, y));
      Margin = tmpMargin;
      InvalidateVisual();
    }

    public override void Hide()
    {
      // Type set to None, so OnRender draws nothing until a type is assigned again.
      Type = AmplitudeHandleType.None;
      Margin = HideMargin;
      Note = null;
      NoteWidth = 0.0f;
      NoteHeight = 0.0f;
      Visibility = Visibility.Hidden;

      LastCalculatedCursorY = null;
      LastCalculatedOffset = 0.0f;

      InvalidateVisual();
    }

    public float CalcHandleOffsetY(double y)
    {
      double coefPixelPerValue = (Keyboard.Modifiers & ModifierKeys.Control) != 0 ? DesignNote.nomineeEditHandlePixelPerValueForMinorAdjustment : DesignNote.nomineeEditHandlePixelPerValue;

      // diff is positive when the cursor has moved up. A null LastCalculatedCursorY means movement
      // is measured from the top margin saved by Show.
      double? diff = LastCalculatedCursorY.HasValue ? (LastCalculatedCursorY - y) : (startMargin.Top - y);

      // Example without Ctrl: starting top 100 and y 90 give diff 10, so the result is
      // LastCalculatedOffset + 10 × pixelPerValue / displayValueCoef.
      return LastCalculatedOffset + (float)(diff * coefPixelPerValue / DesignNote.nomineeEditHandleDisplayValueCoef);
    }
  }
}
