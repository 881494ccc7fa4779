using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.TrackEditor
{
    /// <summary>
    /// Base of the automation lanes (track volume, panpot) drawn under each track: the base line at
    /// the default value, the breakpoints of the lane (UILane) and the preview of an edit
    /// (UINomineeLane). Horizontal positions of breakpoint values are ticks.
    /// Values shown on the lane run from the bottom (minimum) to the top (maximum); a lane whose
    /// model runs the other way (panpot) sets InvertPanpotYHandler, and the values handed out by
    /// ConvertViewPointToBreakPointValue are then model values.
    /// </summary>
    public abstract class LaneControlBase : TrackControlLaneControlBase
    {
        /// <summary>
        /// Wait before the breakpoints are redrawn after a height change.
        /// </summary>
        private static readonly TimeSpan delayDrawingInterval = TimeSpan.FromMilliseconds(200);

        //--------------------------------------------------
        // 派生クラスで定める要素
        //--------------------------------------------------
        public abstract Grid CanvasGrid { get; }
        protected abstract Canvas BaseCanvas { get; }
        protected abstract Canvas BreakPointCanvas { get; }
        protected abstract Canvas NomineeCanvas { get; }
        protected abstract UIBaseLine BaseLine { get; }
        protected abstract UILane Lane { get; }
        protected abstract UINomineeLane NomineeLane { get; }

        protected abstract bool IsFoldedLane { get; }
        protected abstract double HeightLane { get; }

        protected abstract int MinValueBreakPoint { get; }
        protected abstract int MaxValueBreakPoint { get; }
        protected abstract int DefaultValueBreakPoint { get; }

        /// <summary>
        /// BreakPointの再描画を遅らせるタイマのコールバック
        /// </summary>
        protected abstract void DelayDrawingTimerTick(EventArgs args);

        /// <summary>
        /// BreakPointの移動時に、移動後の値を表示するノミニーを作る
        /// </summary>
        public abstract void CreateMoveNominee(LaneBreakPoint targetBp, ref NomineeLaneBreakPoint targetNomineeBp);

        //--------------------------------------------------
        // 共通の状態
        //--------------------------------------------------
        /// <summary>
        /// One-shot timer that redraws the breakpoints once a height change settles.
        /// </summary>
        protected readonly DispatcherTimer delayDrawingTimer;

        /// <summary>
        /// Height at which the breakpoints were last drawn; a height change scales from it.
        /// </summary>
        protected double drawnActualHeight;

        /// <summary>
        /// Turns a shown value into a model value (and back); null when both are the same.
        /// </summary>
        public InvertPanpotY InvertPanpotYHandler { get; set; }

        /// <summary>
        /// ドラッグされた座標の配列 (X: tick, Y: value as shown on the lane)
        /// </summary>
        public List<Point> DragPoints { get; private set; } = new List<Point>();

        /// <summary>
        /// 一つ前のドラッグされた座標
        /// </summary>
        public Point PrevDragPoint { get; set; } = new Point(-1.0, -1.0);

        protected LaneControlBase()
        {
            delayDrawingTimer = new DispatcherTimer(DispatcherPriority.Render) { Interval = delayDrawingInterval };
            delayDrawingTimer.Tick += (sender, args) => DelayDrawingTimerTick(args);
            Loaded += OnLaneControlLoaded;
        }

        /// <summary>
        /// Sets the brushes, the scroll viewers and the left margin of the canvases, once.
        /// </summary>
        private void OnLaneControlLoaded(object sender, RoutedEventArgs e)
        {
            if (DataContext is not TrackEditorViewModel vm)
            {
                return;
            }

            CanvasGrid.Margin = new Thickness(vm.ViewLeftMargin, 0.0, 0.0, 0.0);

            BaseLine.BrushBase = this.GetFreezedBrush("Brush_Parameter_BaseLine");
            Lane.BrushControl = this.GetFreezedBrush("Brush_Parameter_Normal");
            Lane.BrushControlSelected = this.GetFreezedBrush("Brush_Parameter_Selected");
            Lane.PenControl = new Pen(Lane.BrushControl, 1.0);
            if (Lane.PenControl.CanFreeze)
            {
                Lane.PenControl.Freeze();
            }
            NomineeLane.BrushControl = this.GetFreezedBrush("Brush_Parameter_Nominee");
            NomineeLane.PenControl = new Pen(NomineeLane.BrushControl, 1.0);
            if (NomineeLane.PenControl.CanFreeze)
            {
                NomineeLane.PenControl.Freeze();
            }

            if ((Application.Current?.MainWindow as MainWindow)?.xTrackEditorDiv?.xTrackViewer is ZoomScrollViewer scroll)
            {
                BaseLine.SV = scroll;
                Lane.SV = scroll;
                Lane.ZSV = scroll;
                NomineeLane.SV = scroll;
                NomineeLane.ZSV = scroll;
            }

            Loaded -= OnLaneControlLoaded;
        }

        //--------------------------------------------------
        // 描画
        //--------------------------------------------------
        /// <summary>
        /// ベースラインの描画 (default value over the current drawing height)
        /// </summary>
        protected void DrawBaseCanvas()
        {
            BaseLine.Default = DefaultValueBreakPoint;
            BaseLine.Minimum = MinValueBreakPoint;
            BaseLine.Maximum = MaxValueBreakPoint;
            BaseLine.ViewHeight = DrawHeight;

            Lane.Default = DefaultValueBreakPoint;
            Lane.Minimum = MinValueBreakPoint;
            Lane.Maximum = MaxValueBreakPoint;
            NomineeLane.Default = DefaultValueBreakPoint;
            NomineeLane.Minimum = MinValueBreakPoint;
            NomineeLane.Maximum = MaxValueBreakPoint;

            BaseLine.InvalidateVisual();
        }

        /// <summary>
        /// BreakPointの再描画: keeps the breakpoints, moves them to the current zoom and height and
        /// takes their selection from the model (the lanes redraw this way on selection changes).
        /// </summary>
        protected void RedrawBreakPointCanvas(TrackEditorViewModel vm)
        {
            _scaleTransform.ScaleY = 1.0;

            if (vm == null || Lane?.Bps == null)
            {
                return;
            }

            Lane.WidthPerTick = vm.WidthPerTick;
            NomineeLane.WidthPerTick = vm.WidthPerTick;
            foreach (var bp in Lane.Bps)
            {
                if (bp == null)
                {
                    continue;
                }
                bp.ViewHeight = DrawHeight;
                bp.IsSelected = bp.BreakPoint?.IsSelected ?? bp.IsSelected;
                Canvas.SetLeft(bp, bp.RelPosTick.Value * vm.WidthPerTick);
                Canvas.SetTop(bp, 0.0);
            }

            drawnActualHeight = DrawHeight;
            Lane.ViewHeight = drawnActualHeight;
            NomineeLane.ViewHeight = drawnActualHeight;
            Lane.InvalidateVisual();
            NomineeLane.InvalidateVisual();
        }

        //--------------------------------------------------
        // 検索・変換
        //--------------------------------------------------
        /// <summary>
        /// The breakpoint under the point (canvas grid coordinates), the first in tick order; null
        /// when none is hit.
        /// </summary>
        public LaneBreakPoint FindBreakPoint(Point pt)
        {
            if (DataContext is not TrackEditorViewModel vm || Lane?.Bps == null)
            {
                return null;
            }
            foreach (var bp in Lane.Bps)
            {
                if (bp?.IsHit(vm, pt, DrawHeight) ?? false)
                {
                    return bp;
                }
            }
            return null;
        }

        /// <summary>
        /// View座標をBreakPointの値へ変換する: X becomes the tick (not below 0), Y the model value,
        /// clipped to the lane range.
        /// </summary>
        public void ConvertViewPointToBreakPointValue(ref Point pt)
        {
            ConvertViewPointToShownValue(ref pt);
            if (InvertPanpotYHandler != null)
            {
                pt.Y = InvertPanpotYHandler((int)pt.Y, MinValueBreakPoint, MaxValueBreakPoint);
            }
        }

        /// <summary>
        /// X becomes the tick (not below 0), Y the value as shown on the lane (bottom is minimum),
        /// clipped to the lane range. Half a breakpoint is kept free at the top and the bottom.
        /// </summary>
        private void ConvertViewPointToShownValue(ref Point pt)
        {
            if (DataContext is not TrackEditorViewModel vm)
            {
                return;
            }

            pt.X = vm.CalcViewPositionToTick(pt.X, QuantizeStrategy.None).Value;
            if (pt.X < 0.0)
            {
                pt.X = 0.0;
            }

            int minValue = MinValueBreakPoint;
            int maxValue = MaxValueBreakPoint;
            double radius = Design.UI.BreakPoint.height / 2.0;
            double perHeight = (maxValue - minValue) / (DrawHeight - radius * 2.0);
            pt.Y = (int)Math.Round((DrawHeight - pt.Y - radius) * perHeight + minValue, MidpointRounding.AwayFromZero);
            pt.Y = Math.Max(minValue, Math.Min(maxValue, pt.Y));
        }

        //--------------------------------------------------
        // ノミニー
        //--------------------------------------------------
        /// <summary>
        /// BreakPointのノミニーをクリアする
        /// </summary>
        public void ClearNominees()
        {
            NomineeLane.Bps.Clear();
            NomineeLane.InvalidateVisual();
        }

        /// <summary>
        /// ドラッグ中(鉛筆)のノミニー更新: the points passed over since the last position are
        /// replaced by the current one.
        /// </summary>
        public void UpdateDragPencilNominee(Point ptInsert)
        {
            if (DataContext is not TrackEditorViewModel)
            {
                return;
            }

            ConvertViewPointToShownValue(ref ptInsert);

            if (PrevDragPoint.X != -1.0 && PrevDragPoint.Y != -1.0 && DragPoints.Count > 0)
            {
                for (int i = DragPoints.Count - 1; 0 <= i; --i)
                {
                    if (PrevDragPoint.X < ptInsert.X)
                    {
                        if (PrevDragPoint.X < DragPoints[i].X && DragPoints[i].X <= ptInsert.X)
                        {
                            DragPoints.RemoveAt(i);
                        }
                    }
                    else if (ptInsert.X < PrevDragPoint.X)
                    {
                        if (ptInsert.X <= DragPoints[i].X && DragPoints[i].X < PrevDragPoint.X)
                        {
                            DragPoints.RemoveAt(i);
                        }
                    }
                    else if (ptInsert.X == DragPoints[i].X)
                    {
                        DragPoints.RemoveAt(i);
                    }
                }
            }

            DragPoints.Add(ptInsert);
            DragPoints.Sort((a, b) => a.X.CompareTo(b.X));
            PrevDragPoint = ptInsert;

            ClearNominees();
            NomineeLaneBreakPoint prevBp = null;
            foreach (Point pt in DragPoints)
            {
                var bp = MakeDragNominee(pt);
                // 二つ目以降は、以前の値と異なる時に登録
                if (prevBp == null || prevBp.Value != bp.Value)
                {
                    NomineeLane.Bps.Add(bp);
                }
                prevBp = bp;
            }
            NomineeLane.InvalidateVisual();
        }

        /// <summary>
        /// ドラッグ中(直線)のノミニー更新
        /// </summary>
        public void UpdateDragLineNominee(Point startPoint, Point endPoint)
        {
            if (DataContext is not TrackEditorViewModel)
            {
                return;
            }

            ConvertViewPointToShownValue(ref startPoint);
            ConvertViewPointToShownValue(ref endPoint);

            DragPoints.Clear();
            DragPoints.Add(startPoint);
            if (startPoint.X != endPoint.X)
            {
                DragPoints.Add(endPoint);
                DragPoints.Sort((a, b) => a.X.CompareTo(b.X));
            }

            ClearNominees();
            foreach (Point pt in DragPoints)
            {
                NomineeLane.Bps.Add(MakeDragNominee(pt));
            }
            NomineeLane.InvalidateVisual();
        }

        /// <summary>
        /// BreakPointを移動する際のノミニー更新: the previews keep their original tick and value
        /// and get the offset of the drag (pt) from its start (ptStart); values are shown values
        /// and stay inside the lane range. The selection is kept from moving left of tick 0. The
        /// offsets are handed back for the drop.
        /// </summary>
        public void UpdateMoveNominee(Point pt, Point ptStart, LaneBreakPoint bp,
            ref VSMRelTick horizontalOffset, ref int verticalOffset)
        {
            if (DataContext is not TrackEditorViewModel vm || bp?.BreakPoint == null)
            {
                return;
            }

            VSMRelTick baseTick = bp.BreakPoint.RelPosTick;
            VSMRelTick destTick = (VSMRelTick)vm.CalcViewPositionToTick(pt.X, QuantizeStrategy.None).Value;
            if (destTick < 0L)
            {
                destTick = VSMRelTick.Zero;
            }

            int minValue = MinValueBreakPoint;
            int maxValue = MaxValueBreakPoint;
            int baseYIndex = maxValue - minValue - (int)((ptStart.Y / DrawHeight) * (maxValue - minValue)) - maxValue;
            int destYIndex = maxValue - minValue - (int)((pt.Y / DrawHeight) * (maxValue - minValue)) - maxValue;

            VSMRelTick offsetX = destTick - baseTick;
            int offsetH = destYIndex - baseYIndex;

            // 先頭の選択BreakPointのTickが負値になる場合は、オフセットを制限する
            var nominees = NomineeLane.Bps;
            if (nominees.Count > 0)
            {
                VSMRelTick headTick = nominees[0].OriginalRelPosTick;
                foreach (var nominee in nominees)
                {
                    if (nominee != null && nominee.OriginalRelPosTick < headTick)
                    {
                        headTick = nominee.OriginalRelPosTick;
                    }
                }
                if (headTick + offsetX < 0L)
                {
                    offsetX = -headTick;
                }
            }

            foreach (var nominee in nominees)
            {
                if (nominee == null)
                {
                    continue;
                }
                int shownValue = InvertPanpotYHandler != null
                    ? InvertPanpotYHandler(nominee.OriginalValue, minValue, maxValue)
                    : nominee.OriginalValue;
                nominee.RelPosTick = nominee.OriginalRelPosTick + offsetX;
                nominee.Value = Math.Max(minValue, Math.Min(maxValue, shownValue + offsetH));
            }

            horizontalOffset = offsetX;
            verticalOffset = offsetH;
            NomineeLane.InvalidateVisual();
        }

        private NomineeLaneBreakPoint MakeDragNominee(Point pt)
        {
            return new NomineeLaneBreakPoint
            {
                RelPosTick = (VSMRelTick)(long)pt.X,
                OriginalRelPosTick = (VSMRelTick)(long)pt.X,
                Value = (int)pt.Y,
                OriginalValue = (int)pt.Y,
                Minimum = MinValueBreakPoint,
                Maximum = MaxValueBreakPoint,
                ViewHeight = DrawHeight,
            };
        }
    }
}
