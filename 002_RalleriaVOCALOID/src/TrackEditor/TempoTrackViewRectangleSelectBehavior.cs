/*
 * Drives a rubber-band selection of tempo points while the mode is RectangleSelect. Each move
 * redraws the band from the press point in canvas grid coordinates and passes the pointer's x to
 * drag scrolling. On button-up, the points inside the band are selected: with IsPressedCtrlKey
 * each hit point toggles, otherwise each one is added. Points already selected outside the band
 * stay selected either way. Lost capture ends the band without changing the selection.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.TrackEditor
{
    public class TempoTrackViewRectangleSelectBehavior : TempoTrackViewBehaviorBase
    {
        #region　Attach / Detach
        protected override void OnAttached()
        {
            base.OnAttached();

            AssociatedObject.MouseMove += OnMouseMove;
            AssociatedObject.MouseLeftButtonUp += OnMouseLeftButtonUp;
            AssociatedObject.LostMouseCapture += OnLostMouseCapture;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();

            AssociatedObject.MouseMove -= OnMouseMove;
            AssociatedObject.MouseLeftButtonUp -= OnMouseLeftButtonUp;
            AssociatedObject.LostMouseCapture -= OnLostMouseCapture;
        }
        #endregion

        #region イベントハンドラ
        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (Mode != BehaviorMode.RectangleSelect)
                return;

            if (vm == null)
                return;

            Point ptDownOn = e.GetPosition(AssociatedObject.xCanvasGrid);
            // The band's anchor is PtDownOnViewCanvasGrid, the press point saved when the gesture
            // began.
            AssociatedObject.UpdateRectangleSelection(ptDownOn, PtDownOnViewCanvasGrid);

            ptDownOn = e.GetPosition(AssociatedObject);     // ここから先キャンバスグリッドを使わないので再利用
            // Drag scrolling works in view coordinates, so the position is taken again relative to
            // the view.
            vm.HorizontalDragScroll = ptDownOn.X;
        }

        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (Mode != BehaviorMode.RectangleSelect)
                return;

            if (vm == null)
                return;

            Point ptUp = e.GetPosition(AssociatedObject.xCanvasGrid);
            // Building a Rect from two corners normalizes them, so a drag up or to the left covers
            // the same area as one down or to the right.
            Rect rCells = new Rect(PtDownOnViewCanvasGrid, ptUp);

            List<TempoBreakPoint> tempoBreakPoints = AssociatedObject.FindTempoBreakPoints(rCells);

            // Ctrl toggles, so a point that was selected and falls inside the band becomes
            // unselected. Without Ctrl, points are only ever added.
            if (IsPressedCtrlKey)
            {
                foreach (TempoBreakPoint tempoBreakPoint in tempoBreakPoints)
                {
                    if (tempoBreakPoint.Tempo != null)
                        tempoBreakPoint.Tempo.IsSelected = !tempoBreakPoint.Tempo.IsSelected;
                }
            }
            else
            {
                foreach (TempoBreakPoint tempoBreakPoint in tempoBreakPoints)
                {
                    if (tempoBreakPoint.Tempo != null)
                        tempoBreakPoint.Tempo.IsSelected = true;
                }
            }

            // One view update follows all the selection changes, rather than one per point.
            vm.DoUpdateView(this, UpdateViewTypeFlag.TempoSelectionChanged, null, null);

            AssociatedObject.EndRectangleSelection();

            AssociatedObject.Cursor = null;
            // Idle is set before capture is released, so the LostMouseCapture raised by the
            // release sees another mode and does not end the band a second time.
            Mode = BehaviorMode.Idle;
            AssociatedObject.ReleaseMouseCapture();
        }

        private void OnLostMouseCapture(object sender, MouseEventArgs e)
        {
            if (Mode != BehaviorMode.RectangleSelect)
                return;

            AssociatedObject.EndRectangleSelection();

            AssociatedObject.Cursor = null;
            Mode = BehaviorMode.Idle;
        }
        #endregion
    }
}
