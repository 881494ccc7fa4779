/*
 * Runs a rubber-band selection of master volume breakpoints. Mouse moves redraw the rectangle from
 * the press point and drive horizontal drag scrolling. On release, the breakpoints inside the
 * rectangle are collected and their selection is changed. Losing capture drops the rectangle
 * without changing any selection.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.TrackEditor
{
    public class MasterTrackViewRectangleSelectBehavior : MasterTrackViewBehaviorBase
    {
        protected override void OnAttached()
        {
            base.OnAttached();

            this.AssociatedObject.MouseMove += this.OnMouseMove;
            this.AssociatedObject.MouseLeftButtonUp += this.OnMouseLeftButtonUp;
            this.AssociatedObject.LostMouseCapture += this.OnLostMouseCapture;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();

            this.AssociatedObject.MouseMove -= this.OnMouseMove;
            this.AssociatedObject.MouseLeftButtonUp -= this.OnMouseLeftButtonUp;
            this.AssociatedObject.LostMouseCapture -= this.OnLostMouseCapture;
        }

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (Mode != BehaviorMode.RectangleSelect) return;
            if (VM == null) return;

            // 矩形範囲選択
            Point ptViewCanvasNow = e.GetPosition(AssociatedObject.xCanvasGrid);
            // The rectangle is drawn against PtDownOnViewCanvasGrid, as is the release hit test.
            AssociatedObject.UpdateRectangleSelection(ptViewCanvasNow, PtDownOnViewCanvasGrid);

            // Scrolling uses the position relative to the whole view, unlike the rectangle, which
            // uses the canvas grid.
            ptViewCanvasNow = e.GetPosition(AssociatedObject);
            VM.HorizontalDragScroll = ptViewCanvasNow.X;
        }

        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (Mode != BehaviorMode.RectangleSelect) return;
            if (VM == null) return;

            // 矩形を作る
            Point ptViewCanvasNow = e.GetPosition(AssociatedObject.xCanvasGrid);
            // A Rect built from two points covers both in any order, so dragging up or left works
            // the same as dragging down or right.
            Rect rect = new Rect(PtDownOnViewCanvasGrid, ptViewCanvasNow);

            List<MasterVolumeBreakPoint> list = AssociatedObject.FindBreakPoints(rect);
            // Ctrl flips each hit point, so points already selected inside the rectangle become
            // unselected.
            if (IsPressedCtrlKey)
            {
                foreach (MasterVolumeBreakPoint bp in list)
                {
                    if (bp.MasterVolume is not null)
                    {
                        // 交互に選択状態にする
                        bp.MasterVolume.IsSelected = !bp.MasterVolume.IsSelected;
                    }
                }
            }
            else
            {
                // Without Ctrl, hit points are only added to the selection; points outside the
                // rectangle keep their state.
                foreach (MasterVolumeBreakPoint bp in list)
                {
                    if (bp.MasterVolume is not null)
                    {
                        bp.MasterVolume.IsSelected = true;
                    }
                }
            }

            // The view is updated once after all changes rather than once per point.
            VM.DoUpdateView(this, UpdateViewTypeFlag.MasterVolumeSelectionChanged);
            AssociatedObject.EndRectangleSelection();

            AssociatedObject.Cursor = null;
            Mode = BehaviorMode.Idle;
            AssociatedObject.ReleaseMouseCapture();
        }

        private void OnLostMouseCapture(object sender, MouseEventArgs e)
        {
            if (Mode != BehaviorMode.RectangleSelect) return;

            // Capture loss removes the rectangle but applies no selection.
            AssociatedObject.EndRectangleSelection();

            AssociatedObject.Cursor = null;
            Mode = BehaviorMode.Idle;
        }
    }
}
