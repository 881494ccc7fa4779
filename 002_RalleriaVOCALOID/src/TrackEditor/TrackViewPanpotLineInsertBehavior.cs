/*
 * Draws a straight panpot line on a panpot lane. While in PanpotLineInsert mode, mouse moves
 * stretch a line nominee from the press point to the cursor. On release, within one transaction,
 * the curve just outside each end of the line is pinned with an anchor point, the original points
 * inside the line's tick range are removed, and two new points are inserted at the line ends with
 * values taken from the line's Y. Release and loss of capture both clear the lane's nominees and
 * drag points and return to Idle.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows;
using Ralleria.VOCALOID.TrackEditor;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.TrackEditor
{
    // パンポットの挿入
    public class TrackViewPanpotLineInsertBehavior : TrackViewBehaviorBase
    {
        private void OnMouseMove(Object sender, MouseEventArgs e)
        {
            if (Mode != BehaviorMode.PanpotLineInsert)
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
            // The line always starts at the press point recorded by the base class, so only its
            // far end follows the mouse.
            targetTrack.UpdateDragLineNominee(TrackViewBehaviorBase.PtDownTrackControlCanvasGrid, currentPos);
            AssociatedObject.Cursor = VocCursors.LinePencil;

            Point mousePos = e.GetPosition(AssociatedObject);
            AssociatedObject.UpdateMouseCursorGuide(targetTrack, mousePos, currentPos);

            vm.HorizontalDragScroll = mousePos.X;
            vm.VerticalDragScroll = mousePos.Y;
        }

        private void OnMouseLeftButtonUp(Object sender, MouseButtonEventArgs e)
        {
            if (Mode != BehaviorMode.PanpotLineInsert)
            {
                return;
            }

            // Uses the same inverting map from view Y to stored value as the pencil tool: a value
            // of MinValue + 10 gives MaxValue - 10.
            int getVSMValue(int value)
            {
                return WIVSMPanpot.MaxValue - (value - WIVSMPanpot.MinValue);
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

            void finish()
            {
                lane!.ClearNominees();
                lane.DragPoints.Clear();
                Mode = BehaviorMode.Idle;
                AssociatedObject.ReleaseMouseCapture();
            }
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

                // The first and last drag points give the line ends, where X is a tick and Y is a
                // view coordinate. Each end tick is also turned back into a view X, because the
                // interpolation below works in view X.
                Point first = lane.DragPoints[0];
                Point last = lane.DragPoints[lane.DragPoints.Count - 1];
                int Left = (int)first.X;
                int Right = (int)last.X;
                double Left_ViewX = vm.CalcTickToViewPosition((VSMAbsTick)(long)Left);
                double Right_ViewX = vm.CalcTickToViewPosition((VSMAbsTick)(long)Right);

                // panpots and panpotTicks are parallel lists of the points as they stood before
                // any change. The indices used below therefore keep referring to the original
                // points even after the anchors are inserted.
                var panpots = track.Panpots
                    .Where(pan => pan != null)
                    .ToList();

                if (panpots.Count > 0)
                {
                    var panpotTicks = panpots
                        .Select(pan => pan.RelPosTick.Value)
                        .ToList();

                    {
                        // The code treats leftIndex as the first point at or after Left (-1 when
                        // there is none) and rightIndex as the last point at or before Right. The
                        // points from leftIndex through rightIndex are the ones the line replaces.
                        int leftIndex = panpotTicks.LowerBound(Left);
                        int rightIndex = panpotTicks.ReversedLowerBound(Right);

                        int? pendingValue = null;

                        // Anchors sit one view unit outside each end and are converted to ticks
                        // without quantizing, so the curve beyond the line keeps its shape once
                        // the inner points are removed.
                        double prevX = Left_ViewX - 1.0;
                        double nextX = Right_ViewX + 1.0;

                        VSMAbsTick prevTick = vm.CalcViewPositionToTick(prevX, QuantizeStrategy.None);
                        // With no point at or after Left, the curve past the last point is flat,
                        // so the anchor copies the last value if that point lies before prevTick.
                        // When leftIndex is 0 there is no point before the line and no left anchor
                        // is added.
                        if (leftIndex == -1)
                        {
                            if (panpotTicks.Last() < prevTick.Value)
                            {
                                pendingValue = panpots.Last().Value;
                            }
                        }
                        else if (leftIndex != 0)
                        {
                            // The anchor takes the curve's value at Left_ViewX by linear
                            // interpolation in view X between its two neighbours, truncated to
                            // int. For x1 = 100, x2 = 200, v1 = 10, v2 = 30 and Left_ViewX = 150,
                            // this gives 10 + 20 × 50 / 100 = 20. It is added only when the
                            // earlier neighbour lies before prevTick.
                            if (panpotTicks[leftIndex - 1] < prevTick.Value)
                            {
                                double x1 = vm.CalcTickToViewPosition((VSMAbsTick)panpotTicks[leftIndex - 1]);
                                double x2 = vm.CalcTickToViewPosition((VSMAbsTick)panpotTicks[leftIndex - 0]);
                                double v1 = panpots[leftIndex - 1].Value;
                                double v2 = panpots[leftIndex - 0].Value;
                                pendingValue = (int)(v1 + (v2 - v1) * (Left_ViewX - x1) / (x2 - x1));
                            }
                        }

                        if (pendingValue != null)
                        {
                            // Stored values are inserted as they are, without the mapping used
                            // for view Y.
                            var p = track.InsertPanpot((VSMRelTick)prevTick.Value, (int)pendingValue);
                            if (p == null)
                            {
                                error(Ralleria.VOCALOID.Properties.Resources.MsgBox_Add_Panpot_Error);
                                transaction.Result = false;
                                return;
                            }
                        }

                        pendingValue = null;

                        // The right side mirrors the left. When the last point at or before Right
                        // is the final point, the anchor copies that point's value. Otherwise it
                        // interpolates between rightIndex and rightIndex + 1 at Right_ViewX, and
                        // it is added only if nextTick comes before the later neighbour.
                        VSMAbsTick nextTick = vm.CalcViewPositionToTick(nextX, QuantizeStrategy.None);
                        if (rightIndex == panpots.Count - 1)
                        {
                            if (nextTick < panpotTicks.Last())
                            {
                                pendingValue = panpots.Last().Value;
                            }
                        }
                        // When rightIndex is -1, no point lies at or before the line end, so no
                        // anchor is added, as on the left side when leftIndex is 0.
                        else if (rightIndex != -1 && nextTick < panpotTicks[rightIndex + 1])
                        {
                            double x1 = vm.CalcTickToViewPosition((VSMAbsTick)panpotTicks[rightIndex + 0]);
                            double x2 = vm.CalcTickToViewPosition((VSMAbsTick)panpotTicks[rightIndex + 1]);
                            double v1 = panpots[rightIndex + 0].Value;
                            double v2 = panpots[rightIndex + 1].Value;
                            pendingValue = (int)(v1 + (v2 - v1) * (Right_ViewX - x1) / (x2 - x1));
                        }

                        if (pendingValue != null)
                        {
                            var p = track.InsertPanpot((VSMRelTick)nextTick.Value, (int)pendingValue);
                            if (p == null)
                            {
                                error(Ralleria.VOCALOID.Properties.Resources.MsgBox_Add_Panpot_Error);
                                transaction.Result = false;
                                return;
                            }
                        }

                        // Removes the original points inside the line's range. When rightIndex is
                        // below leftIndex, the loop does not run.
                        if (leftIndex != -1)
                        {
                            for (int i = leftIndex; i <= rightIndex; ++i)
                            {
                                transaction.Result = track.RemovePanpot(panpots[i]);
                                if (!transaction.Result)
                                {
                                    error(Ralleria.VOCALOID.Properties.Resources.MsgBox_Delete_Panpot_Error);
                                    return;
                                }
                            }
                        }
                    }
                }

                // Inserts exactly two points, one at each end of the line. Each takes a view Y
                // interpolated along the line, mapped to a stored value, and the formula yields
                // first.Y at Left_ViewX and last.Y at Right_ViewX. When both ends share one view
                // X, first.Y is used, so the division by zero is never reached.
                foreach (var x in new[] { Left_ViewX, Right_ViewX })
                {
                    VSMAbsTick currentTick = vm.CalcViewPositionToTick(x, QuantizeStrategy.None);
                    int currentValue = (Left_ViewX == Right_ViewX)
                        ? (int)(first.Y)
                        : (int)(first.Y + (last.Y - first.Y) * (x - Left_ViewX) / (Right_ViewX - Left_ViewX));
                    var p = track.InsertPanpot((VSMRelTick)currentTick.Value, getVSMValue(currentValue));
                    if (p == null)
                    {
                        error(Ralleria.VOCALOID.Properties.Resources.MsgBox_Add_Panpot_Error);
                        transaction.Result = false;
                        return;
                    }
                }
            }

            finish();
        }

        /// <summary>
        /// Cleans up on lost capture and also resets the cursor that OnMouseMove set to the line
        /// pencil.
        /// </summary>
        private void OnLostMouseCapture(Object sender, MouseEventArgs e)
        {
            if (Mode != BehaviorMode.PanpotLineInsert)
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
