/*
 * Draws and places a round edit handle for a note's amplitude, set above the note at its start,
 * middle or end according to Type. RenderHandleRect gives the handle's box in the control's own
 * pixels. OnRender draws a circle in that box, with brush and pen chosen by drag and hover state.
 * HitTestHandleRect turns the same box's horizontal edges into ticks, so the base class's IsHit
 * can compare it with a cursor converted the same way. HandleTypeName supplies the display name
 * for each handle type.
 */
using System.Windows;
using System.Windows.Media;
using Ralleria.VOCALOID.Design;
using Ralleria.VOCALOID.VSM;
using VSMAbsTick = Ralleria.VOCALOID.VSM.VSMAbsTick;
using DesignNote = Ralleria.VOCALOID.Design.UI.Note;

namespace Ralleria.VOCALOID.MusicalEditor
{
  // 振幅用ポイント
  public class UIAmplitudeHandle : UIEditHandleBase
  {
    /// <summary>
    /// Scratch values reused on every render, so OnRender allocates no Rect or Point.
    /// </summary>
    Rect tmpRect;
    Point tmpPoint;

    /// <summary>
    /// Three handle diameters wide, computed once from the design constants when the class is first
    /// used.
    /// </summary>
    public readonly static double HandleHorizontalLimit = DesignNote.editHandleDiameter * 3.0f;

    /// <summary>
    /// Selects which of the three positions the handle takes. None makes OnRender draw nothing, and
    /// RenderHandleRect then leaves the box at the origin.
    /// </summary>
    public AmplitudeHandleType Type { get; set; }

    // ポインタのタイプ名
    public static string HandleTypeName(AmplitudeHandleType type)
    {
      // Any type other than Whole, Start or End, including None, yields an empty string, so a
      // label built from it shows no name.
      switch (type)
      {
        case AmplitudeHandleType.Whole:
          return Properties.Resources.EditHandle_AmplitudeWhole_DisplayName;
        case AmplitudeHandleType.Start:
          return Properties.Resources.EditHandle_AmplitudeStart_DisplayName;
        case AmplitudeHandleType.End:
          return Properties.Resources.EditHandle_AmplitudeEnd_DisplayName;
        default:
          return string.Empty;
      }
    }

    protected override void OnRender(DrawingContext drawingContext)
    {
      if (drawingContext == null) return;

      if (Type == AmplitudeHandleType.None) return;

      if (Visibility != Visibility.Visible) return;

      tmpRect = RenderHandleRect();

      // The centre is the box's top-left corner plus one radius, which is the middle of a box one
      // diameter square.
      tmpPoint.X = tmpRect.Left + DesignNote.editHandleRadius;
      tmpPoint.Y = tmpRect.Top + DesignNote.editHandleRadius;

      // Dragging takes precedence over hover. Only these two states pass a frame pen; the idle
      // state passes null and is filled without an outline.
      if (this.IsDraggingHandle)
      {
        drawingContext.DrawEllipse(this.DraggingHandleFillBrush, this.DraggingHandleFramePen, tmpPoint, DesignNote.editHandleDrawRadius, DesignNote.editHandleDrawRadius);
      }
      else if (this.IsMouseOverHandle)
      {
        drawingContext.DrawEllipse(this.MouseOverHandleFillBrush, this.MouseOverHandleFramePen, tmpPoint, DesignNote.editHandleDrawRadius, DesignNote.editHandleDrawRadius);
      }
      else
      {
        drawingContext.DrawEllipse(this.HandleFillBrush, null, tmpPoint, DesignNote.editHandleDrawRadius, DesignNote.editHandleDrawRadius);
      }

    }

    /// <summary>
    /// The box is one diameter square. Its Y is negative, so it sits above the note's top edge by
    /// one diameter plus the margin.
    /// </summary>
    protected override Rect RenderHandleRect()
    {
      Rect rect = new Rect()
      {
        Width = DesignNote.editHandleDiameter,
        Height = DesignNote.editHandleDiameter
      };
      switch (this.Type)
      {
        case AmplitudeHandleType.Whole:
          // Whole centres the box on the note: NoteWidth 100 and radius 5 give X = 45.
          rect.X = this.NoteWidth / 2.0 - DesignNote.editHandleRadius;
          rect.Y = -(DesignNote.editHandleDiameter + DesignNote.editHandleHorizontalMargin);
          break;

        case AmplitudeHandleType.Start:
          rect.X = 0;
          rect.Y = -(DesignNote.editHandleDiameter + DesignNote.editHandleHorizontalMargin);
          break;
        case AmplitudeHandleType.End:
          // End right-aligns the box, so its right edge meets the note's right edge.
          rect.X = this.NoteWidth - DesignNote.editHandleDiameter;
          rect.Y = -(DesignNote.editHandleDiameter + DesignNote.editHandleHorizontalMargin);
          break;
      }
      return rect;
    }

    protected override Rect HitTestHandleRect()
    {
      // The horizontal edges are shifted by the control's left margin into view space and
      // converted to unquantised ticks. The result has X and Width in ticks while Y stays in
      // pixels, which is the form IsHit uses for the cursor.
      Rect rect = RenderHandleRect();
      VSMAbsTick tickLeft = UIEditHandleBase.CalcViewPositionToTick(rect.X + base.Margin.Left, QuantizeStrategy.None);
      VSMAbsTick tickRight = UIEditHandleBase.CalcViewPositionToTick(rect.X + base.Margin.Left + rect.Width, QuantizeStrategy.None);
      rect.X = (double)tickLeft.Value;
      rect.Width = (double)(tickRight.Value - tickLeft.Value);
      // The top margin is added so Y is in the same view pixels as the cursor Y that IsHit passes
      // in.
      rect.Y += base.Margin.Top;
      return rect;
    }
  }
}
