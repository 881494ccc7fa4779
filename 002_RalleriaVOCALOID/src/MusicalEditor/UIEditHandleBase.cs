/*
 * Base class for note edit handles. It holds the note, its pixel size, the placement margin, and
 * the brushes for the idle, hover and drag states, and leaves the draw box and hit box to
 * subclasses. Show places and reveals the handle; Hide parks it at a zero margin and drops the
 * note. IsHit converts the cursor X to ticks through the main window's musical editor view model
 * and tests it against the subclass's hit box. When that view model can't be reached, every
 * conversion yields VSMAbsTick.Zero.
 */
using System;
using System.Windows;
using System.Windows.Media;
using VSMAbsTick = Ralleria.VOCALOID.VSM.VSMAbsTick;
using DesignNote = Ralleria.VOCALOID.Design.UI.Note;
using Ralleria.VOCALOID.VSM;
using Ralleria.VOCALOID.Design;

namespace Ralleria.VOCALOID.MusicalEditor
{
  // 制御オブジェクト/ポイント編集保持用
  public abstract class UIEditHandleBase : UIControl
  {
    /// <summary>
    /// Zero margin used while the handle is hidden.
    /// </summary>
    protected static readonly Thickness HideMargin = new Thickness(0.0, 0.0, 0.0, 0.0);

    /// <summary>
    /// Scratch rectangles reused by IsHit.
    /// </summary>
    Rect tmpRect;
    Rect tmpRectHit;

    /// <summary>
    /// Must return X and Width in ticks and Y in view pixels, matching the one-unit cursor
    /// rectangle that IsHit builds.
    /// </summary>
    protected abstract Rect HitTestHandleRect();
    protected abstract Rect RenderHandleRect();

    // メインウィンドウの Note 編集領域 DataContext (MusicalEditorViewModel) を取得する
    // 取得できない場合には null を返す
    protected static MusicalEditorViewModel MusicalEditorVM
    {
      get
      {
        // Each step returns null instead of throwing: when there is no application, when the main
        // window is of another type, or when the editor's DataContext is not this view model type.
        MainWindow mainWindow = Application.Current?.MainWindow as MainWindow;
        if (mainWindow == null)
        {
          return null;
        }
        var musicalEditor = mainWindow.xMusicalEditorDiv;
        if (musicalEditor == null)
        {
          return null;
        }
        return musicalEditor.DataContext as MusicalEditorViewModel;
      }
    }

    // 絶対時間(Tick)
    public VSMAbsTick AbsPosTick { get; set; }

    protected Pen MouseOverHandleFramePen { get; set; }
    protected Brush MouseOverHandleFillBrush { get; set; }
    protected Brush HandleFillBrush { get; set; }

    public bool IsMouseOverHandle { get; set; }  // マウスが対象となるハンドルの上にあればTrueを保持する

    public bool IsDraggingHandle { get; set; }   // このハンドルがドラッグされている状態であれば True を保持する

    protected Pen DraggingHandleFramePen { get; set; }
    protected Brush DraggingHandleFillBrush { get; set; }

    protected Ralleria.VOCALOID.VSM.WIVSMNote Note { get; set; }
    protected double NoteWidth { get; set; }    // ノートの幅 [pixel]
    protected double NoteHeight { get; set; }   // ノートの高さ [pixel]

    /// <summary>
    /// The value argument is ignored here; the nominee amplitude handle's override uses it to set
    /// its drag range. Hover is reset so a handle shown on a new note does not start highlighted.
    /// </summary>
    public virtual void Show(Thickness margin, Ralleria.VOCALOID.VSM.WIVSMNote note, double noteWidth, double noteHeight, double value = 0)
    {
      this.Margin = margin;
      this.Note = note;
      this.NoteWidth = noteWidth;
      this.NoteHeight = noteHeight;
      this.Visibility = Visibility.Visible;

      IsMouseOverHandle = false;

      InvalidateVisual();
    }

    /// <summary>
    /// Unlike Show, this leaves IsMouseOverHandle and IsDraggingHandle as they are.
    /// </summary>
    public virtual void Hide()
    {
      this.Margin = UIEditHandleBase.HideMargin;
      this.Note = null;
      this.NoteWidth = 0.0f;
      this.NoteHeight = 0.0f;
      this.Visibility = Visibility.Hidden;

      InvalidateVisual();
    }

    public bool IsHit(Point targetPt)
    {
      // A hidden handle is never hit.
      if (Visibility != Visibility.Visible) return false;

      // Cursor X becomes ticks so it can be compared with the tick-based hit box; Y stays in
      // pixels.
      tmpRectHit.X = (double)UIEditHandleBase.CalcViewPositionToTick(targetPt.X, QuantizeStrategy.None).Value;
      tmpRectHit.Y = targetPt.Y;
      tmpRectHit.Width = 1.0; // ポインタの当たり判定領域はポインタタイプに因らず、ポイント1個分の幅とする
      tmpRectHit.Height = 1.0; // カーソル位置は1ピクセル単位
      tmpRect = HitTestHandleRect();

      return tmpRectHit.IntersectsWith(tmpRect);
    }

    /// <summary>
    /// Only stores the brushes and pens and does not invalidate, so the new colours appear at the
    /// next render.
    /// </summary>
    public void SetHandleColor(Brush fillBrush, Pen mouseOverFramePen, Brush mouseOverFillBrush, Pen draggingFramePen, Brush draggingFillBrush)
    {
      this.HandleFillBrush = fillBrush;
      this.MouseOverHandleFramePen = mouseOverFramePen;
      this.MouseOverHandleFillBrush = mouseOverFillBrush;
      this.DraggingHandleFramePen = draggingFramePen;
      this.DraggingHandleFillBrush = draggingFillBrush;

    }

    protected static VSMAbsTick CalcViewPositionToTick(double x, QuantizeStrategy strategy)
    {
      // メインウィンドウのMusicalEditor領域のViewModelにアクセス
      var musicalEditorVM = MusicalEditorVM;

      // 座標 x をMusicalEditor領域のViewModelで絶対時間に変換
      // MusicalEditor領域のViewModelが取得できなかった場合はVSMAbsTick.Zeroを返す
      return musicalEditorVM?.CalcViewPositionToTick(Math.Round(x, 1, MidpointRounding.AwayFromZero), strategy)
        ?? VSMAbsTick.Zero;
    }

    /// <summary>
    /// Centre of the render box in the parent's coordinates: box position plus the control margin
    /// plus half a diameter.
    /// </summary>
    public Point HandleCenterPoint()
    {
      Rect rect = RenderHandleRect();
      double handleCenterPointX = rect.X + Margin.Left + (DesignNote.editHandleDiameter / 2);
      double handleCenterPointY = rect.Y + Margin.Top + (DesignNote.editHandleDiameter / 2);
      return new Point(handleCenterPointX, handleCenterPointY);
    }
  }
}
