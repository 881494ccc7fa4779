/*
 * Commits a pencil-drawn track volume curve while Mode is TrackVolumeInsert. Moves over a
 * VolumeLaneControl redraw the lane's drag nominee and cursor guide and feed auto-scroll. The
 * release replaces the volume points inside the dragged tick range with the lane's DragPoints,
 * using X as tick and Y as value, in one Transaction on the VSM sequence. Losing capture throws
 * the drawing away. Every ending path clears the lane's nominees and DragPoints and sets Idle.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Ralleria.VOCALOID.Properties;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.TrackEditor
{
    public class TrackViewTrackVolumeInsertBehavior : TrackViewBehaviorBase
    {
        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.MouseMove += new MouseEventHandler(OnMouseMove);
            AssociatedObject.MouseLeftButtonUp += new MouseButtonEventHandler(OnMouseLeftButtonUp);
            AssociatedObject.LostMouseCapture += new MouseEventHandler(OnLostMouseCapture);
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.MouseMove -= new MouseEventHandler(OnMouseMove);
            AssociatedObject.MouseLeftButtonUp -= new MouseButtonEventHandler(OnMouseLeftButtonUp);
            AssociatedObject.LostMouseCapture -= new MouseEventHandler(OnLostMouseCapture);
        }

        private void OnMouseMove(object sender, MouseEventArgs args)
        {
            // トラックボリューム挿入中
            if (Mode != BehaviorMode.TrackVolumeInsert)
            {
                return;
            }

            // 各種参照チェック
            TrackEditorViewModel? tvm = VM;
            if (tvm == null || TargetTrackControl is not VolumeLaneControl lane)
            {
                return;
            }

            // The nominee is drawn in the lane's CanvasGrid coordinates. The guide gets both those
            // coordinates and the view coordinates.
            Point ptCur = args.GetPosition(lane.CanvasGrid);
            lane.UpdateDragPencilNominee(ptCur);

            // ガイドの更新
            Point ptCursorPos = args.GetPosition(AssociatedObject);
            AssociatedObject.UpdateMouseCursorGuide(lane, ptCursorPos, ptCur);

            // 自動スクロールの為の値を差し出しておく
            tvm.HorizontalDragScroll = ptCursorPos.X;
            tvm.VerticalDragScroll = ptCursorPos.Y;
        }

        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs args)
        {
            // トラックボリューム挿入中
            if (Mode != BehaviorMode.TrackVolumeInsert)
            {
                return;
            }

            // 各種参照チェック
            if (VM?.VSMSequence is not VSM.WIVSMSequence vsmSeq ||
                VM.Sequence is not Sequence sequence)
            {
                return;
            }

            VolumeLaneControl? lane = TargetTrackControl as VolumeLaneControl;

            // Shared cleanup for success and error: drop drawing state, go Idle and release
            // capture.
            void finish()
            {
                lane?.ClearNominees();
                lane?.DragPoints?.Clear();

                Mode = BehaviorMode.Idle;
                AssociatedObject.ReleaseMouseCapture();
            }

            // error shows a general error box and then runs the same cleanup.
            void error(string message)
            {
                MessageBoxDeliverer.GeneralError(message);

                finish();
            }

            VSM.WIVSMTrack? track = lane?.Track;
            // Without a lane or its track there is nothing to edit, so only the cleanup runs.
            if (lane == null || track == null)
            {
                lane?.ClearNominees();
                lane?.DragPoints?.Clear();

                Mode = BehaviorMode.Idle;
                AssociatedObject.ReleaseMouseCapture();
                return;
            }

            // All removals and insertions go through one Transaction on vsmSeq. A failing step
            // sets trm.Result to false before leaving.
            using (Transaction trm = new(vsmSeq))
            {
                // Every track editor selection is cleared before editing.
                sequence.SelectAllTrackEditorEvents(false);
                VM.DoUpdateView(this, UpdateViewTypeFlag.AllParameterSelectionChanged);

                // The range runs from the first to the last drag point's X, cut to int. For
                // example, X from 120.7 to 480.2 gives 120..480, and existing points at ticks 120
                // through 480 inclusive go.
                int min = (int)lane.DragPoints[0].X;
                int max = (int)lane.DragPoints[^1].X;

                // 挿入
                for (ulong i = track.NumVolumes; i > 0; --i)
                {
                    // Walking from the last index down means a removal never shifts an index not
                    // yet visited. Testing i > 0 and reading i - 1 keeps the ulong from wrapping
                    // below zero.
                    WIVSMTrackVolume? volume = track.GetVolume(i - 1);
                    if (volume != null && min <= volume.RelPosTick && volume.RelPosTick <= max)
                    {
                        trm.Result = track.RemoveVolume(volume);
                        if (!trm.Result)
                        {
                            error(Resources.MsgBox_Delete_TrackVolume_Error);
                            return;
                        }
                    }
                }

                // Points with X below 0 are skipped and do not become prevDragPoint. The first
                // kept point is always inserted; later ones only when their Y differs from the
                // last kept point. For example, Y values 64, 64, 70 insert at the first and third
                // points.
                bool first = true;
                Point prevDragPoint = default;
                foreach (Point dragPoint in lane.DragPoints)
                {
                    if (dragPoint.X < 0)
                    {
                        continue;
                    }

                    if (first)
                    {
                        if (track.InsertVolume(new VSMRelTick((int)dragPoint.X), (int)dragPoint.Y) == null)
                        {
                            error(Resources.MsgBox_Add_TrackVolume_Error);
                            trm.Result = false;
                            return;
                        }

                        first = false;
                    }
                    else if (prevDragPoint.Y != dragPoint.Y)
                    {
                        if (track.InsertVolume(new VSMRelTick((int)dragPoint.X), (int)dragPoint.Y) == null)
                        {
                            error(Resources.MsgBox_Add_TrackVolume_Error);
                            trm.Result = false;
                            return;
                        }
                    }

                    prevDragPoint = dragPoint;
                }
            }

            // Runs after the using block, so the Transaction has been disposed before cleanup.
            finish();
        }

        private void OnLostMouseCapture(object sender, MouseEventArgs args)
        {
            // トラックボリューム挿入中
            if (Mode != BehaviorMode.TrackVolumeInsert)
            {
                return;
            }

            // Capture is already gone here, so only drawing state, mode and cursor are reset.
            VolumeLaneControl? lane = TargetTrackControl as VolumeLaneControl;
            if (lane != null)
            {
                lane.ClearNominees();
                lane.DragPoints?.Clear();
            }
            Mode = BehaviorMode.Idle;
            AssociatedObject.Cursor = null;
        }
    }
}
