/*
 * Turns a mouse drag across a volume lane into a straight run of track volume points. While the
 * shared Mode is the line-insert mode, pointer moves update the lane's preview line, the pointer
 * guide and the view model's drag-scroll position. Releasing the left button commits the line
 * inside one transaction over the VSM sequence. The commit inserts anchor points at both edges of
 * the dragged range so the existing curve outside it keeps its shape, removes the points inside,
 * then inserts the line's two ends. Finishing, failing or losing capture clears the lane's
 * previews and drag points and returns Mode to idle.
 */
using Microsoft.Xaml.Behaviors;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.TextFormatting;
using Ralleria.VOCALOID;
using Ralleria.VOCALOID.VSM;
using Ralleria.VOCALOID.Properties;

namespace Ralleria.VOCALOID.TrackEditor;

public class TrackViewTrackVolumeLineInsertBehavior : TrackViewBehaviorBase
{
    /// <summary>
    /// Subscribes to three pointer events; OnDetaching removes the same three, so a detached
    /// behavior no longer reacts.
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

    private void OnMouseMove(object sender, MouseEventArgs args)
    {
        // Each handler ignores events unless Mode is the line-insert mode.
        if (Mode != BehaviorMode.TrackVolumeLineInsert) return;
        if (VM is not { } vm || TargetTrackControl is not VolumeLaneControl lane) return;

        var pos = args.GetPosition(lane.CanvasGrid);
        // The preview line runs from PtDownTrackControlCanvasGrid to the current pointer, both in
        // the lane's canvas-grid coordinates.
        lane.UpdateDragLineNominee(PtDownTrackControlCanvasGrid, pos);

        AssociatedObject.Cursor = VocCursors.LinePencil;

        var posOnMain = args.GetPosition(AssociatedObject);
        AssociatedObject.UpdateMouseCursorGuide(lane, posOnMain, pos);

        // Passes the pointer position on the main control to the view model's drag-scroll
        // properties.
        vm.HorizontalDragScroll = posOnMain.X;
        vm.VerticalDragScroll = posOnMain.Y;
    }

    private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs args)
    {
        if (Mode != BehaviorMode.TrackVolumeLineInsert) return;
        if (VM is not { } vm || vm.VSMSequence is not { } sequence || vm.Sequence is not { } seq1)
            return;

        var lane = TargetTrackControl as VolumeLaneControl;
        // error shows the message and then calls finish, and the normal path calls finish after
        // the transaction block, so every exit after the lane check leaves Mode idle and capture
        // released.
        void finish()
        {
            lane.ClearNominees();
            lane.DragPoints.Clear();
            Mode = BehaviorMode.Idle;
            AssociatedObject.ReleaseMouseCapture();
        }
        void error(string message)
        {
            MessageBoxDeliverer.GeneralError(message);
            finish();
        }

        // Without a lane or a track nothing is written; this inline cleanup tolerates a null lane,
        // which finish would not.
        if (lane?.Track is not { } track1 || lane is null)
        {
            lane?.ClearNominees();
            lane?.DragPoints?.Clear();
            Mode = BehaviorMode.Idle;
            AssociatedObject.ReleaseMouseCapture();
            return;
        }

        using (var t = new Transaction(sequence))
        {
            seq1.SelectAllTrackEditorEvents(false);
            vm.DoUpdateView(this, UpdateViewTypeFlag.AllParameterSelectionChanged);

            // The first and last drag points are the line's ends: X is read as a tick and Y as the
            // volume value.
            var minRel = lane.DragPoints[0];
            var maxRel = lane.DragPoints[^1];

            var absTick1 = (int)minRel.X;
            var absTick2 = (int)maxRel.X;
            var viewPos1 = vm.CalcTickToViewPosition((VSM.VSMAbsTick)(long)absTick1);
            var viewPos2 = vm.CalcTickToViewPosition((VSM.VSMAbsTick)(long)absTick2);
            // Null entries are dropped, and ToList makes a copy, so its indices still refer to the
            // original points when the removal loop runs after the anchors are inserted.
            List<VSM.WIVSMTrackVolume> listVolume = track1.Volumes.Where(volume => volume != null).ToList();

            if (listVolume.Any())
            {
                List<long> allRelPosTicks = listVolume.Select(volume => volume.RelPosTick.Value).ToList();
                // ind1 through ind2 are the existing points removed at the end; ind1 of -1 skips
                // that removal.
                var ind1 = allRelPosTicks.LowerBound(absTick1);
                var ind2 = allRelPosTicks.ReversedLowerBound(absTick2);

                int? newVolTick1 = null;

                var leftEdgeCoreTick = viewPos1 - 1;
                var leftEdgeCoreViewPos = vm.CalcViewPositionToTick(leftEdgeCoreTick, QuantizeStrategy.None);
                // Left anchor: when ind1 is -1, the last point's value is carried if that point
                // lies before the edge; otherwise the old curve's value at viewPos1 is
                // interpolated between neighbours ind1-1 and ind1.
                if (ind1 == -1)
                {
                    if (allRelPosTicks.Last() < leftEdgeCoreViewPos)
                        newVolTick1 = listVolume[^1].Value;
                }
                else if (ind1 != 0 && allRelPosTicks[ind1 - 1] < leftEdgeCoreViewPos)
                {
                    // ind1‐1番目のランドマーク < leftEdgeCoreViewPos < ind1番目のランドマーク
                    // （必ずind1 ≧ 1）
                    var prevX = TrackViewBehaviorBase.VM.CalcTickToViewPosition(
                        (VSM.VSMAbsTick)allRelPosTicks[ind1 - 1]);
                    var nextX = TrackViewBehaviorBase.VM.CalcTickToViewPosition(
                        (VSM.VSMAbsTick)allRelPosTicks[ind1]);

                    var prevY = listVolume[ind1 - 1].Value;
                    var nextY = listVolume[ind1].Value;
                    // Linear interpolation, e.g. prevX 100, nextX 300, prevY 40, nextY 80,
                    // viewPos1 150 gives 40 + 40*50/200 = 50.
                    newVolTick1 = (int)(prevY +
                        ((nextY - prevY) * (viewPos1 - prevX) / (nextX - prevX)));
                }

                if (newVolTick1 != null &&
                    track1.InsertVolume(
                        (VSM.VSMRelTick)leftEdgeCoreViewPos.Value,
                        (int)newVolTick1) is null)
                {
                    error(Resources.MsgBox_Add_TrackVolume_Error);
                    // A failed insert sets the transaction result to false; error has already run
                    // finish.
                    t.Result = false;
                    return;
                }

                int? newVolTick2 = null;

                var rightEdgeCoreViewPos = viewPos2 + 1;
                var rightEdgeCoreTick = vm.CalcViewPositionToTick(
                    rightEdgeCoreViewPos, QuantizeStrategy.None);
                // Right anchor mirrors the left: at the last index the last value is carried when
                // rightEdgeCoreTick precedes the last point, otherwise the value at viewPos2 is
                // interpolated between points ind2 and ind2+1.
                if (ind2 == listVolume.Count - 1)
                {
                    if (rightEdgeCoreTick < allRelPosTicks.Last()) // 右端Curveが楽曲末尾でない
                        newVolTick2 = listVolume[^1].Value;
                }
                else
                {
                    if (ind2 != -1 && rightEdgeCoreTick < allRelPosTicks[ind2 + 1])
                    {
                        // ind2番目のランドマーク < rightEdgeCoreViewPos < ind2+1番目のランドマーク
                        // （必ずind2 ≦ Count－2）
                        var prevX = vm.CalcTickToViewPosition(
                            (VSM.VSMAbsTick)allRelPosTicks[ind2]);
                        var nextX = vm.CalcTickToViewPosition(
                            (VSM.VSMAbsTick)allRelPosTicks[ind2 + 1]);

                        var prevY = listVolume[ind2].Value;
                        var nextY = listVolume[ind2 + 1].Value;
                        newVolTick2 = (int)(prevY +
                            ((nextY - prevY) * (viewPos2 - prevX) / (nextX - prevX)));
                    }
                }

                if (newVolTick2 != null &&
                    track1.InsertVolume(
                        (VSM.VSMRelTick)rightEdgeCoreTick.Value, (int)newVolTick2) is null)
                {
                    error(Resources.MsgBox_Add_TrackVolume_Error);
                    t.Result = false;
                    return;
                }

                if (ind1 != -1)
                    for (var i = ind1; i <= ind2; i++)
                    {
                        // Removal stops at the first failure; t.Result then holds false.
                        t.Result = track1.RemoveVolume(listVolume[i]);
                        if (!t.Result)
                        {
                            error(Resources.MsgBox_Delete_TrackVolume_Error);
                            return;
                        }
                    }
            }

            foreach (var curveValueX in new[] { viewPos1, viewPos2 })
            {
                var absTick = vm.CalcViewPositionToTick(curveValueX, QuantizeStrategy.None);
                // The endpoints take the drag's Y values, e.g. minRel.Y 20 and maxRel.Y 60 give 20
                // at viewPos1 and 60 at viewPos2; when both ends share a position, both get
                // minRel.Y and the division by zero is avoided.
                var value = (viewPos1 == viewPos2)
                    ? (int)minRel.Y
                    : (int)(minRel.Y + ((maxRel.Y - minRel.Y) * (curveValueX - viewPos1) /
                        (viewPos2 - viewPos1)));
                if (track1.InsertVolume((VSM.VSMRelTick)absTick.Value, value) is null)
                {
                    error(Resources.MsgBox_Add_TrackVolume_Error);
                    t.Result = false;
                    return;
                }
            }
        }

        // Reached only when no error path returned early.
        finish();
    }

    private void OnLostMouseCapture(object sender, MouseEventArgs args)
    {
        if (Mode != BehaviorMode.TrackVolumeLineInsert) return;

        if (TargetTrackControl is VolumeLaneControl lane)
        {
            lane.ClearNominees();
            lane.DragPoints?.Clear();
        }
        Mode = BehaviorMode.Idle;
        // Clears the pencil cursor set during moves.
        AssociatedObject.Cursor = null;
    }
}
