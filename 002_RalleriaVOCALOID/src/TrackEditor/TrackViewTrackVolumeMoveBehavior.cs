using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows;
using Ralleria.VOCALOID.TrackEditor;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.TrackEditor
{
    // トラックボリュームの移動
    public class TrackViewTrackVolumeMoveBehavior : TrackViewBehaviorBase
    {
        /// <summary>
        /// Updates the preview of the moved points and their horizontal and vertical offsets by
        /// reference. Holding Alt shows the copy cursor.
        /// </summary>
        private void OnMouseMove(Object sender, MouseEventArgs e)
        {
            // All three handlers stay attached for the object's lifetime and do nothing unless
            // Mode is TrackVolumeMove, so entering that mode is what starts a move.
            if (Mode != BehaviorMode.TrackVolumeMove)
            {
                return;
            }

            var vm = VM;
            if (vm == null)
            {
                return;
            }
            // Only volume lanes are handled; a drag tracked on any other track control is ignored
            // here.
            if (!(TargetTrackControl is VolumeLaneControl targetTrack))
            {
                return;
            }

            if (TargetBreakPoint == null)
            {
                return;
            }

            // Measured on the lane's canvas grid, while the cursor guide and drag scroll below use
            // the associated object's coordinates.
            Point currentPos = e.GetPosition(targetTrack.CanvasGrid);
            // horizontalOffset is carried by reference into the button-up handler, which uses it
            // to pick the order of processing.
            targetTrack.UpdateMoveNominee(currentPos, PtDownTrackControlCanvasGrid, TargetBreakPoint, ref horizontalOffset, ref verticalOffset);
            Point mousePos = e.GetPosition(AssociatedObject);
            AssociatedObject.UpdateMouseCursorGuide(targetNomineeBreakPoint, mousePos);
            // Alt is read again at button-up, so releasing it before the button turns a copy back
            // into a move.
            AssociatedObject.Cursor = (Keyboard.Modifiers & ModifierKeys.Alt) != 0 ? VocCursors.Duplicate : Cursors.Hand;
            // Drives horizontal drag scrolling from the cursor X in the associated object's
            // coordinates.
            vm.HorizontalDragScroll = mousePos.X;
        }

        /// <summary>
        /// Commits a move or, with Alt held, a copy of the previewed points as one transaction.
        /// </summary>
        private void OnMouseLeftButtonUp(Object sender, MouseButtonEventArgs e)
        {
            if (Mode != BehaviorMode.TrackVolumeMove)
            {
                return;
            }

            TrackEditorViewModel? vm = VM;
            if (vm == null)
            {
                return;
            }
            Sequence? domainSeq = vm.Sequence;
            if (domainSeq == null)
            {
                return;
            }
            MainViewModel? mainVM = MainVM;
            if (mainVM == null)
            {
                return;
            }

            VolumeLaneControl? lane = TargetTrackControl as VolumeLaneControl;

            // Mode becomes Idle before capture is released, so any LostMouseCapture raised by the
            // release finds the move over and returns.
            void finish()
            {
                lane?.ClearNominees();
                Mode = BehaviorMode.Idle;
                AssociatedObject.Cursor = null;
                AssociatedObject.ReleaseMouseCapture();
            }
            // Shows the message first, then runs the same cleanup as a normal finish.
            void error(String message)
            {
                MessageBoxDeliverer.GeneralError(message);
                finish();
            }

            WIVSMTrack? track = lane?.Track;

            // Without a track there is nothing to commit; the preview is dropped and the move
            // ends.
            if (track == null)
            {
                lane?.ClearNominees();
                Mode = BehaviorMode.Idle;
                AssociatedObject.Cursor = null;
                AssociatedObject.ReleaseMouseCapture();
                return;
            }

            // The cursor guide stays visible only in pencil mode.
            if (mainVM.EditorMode.Mode != EditMode.Pencil)
            {
                AssociatedObject.xMouseCursorGuide.Visibility = Visibility.Hidden;
            }

            List<NomineeLaneBreakPoint>? nominees = lane?.xNomineeLane?.Bps;
            if (nominees == null)
            {
                finish();
                return;
            }
            // An empty preview ends the move without opening a transaction.
            if (nominees.Count == 0)
            {
                finish();
                return;
            }

            // Points at the destination are cleared first so the moved or copied points do not
            // collide with existing ones.
            using (Transaction transaction = new Transaction(TrackViewBehaviorBase.VM!.VSMSequence))
            {
                // With Alt held, this copies: new points are inserted at the destinations and
                // become the only selection, while the originals stay where they were.
                if ((Keyboard.Modifiers & ModifierKeys.Alt) != 0)
                {
                    DeleteDestinationParameters(lane!, true);

                    // Deselects track volume points on every track of the sequence, not only on
                    // this lane.
                    domainSeq.SelectAllTrackVolumes(false);

                    // When moving right, points are processed from the right end, and when moving
                    // left, from the left end, so each point lands in space already vacated rather
                    // than on a neighbour that has not moved yet.
                    if (horizontalOffset > 0) // 右移動のとき
                    {
                        for (var i = nominees.Count - 1; 0 <= i; --i)
                        {
                            NomineeLaneBreakPoint? destination = nominees[i];

                            if (destination != null)
                            {
                                // Only previews linked to an original point produce a copy; other
                                // entries are skipped.
                                if (destination.BreakPoint != null)
                                {
                                    WIVSMTrackVolume? p = track.InsertVolume(destination.RelPosTick, destination.Value);
                                    // A failed insert marks the transaction failed and leaves at
                                    // once, so points inserted earlier in this loop share that
                                    // outcome.
                                    if (p == null)
                                    {
                                        error(Ralleria.VOCALOID.Properties.Resources.MsgBox_Add_TrackVolume_Error);
                                        transaction.Result = false;
                                        return;
                                    }
                                    p.IsSelected = true;
                                }
                            }
                        }
                    }
                    else // 左移動のとき
                    {
                        for (int i = 0; i < nominees.Count; ++i)
                        {
                            NomineeLaneBreakPoint? destination = nominees[i];

                            if (destination != null)
                            {
                                if (destination.BreakPoint != null)
                                {
                                    WIVSMTrackVolume? p = track.InsertVolume(destination.RelPosTick, destination.Value);
                                    if (p == null)
                                    {
                                        error(Ralleria.VOCALOID.Properties.Resources.MsgBox_Add_TrackVolume_Error);
                                        transaction.Result = false;
                                        return;
                                    }
                                    p.IsSelected = true;
                                }
                            }
                        }
                    }
                    // One selection-changed update after all inserts, not one per point.
                    TrackViewBehaviorBase.VM!.DoUpdateView(this, UpdateViewTypeFlag.TrackVolumeSelectionChanged, null!, null!);
                }
                else
                {
                    DeleteDestinationParameters(lane!, false);

                    if (horizontalOffset > 0) // 右移動のとき
                    {
                        for (var i = nominees.Count - 1; 0 <= i; --i)
                        {
                            NomineeLaneBreakPoint? destination = nominees[i];

                            if (destination != null)
                            {
                                if (destination.BreakPoint != null)
                                {
                                    // A point at tick 0 is not moved. A new point is inserted at
                                    // the destination instead, the selection passes to it, and the
                                    // original stays in place.
                                    if (destination.BreakPoint.RelPosTick == 0)
                                    {
                                        WIVSMTrackVolume? p = track.InsertVolume(destination.RelPosTick, destination.Value);
                                        if (p == null)
                                        {
                                            error(Ralleria.VOCALOID.Properties.Resources.MsgBox_Move_TrackVolume_Error);
                                            transaction.Result = false;
                                            return;
                                        }
                                        // The original is deselected and the view told before the
                                        // new point is selected.
                                        destination.BreakPoint.IsSelected = false;
                                        TrackViewBehaviorBase.VM!.DoUpdateView(this, UpdateViewTypeFlag.TrackVolumeSelectionChanged, null!, null!);
                                        p.IsSelected = true;
                                        // This branch skips MoveVolume, so it sets Result itself;
                                        // a drag of only the tick-0 point still ends with Result
                                        // true.
                                        transaction.Result = true;
                                        continue;
                                    }

                                    // The value is updated separately, so a purely vertical move
                                    // never calls MoveVolume.
                                    if (destination.BreakPoint.RelPosTick != destination.RelPosTick)
                                    {
                                        // Only WIVSMTrackVolume points can change tick; any other
                                        // breakpoint type keeps its tick and gets only its value
                                        // updated below.
                                        if (destination.BreakPoint is WIVSMTrackVolume p)
                                        {
                                            // Result takes each move's outcome in turn; any
                                            // failure leaves the loop with Result false.
                                            transaction.Result = track.MoveVolume(destination.RelPosTick, p);
                                            if (!transaction.Result)
                                            {
                                                error(Ralleria.VOCALOID.Properties.Resources.MsgBox_Move_TrackVolume_Error);
                                                return;
                                            }
                                        }
                                    }
                                    // The value is written after the tick change, and only when it
                                    // differs.
                                    if (destination.BreakPoint.Value != destination.Value)
                                    {
                                        destination.BreakPoint.Value = destination.Value;
                                    }
                                }
                            }
                        }
                    }
                    else // 左移動のとき
                    {
                        for (int i = 0; i < nominees.Count; ++i)
                        {
                            NomineeLaneBreakPoint? destination = nominees[i];

                            if (destination != null)
                            {
                                if (destination.BreakPoint != null)
                                {
                                    if (destination.BreakPoint.RelPosTick != destination.RelPosTick)
                                    {
                                        if (destination.BreakPoint is WIVSMTrackVolume p)
                                        {
                                            transaction.Result = track.MoveVolume(destination.RelPosTick, p);
                                            if (!transaction.Result)
                                            {
                                                error(Ralleria.VOCALOID.Properties.Resources.MsgBox_Move_TrackVolume_Error);
                                                return;
                                            }
                                        }
                                    }
                                    if (destination.BreakPoint.Value != destination.Value)
                                    {
                                        destination.BreakPoint.Value = destination.Value;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Reached after the transaction is disposed; the error paths instead clean up inside
            // it, before disposal.
            finish();
        }

        /// <summary>
        /// Capture loss drops the preview and ends the move without changing the track.
        /// </summary>
        private void OnLostMouseCapture(Object sender, MouseEventArgs args)
        {
            // Ends a move whose capture was taken away rather than released by finish; nothing is
            // written to the track.
            if (Mode != BehaviorMode.TrackVolumeMove)
            {
                return;
            }

            MainViewModel? mainVM = MainVM;
            if (mainVM == null)
            {
                return;
            }

            {
                VolumeLaneControl? lane = TargetTrackControl as VolumeLaneControl;
                lane?.ClearNominees();
            }
            if (mainVM.EditorMode.Mode != EditMode.Pencil)
            {
                AssociatedObject.xMouseCursorGuide.Visibility = Visibility.Hidden;
            }
            AssociatedObject.Cursor = null;
            Mode = BehaviorMode.Idle;
        }

        /// <summary>
        /// These subscriptions are undone one for one in OnDetaching.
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

        /// <summary>
        /// Clears existing points between the first and last preview positions. The flag is passed
        /// through to lane.RemoveTrackVolume, and the copy path sets it to true.
        /// </summary>
        private void DeleteDestinationParameters(VolumeLaneControl lane, bool isAllDelete)
        {
            if (lane == null)
            {
                return;
            }
            WIVSMTrack? track = lane.Track;
            if (track == null)
            {
                return;
            }

            {
                // Assumes at least one preview point, which the caller guarantees by returning
                // earlier on an empty list.
                var nominees = lane.xNomineeLane.Bps;
                NomineeLaneBreakPoint? left = nominees[0];
                NomineeLaneBreakPoint? right = nominees[nominees.Count - 1];
                // If either end is null nothing is removed, and the points are placed without
                // clearing the destination first.
                if ((left != null) && (right != null))
                {
                    lane.RemoveTrackVolume(track, left.RelPosTick, right.RelPosTick, isAllDelete);
                }
            }
        }
    }
}
