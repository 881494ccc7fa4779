/*
 * Draws panpot points freehand with the pencil along a panpot lane. While the mode is
 * PanpotInsert, mouse moves update the lane's pencil nominee, the cursor guide and the drag-scroll
 * position. On button release, inside one transaction, the existing panpots between the first and
 * last drag points are removed and the drag points are inserted in their place, with view Y mapped
 * to a stored value. Release and loss of capture both clear the lane's nominees and drag points
 * and return the behavior to Idle.
 */
using System;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows;
using Ralleria.VOCALOID.TrackEditor;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.TrackEditor
{
    // パンポットの挿入
    public class TrackViewPanpotInsertBehavior : TrackViewBehaviorBase
    {
        /// <summary>
        /// The point relative to the lane's canvas grid drives the nominee and the guide. The point
        /// relative to the attached control feeds both drag-scroll values.
        /// </summary>
        private void OnMouseMove(Object sender, MouseEventArgs e)
        {
            if (Mode != BehaviorMode.PanpotInsert)
            {
                return;
            }

            var vm = VM;
            if (vm == null)
            {
                return;
            }
            if (!(TargetTrackControl is PanpotLaneControl targetTrack))
            {
                return;
            }

            Point currentPos = e.GetPosition(targetTrack.CanvasGrid);
            targetTrack.UpdateDragPencilNominee(currentPos);

            Point mousePos = e.GetPosition(AssociatedObject);
            AssociatedObject.UpdateMouseCursorGuide(targetTrack, mousePos, currentPos);

            vm.HorizontalDragScroll = mousePos.X;
            vm.VerticalDragScroll = mousePos.Y;
        }

        private void OnMouseLeftButtonUp(Object sender, MouseButtonEventArgs e)
        {
            if (Mode != BehaviorMode.PanpotInsert)
            {
                return;
            }

            // Maps view Y to a stored panpot value by inverting it across the range: Y equal to
            // MinValue gives MaxValue, and Y = MinValue + 10 gives MaxValue - 10. The fractional
            // part of Y is dropped first.
            int getVSMValue(double Y)
            {
                return WIVSMPanpot.MaxValue - ((int)Y - WIVSMPanpot.MinValue);
            }

            TrackEditorViewModel vm = VM;
            if (vm == null)
            {
                return;
            }

            WIVSMSequence vsmSeq = vm.VSMSequence;
            if (vsmSeq == null)
            {
                return;
            }

            Sequence domainSeq = vm.Sequence;
            if (domainSeq == null)
            {
                return;
            }

            PanpotLaneControl? lane = TargetTrackControl as PanpotLaneControl;

            // finish is only reached once lane is known to be non-null. Mode goes to Idle before
            // the capture is released, so the LostMouseCapture handler that this release raises
            // sees Idle and returns at once.
            void finish()
            {
                lane!.ClearNominees();
                lane.DragPoints.Clear();
                Mode = BehaviorMode.Idle;
                AssociatedObject.ReleaseMouseCapture();
            }
            // Reports the message and then runs finish. Callers return right after, and that
            // return also disposes the transaction.
            void error(String message)
            {
                MessageBoxDeliverer.GeneralError(message);
                finish();
            }

            WIVSMTrack? track = lane?.Track;

            if ((track == null) || (lane == null))
            {
                lane?.ClearNominees();
                lane?.DragPoints?.Clear();
                Mode = BehaviorMode.Idle;
                AssociatedObject.Cursor = null;
                AssociatedObject.ReleaseMouseCapture();
                return;
            }

            using (Transaction transaction = new Transaction(vsmSeq))
            {
                domainSeq.SelectAllTrackEditorEvents(false);
                vm.DoUpdateView(this, UpdateViewTypeFlag.AllParameterSelectionChanged, null!, null!);

                // Drag point X values are used directly as relative ticks, and DragPoints must
                // hold at least one point here. The removal range is inclusive. A drag that ends
                // left of where it began gives Left > Right, so nothing is removed.
                int Left = (int)(lane.DragPoints[0].X);
                int Right = (int)(lane.DragPoints[lane.DragPoints.Count - 1].X);
                // Walks from the last index down, so a removal never shifts the indices still to
                // be visited.
                for (var i = track.NumPanpots; 0 < i; --i)
                {
                    var interval = track.GetPanpot(i - 1);
                    if (interval != null)
                    {
                        if ((Left <= interval.RelPosTick) && (interval.RelPosTick <= Right))
                        {
                            transaction.Result = track.RemovePanpot(interval);
                            if (!transaction.Result)
                            {
                                error(Ralleria.VOCALOID.Properties.Resources.MsgBox_Delete_Panpot_Error);
                                return;
                            }
                        }
                    }
                }

                bool first = true;
                Point prev = new Point();

                // Points with negative X are skipped and never become prev. The first kept point
                // is always inserted, and each later one only when its Y differs from the previous
                // kept point. For Y values 10, 10, 12, only the first and third points are
                // inserted.
                foreach (Point pt in lane.DragPoints)
                {
                    if (pt.X < 0)
                    {
                        continue;
                    }

                    if (first)
                    {
                        WIVSMPanpot? p = track.InsertPanpot(new VSMRelTick((int)pt.X), getVSMValue(pt.Y));
                        if (p == null)
                        {
                            error(Ralleria.VOCALOID.Properties.Resources.MsgBox_Add_Panpot_Error);
                            transaction.Result = false;
                            return;
                        }
                        first = false;
                    }
                    // リストに値を変更せず同じポイントのものがあったら追加しない
                    else if (prev.Y != pt.Y)
                    {
                        WIVSMPanpot? p = track.InsertPanpot(new VSMRelTick((int)pt.X), getVSMValue(pt.Y));
                        if (p == null)
                        {
                            error(Ralleria.VOCALOID.Properties.Resources.MsgBox_Add_Panpot_Error);
                            transaction.Result = false;
                            return;
                        }
                    }
                    prev = pt;
                }
            }

            finish();
        }

        /// <summary>
        /// Cleans up when capture is lost mid-drag. Unlike finish, it also resets the cursor and
        /// does not release capture itself.
        /// </summary>
        private void OnLostMouseCapture(Object sender, MouseEventArgs e)
        {
            if (Mode != BehaviorMode.PanpotInsert)
            {
                return;
            }

            PanpotLaneControl? lane = TargetTrackControl as PanpotLaneControl;
            if (lane != null)
            {
                lane.ClearNominees();
                lane.DragPoints?.Clear();
            }
            Mode = BehaviorMode.Idle;
            AssociatedObject.Cursor = null;
        }

        /// <summary>
        /// The three handlers added here are removed in matching pairs in OnDetaching.
        /// </summary>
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
    }
}
